/*
 * Returns the current process name from GetProcessName as an untyped Result. It is the read
 * counterpart of AssignProcessNameActivity, which sets the name.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class ProcessNameActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as every instance's DisplayName.
        /// </summary>
        public static readonly string Name = Texts.ProcessNameText;

        public ProcessNameActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetProcessName();
        }

        #endregion Методы (переопределение)

    }
}
