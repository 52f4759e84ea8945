/*
 * Resolves Windows accounts and their group memberships through
 * System.DirectoryServices.AccountManagement and SID translation, with every method static and no
 * state shared between calls. ImpersonateAccount is the main path. It splits a "domain\login" name
 * and gets a SID, either by translating the name (GetUserSecurityIdentifier) or from a fixed
 * service SID (GetServiceSecurityIdentifier). It translates that SID back to an NTAccount with
 * ImpersonateSID and, for plain users only, fills the group list with GetUserGroups. Most lookup
 * failures are caught and come back as null or as empty or partly filled collections rather than
 * exceptions.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Collections.ObjectModel;

namespace SelroLia.DOCs.Common
{
    public static class DirectoryServices
    {
        #region Методы
        
        #region GetUserGroups(string userName) - Получить список групп пользователя для домена или машины
        /// <summary>Получить список групп пользователя</summary>
        /// <param name="userName">Имя пользователя в формате "{домен}\{логин}"</param>
        /// <returns>Возвращает список оберток групп пользователя</returns>
        public static ObservableCollection<UsersGroup> GetUserGroups(string userName)
        {
            ObservableCollection<UsersGroup> groups = new ObservableCollection<UsersGroup>();

            // Part 0 becomes the domain and part 1 the login, and any further parts are dropped.
            // Example: "CORP\ivan" gives domain "CORP" and login "ivan", while "ivan" gives the
            // machine name and "ivan".
            string[] userParts = userName.Split(new char[] { '\\' });
            string domain = userParts.Length > 1 ? userParts[0] : Environment.MachineName;
            userName = userParts.Length > 1 ? userParts[1] : userName;
            // A case-insensitive match with the machine name selects a machine lookup;
            // anything else is looked up in the domain.
            var contextType = string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? ContextType.Machine : ContextType.Domain;
            try
            {
                // GetAuthorizationGroups returns the user's security groups, nested ones included.
                // If the user is not found, FindByIdentity returns null and the call throws. The
                // catch then keeps whatever was added so far and moves on to the second pass.
                var gps = UserPrincipal.FindByIdentity(new PrincipalContext(contextType), string.Format(@"{0}\{1}", domain, userName)).GetAuthorizationGroups();
                
                foreach (GroupPrincipal gp in gps)
                {
                    var g = new UsersGroup()
                    {
                        ContextType = gp.Context.ContextType,
                        ConnectedServer = gp.Context.ConnectedServer,
                        Description = gp.Description,
                        DisplayName = gp.DisplayName,
                        GroupScope = gp.GroupScope,
                        IsSecurityGroup = gp.IsSecurityGroup,
                        SamAccountName = gp.SamAccountName,
                        SID = gp.Sid,
                        UserPrincipalName = gp.UserPrincipalName,
                    };
                    
                    // No duplicate check is made here; duplicates are filtered only in the second
                    // pass.
                    groups.Add(g);
                }
            }
            catch
            {
                
            }

            try
            {

                // GetGroups returns direct memberships, which can add groups the first pass does
                // not return, such as non-security groups. It also still fills the list when the
                // first pass threw.
                var gps = UserPrincipal.FindByIdentity(new PrincipalContext(contextType), string.Format(@"{0}\{1}", domain, userName)).GetGroups();
                

                foreach (GroupPrincipal gp in gps)
                {
                    var g = new UsersGroup()
                    {
                        ContextType = gp.Context.ContextType,
                        ConnectedServer = gp.Context.ConnectedServer,
                        Description = gp.Description,
                        DisplayName = gp.DisplayName,
                        GroupScope = gp.GroupScope,
                        IsSecurityGroup = gp.IsSecurityGroup,
                        SamAccountName = gp.SamAccountName,
                        SID = gp.Sid,
                        UserPrincipalName = gp.UserPrincipalName,
                    };
                    // Contains uses UsersGroup.Equals, which compares by SID, so a group found in
                    // both passes appears once.
                    if (!groups.Contains(g))
                    {
                        groups.Add(g);
                    }
                }
            }
            catch
            {

            }

            // When both passes fail the result is an empty collection, not null.
            return groups;
        } 
        #endregion

        #region GetUserGroupSIDs(string userName, ContextType userType) - Получить SID-ы групп
        /// <summary>
        /// Looks up the bare login by SamAccountName in the given context and returns the SIDs of
        /// its direct groups. Unlike GetUserGroups, any failure returns null, including an unknown
        /// user, so callers must check for null.
        /// </summary>
        public static ObservableCollection<SecurityIdentifier> GetUserGroupSIDs(string userName, ContextType userType)
        {
            ObservableCollection<SecurityIdentifier> groups = new ObservableCollection<SecurityIdentifier>();
            try
            {
                using (var pc = new PrincipalContext(userType))
                {
                    foreach (Principal gp in UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, userName).GetGroups())
                    {
                        groups.Add(gp.Sid);
                    }
                }
                return groups;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region ImpersonateAccount(ServiceAccount accountType, string userName = null) - Получить объект UserAccount
        /// <summary>Получить обёртку системной учётной записи</summary>
        public static UserAccount ImpersonateAccount(ServiceAccount accountType, string userName = null)
        {
            // sid stays null when the name cannot be translated or accountType has no fixed SID.
            // ImpersonateSID then returns null through its catch, and so does this method.
            SecurityIdentifier sid;
            string domain = Environment.MachineName;
            if (accountType == ServiceAccount.User)
            {
                // For User accounts an empty or missing name fails at once, and the empty string
                // also raises ArgumentNullException.
                if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");
                string[] login = userName.Split(new char[] { '\\' });
                domain = login.Length > 1 ? login[0] : Environment.MachineName;
                userName = login.Length > 1 ? login[1] : userName;
                sid = GetUserSecurityIdentifier(domain, userName);
            }
            else
            {
                sid = GetServiceSecurityIdentifier(accountType);
            }

            // Translating the SID back to an account name checks that it resolves here; if it does
            // not, the caller gets null instead of a half-filled UserAccount.
            var ntAccount = ImpersonateSID(sid);

            if (ntAccount == null)
            {
                return null;
            }

            // UserName keeps the given login and falls back to the translated account name when
            // none was given. Service accounts keep the machine name as Domain, so the
            // case-insensitive comparison always makes them non-domain users.
            UserAccount ua = new UserAccount()
            {
                AccountType = accountType,
                SID = sid,
                Domain = domain,
                UserName = !string.IsNullOrEmpty(userName) ? userName : ntAccount != null ? ntAccount.Value : null,
                Account = ntAccount,
                IsDomainUser = Environment.MachineName.ToLowerInvariant() != domain.ToLowerInvariant(),
            };

            if (accountType == ServiceAccount.User)
            {
                // Groups are resolved only for User accounts, from the re-joined name; other types
                // get an empty collection, never null.
                ua.Groups = GetUserGroups(string.Format(@"{0}\{1}", domain, userName));
            }
            else
            {
                ua.Groups = new ObservableCollection<UsersGroup>();
            }
            return ua;
        } 
        #endregion

        #region ImpersonateSID(SecurityIdentifier sid) - Получить идентификатор пользователя в локальном контексте
        /// <summary>
        /// Returns null when sid is null or cannot be mapped to an account name.
        /// </summary>
        public static NTAccount ImpersonateSID(SecurityIdentifier sid)
        {
            try
            {
                return sid.Translate(typeof(NTAccount)) as NTAccount;
            }
            catch
            {
                return null;
            }
        } 
        #endregion

        #region GetUserSecurityIdentifier(string domain, string userName) - Получение идентификатора безопасности пользователя
        /// <summary>
        /// Returns null on any translation failure, such as an unknown account or an unreachable
        /// domain.
        /// </summary>
        public static SecurityIdentifier GetUserSecurityIdentifier(string domain, string userName)
        {
            try
            {
                return new NTAccount(domain, userName).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch
            {
                return null;
            }
        } 
        #endregion

        #region GetServiceSecurityIdentifier(ServiceAccount account) - Получение идентификатора службы на машине
        /// <summary>
        /// Only LocalService, LocalSystem and NetworkService map to a SID; any other value, User
        /// included, yields null.
        /// </summary>
        public static SecurityIdentifier GetServiceSecurityIdentifier(ServiceAccount account)
        {
            switch (account)
            {
                case ServiceAccount.LocalService: return new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
                case ServiceAccount.LocalSystem: return new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                case ServiceAccount.NetworkService: return new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            }
            return null;
        } 
        #endregion

        #endregion
    }
}
