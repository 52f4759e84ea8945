/*
 * Wraps a non-null value together with the text a combo box shows for it, taken from an optional
 * getter or else from ToString.
 */
using System;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
    public class ComboBoxItem<T>
    {
        #region ctor
        public ComboBoxItem(T value, Func<T, String> displayTextGetter = null)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            Value = value;
            // If the getter is missing or returns null, ToString is used.
            DisplayText = displayTextGetter?.Invoke(value) ?? value.ToString();
        }
        #endregion
        #region properties
        public string DisplayText { get; }
        public T Value { get; }
        #endregion
    }
}
