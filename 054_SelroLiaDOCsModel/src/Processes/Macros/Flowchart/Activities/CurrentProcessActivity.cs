/*
 * Returns the current process object that GetCurrentProcess reads from the activity context, as an
 * untyped Result other flowchart steps can consume.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class CurrentProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as every instance's DisplayName.
        /// </summary>
        public static readonly string Name = Texts.CurrentProcessText;

        public CurrentProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetCurrentProcess();
        }

        #endregion Методы (переопределение)

    }
}
