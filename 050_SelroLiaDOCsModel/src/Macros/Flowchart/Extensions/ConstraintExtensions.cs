/*
 * Builds Windows Workflow Foundation validation constraints and appends them to an activity's
 * constraint collection. Each typed helper such as AddParameter or AddFilter creates a fresh
 * DelegateInArgument and captures it in a lambda that reads one InArgument property of the
 * activity. It then hands both to the core AddConstraint overload, which wraps an AssertValidation
 * in a Constraint<T>. AssertExpression decides whether such an argument counts as filled in. The
 * typed helpers get a "not specified" message through NotSpecifiedArgumentMessage, while the
 * shorter AddConstraint overloads use their message text verbatim.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.Validation;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Microsoft.VisualBasic.Activities;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Extensions
{
    public static class ConstraintExtensions
    {
        /// <summary>
        /// Passes argumentMessage as false, so the caller's message is shown exactly as given
        /// rather than being wrapped in the "not specified" format.
        /// </summary>
        public static void AddConstraint<T>(this Collection<Constraint> constraints, T activity, bool isWarning, string message, Expression<Func<ActivityContext, bool>> expression)
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, isWarning, message, expression, false);
        }

        /// <summary>
        /// Shorthand that always registers an error rather than a warning.
        /// </summary>
        public static void AddConstraint<T>(this Collection<Constraint> constraints, T activity, string message, Expression<Func<ActivityContext, bool>> expression)
        {
            AddConstraint(constraints, activity, false, message, expression);
        }

        public static void AddParameter<T>(this Collection<Constraint> constraints, T activity) where T : IParameterActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            // The lambda closes over the same delegate object that the core overload sets as
            // Argument1, which is how Get(context) resolves to the activity being validated. If
            // the two were different objects, Get would not find the value. The default
            // argumentMessage of true turns the resource text into a "not specified" error.
            AddConstraint(constraints, activityDelegate, activity, false, Texts.ParameterText, context => AssertExpression(activityDelegate.Get(context).Parameter));
        }

        public static void AddAction<T>(this Collection<Constraint> constraints, T activity) where T : IActionActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.ActionText, context => AssertExpression(activityDelegate.Get(context).Action));
        }

        public static void AddReference<T>(this Collection<Constraint> constraints, T activity) where T : IReferenceActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.Reference, context => AssertExpression(activityDelegate.Get(context).Reference));
        }

        public static void AddReferenceObject<T>(this Collection<Constraint> constraints, T activity) where T : IReferenceObjectActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.ReferenceObject, context => AssertExpression(activityDelegate.Get(context).ReferenceObject));
        }

        public static void AddPrototype<T>(this Collection<Constraint> constraints, T activity) where T : IPrototypeActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.PrototypeText, context => AssertExpression(activityDelegate.Get(context).Prototype));
        }

        public static void AddClassObject<T>(this Collection<Constraint> constraints, T activity) where T : IClassObjectActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.Class, context => AssertExpression(activityDelegate.Get(context).ClassObject));
        }

        public static void AddLink<T>(this Collection<Constraint> constraints, T activity) where T : ILinkActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.Link, context => AssertExpression(activityDelegate.Get(context).Link));
        }

        public static void AddObjectsList<T>(this Collection<Constraint> constraints, T activity) where T : IObjectsListActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.ObjectsList, context => AssertExpression(activityDelegate.Get(context).ObjectsList));
        }

        public static void AddFilter<T>(this Collection<Constraint> constraints, T activity) where T : IFilterActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.Filter, context => AssertExpression(activityDelegate.Get(context).Filter));
        }

        public static void AddSignatureType<T>(this Collection<Constraint> constraints, T activity) where T : ISignatureType
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.SignatureTypeColumnText, context => AssertExpression(activityDelegate.Get(context).SignatureType));
        }

        public static void AddOperator<T>(this Collection<Constraint> constraints, T activity) where T : IOperatorActivity
        {
            DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
            AddConstraint(constraints, activityDelegate, activity, false, Texts.OperatorText, context => AssertExpression(activityDelegate.Get(context).Operator));
        }

        /// <summary>
        /// Core builder used by every helper above. The expression is evaluated at validation time,
        /// and when it yields false the message is reported as an error, or as a warning when
        /// isWarning is set.
        /// </summary>
        public static void AddConstraint<T>(this Collection<Constraint> constraints, DelegateInArgument<T> activityDelegate, T activity, bool isWarning, string messageText, Expression<Func<ActivityContext, bool>> expression, bool argumentMessage = true)
        {
            // When true, the display text is substituted into the format of
            // Messages.NotSpecifiedArgumentError. For example, AddFilter passes Texts.Filter and
            // gets that resource with the filter text inserted.
            string message = argumentMessage
                ? NotSpecifiedArgumentMessage(messageText)
                : messageText;

            // Argument1 receives the activity under validation and Argument2 the
            // ValidationContext. The assertion is built from the LINQ expression tree, so it is
            // re-evaluated for each validation pass instead of being computed once here.
            Constraint<T> constraint = new Constraint<T>
            {
                Body = new ActivityAction<T, ValidationContext>
                {
                    Argument1 = activityDelegate,
                    Argument2 = new DelegateInArgument<ValidationContext>(),
                    Handler = new AssertValidation
                    {
                        Message = message,
                        IsWarning = isWarning,
                        Assertion = new InArgument<bool>(expression)
                    }
                }
            };
            // Nothing here checks for duplicates, so calling a helper twice for the same activity
            // adds two constraints and reports the message twice.
            constraints.Add(constraint);
        }

        /// <summary>
        /// An extension on string, so a display text can call it directly. The resource supplies
        /// the sentence and the argument fills its placeholder.
        /// </summary>
        internal static string NotSpecifiedArgumentMessage(this string argument)
        {
            return string.Format(Messages.NotSpecifiedArgumentError, argument);
        }

        /// <summary>
        /// Treats an argument as specified unless it is missing, has no expression, is a Visual
        /// Basic value with no text, or is a null literal. Any other expression type counts as
        /// specified.
        /// </summary>
        public static bool AssertExpression<T>(this InArgument<T> argument)
        {
            // The null-conditional covers both a null argument and an argument whose Expression is
            // null in a single test.
            if (argument?.Expression == null) return false;
            var expression = argument.Expression;
            // Only null text fails this check. A Visual Basic value whose text is an empty string
            // still passes and counts as specified.
            if (expression is VisualBasicValue<T> visual && visual.ExpressionText == null) return false;
            // For a non-nullable value type the literal can never be null, so Literal<int> with
            // value 0 counts as specified, while Literal<string> with null does not.
            if (expression is Literal<T> literal && literal.Value == null) return false;
            return true;
        }
    }
}
