/*
 * Holds value wrappers for accounts and groups and checks whether an account may write into a
 * directory by reading that directory's ACL. Both HasWriteAccess overloads load the access rules
 * with SIDs as identities and pick the rules that match the account and two fixed SID strings; the
 * UserAccount overload also matches the account's groups. Every match is OR-ed into separate allow
 * and deny flags through AllowsWriteAccess and DeniesWriteAccess. The answer is true only when
 * some rule allows writing and none denies it, so rule order and explicit versus inherited status
 * never change it. A UserAccount built by DirectoryServices.ImpersonateAccount supplies the SID
 * and groups, and any error reading the ACL yields false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;

namespace SelroLia.DOCs.Common
{
    /// <summary>Класс обёртки для хранения сведений о группах пользователя</summary>
    [DebuggerDisplay("[{SID}] [{ContextType}] {ConnectedServer}@{SamAccountName} '{UserPrincipalName}' '{Description}'")]
    public sealed class UsersGroup
    {
        /// <summary>Уникальный идентификатор пользователя в системе SID</summary>
        public SecurityIdentifier SID { get; set; }
        /// <summary>Контекст группы</summary>
        public ContextType ContextType { get; set; }
        /// <summary>Группа принадлежит локальной машине</summary>
        public bool IsLocal
        {
            // This is an exact, case-sensitive comparison with the machine name, and a null
            // ConnectedServer gives false.
            get
            {
                return ConnectedServer == Environment.MachineName;
            }
        }
        /// <summary>Полное имя контекста группы</summary>
        public string UserPrincipalName { get; set; }
        /// <summary>Логин группы</summary>
        public string SamAccountName { get; set; }
        /// <summary>Домен - владелец группы</summary>
        public string ConnectedServer { get; set; }
        /// <summary>Полное имя группы</summary>
        public string DisplayName { get; set; }
        /// <summary>Описание информации о группе</summary>
        public string Description { get; set; }
        /// <summary>Группа представляет правила безопасности</summary>
        public bool? IsSecurityGroup { get; set; }
        /// <summary>Тип группы (локальная, глобальная)</summary>
        public GroupScope? GroupScope { get; set; }

        /// <summary>
        /// Equality is by SID, which lets GetUserGroups drop a group found twice; an instance
        /// without a SID falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (SID == null)
            {
                return base.Equals(obj);
            }
            var other = obj as UsersGroup;
            return other != null && SID.Equals(other.SID);
        }

        /// <summary>
        /// The hash follows Equals: the SID hash when set, otherwise the object identity hash, so
        /// hashed collections stay consistent.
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
    /// <summary>Класс обёртки для хранения сведений об учетной записи пользователя</summary>
    [DebuggerDisplay("[{SID}] [{AccountType}] [{ContextType}] {Domain}@{UserName} '{Account}'")]
    public sealed class UserAccount
    {
        /// <summary>Тип учётной записи</summary>
        public ServiceAccount AccountType { get; set; }
        /// <summary>Контекст учётной записи.</summary>
        public ContextType ContextType
        {
            // The value is derived from IsDomainUser and never stored: Domain when it is true,
            // Machine otherwise.
            get
            {
                if (IsDomainUser)
                {
                    return System.DirectoryServices.AccountManagement.ContextType.Domain;
                }
                else
                {
                    return System.DirectoryServices.AccountManagement.ContextType.Machine;
                }
            }
        }
        /// <summary>Уникальный идентификатор пользователя в системе SID </summary>
        public SecurityIdentifier SID { get; set; }
        /// <summary>Домен пользователя</summary>
        public string Domain { get; set; }
        /// <summary>Логин пользователя</summary>
        public string UserName { get; set; }
        /// <summary>Обертка полной учетной записи пользователя</summary>
        public NTAccount Account { get; set; }
        /// <summary>Учетная запись принадлежит домену</summary>
        public bool IsDomainUser { get; set; }
        /// <summary>Коллекция групп пользователя</summary>
        public ObservableCollection<UsersGroup> Groups { get; set; }

        /// <summary>
        /// Equality works as in UsersGroup: by SID when set, by reference otherwise.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (SID == null)
            {
                return base.Equals(obj);
            }
            var other = obj as UserAccount;
            return other != null && SID.Equals(other.SID);
        }

        public override int GetHashCode()
        {
            if (SID == null)
            {
                return base.GetHashCode();
            }
            return SID.GetHashCode();
        }
    }

    public static class FileSystemAccessRights
    {
        #region HasWriteAccess(string directory, ServiceAccount account) - Есть ли права записи в каталог для указанной учётной записи службы
        /// <summary>Есть ли права записи в каталог для указанной учётной записи службы</summary>
        /// <param name="directory">Проверяемый каталог файловой системы</param>
        /// <param name="account">Системная учётная запись</param>
        /// <returns>true - есть права записи, false - нет прав записи</returns>
        public static bool HasWriteAccess(string directory, ServiceAccount account)
        {
            // sid is null for ServiceAccount.User or any value without a fixed SID. In that case
            // no account rule matches, and only the rules for the two fixed SID strings count.
            SecurityIdentifier sid = DirectoryServices.GetServiceSecurityIdentifier(account);
            DirectoryInfo di = new DirectoryInfo(directory);
            bool denyWrite = false;
            bool allowWrite = false;
            try
            {
                // GetAccessControl throws for a missing directory or when its security cannot be
                // read. The catch returns false, so callers cannot tell "cannot read ACL" from
                // "cannot write".
                var acl = di.GetAccessControl();

                // Requesting SecurityIdentifier as the target type makes every identity a SID.
                // Value is then the "S-1-..." string form, and Equals against sid works. The two
                // true arguments include both explicit and inherited rules.
                var accessRules = new List<FileSystemAccessRule>(acl.GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>());
                // Explicit rules are read before inherited ones, but because the flags are only
                // OR-ed, the order does not affect the result.
                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Equals(sid) && !r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Equals(sid) && r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => (IdentityReference)sid == r.IdentityReference && !r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => (IdentityReference)sid == r.IdentityReference && r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                // These rules count for every account, whatever its SID, and are matched on the
                // string form produced above.
                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Value == "S-1-1-0"))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Value == "S-1-5-11"))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }
            }
            catch
            {
                return false;                
            }

            // Any deny wins; otherwise at least one allow is needed. Example: one rule allowing
            // Write and another denying AppendData gives false, and no matching rules at all also
            // gives false.
            return !denyWrite && allowWrite;
        } 
        #endregion

        #region HasWriteAccess(string directory, UserAccount account) - Есть ли права записи в каталог для указанной учётной записи пользователя
        /// <summary>Есть ли права записи в каталог для указанной учётной записи пользователя</summary>
        /// <param name="directory">Проверяемый каталог файловой системы</param>
        /// <param name="account">Учётная запись</param>
        /// <returns>true - есть права записи, false - нет прав записи</returns>
        public static bool HasWriteAccess(string directory, UserAccount account)
        {
            // A null account throws. Non-user account types go to the ServiceAccount overload, and
            // their SID and Groups are ignored.
            if (account == null) throw new ArgumentNullException("account");
            if (account.AccountType != ServiceAccount.User)
            {
                return HasWriteAccess(directory, account.AccountType);
            }
            DirectoryInfo di = new DirectoryInfo(directory);
            bool denyWrite = false;
            bool allowWrite = false;
            try
            {
                var acl = di.GetAccessControl();

                var accessRules = new List<FileSystemAccessRule>(acl.GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>());

                // Membership comes from account.Groups as collected earlier and is not looked up
                // again. All groups are matched individually, built-in and well-known ones included.
                var groupSIDs = account.Groups != null ? account.Groups.Select(g => g.SID).ToList() : new List<SecurityIdentifier>();

                // The user's own explicit and inherited rules are read first, then the rules of
                // its groups.
                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Equals(account.SID) && !r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Equals(account.SID) && r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                // A rule matches when its SID equals any collected group SID. With no Groups the
                // list is empty and no group rule applies.
                foreach (var accessRule in accessRules.Where(r => groupSIDs.Contains(r.IdentityReference) && !r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => groupSIDs.Contains(r.IdentityReference) && r.IsInherited))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                // The same two fixed SID strings as in the ServiceAccount overload apply here.
                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Value == "S-1-1-0"))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

                foreach (var accessRule in accessRules.Where(r => r.IdentityReference.Value == "S-1-5-11"))
                {
                    denyWrite |= DeniesWriteAccess(accessRule);
                    allowWrite |= AllowsWriteAccess(accessRule);
                }

            }
            catch
            {
                return false;
            }

            // The decision is the same as in the other overload: no deny and at least one allow.
            return !denyWrite && allowWrite;
        } 
        #endregion

        #region AllowsWriteAccess(FileSystemAccessRule rule)
        /// <summary>
        /// An Allow rule counts only if it applies to the directory itself, meaning not
        /// InheritOnly, which marks rules for child objects alone. It must also contain Write,
        /// WriteData or AppendData. HasFlag needs every bit of its argument, so the combined Write
        /// flag matches only when all its bits are present. WriteData or AppendData alone is
        /// enough. Example: a rule granting only AppendData returns true, while an InheritOnly rule
        /// granting FullControl returns false.
        /// </summary>
        private static bool AllowsWriteAccess(FileSystemAccessRule rule)
        {
            if (rule.AccessControlType == AccessControlType.Allow && !rule.PropagationFlags.HasFlag(PropagationFlags.InheritOnly))
            {
                if ((rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.Write))
                    ||
                    (rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.WriteData))
                    ||
                    (rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.AppendData))
                    ||
                    (rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.WriteData))
                    )
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// This mirrors AllowsWriteAccess for Deny rules, so denying only AppendData on the
        /// directory itself already sets the deny flag and makes the result false.
        /// </summary>
        private static bool DeniesWriteAccess(FileSystemAccessRule rule)
        {
            if (rule.AccessControlType == AccessControlType.Deny && !rule.PropagationFlags.HasFlag(PropagationFlags.InheritOnly))
            {
                if ((rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.Write))
                    ||
                    (rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.WriteData))
                    ||
                    (rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.AppendData))
                    ||
                    (rule.FileSystemRights.HasFlag(System.Security.AccessControl.FileSystemRights.WriteData))
                    )
                {
                    return true;
                }
            }
            return false;
        }
    }
}
