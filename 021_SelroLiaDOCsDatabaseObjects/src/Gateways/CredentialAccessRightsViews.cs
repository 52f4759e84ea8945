/*
 * Groups names for credential access-rights views; the nested ActiveCredentials enum has implicit
 * values, so UserID is 0 and AccessRightPK is 14, and moving a member renumbers it and every
 * member after it.
 */
#pragma warning disable SA1600 // Elements should be documented
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public static class CredentialAccessRightsViews
    {
        public enum ActiveCredentials
        {
            UserID,
            ReferenceID,
            ConfigurationID,
            ObjectID,
            AccessGroupID,
            CommandID,
            CommandEnabled,
            TargetType,
            StartDate,
            EndDate,
            OnBehalfOf,
            CredentialID,
            AccessDirection,
            AccessTypeID,
            AccessRightPK,
        }
    }
}
