/*
 * Returns the Count of the collection bound to Values as a boxed Int32. A null collection gives 0
 * instead of failing. Any exception raised while reading the argument is rethrown wrapped in
 * ActivityException, which names this activity.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    #region Activities

    /// <summary>
    /// Количество элементов в коллекции.
    /// </summary>
    /// <typeparam name="T">Тип значения.</typeparam>
    public sealed class CountOfItemsInCollectionActivity<T> : CodeActivity<Object>
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.CountOfItemsInCollectionText;

        /// <summary>
        /// Создает экземпляр активности подсчета элементов в коллекции.
        /// </summary>
        public CountOfItemsInCollectionActivity()
        {
            DisplayName = Name;
        }

        /// <summary>
        /// Значения.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<ICollection<T>> Values { get; set; }

        /// <inheritdoc />
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // Values is checked when metadata is cached, using the Values caption for any
            // validation message.
            metadata.VerifyArgument(Values, Texts.ValuesText);
            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                var values = Values.Get(context);
                // For example, a list of three items gives 3 and an unbound or null collection
                // gives 0, so the activity never reports a missing collection as an error.
                var count = values?.Count ?? 0;
                return count;
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }
    }

    #endregion // Activities
}
