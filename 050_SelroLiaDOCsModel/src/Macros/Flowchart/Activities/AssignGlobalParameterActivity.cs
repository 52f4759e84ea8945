/*
 * Workflow step that writes a value into a global parameter found by name. Execute either
 * schedules the optional Value expression and gets its result in OnActivityCompleted, or calls
 * that method directly with a null result when there is no expression. The callback resolves the
 * parameter from the connection's references, substitutes the parameter's empty value for a null
 * result, and applies the assignment through Modify. Any failure is rethrown as an
 * ActivityException carrying this activity.
 */
using System;


using System.Activities;

using System.ComponentModel;




using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;

using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;



namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    public sealed class AssignGlobalParameterActivity : NativeActivity, IParameterActivity
    {
        public static readonly string Name = Resources.Strings.Texts.AssignValueToGlobalParameterText;



        public AssignGlobalParameterActivity()
        {
            DisplayName = Name;

            
            Constraints.AddParameter(this);
        }



        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Parameter
        {
            get;
            set;
        }

        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<object> Value
        {
            get;
            set;
        }



        protected override void Execute(NativeActivityContext context)
        {
            if (Value == null)
            {
                // Called directly with the default null result, so the parameter ends up holding
                // its empty value.
                OnActivityCompleted(context);

                return;
            }

            // The child expression's result comes back as the third argument, and the optional
            // parameters let this method group serve as the completion callback.
            context.ScheduleActivity(Value, OnActivityCompleted);
        }

        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            try
            {
                string globalParameterName = Parameter.Get(context);

                SelroLia.DOCs.Model.References.GlobalParameters.GlobalParameter globalParameter;

                // A name that does not resolve stops the step with an ArgumentNullException whose
                // message includes the missing name.
                if (!context.GetConnection().References.GlobalParameters.TryParseSpecialReferenceObject(globalParameterName, out globalParameter))
                {
                    throw new ArgumentNullException(nameof(globalParameter), String.Format(Resources.Strings.Messages.GlobalParameterNotFoundError, globalParameterName));
                }

                // This covers both a missing Value expression and an expression that evaluated to
                // null.
                if (result == null)
                {
                    result = globalParameter.Value.EmptyValue;
                }

                // The new value is written only inside the Modify delegate.
                globalParameter.Modify(gp =>
                {
                    gp.Value.Value = result;
                });
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }
    }
}
