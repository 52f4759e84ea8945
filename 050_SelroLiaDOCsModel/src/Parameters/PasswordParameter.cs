/*
 * Stores a password parameter as hashes. The incoming text may carry a previous password before a
 * fixed separator, and both parts are hashed through Encryptor. Only the password hash of the new
 * value reaches the base string parameter.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
    public class PasswordParameter : StringParameter
    {
        internal string _oldSourceValue = string.Empty;
        internal string _sourceValue = string.Empty;

        public PasswordParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

        internal string OldSourceValue
        {
            get => _oldSourceValue;
            set => _oldSourceValue = Encryptor.GetPrimaryHash(value);
        }

        internal string SourceValue
        {
            get => _sourceValue;
            set => _sourceValue = Encryptor.GetPrimaryHash(value);
        }

        protected override void SetValue(object value)
        {
            const string separator = "<<<###:###>>>";

            string val = ValuesHelper.GetStringValue(value, string.Empty);
            int index = val.IndexOf(separator);
            if (index >= 0)
            {
                // The old value is recorded only once, so later assignments keep the first one;
                // text with nothing before the separator leaves it empty.
                if (string.IsNullOrEmpty(_oldSourceValue))
                    _oldSourceValue = index > 0 ? Encryptor.GetPasswordHash(val.Substring(0, index), 3) : string.Empty;

                val = val.Substring(index + separator.Length);
            }
            else if (string.IsNullOrEmpty(_oldSourceValue))
            {
                // Without a separator, the primary hash of the current value becomes the old
                // value, again only if none is recorded yet.
                _oldSourceValue = _sourceValue;
            }

            SourceValue = val;

            // SourceValue already holds a primary hash here, so the stored value is a second hash
            // of it.
            string hashValue = Encryptor.GetPasswordHash(SourceValue, 13);

            base.SetValue(hashValue);
        }
    }
}
