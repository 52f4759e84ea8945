/*
 * Returns the executors that GetExecutors reads from the activity context, untyped, as this
 * activity's Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class ExecutorsProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as the DisplayName of every instance.
        /// </summary>
        public static readonly string Name = Texts.Executors;

        public ExecutorsProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetExecutors();
        }

        #endregion Методы (переопределение)
    }
}
