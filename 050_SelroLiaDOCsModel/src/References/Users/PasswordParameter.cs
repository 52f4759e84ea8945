/*
 * Password parameter holding an MD5HashString. Readers only ever see a masked "*****", or an empty
 * string for an empty value. A stored hash is taken from the server only while the owning object's
 * Id is 0; for an object that already has an Id the server value is replaced by an empty-string
 * hash.
 */
using System;
using System.ComponentModel.Design.Serialization;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Users
{
	#region Пароль.

    /// <summary>
    /// Параметр "Пароль".
    /// </summary>
    public class PasswordParameter : Parameter<MD5HashString>
    {
        #region Конструкторы.
        /// <summary>
        /// Конструктор параметра "Пароль".
        /// </summary>
        /// <param name="owner">Хранилище параметров.</param>
        /// <param name="info">Информация о метапараметре, экземпляром которого является данный параметр.</param>
        internal PasswordParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
            // The parameter never reports a null state; emptiness is tracked by IsEmpty instead.
            _isNull = false;
        }
        #endregion

        #region Методы, предназначенные для переопределения.
        public override string GetString()
        {
            return IsEmpty ? string.Empty : "*****";
        }
        #endregion

        #region Защищенные методы и свойства.

        private bool UserAdded
        {
            // True when the base object of the owning reference object has Id 0.
            get { return ((ReferenceObjectParameters)Owner).Object._baseObject.Id == 0; }
        }

        /// <summary>
        /// The exposed value is the masked string, never the hash itself.
        /// </summary>
        protected override object GetValue()
        {
            return GetString();
        }
        protected override object GetServerValue()
        {
            return _value.ToString();
        }
        
        #endregion

        #region Открытые методы и свойства.

        public override bool IsReadOnly
        {
            // Read-only only when the Id is 0 and the base rule also says read-only; for any other
            // object the password stays writable.
            get { return UserAdded && base.IsReadOnly; }
        }

        protected override void SetServerValue(object value)
        {
            // For an object that has an Id, the incoming server value is discarded and an
            // empty-string hash is stored.
            if (!UserAdded)
            {
                _value = new MD5HashString(string.Empty, false);
                return;
            }

            // A non-string server value is treated as empty, which maps to EmptyValue.
            if (!(value is string))
            {
                value = string.Empty;
            }

            var stringValue = value.ToString();
            _value = string.IsNullOrEmpty(stringValue) ?
                    EmptyValue :
                    new MD5HashString(stringValue, false);
        }
        protected override MD5HashString ConvertNewValue(object value)
        {
            // Null becomes an empty string. Any value that is not already an MD5HashString is
            // wrapped with the single-argument constructor before the base conversion.
            if (value == null)
            {
                value = string.Empty;
            }

            return base.ConvertNewValue(value is MD5HashString ? value : new MD5HashString(value.ToString()));
        }
        protected override MD5HashString GetEmptyTValue()
        {
            return new MD5HashString(MD5HashString.EmptyStringHash, false);
        }

        /// <summary>
        /// IsEmpty compares the current value with EmptyValue, the empty-string hash built by
        /// GetEmptyTValue.
        /// </summary>
        public override bool IsEmpty => _value == EmptyValue;
        public override TypeCode GetTypeCode() => TypeCode.String;

        #endregion
    }
    #endregion
}
