/*
 * Returns the event time that GetRaiseEventTime reads from the activity context, untyped, so the
 * runtime exposes it as this activity's Result for later flowchart steps.
 */
using System.Activities;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class RaiseEventTimeProcessActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// Localized caption read once per type and reused as the DisplayName of every instance.
        /// </summary>
        public static readonly string Name = Texts.RaiseEventTimeText;

        public RaiseEventTimeProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            var value = context.GetRaiseEventTime();
            return value;
        }

        #endregion Методы (переопределение)

    }
}
