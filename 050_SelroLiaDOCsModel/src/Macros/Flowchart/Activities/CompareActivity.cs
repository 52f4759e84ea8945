/*
 * Evaluates a comparison in a workflow. The operator text is resolved to a ComparisonOperator, and
 * then the left operand activity is scheduled, plus the right one if the operator takes a second
 * operand. For a LogicalActivityOperator the operands run one after another: the left result goes
 * to CompareFirst, and the right operand is scheduled only when that gives no value. For any other
 * operator both operands are scheduled together and their results are kept in instance fields. The
 * _countExecute variable is then passed to CheckAllActivityCompleted together with
 * OnAllActivityCompleted, which runs the final Compare. Execute resets those fields before
 * anything is scheduled.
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

        #endregion // Variables

        #region Fields

        /// <summary>
        /// Операция сравнения.
        /// </summary>
        private ComparisonOperator _comparisonOperator;

        /// <summary>
        /// Левый операнд.
        /// </summary>
        private object _leftValue;

        /// <summary>
        /// Правый операнд.
        /// </summary>
        private object _rightValue;

        /// <summary>
        /// Является ли выбранная операция логической.
        /// </summary>
        private bool _isLogicalOperator;

        #endregion // Fields

        #region .ctor

        /// <summary>
        /// Создает экземпляр операции сравнения.
        /// </summary>
        public CompareActivity()
        {
            DisplayName = Name;
            Constraints.AddOperator(this);
            _countExecute = new Variable<Int32>("CountExecute");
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
            // The left operand is always verified. The right one is verified only when the
            // operator text can be read at this point and names an operator with a second operand,
            // so a one-operand operator does not require RightValue.
            metadata.VerifyFunction(LeftValue);

            // If the operator text cannot be parsed here, RightValue is not verified at all.
            if (ExpressionHelper.TryParseInArgumentValue(Operator, out string operatorText))
            {
                var comparisonOperator = ActivityDataHelper.GetOperator(operatorText);
                if (comparisonOperator?.SupportsSecondOperand == true)
                {
                    metadata.VerifyFunction(RightValue);
                }
            }

            // As an implementation variable, the counter lives in the workflow context of each
            // running instance rather than in a field.
            metadata.AddImplementationVariable(_countExecute);
            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // An operator that cannot be parsed and one that resolves to null both end in
                // ArgumentNullException, which the catch below wraps in ActivityException.
                if (ExpressionHelper.TryParseInArgumentValue(Operator, out string operatorText))
                    _comparisonOperator = ActivityDataHelper.GetOperator(operatorText);
                else
                    throw new ArgumentNullException(nameof(Operator));

                if (_comparisonOperator == null)
                    throw new ArgumentNullException(nameof(Operator));

                // These are instance fields, so they are cleared on every run. For a one-operand
                // operator _rightValue stays null when it reaches Compare.
                _leftValue = null;
                _rightValue = null;
                // The operator's runtime type alone decides between the sequential logical path
                // and the path where the operands run together.
                _isLogicalOperator = _comparisonOperator is LogicalActivityOperator;
                if (_isLogicalOperator)
                {
                    // The logical path sets no counter. Only the left operand is scheduled here,
                    // and OnLeftActivityCompleted decides whether the right one runs.
                    context.ScheduleActivity(LeftValue, OnLeftActivityCompleted);
                }
                else
                {
                    var isSupportsSecondOperand = _comparisonOperator.SupportsSecondOperand;
                    // For example, a two-operand operator sets the counter to 2 and schedules both
                    // operands, while a one-operand operator sets 1 and schedules only LeftValue.
                    var countExecute = isSupportsSecondOperand ? 2 : 1;
                    _countExecute.Set(context, countExecute);
                    context.ScheduleActivity(LeftValue, OnLeftActivityCompleted);
                    if (isSupportsSecondOperand)
                        context.ScheduleActivity(RightValue, OnRightActivityCompleted);
                }
            }
            catch (Exception exception)
            {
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
            if (_isLogicalOperator)
            {
                // Any non-bool result, null included, raises FormatException naming the actual
                // type and bool. This callback is outside Execute's try, so the exception is not
                // wrapped in ActivityException.
                if (!(result is bool))
                {
                    throw new FormatException(string.Format(Messages.TypeNotMatchError, result?.GetType(), typeof(bool).Name));
                }
                // CompareFirst returns a nullable bool. A value settles the result from the left
                // operand alone and RightValue is never scheduled; null means the right operand is
                // needed.
                var logicalResult = ((LogicalActivityOperator) _comparisonOperator).CompareFirst((bool) result);
                if (logicalResult.HasValue)
                {
                    Result.Set(context, logicalResult.Value);
                    return;
                }

                context.ScheduleActivity(RightValue, OnRightActivityCompleted);
            }
            else
            {
                // The raw result is stored here and is unwrapped later by GetRealValue in
                // OnAllActivityCompleted.
                _leftValue = result;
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
            if (_isLogicalOperator)
            {
                // The same bool check as for the left operand is applied to the right operand's
                // result.
                if (!(result is bool))
                {
                    throw new FormatException(string.Format(Messages.TypeNotMatchError, result?.GetType(), typeof(bool).Name));
                }
                // The result of CompareSecond becomes the activity result directly, with no
                // further combination.
                var logicalResult = ((LogicalActivityOperator) _comparisonOperator).CompareSecond((bool) result);
                Result.Set(context, logicalResult);
            }
            else
            {
                _rightValue = result;
                context.CheckAllActivityCompleted(_countExecute, OnAllActivityCompleted);
            }
        }

        /// <summary>
        /// Выполняется при завершении ветвей выполнения левого и правого операнда.
        /// </summary>
        /// <param name="context">Контекст выполнения активности.</param>
        private void OnAllActivityCompleted(NativeActivityContext context)
        {
            // Both operands pass through AccessorManager.GetRealValue before the comparison. For a
            // one-operand operator _rightValue is still the null set in Execute.
            _leftValue = AccessorManager.GetRealValue(_leftValue);
            _rightValue = AccessorManager.GetRealValue(_rightValue);
            
            // The operator is read from the argument again and resolved anew here, rather than
            // reusing the instance resolved in Execute.
            var operatorText = Operator.Get(context);
            _comparisonOperator = ActivityDataHelper.GetOperator(operatorText);

            var compareResult = _comparisonOperator.Compare(_leftValue, _rightValue);
            Result.Set(context, compareResult);
        }

        #endregion // Methods
    }

    #endregion // Activities
}
