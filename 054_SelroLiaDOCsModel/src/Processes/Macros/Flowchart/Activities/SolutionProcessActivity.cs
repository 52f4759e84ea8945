/*
 * Returns the solution that GetSolution reads from the activity context, as the untyped Result
 * consumed by later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class SolutionProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption comes from the general Texts resources, not the processes ones.
        /// </summary>
        public static readonly string Name = Texts.SolutionText;

        public SolutionProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetSolution();
        }

        #endregion Методы (переопределение)
    }
}
