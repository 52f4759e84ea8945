using System;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.ServiceProcess;
using System.Security.Principal;
using System.Collections.ObjectModel;

namespace SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices
{
    /// <summary>
    /// Класс, предоставляющий функционал для работы в доменном сегменте.
    /// </summary>
    public static class DirectoryServices
    {
        /// <summary>
        /// Получение списка групп доменных пользователей.
        /// </summary>
        public static ObservableCollection<UsersGroup> GetUserGroups(string userName)
        {
            // Filled by two passes over the same user, each with its own try, so a failing pass
            // still leaves the other pass's results.
            ObservableCollection<UsersGroup> Result = new ObservableCollection<UsersGroup>();

            // Starts as the machine name so an unqualified name is looked up locally. A null
            // userName throws in GetDomainAndUserName, outside either try block.
            var domenName = Environment.MachineName;
            GetDomainAndUserName(ref domenName, ref userName);
            // The comparison is case-insensitive, so a domain part equal to the machine name in any
            // case is treated as the local machine.
            var type = string.Equals(domenName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? ContextType.Machine : ContextType.Domain;

            try
            {
                // No store name is passed, so the context binds to the default machine or domain
                // for its type, and domenName appears only in the identity string. If
                // FindByIdentity finds nobody it returns null, the next call throws, and the empty
                // catch leaves this pass with nothing.
                using (PrincipalContext ctx = new PrincipalContext(type))
                using (var userPrincipal = UserPrincipal.FindByIdentity(ctx, $@"{domenName}\{userName}"))
                using (var userGroups = userPrincipal.GetAuthorizationGroups())
                {
                    foreach (GroupPrincipal group in userGroups)
                    {
                        var userGroup = new UsersGroup()
                        {
                            ContextType       = group.Context.ContextType,
                            ConnectedServer   = group.Context.ConnectedServer,
                            Description       = group.Description,
                            DisplayName       = group.DisplayName,
                            GroupScope        = group.GroupScope,
                            IsSecurityGroup   = group.IsSecurityGroup,
                            SamAccountName    = group.SamAccountName,
                            SID               = group.Sid,
                            UserPrincipalName = group.UserPrincipalName
                        };

                        Result.Add(userGroup);
                    }
                }
            }
            catch { }

            try
            {
                // GetGroups reads direct memberships, which can include groups the
                // authorization-group pass above did not return.
                using (PrincipalContext ctx = new PrincipalContext(type))
                using (var userPrincipal = UserPrincipal.FindByIdentity(ctx, $@"{domenName}\{userName}"))
                using (var userGroups = userPrincipal.GetGroups())
                {
                    foreach (GroupPrincipal group in userGroups)
                    {
                        var userGroup = new UsersGroup()
                        {
                            ContextType       = group.Context.ContextType,
                            ConnectedServer   = group.Context.ConnectedServer,
                            Description       = group.Description,
                            DisplayName       = group.DisplayName,
                            GroupScope        = group.GroupScope,
                            IsSecurityGroup   = group.IsSecurityGroup,
                            SamAccountName    = group.SamAccountName,
                            SID               = group.Sid,
                            UserPrincipalName = group.UserPrincipalName
                        };

                        // Contains decides what counts as already present, so the equality of
                        // UsersGroup controls duplicate filtering.
                        if (!Result.Contains(userGroup))
                        {
                            Result.Add(userGroup);
                        }
                    }
                }
            }
            catch { }

            return Result;
        }

        /// <summary>
        /// Получение списка идентификаторов безопасности групп, в которые входят доменный пользователь.
        /// </summary>
        public static ObservableCollection<SecurityIdentifier> GetUserGroupSIDs(string userName, ContextType userType)
        {
            ObservableCollection<SecurityIdentifier> Result = new ObservableCollection<SecurityIdentifier>();

            try
            {
                // Unlike GetUserGroups, userName is matched as a bare SamAccountName in the
                // caller's chosen context, with no DOMAIN\ or @ splitting, and only direct groups
                // are read.
                using (PrincipalContext ctx = new PrincipalContext(userType))
                using (var userPrincipal = UserPrincipal.FindByIdentity(ctx, IdentityType.SamAccountName, userName))
                using (var userGroups = userPrincipal.GetGroups())
                {
                    foreach (var group in userGroups)
                    {
                        Result.Add(group.Sid);
                    }
                }

                return Result;
            }
            catch
            {
                // Any failure, including a user that is not found, yields null rather than an
                // empty collection, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        /// Предоставление информации о токене безопасности указанного аккаунта.
        /// </summary>
        /// <param name="accountType"> Группа аккаунтов. </param>
        /// <param name="userName"> Имя аккаунта. Игнорируется, если указан <paramref name="accountType"/> != <see cref="ServiceAccount.User"/>. </param>
        /// <param name="password"> пароль аккаунта. Игнорируется, если указан <paramref name="accountType"/> != <see cref="ServiceAccount.User"/>. </param>
        /// <param name="withGroups"> <strong>True</strong> - чтобы получить информацию про группы безопасности, в которых состоит аккаунт, иначе - <strong>False</strong>. </param>
        public static UserAccount ImpersonateAccount(ServiceAccount accountType, string userName = null, string password = null, bool withGroups = true)
        {
            SecurityIdentifier account;
            // Changes only for a qualified user name; service accounts keep the machine name,
            // which later makes IsDomainUser false.
            var domain = Environment.MachineName;

            if (accountType == ServiceAccount.User)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    throw new ArgumentNullException(nameof(userName));
                }

                GetDomainAndUserName(ref domain, ref userName);
                // The SID is resolved before the password check. An unknown name gives a null SID
                // here, which ImpersonateSID below turns into a null result.
                account = GetUserSecurityIdentifier(domain, userName);

                // Wrong credentials return null, while errors from binding the context inside
                // ValidateUserAccount are not caught and reach the caller.
                if (!ValidateUserAccount(domain, userName, password))
                    return null;
            }
            else
            {
                // Gives null for ServiceAccount values without a well-known SID, which then also
                // ends in a null result at the translation step.
                account = GetServiceSecurityIdentifier(accountType);
            }

            // Translating the SID back to an NTAccount confirms that it maps to an account; a null
            // SID or a failed translation gives null.
            var ntaccount = ImpersonateSID(account);
            if (ntaccount == null)
            {
                return null;
            }

            // For service accounts userName is still null, so UserName takes the translated
            // account name instead.
            var impersonatedAccount = new UserAccount()
            {
                AccountType   = accountType,
                SID           = account,
                Domain        = domain,
                UserName      = !string.IsNullOrEmpty(userName) ? userName : ntaccount?.Value,
                Account       = ntaccount,
                IsDomainUser = !string.Equals(Environment.MachineName, domain, StringComparison.OrdinalIgnoreCase),
            };

            if (withGroups)
            {
                impersonatedAccount.Groups = accountType == ServiceAccount.User ? GetUserGroups($@"{domain}\{userName}") : new ObservableCollection<UsersGroup>();
            }

            return impersonatedAccount;
        }

        /// <summary>
        /// Получение информации про аккаунт по <paramref name="sid"/>.
        /// </summary>
        /// <param name="sid"> Идентификатор безопасности аккаунта. </param>
        public static NTAccount ImpersonateSID(SecurityIdentifier sid)
        {
            try
            {
                // Translate throws for a SID that cannot be mapped, and a null sid throws on the
                // call itself; both cases end in null.
                return sid.Translate(typeof(NTAccount)) as NTAccount;
            }
            catch { return null; }
        }

        /// <summary>
        /// Получение идентификатора безопасности пользователя.
        /// </summary>
        /// <param name="domain"> Домен, в котором хранится аккаунт. </param>
        /// <param name="userName"> Имя аккаунта. </param>
        public static SecurityIdentifier GetUserSecurityIdentifier(string domain, string userName)
        {
            try
            {
                // An unknown account or domain makes Translate throw, which becomes null here.
                return new NTAccount(domain, userName).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch { return null; }
        }

        /// <summary>
        /// Получение идентификатора безопасности указанной системной группы.
        /// </summary>
        public static SecurityIdentifier GetServiceSecurityIdentifier(ServiceAccount account)
        {
            // These well-known SID types need no domain SID, hence the null argument;
            // ServiceAccount.User and any other value fall through to null.
            switch (account)
            {
                case ServiceAccount.LocalService : return new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
                case ServiceAccount.LocalSystem  : return new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                case ServiceAccount.NetworkService  : return new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            }

            return null;
        }

        /// <summary>
        /// Выделение имен аккаунта и домена, если это не локальный аккаунт.
        /// </summary>
        private static void GetDomainAndUserName(ref string domain, ref string userName)
        {
            if (userName.Contains(@"\"))
            {
                var splits = userName.Split(new char[] { '\\' });

                domain =   splits.Length > 1 ? splits[0] : Environment.MachineName;
                userName = splits.Length > 1 ? splits[1] : userName;
            }
            else if(userName.Contains("@"))
            {
                var splits = userName.Split(new char[] { '@' });

                domain =   splits.Length > 1 ? splits[1] : Environment.MachineName;
                userName = splits.Length > 1 ? splits[0] : userName;
            }
        }

        private static bool ValidateUserAccount(string domain, string user, string password)
        {
            // Binds a machine context when the domain is the local machine name, otherwise a domain context.
            var type = string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? ContextType.Machine : ContextType.Domain;
            // The domain string names the store to bind to, unlike the unnamed contexts in
            // GetUserGroups; ValidateCredentials returns false for rejected credentials.
            using (var context = new PrincipalContext(type, domain))
            {
                return context.ValidateCredentials(user, password);
            }
        }
    }
}
