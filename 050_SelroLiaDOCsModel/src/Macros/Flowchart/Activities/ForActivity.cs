/*
 * A counting loop that runs Body with a counter going from From up to and including To, adding
 * Step after each pass. The values are held as Object and combined through dynamic, so T must
 * support + and <= at run time. Execute reads the bounds into instance fields and calls
 * InternalExecute. InternalExecute advances the counter through CycleMoveNext and schedules Body,
 * and Body's completion calls InternalExecute again through OnChildComplete.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    #region Activities

    /// <summary>
    /// Цикл со счетчиком.
    /// </summary>
    /// <typeparam name="T">Тип значения.</typeparam>
    public sealed class ForActivity<T> : NativeActivity
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.ForCycleText;

        #region Fields

        /// <summary>
        /// These fields hold the bounds read in Execute. A null _current means no pass has run yet.
        /// </summary>
        private Object _from;
        private Object _to;
        private Object _step;
        private Object _current;
        private readonly CompletionCallback OnChildComplete;

        #endregion // Fields

        #region .ctor

        /// <summary>
        /// Создает экземпляр активности цикла со счетчиком.
        /// </summary>
        public ForActivity()
        {
            DisplayName = Name;

            // Only for Int32 are From and Step given defaults, 0 and 1. For any other T, all three
            // arguments have to be bound.
            if (this is ForActivity<Int32>)
            {
                From = new InArgument<T>((dynamic) 0);
                Step = new InArgument<T>((dynamic) 1);
            }

            // The loop variable is named "index". CacheMetadata rejects a blank argument name.
            Body = new ActivityAction<T>()
            {
                DisplayName = Texts.ActionText,
                Argument = new DelegateInArgument<T>("index")
            };

            OnChildComplete = InternalExecute;
        }

        #endregion // .ctor

        /// <summary>
        /// Начальное значение.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<T> From { get; set; }

        /// <summary>
        /// Конечное значение.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<T> To { get; set; }

        /// <summary>
        /// Шаг изменения.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<T> Step { get; set; }
        
        /// <summary>
        /// Действие выполняемое в цикле.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public ActivityAction<T> Body { get; set; }

        /// <inheritdoc />
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyArgument(From, Texts.FromText);
            metadata.VerifyArgument(To, Texts.To);
            metadata.VerifyArgument(Step, Texts.StepText);

            metadata.AddDelegate(Body);

            // A blank delegate argument name gives a validation error under the Value caption.
            if (String.IsNullOrWhiteSpace(Body.Argument.Name))
            {
                metadata.AddValidationArgumentError(Texts.ValueText);
            }

            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // With no Body handler the loop does nothing and the activity simply completes.
                if (Body?.Handler == null)
                {
                    return;
                }
                _from = From.Get(context);
                _to = To.Get(context);
                _step = Step.Get(context);
                // Resetting _current makes the first MoveNext start from From on every run.
                _current = null;
                
                InternalExecute(context, null);
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }

        #region Methods

        private void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance)
        {
            // A local function wraps MoveNext for CycleMoveNext, which also receives the instance
            // that just completed.
            bool IsMoveNext() => MoveNext();
            if (!context.CycleMoveNext(completedInstance, IsMoveNext))
                return;

            // The counter is cast to dynamic so that it can be passed as the T argument of Body.
            context.ScheduleAction(Body, (dynamic) _current, OnChildComplete);
        }

        private bool MoveNext()
        {
            // The first call returns true without comparing against To, so the first pass uses
            // From.
            if (_current == null)
            {
                _current = _from;
                return true;
            }

            // For example, with From 0, To 3 and Step 1, the counter takes the values 0, 1, 2 and
            // 3. The next value, 4, fails 4 <= 3, so Body runs four times.
            _current += (dynamic) _step;
            return (dynamic) _current <= _to;
        }

        #endregion // Methods
    }

    #endregion // Activities
}
