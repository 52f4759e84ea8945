using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Microsoft.Win32;

using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Enums;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// The account a service runs under: a built-in account, or a user with name and password.
    /// Kept in the "ServiceAuthorization" node of each service's settings.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ServiceAuthorizationSettings
    {
        private const string _accountTypeKey = "AccountType";
        private const string _userNameKey = "UserName";
        private const string _passwordKey = "Password";

        public ServiceAuthorizationSettings()
        {
            AccountType = ServiceAccount.LocalSystem;
            UserName = string.Empty;
            Password = null;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("accountType")]
        public virtual ServiceAccount AccountType { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("userName")]
        public virtual string UserName { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute("password")]
        public virtual string Password { get; set; }

        /// <summary>
        /// A null node (no saved settings) leaves the values as they are.
        /// </summary>
        public void Load(IConfiguration key)
        {
            if (key == null)
                return;

            AccountType = key.GetValue(_accountTypeKey, AccountType);
            UserName = key.GetValue(_userNameKey, string.Empty);
            Password = NullIfEmpty(key.GetValue(_passwordKey, string.Empty));
        }

        public void Save(IConfiguration key)
        {
            key.SetValue(_accountTypeKey, AccountType);
            key.SetValue(_userNameKey, UserName ?? string.Empty);
            key.SetValue(_passwordKey, Password ?? string.Empty);
        }

        /// <summary>
        /// A null key (no saved settings) leaves the values as they are.
        /// </summary>
        public void Load(RegistryKey key)
        {
            if (key == null)
                return;

            using (var configuration = RegistryConfiguration.Wrap(key))
                Load(configuration);
        }

        public void Save(RegistryKey key)
        {
            using (var configuration = RegistryConfiguration.Wrap(key))
                Save(configuration);
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
