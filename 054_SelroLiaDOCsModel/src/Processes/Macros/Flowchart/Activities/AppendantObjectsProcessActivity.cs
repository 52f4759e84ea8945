/*
 * Reads the appendant objects of the running process from the activity context with
 * GetAppendantObjects and returns them untyped, so the workflow runtime stores them as this
 * activity's Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class AppendantObjectsProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption, read once per type and reused as the DisplayName of every instance.
        /// </summary>
        public static readonly string Name = Texts.AppendantObjects;

        public AppendantObjectsProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetAppendantObjects();
        }

        #endregion Методы (переопределение)
    }
}
