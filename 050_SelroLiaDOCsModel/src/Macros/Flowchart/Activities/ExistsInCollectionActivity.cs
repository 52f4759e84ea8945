/*
 * Returns a boxed bool telling whether the collection bound to Values contains the value bound to
 * Item. The check is done with ICollection<T>.Contains, so equality follows the collection's own
 * rules. A null collection raises ArgumentNullException, and that failure, like any other here, is
 * rethrown as ActivityException.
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
    /// Проверка наличия значения в коллекции.
    /// </summary>
    /// <typeparam name="T">Тип значения.</typeparam>
    public sealed class ExistsInCollectionActivity<T> : CodeActivity<Object>
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.ExistsInCollectionText;

        /// <summary>
        /// Создает экземпляр активности проверки наличия значения в коллекции.
        /// </summary>
        public ExistsInCollectionActivity()
        {
            DisplayName = Name;
        }

        /// <summary>
        /// Значения.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<ICollection<T>> Values { get; set; }

        /// <summary>
        /// Искомое значение.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<T> Item { get; set; }

        /// <inheritdoc />
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // Both the collection and the searched item are checked when metadata is cached, each
            // under its own caption.
            metadata.VerifyArgument(Values, Texts.ValuesText);
            metadata.VerifyArgument(Item, Texts.ElementText);
            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                var values = Values.Get(context);
                // Unlike the counting activity, a null collection here is an error rather than an
                // empty result.
                if (values == null)
                    throw new ArgumentNullException(nameof(Values));

                // The item is passed to Contains as it is, so a null or default value is searched
                // for like any other value.
                var value = Item.Get(context);

                return values.Contains(value);
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }
    }

    #endregion // Activities
}
