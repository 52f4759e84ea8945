/*
 * Returns the process's current active action, as GetCurrentActiveAction reads it from the
 * activity context, as an untyped Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class CurrentActiveActionProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as the DisplayName of each instance.
        /// </summary>
        public static readonly string Name = Texts.CurrentActiveActionText;

        public CurrentActiveActionProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetCurrentActiveAction();
        }

        #endregion Методы (переопределение)

    }
}
