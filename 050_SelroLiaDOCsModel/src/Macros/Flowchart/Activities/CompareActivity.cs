/*
 * Evaluates a comparison between one or two operand activities and returns the outcome as the
 * activity result. Execute resolves the operator from the Operator text, stores it in an
 * implementation variable and schedules the operand activities. The completion callbacks then
 * either short-circuit a logical operator or store each operand value. For non-logical operators
 * the operands run as separate branches, and OnAllActivityCompleted performs the comparison after
 * them. The state these callbacks share lives only in the four implementation variables.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    #region Activities

    /// <summary>
    /// Операция сравнения.
    /// </summary>
    public sealed class CompareActivity : NativeActivity<Object>, IOperatorActivity
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.CompareText;

        #region Variables

        /// <summary>
        /// Число запущенных веток для левого и правого операндов.
        /// </summary>
        private readonly Variable<Int32> _countExecute;

        /// <summary>
        /// Операция сравнения текущего выполнения.
        /// </summary>
        private readonly Variable<ComparisonOperator> _operatorValue;

        /// <summary>
        /// Левый операнд текущего выполнения.
        /// </summary>
        private readonly Variable<Object> _leftOperand;

        /// <summary>
        /// Правый операнд текущего выполнения.
        /// </summary>
        private readonly Variable<Object> _rightOperand;

        #endregion // Variables

        #region .ctor

        /// <summary>
        /// Создает экземпляр операции сравнения.
        /// </summary>
        public CompareActivity()
        {
            DisplayName = Name;
            Constraints.AddOperator(this);
            // Each variable is created once per activity definition, but its value is held per
            // execution context, so separate runs of this definition keep separate operand values.
            _countExecute = new Variable<Int32>("CountExecute");
            _operatorValue = new Variable<ComparisonOperator>("OperatorValue");
            _leftOperand = new Variable<Object>("LeftOperand");
            _rightOperand = new Variable<Object>("RightOperand");
        }

        #endregion // .ctor

        /// <summary>
        /// Левый операнд.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<Object> LeftValue { get; set; }

        /// <summary>
        /// Операция сравнения.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Operator { get; set; }

        /// <summary>
        /// Правый операнд.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<Object> RightValue { get; set; }

        /// <inheritdoc />
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyFunction(LeftValue);

            // RightValue is verified only when the Operator text parses at metadata time and names
            // an operator that takes a second operand; with a unary operator, RightValue may stay
            // unset.
            if (ExpressionHelper.TryParseInArgumentValue(Operator, out string operatorText))
            {
                var comparisonOperator = ActivityDataHelper.GetOperator(operatorText);
                if (comparisonOperator?.SupportsSecondOperand == true)
                {
                    metadata.VerifyFunction(RightValue);
                }
            }

            // These are registered as implementation variables so that Execute and the completion
            // callbacks can read and write them through the context.
            metadata.AddImplementationVariable(_countExecute);
            metadata.AddImplementationVariable(_operatorValue);
            metadata.AddImplementationVariable(_leftOperand);
            metadata.AddImplementationVariable(_rightOperand);
            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                ComparisonOperator comparisonOperator;
                // An unparsable operator and an unknown operator name both end up as
                // ArgumentNullException for Operator, which the catch below wraps.
                if (ExpressionHelper.TryParseInArgumentValue(Operator, out string operatorText))
                    comparisonOperator = ActivityDataHelper.GetOperator(operatorText);
                else
                    throw new ArgumentNullException(nameof(Operator));

                if (comparisonOperator == null)
                    throw new ArgumentNullException(nameof(Operator));

                // The operands are cleared first, so a unary operator sees a null right operand
                // and no value from an earlier run of this instance is reused.
                _leftOperand.Set(context, null);
                _rightOperand.Set(context, null);
                _operatorValue.Set(context, comparisonOperator);
                // A logical operator runs the left operand alone; the right operand is scheduled
                // only if CompareFirst cannot decide the result.
                if (comparisonOperator is LogicalActivityOperator)
                {
                    context.ScheduleActivity(LeftValue, OnLeftActivityCompleted);
                }
                else
                {
                    var isSupportsSecondOperand = comparisonOperator.SupportsSecondOperand;
                    // Example: an operator with SupportsSecondOperand false gives countExecute 1.
                    // Only LeftValue is scheduled, and Compare later receives the left value with
                    // a null right value.
                    var countExecute = isSupportsSecondOperand ? 2 : 1;
                    _countExecute.Set(context, countExecute);
                    context.ScheduleActivity(LeftValue, OnLeftActivityCompleted);
                    // Both branches are scheduled before either one completes, so their completion
                    // order is not fixed; each callback stores only its own operand.
                    if (isSupportsSecondOperand)
                        context.ScheduleActivity(RightValue, OnRightActivityCompleted);
                }
            }
            catch (Exception exception)
            {
                // Only exceptions raised while resolving the operator and scheduling are wrapped
                // here; the FormatException from the callbacks is thrown outside this try block.
                throw new ActivityException(this, exception);
            }
        }

        #region Methods

        /// <summary>
        /// Выполняется при завершении выполнения левого операнда.
        /// </summary>
        /// <param name="context">Контекст выполнения активности.</param>
        /// <param name="completedInstance">Экземпляр активности.</param>
        /// <param name="result">Результат выполнения.</param>
        private void OnLeftActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
        {
            // The operator stored by Execute decides which path applies, so both callbacks follow
            // the same mode.
            if (_operatorValue.Get(context) is LogicalActivityOperator logicalOperator)
            {
                // A logical operand must evaluate to bool; anything else, including null, raises
                // FormatException naming the actual type.
                if (!(result is bool))
                {
                    throw new FormatException(string.Format(Messages.TypeNotMatchError, result?.GetType(), typeof(bool).Name));
                }
                // A value from CompareFirst ends the activity without running RightValue; a null
                // value means the right operand is still needed.
                var logicalResult = logicalOperator.CompareFirst((bool) result);
                if (logicalResult.HasValue)
                {
                    Result.Set(context, logicalResult.Value);
                    return;
                }

                context.ScheduleActivity(RightValue, OnRightActivityCompleted);
            }
            else
            {
                _leftOperand.Set(context, result);
                // The counter set in Execute is passed on each operand completion, so
                // OnAllActivityCompleted depends on the number of branches scheduled there.
                context.CheckAllActivityCompleted(_countExecute, OnAllActivityCompleted);
            }
        }

        /// <summary>
        /// Выполняется при завершении выполнения правого операнда.
        /// </summary>
        /// <param name="context">Контекст выполнения активности.</param>
        /// <param name="completedInstance">Экземпляр активности.</param>
        /// <param name="result">Результат выполнения.</param>
        private void OnRightActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
        {
            if (_operatorValue.Get(context) is LogicalActivityOperator logicalOperator)
            {
                if (!(result is bool))
                {
                    throw new FormatException(string.Format(Messages.TypeNotMatchError, result?.GetType(), typeof(bool).Name));
                }
                // The result of CompareSecond becomes the activity result directly; the logical
                // path never uses the counter.
                var logicalResult = logicalOperator.CompareSecond((bool) result);
                Result.Set(context, logicalResult);
            }
            else
            {
                _rightOperand.Set(context, result);
                context.CheckAllActivityCompleted(_countExecute, OnAllActivityCompleted);
            }
        }

        /// <summary>
        /// Выполняется при завершении ветвей выполнения левого и правого операнда.
        /// </summary>
        /// <param name="context">Контекст выполнения активности.</param>
        private void OnAllActivityCompleted(NativeActivityContext context)
        {
            // Both stored operands go through AccessorManager.GetRealValue before they are
            // compared.
            var leftValue = AccessorManager.GetRealValue(_leftOperand.Get(context));
            var rightValue = AccessorManager.GetRealValue(_rightOperand.Get(context));
            
            // The operator is read again from the argument here rather than taken from the
            // variable set in Execute.
            var operatorText = Operator.Get(context);
            var comparisonOperator = ActivityDataHelper.GetOperator(operatorText);

            // Whatever object Compare returns is stored as the activity result.
            var compareResult = comparisonOperator.Compare(leftValue, rightValue);
            Result.Set(context, compareResult);
        }

        #endregion // Methods
    }

    #endregion // Activities
}
