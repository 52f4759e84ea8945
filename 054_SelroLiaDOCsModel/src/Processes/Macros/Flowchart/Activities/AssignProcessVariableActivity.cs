/*
 * Evaluates an optional expression and stores its result in the process's variable collection,
 * under the name given by the Variable argument. Execute schedules Value as a child activity, and
 * the write happens only in OnActivityCompleted after the child completes. When Value is null, the
 * callback runs immediately and stores null. It differs from the child-variable variant only in
 * writing to GetVariables.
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
    public sealed class AssignProcessVariableActivity : NativeActivity
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption comes from the general resource Texts and is fully qualified. The imported
        /// Texts here is the processes resource class, used for the argument label in
        /// CacheMetadata.
        /// </summary>
        public static readonly string Name = SelroLia.DOCs.Resources.Strings.Texts.AssignValueToVariableText;

        public AssignProcessVariableActivity()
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
        /// Called either as the child's completion callback or directly from Execute. In the direct
        /// case result defaults to null, so a Variable "X" with no Value leaves null under "X".
        /// </summary>
        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            var variable = Variable.Get(context);

            context.GetVariables()[variable] = result;
        }
    }
}
