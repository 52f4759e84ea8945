using System;
using System.ServiceProcess;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices
{
    /// <summary>
    /// Пользовательский аккаунт с состоящими в нем группами.
    /// </summary>
    [DebuggerDisplay("[{SID}] [{AccountType}] [{ContextType}] {Domain}@{UserName} '{Account}'")]
    public sealed class UserAccount
    {
        /// <summary>
        /// Групповой тип аккаунта.
        /// </summary>
        public ServiceAccount AccountType { get; set; }

        /// <summary>
        /// Тип домена указанного аккаунта.
        /// </summary>
        public ContextType ContextType
        {
            // Machine context for local accounts, Domain context otherwise, derived from
            // IsDomainUser.
            get
            {
                if (!IsDomainUser)
                {
                    return ContextType.Machine;
                }
                return ContextType.Domain;
            }
        }

        /// <summary>
        /// Идентификатор аккаунта безопасности.
        /// </summary>
        public SecurityIdentifier SID { get; set; }

        /// <summary>
        /// Имя домена.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Имя аккаунта.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Аккаунт.
        /// </summary>
        public NTAccount Account { get; set; }

        /// <summary>
        /// <strong>True</strong>, если аккаунт входит в домен.
        /// </summary>
        public bool IsDomainUser { get; set; }

        /// <summary>
        /// Группы, в которые вложен аккаунт.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<UsersGroup> Groups { get; set; }

        /// <summary>
        /// Equality is by SID; with no SID it falls back to reference equality. A non-UserAccount
        /// argument throws instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (SID == null)
            {
                return base.Equals(obj);
            }

            if (!(obj is UserAccount account))
            {
                throw new ArgumentException(nameof(obj));
            }

            return this.SID.Equals(account.SID);
        }

        /// <summary>
        /// Hash follows the same SID rule as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            if (SID == null)
            {
                return base.GetHashCode();
            }
            return SID.GetHashCode();
        }
    }
}
