/*
 * Filters a collection with a predicate activity, running it on one item at a time and keeping the
 * items for which it returns true. Execute stores an enumerator and an empty result list in
 * implementation variables, then calls ExecuteBody. ExecuteBody advances the enumerator and
 * schedules Body with the current item. InternalExecute receives each predicate result, records a
 * match and calls ExecuteBody again. With IsOne the first match becomes the result; otherwise the
 * list of matches becomes the result once the enumerator is exhausted.
 */
using System;
using System.Activities;
using System.Collections.Generic;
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
    /// Поиск в коллекции.
    /// </summary>
    /// <typeparam name="T">Тип значения.</typeparam>
    public sealed class FindInCollectionActivity<T> : NativeActivity<Object>
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.FindInCollectionText;

        #region Variables

        /// <summary>
        /// Перечислитель.
        /// </summary>
        private readonly Variable<IEnumerator<T>> _valuesEnumerator;

        /// <summary>
        /// Список результатов текущего выполнения.
        /// </summary>
        private readonly Variable<List<T>> _resultsVariable;

        #endregion // Variables

        #region Fields

        /// <summary>
        /// Обработчик для активности функции.
        /// </summary>
        private readonly CompletionCallback<Object> OnChildComplete;

        #endregion // Fields

        #region .ctor

        /// <summary>
        /// Создает экземпляр активности поиска в коллекции.
        /// </summary>
        public FindInCollectionActivity()
        {
            DisplayName = Name;
            _valuesEnumerator = new Variable<IEnumerator<T>>();
            _resultsVariable = new Variable<List<T>>();

            // IsOne defaults to false, so an unconfigured activity returns the list of all
            // matches.
            IsOne = new InArgument<Boolean>(false);

            // The single argument of Body, named item, receives each element in turn.
            Body = new ActivityFunc<T, Object>
            {
                DisplayName = Texts.FunctionText,
                Argument = new DelegateInArgument<T>("item")
            };

            // The callback delegate is built once here and reused for every scheduled run of Body.
            OnChildComplete = InternalExecute;
        }

        #endregion // .ctor

        /// <summary>
        /// Список элементов.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<IEnumerable<T>> Values { get; set; }

        /// <summary>
        /// Является ли первый найденный элемент результатом для установки в переменную результата.
        /// </summary>
        [DefaultValue(false)]
        public InArgument<Boolean> IsOne { get; set; }

        /// <summary>
        /// Действие для тела функции соответствия.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public ActivityFunc<T, Object> Body { get; set; }

        #region Methods

        /// <inheritdoc />
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyArgument(Values, Texts.ValuesText);

            metadata.AddImplementationVariable(_valuesEnumerator);
            metadata.AddImplementationVariable(_resultsVariable);

            metadata.AddDelegate(Body);

            // A blank argument name on Body is reported as a validation error against ValueText.
            if (String.IsNullOrWhiteSpace(Body.Argument.Name))
            {
                metadata.AddValidationArgumentError(Texts.ValueText);
            }

            metadata.VerifyFunction(Body.Handler);
            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                var isOne = IsOne.Get(context);
                var values = Values.Get(context);
                // A null Values ends the activity without running Body: with IsOne the result is
                // default(T), and otherwise Result is left unset.
                if (values == null)
                {
                    if (isOne)
                    {
                        Result.Set(context, default(T));
                    }
                    return;
                }

                // The enumerator is kept in a variable because iteration continues across separate
                // callbacks rather than inside one loop.
                var valueEnumerator = values.GetEnumerator();
                _valuesEnumerator.Set(context, valueEnumerator);

                _resultsVariable.Set(context, new List<T>());

                ExecuteBody(context, null, valueEnumerator);
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }

        /// <summary>
        /// Выполняется после выполнения тела функции соответствия.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="completedInstance">Завершающая активность.</param>
        /// <param name="result">Результат.</param>
        private void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance, Object result)
        {
            // The predicate must return a Boolean; null or any other type raises FormatException
            // naming the actual type.
            if (!(result is Boolean))
            {
                throw new FormatException(string.Format(Messages.TypeNotMatchError, result?.GetType(), typeof(Boolean).Name));
            }
            var value = (Boolean) result;
            var valueEnumerator = _valuesEnumerator.Get(context);
            if (value)
            {
                // Example: Values 3, 8, 5 with a predicate item > 4 returns 8 when IsOne is true,
                // and 5 is never evaluated; when IsOne is false, the list 8, 5 is the result.
                if (IsOne.Get(context))
                {
                    Result.Set(context, valueEnumerator.Current);
                    return;
                }

                _resultsVariable.Get(context).Add(valueEnumerator.Current);
            }
            ExecuteBody(context, completedInstance, valueEnumerator);
        }

        /// <summary>
        /// Выполняется для выполнения тела функции соответствия.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="completedInstance">Завершающая активность.</param>
        /// <param name="valueEnumerator">Перечислитель.</param>
        private void ExecuteBody(NativeActivityContext context, ActivityInstance completedInstance, IEnumerator<T> valueEnumerator)
        {
            // The MoveNext and Dispose of the enumerator are handed to CycleMoveNext; a false
            // result ends the search.
            var isMoveNext = context.CycleMoveNext(completedInstance, valueEnumerator.MoveNext,
                valueEnumerator.Dispose);
            if (!isMoveNext)
            {
                // In IsOne mode, reaching the end means no item matched, and Result is not set on
                // this path.
                if (!IsOne.Get(context))
                {
                    Result.Set(context, _resultsVariable.Get(context));
                }
                return;
            }

            // Each item is evaluated only after the previous predicate has completed, so the
            // matches keep the collection's order.
            context.ScheduleFunc(Body, valueEnumerator.Current, OnChildComplete);
        }

        #endregion // Methods
    }

    #endregion // Activities
}
