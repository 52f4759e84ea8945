using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceProcess;

namespace SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices
{
    /// <summary>
    /// Класс, повзоляющий проверять доступ указанного аккаунта на файловую систему.
    /// </summary>
    public static class FileSystemAccessRights
    {
        /// <summary>
        /// Проверяет, есть ли актуальные права на запись в директорию <paramref name="directory"/> для указанного системного аккаунта <paramref name="account"/>.
        /// Проверяются правила доступа для аккаунта, а также для групп "Все" и "Прошедшие проверку".
        /// </summary>
        public static bool HasWriteAccess(string directory, ServiceAccount account)
        {
            // Write access is granted only when at least one matching rule allows writing and none
            // denies it; any error while reading the ACL counts as no access.
            var sid = DirectoryServices.GetServiceSecurityIdentifier(account);
            var di = new DirectoryInfo(directory);
            bool denies = false, allows = false;

            try
            {
                // Rules are read with identities as SIDs so they can be compared with the account
                // SID and the well-known SID strings below.
                var rules = new List<FileSystemAccessRule>(di.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>());

                // Circle 1. If process owner is denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Equals(sid) && !r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 2. If process owner is inherited denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Equals(sid) && r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 3. Explicit rules of the process owner, compared by reference operator.
                foreach (var rule in rules.Where(r => sid == r.IdentityReference && !r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 4. Inherited rules of the process owner, compared by reference operator.
                foreach (var rule in rules.Where(r => sid == r.IdentityReference && r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 5. If everyone is denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Value == "S-1-1-0"))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 6. If authenticated users are denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Value == "S-1-5-11"))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }
            }
            catch
            {
                return false;
            }

            // A deny from any checked identity wins over every allow, whatever the pass order.
            return !denies && allows;
        }

        /// <summary>
        /// Проверяет, есть ли актуальные права на запись в директорию <paramref name="directory"/> для указанного аккаунта пользователя <paramref name="account"/>.
        /// Проверяются правила доусе как для пользователя, так и для групп, в которые входит пользователь.
        /// </summary>
        public static bool HasWriteAccess(string directory, UserAccount account)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            // Non-user accounts delegate to the service-account check, which ignores Groups.
            if (account.AccountType != ServiceAccount.User)
            {
                return HasWriteAccess(directory, account.AccountType);
            }

            var di = new DirectoryInfo(directory);
            bool denies = false, allows = false;

            try
            {
                var rules = new List<FileSystemAccessRule>(di.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>());
                // All groups of the account are kept, including built-in and well-known
                // group SIDs, and are matched in the group passes below.
                var groupSIDs = account.Groups != null ? account.Groups.Select(g => g.SID).ToList() : new List<SecurityIdentifier>();

                // Circle 1. If process owner is denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Equals(account.SID) && !r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 2. If process owner is inherited denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Equals(account.SID) && r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 3. If processes owner group is denied to write in folder, it is denied.
                foreach (var rule in rules.Where(r => groupSIDs.Contains(r.IdentityReference) && !r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 4. If processes owner group is inherited denied to write in folder, it is denied.
                foreach (var rule in rules.Where(r => groupSIDs.Contains(r.IdentityReference) && r.IsInherited))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 5. If everyone is denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Value == "S-1-1-0"))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }

                // Circle 6. If authenticated users are denied to write in folder, he is denied.
                foreach (var rule in rules.Where(r => r.IdentityReference.Value == "S-1-5-11"))
                {
                    denies |= DeniesWriteAccess(rule);
                    allows |= AllowsWriteAccess(rule);
                }
            }
            catch
            {
                return false;
            }

            return !denies && allows;
        }

        /// <summary>
        /// <strong>True</strong>, если <paramref name="rule"/> разрешает запись в папку.
        /// </summary>
        private static bool AllowsWriteAccess(FileSystemAccessRule rule)
        {
            // A rule counts when it carries full Write or either of the WriteData and AppendData
            // bits alone.
            if (rule.AccessControlType == AccessControlType.Allow)
            {
                if (rule.FileSystemRights.HasFlag(FileSystemRights.Write) ||
                    rule.FileSystemRights.HasFlag(FileSystemRights.WriteData) ||
                    rule.FileSystemRights.HasFlag(FileSystemRights.AppendData) ||
                    rule.FileSystemRights.HasFlag(FileSystemRights.WriteData))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// <strong>True</strong>, если <paramref name="rule"/> запрещает запись в папку.
        /// </summary>
        private static bool DeniesWriteAccess(FileSystemAccessRule rule)
        {
            if (rule.AccessControlType == AccessControlType.Deny)
            {
                if (rule.FileSystemRights.HasFlag(FileSystemRights.Write) ||
                    rule.FileSystemRights.HasFlag(FileSystemRights.WriteData) ||
                    rule.FileSystemRights.HasFlag(FileSystemRights.AppendData) ||
                    rule.FileSystemRights.HasFlag(FileSystemRights.WriteData))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
