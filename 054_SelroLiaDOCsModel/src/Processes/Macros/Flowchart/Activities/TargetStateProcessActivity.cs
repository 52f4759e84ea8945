/*
 * Returns the target state that GetTargetState reads from the activity context, untyped, so the
 * runtime exposes it as this activity's Result.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class TargetStateProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as the DisplayName of every instance.
        /// </summary>
        public static readonly string Name = Texts.TargetStateText;

        public TargetStateProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            return context.GetTargetState();
        }

        #endregion Методы (переопределение)

    }
}
