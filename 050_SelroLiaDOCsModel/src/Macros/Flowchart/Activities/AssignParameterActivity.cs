/*
 * Flowchart activity that writes a value into a named parameter of what a macro variable holds.
 * Execute schedules the optional Value expression, and OnActivityCompleted receives its result as
 * the completion callback. The handler converts the result to the parameter's language type and
 * assigns it to every parameter entry returned for the variable. Without a Value expression the
 * handler runs at once with a null result, so the parameter gets null or its type's default value.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Установка параметра.
    /// </summary>
    public sealed class AssignParameterActivity : CommentNativeActivity, IParameterActivity
    {
        public static readonly string Name = Texts.AssignValueToParameterText;

        public AssignParameterActivity()
        {
            DisplayName = Name;
            Constraints.AddParameter(this);
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> Variable
        {
            get;
            set;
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

        #endregion

        #region Code

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyVariable(Variable, null, null, true);

            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // With no expression to evaluate, the handler is called inline and its result argument
            // keeps its default of null.
            if (Value == null)
            {
                OnActivityCompleted(context);
                return;
            }

            context.ScheduleActivity(Value, OnActivityCompleted);
        }

        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            try
            {
                // Several entries can come back for one variable, and all of them receive the same
                // value below.
                var parameters = context.GetParameterValues(Variable, Parameter, true);

                // When no matching parameter is found, the activity ends without writing anything.
                if (parameters.Length == 0)
                    return;

                // Only the first entry's parameter info is read. Its nullability and language type
                // then decide the value written to every entry.
                var parameterInfo = parameters[0].Parameter.ParameterInfo;
                var languageType = parameterInfo.Type.LanguageType;

                // For example, a non-null result is converted to the language type of the first
                // entry before it is assigned.
                if (result != null)
                    result = TypesHelper.Convert(result, languageType);
                else
                {
                    // A null result stays null for a nullable parameter. A non-nullable parameter
                    // gets the DOCs default value of its language type instead.
                    if (!parameterInfo.Nullable)
                        result = TypesHelper.GetDOCsDefaultValue(languageType);
                }

                foreach (var parameter in parameters)
                    parameter.Parameter.Value = result;
            }
            catch (Exception e)
            {
                // Any failure, including a failed conversion, is rethrown as ActivityException
                // tied to this activity.
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
