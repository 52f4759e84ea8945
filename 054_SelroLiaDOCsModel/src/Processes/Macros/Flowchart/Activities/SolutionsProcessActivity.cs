/*
 * Returns the solutions that GetSolutions reads from the activity context, as this activity's
 * untyped Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class SolutionsProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as every instance's DisplayName.
        /// </summary>
        public static readonly string Name = Texts.SolutionsText;

        public SolutionsProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetSolutions();
        }

        #endregion Методы (переопределение)
    }
}
