/*
 * Returns the solution condition that GetSolutionCondition reads from the activity context,
 * untyped, as this activity's Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class SolutionConditionProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption shared by the static field and the DisplayName set in the constructor.
        /// </summary>
        public static readonly string Name = Texts.SolutionConditionText;

        public SolutionConditionProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetSolutionCondition();
        }

        #endregion Методы (переопределение)

    }
}
