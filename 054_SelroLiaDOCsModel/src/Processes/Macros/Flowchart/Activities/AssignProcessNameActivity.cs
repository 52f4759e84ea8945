/*
 * Evaluates an optional expression and uses its text as the new name of the current process.
 * Execute schedules Value as a child activity, and the name is set only in OnActivityCompleted
 * after that child finishes. Without an expression, the callback runs directly with a null result.
 */
using System.Activities;
using System.ComponentModel;
using System.Linq.Expressions;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class AssignProcessNameActivity : NativeActivity
    {
        #region Свойства (общие)
        public static readonly string Name = Texts.AssignProcessNameText;

        public AssignProcessNameActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Свойства (Параметры)
        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<object> Value { get; set; }

        #endregion Свойства (Параметры)

        #region Методы (переопределение)
        /// <summary>
        /// There is no CacheMetadata override here, so the default reflection-based metadata
        /// registers Value as a child, which ScheduleActivity relies on.
        /// </summary>
        protected override void Execute(NativeActivityContext context)
        {
            if (Value == null)
            {
                OnActivityCompleted(context);
                return;
            }

            context.ScheduleActivity(Value, new CompletionCallback<object>(OnActivityCompleted));
        }

        #endregion Методы (переопределение)
        
        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            // Null becomes an empty string and any other result goes through ToString. An
            // expression yielding 42 sets the name "42", and a missing Value sets "".
            var value = result?.ToString() ?? string.Empty;

            context.SetProcessName(value);
        }
    }
}
