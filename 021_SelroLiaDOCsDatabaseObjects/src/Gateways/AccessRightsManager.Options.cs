using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public static partial class AccessRightsManager
    {
        /// <summary>
        /// Which references FindReferences returns for a user or group.
        /// </summary>
        public enum ReferencesAccessFindOptions
        {
            None,
            AddGroups,
            ExclusiveReferenceRightsOnly,
            ExclusiveObjectRightsOnly,
            NotExclusiveObjectRightsOnly,
            OwnerForAll,
        }

        /// <summary>
        /// How access rights are loaded and read.
        /// </summary>
        [Flags]
        public enum AccessRightsLoadOptions
        {
            None = 0,
            Default = None,
            /// <summary>
            /// Only rights given to the user or its groups explicitly (inner join of the users).
            /// </summary>
            LoadExplicitAccessesOnly = 1,
            UseAccessDirection = 1 << 1,
            DeleteRestrictionDirection = 1 << 2,
            ConsiderUserGroupsObjectRestrictionState = 1 << 3,
            ExplicitAccesses = 1 << 4,
            OnlyAccessesDefined = 1 << 5,
            OnlyUsersAccesses = 1 << 6,
        }

        /// <summary>
        /// A user's state for credential (account) access. The numbers are those the credential
        /// state query returns: 0 - the user has no credential records, 1 - records exist but none
        /// is active, 2 - an active record exists.
        /// </summary>
        public enum CredentialAccessState
        {
            /// <summary>
            /// Credentials are not taken into account.
            /// </summary>
            NotUse = -1,
            None = 0,
            NotAllowed = None,
            NotActive = None,
            Disabled = None,
            Expired = 1,
            Active = 2,
            Allowed = Active,
            Assigned = Active,
            Enabled = Active,
        }
    }
}
