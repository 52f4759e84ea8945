/*
 * Returns the executor that GetExecutor reads from the activity context, as this activity's
 * untyped Result for later steps of the flowchart.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class ExecutorProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption comes from the general Texts resources, not the processes ones.
        /// </summary>
        public static readonly string Name = Texts.ExecutorText;

        public ExecutorProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetExecutor();
        }

        #endregion Методы (переопределение)
    }
}
