/*
 * Runs Body repeatedly with a counter that starts at From, grows by Step and continues while it
 * stays at or below To. Execute copies the three arguments into implementation variables and
 * clears the current value. InternalExecute then advances the counter through MoveNext and
 * schedules Body, whose completion calls InternalExecute again. Arithmetic and comparison are
 * bound dynamically, so they resolve at run time on the actual types of the values.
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
        /// These hold the argument values copied for each execution plus the current counter; null
        /// in _current marks that the loop has not started yet.
        /// </summary>
        private readonly Variable<Object> _from = new Variable<Object>();
        private readonly Variable<Object> _to = new Variable<Object>();
        private readonly Variable<Object> _step = new Variable<Object>();
        private readonly Variable<Object> _current = new Variable<Object>();
        private readonly CompletionCallback OnChildComplete;

        #endregion // Fields

        #region .ctor

        /// <summary>
        /// Создает экземпляр активности цикла со счетчиком.
        /// </summary>
        public ForActivity()
        {
            DisplayName = Name;

            // Only the Int32 form gets defaults, From 0 and Step 1; for other types these
            // arguments start unset.
            if (this is ForActivity<Int32>)
            {
                From = new InArgument<T>((dynamic) 0);
                Step = new InArgument<T>((dynamic) 1);
            }

            // Body receives the counter through its argument named index.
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

            if (String.IsNullOrWhiteSpace(Body.Argument.Name))
            {
                metadata.AddValidationArgumentError(Texts.ValueText);
            }

            base.CacheMetadata(metadata);

            metadata.AddImplementationVariable(_from);
            metadata.AddImplementationVariable(_to);
            metadata.AddImplementationVariable(_step);
            metadata.AddImplementationVariable(_current);
        }

        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // Without a handler in Body the loop does nothing, and the activity completes at
                // once.
                if (Body?.Handler == null)
                {
                    return;
                }
                // The arguments are read once here, so To and Step stay fixed for the whole loop.
                _from.Set(context, From.Get(context));
                _to.Set(context, To.Get(context));
                _step.Set(context, Step.Get(context));
                // Clearing the counter makes MoveNext start from From on every run of this
                // instance.
                _current.Set(context, null);
                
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
            bool IsMoveNext() => MoveNext(context);
            // CycleMoveNext receives MoveNext wrapped as a parameterless function; a false result
            // ends the loop without scheduling Body.
            if (!context.CycleMoveNext(completedInstance, IsMoveNext))
                return;

            // The counter is cast to dynamic so that the stored object binds to the T argument of
            // the action at run time.
            context.ScheduleAction(Body, (dynamic) _current.Get(context), OnChildComplete);
        }

        private bool MoveNext(NativeActivityContext context)
        {
            var current = _current.Get(context);
            // The first call only loads From and returns true without checking To, so Body runs at
            // least once; for From 5 and To 3 it runs for 5 alone.
            if (current == null)
            {
                _current.Set(context, _from.Get(context));
                return true;
            }

            // Example: From 0, Step 1 and To 3 give the counters 0, 1, 2 and 3; the step to 4
            // fails the test and the loop stops.
            current += (dynamic) _step.Get(context);
            _current.Set(context, current);
            // The test is current <= To whatever the sign of Step, so From 5, Step -1 and To 0 run
            // Body for 5 only.
            return (dynamic) current <= _to.Get(context);
        }

        #endregion // Methods
    }

    #endregion // Activities
}
