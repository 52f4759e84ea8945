using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices
{
    /// <summary>
    /// Группа безопасности Active Directory.
    /// </summary>
    [DebuggerDisplay("[{SID}] [{ContextType}] {ConnectedServer}@{SamAccountName} '{UserPrincipalName}' '{Description}'")]
    public sealed class UsersGroup
    {
        /// <summary>
        /// Идентификатор безопасности.
        /// </summary>
        public SecurityIdentifier SID { get; set; }

        /// <summary>
        /// Тип контекста, которому принадлежит эта группа.
        /// </summary>
        public ContextType ContextType { get; set; }

        public bool IsLocal => ConnectedServer == Environment.MachineName;

        /// <summary>
        /// UPN (User Principal Name) группы.
        /// </summary>
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// SamAccountName группы.
        /// </summary>
        public string SamAccountName { get; set; }

        /// <summary>
        /// Имя сервера, выполнившего запрос.
        /// </summary>
        public string ConnectedServer { get; set; }

        /// <summary>
        /// DisplayName группы.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Описание группы.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// IsSecurityGroup.
        /// </summary>
        public bool? IsSecurityGroup { get; set; }

        /// <summary>
        /// GroupScope.
        /// </summary>
        public GroupScope? GroupScope { get; set; }

        /// <summary>
        /// Equality is by SID; with no SID it falls back to reference equality. A non-UsersGroup
        /// argument throws instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (SID == null)
            {
                return base.Equals(obj);
            }

            if (!(obj is UsersGroup group))
            {
                throw new ArgumentException(nameof(obj));
            }

            return this.SID.Equals(group.SID);
        }

        /// <summary>
        /// Hash follows the same SID rule as Equals so hashed collections stay consistent.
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
