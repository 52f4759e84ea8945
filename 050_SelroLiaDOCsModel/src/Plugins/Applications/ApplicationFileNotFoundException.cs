/*
 * Application start failure whose details explain the missing executable by naming the application
 * and, when set, its path.
 */
namespace SelroLia.DOCs.Model.Plugins.Applications
{
    using System;
    using Resources.Strings;

    public class ApplicationFileNotFoundException : Diagnostics.ModelException
    {
        private Application _app;

        public ApplicationFileNotFoundException(Application app)
            : base(Messages.ApplicationStartError)
        {
            _app = app;
        }

        public override string ErrorDetails
        {
            get
            {
                // A null application keeps the base details.
                if (_app == null)
                    return base.ErrorDetails;

                // A whitespace-only path counts as empty, so only the name is formatted.
                if (String.IsNullOrWhiteSpace(_app.AssemblyPath))
                    return String.Format(Messages.ApplicationPathIsEmptyError, _app.Name);

                return String.Format(Messages.ApplicationAssemblyNotFoundError, _app.Name, _app.AssemblyPath);
            }
        }
    }
}
