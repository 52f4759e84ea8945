/*
 * Returns the value of GetIsCompleteTask from the activity context, untyped, so the runtime
 * exposes it as this activity's Result for flowchart conditions and later steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class IsCompleteProcessStateActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as every instance's DisplayName.
        /// </summary>
        public static readonly string Name = Texts.IsCompleteStateText;

        public IsCompleteProcessStateActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetIsCompleteTask();
        }

        #endregion Методы (переопределение)

    }
}
