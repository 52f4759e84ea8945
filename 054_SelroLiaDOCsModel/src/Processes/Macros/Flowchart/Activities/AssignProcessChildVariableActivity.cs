/*
 * Evaluates an optional expression and writes its result into the process's child-variable
 * collection, under the name that the Variable argument supplies. Execute does not assign anything
 * itself. It schedules Value as a child activity, and the write happens only in
 * OnActivityCompleted once that child has finished. When no expression is set, the same callback
 * runs at once and stores null.
 */
using System.Activities;
using System.ComponentModel;
using System.Linq.Expressions;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class AssignProcessChildVariableActivity : NativeActivity
    {
        #region Свойства (общие)
        public static readonly string Name = Texts.AssignValueToChildVariableText;

        public AssignProcessChildVariableActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Свойства (Параметры)
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Variable { get; set; }

        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<object> Value { get; set; }

        #endregion Свойства (Параметры)

        #region Методы (переопределение)
        /// <summary>
        /// The name argument is verified first. base.CacheMetadata then registers Value as a child
        /// activity by reflection, which ScheduleActivity needs in order to run it.
        /// </summary>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyArgument(Variable, Texts.VariableNameText, false);
            base.CacheMetadata(metadata);
        }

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

        /// <summary>
        /// The optional parameters let Execute call this directly with only the context, and result
        /// then stays null. For example, Variable "Total" with no Value stores null under "Total".
        /// With a Value, result is whatever the child expression produced.
        /// </summary>
        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            var variable = Variable.Get(context);

            context.GetChildVariables()[variable] = result;
        }
    }
}
