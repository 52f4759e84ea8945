/*
 * Collects short aliases, table names and field names for access-rights code as internal string
 * constants. Most are plain literals, so a constant's name and its value can differ, as with
 * AliasAccessRights holding ar and AliasxAccessRights holding xar.
 */
#pragma warning disable SA1600 // Elements should be documented
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal static class AccessRightsConsts
    {
        internal const string AliasParent = "parent";
        internal const string AliasChild = "child";
        internal const string AliasTree = "tree";
        internal const string AliasT = "t";
        internal const string AliasH = "h";
        internal const string AliasMain = "main";
        internal const string AliasAccessRights = "ar";
        internal const string AliasxAccessRights = "xar";
        internal const string AliasAccessGroups = "ag";
        internal const string AliasUsers = "us";
        internal const string AliasUsersOnBehalfOf = "usob";
        internal const string AliasFnUserGroups = "fnUserGroups";
        /// <summary>
        /// Unlike every other alias here, this value ends in an underscore.
        /// </summary>
        internal const string AliasGetUserGroups = "GetUserGroups_";

        internal const string TableUsers = "Users";
        internal const string TableUsersOnBehalfOf = "UsersOnBehalfOf";
        internal const string TableEnabledGroups = "EnabledGroups";
        internal const string TableUsersHierarchy = "UsersHierarchy";

        internal const string FieldInherited = "Inherited";
        internal const string FieldId = "ID";
        internal const string FieldValue = "value";
        internal const string FieldColumnValue = "COLUMN_VALUE";
        internal const string FieldIsAllowed = "IsAllowed";

        /// <summary>
        /// These two take their values from nameof, so each string equals its identifier and
        /// renaming either constant changes the string as well.
        /// </summary>
        internal const string BlockAllowedCommands = nameof(BlockAllowedCommands);
        internal const string BlockDisabledCommands = nameof(BlockDisabledCommands);
    }
}
