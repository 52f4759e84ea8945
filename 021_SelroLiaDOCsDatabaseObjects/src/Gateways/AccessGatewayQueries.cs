/*
 * Builds, without running them, the query objects for access-rights work. They cover selects over
 * the access-rights table, access groups, access filters and the active-credentials view, deletes
 * of rights and of temporary groups, and updates that push or reset the AccessId column of
 * reference objects through a hierarchy. Methods that handle hierarchies branch on the parameter
 * group's HierarchyType: None uses the given ids directly, Simple follows ParentId inside the same
 * table, and Complex follows a separate hierarchy group loaded through ParameterGroupsGateway.
 * Descendants are collected either by a recursive CTE or, when
 * BaseReferenceDataReader.CanExecuteNonRecursionQueries allows, by a temp table that
 * NonRecursiveQueriesHelper fills and the same batch drops before and after the update. The only
 * shared state is the read-only ReferenceAccessTypes array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using PrimaryKey = SelroLia.DOCs.Data.PrimaryKey;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal static class AccessGatewayQueries
    {
        /// <summary>
        /// Shapes rows of the av_ActiveCredentials view so they look like access-rights rows.
        /// StageID, LinkID and the author-group column are the constant 0, Inherited is the
        /// constant 10, AccessTypeID is the requested type, and PrimaryKey is the negated user id
        /// expression, so user 42 yields key -42. Rows are kept only when the credential target
        /// type matches, the command is enabled, the reference matches and the user is one of
        /// userOrGroupIds. Distinct collapses duplicates when a user matches more than one way.
        /// </summary>
        public static SelectQueryBuilder BuildCredentialAccessRightsQuery(
            DatabaseGateway database,
            int referenceId,
            int objectId,
            int accessObjectId,
            int stageId,
            AccessTypeID accessTypeID,
            IEnumerable<int> userOrGroupIds)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            // Candidate object ids for the optional ObjectID filter. With objectId 15 and
            // accessObjectId 7 the result is {15, 7}. With both equal to 15 it is {15}. With
            // accessObjectId 0 or less it is {0, 15}, which also admits rows stored at object 0.
            // The array is used only when the target type value is 2 and objectId is positive.
            int[] objectIds = accessObjectId > 0 ? (objectId != accessObjectId ? new[] { objectId, accessObjectId } : new[] { objectId }) : new[] { 0, objectId };
            // The target type is chosen from reference, object, stage and access type, then cast
            // to int so it can serve both as a term value and in the condition of WithOneOfTermIf.
            int credentialTargetTypeValue = (int)CredentialAccessRightsManager.GetCredentialTargetType(referenceId, objectId, stageId, accessTypeID);
            DatabaseNaming naming = database.Naming;
            SelectQueryBuilder sqb = SelectQueryBuilder.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database, false, false)
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.UserID))
                .AddValueField(0, naming.GetFieldName(string.Empty, Fields.xAccessRights.StageID), true)
                .AddValueField(0, naming.GetFieldName(string.Empty, Fields.xAccessRights.LinkID), true)
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessGroupID))
                .AddValueField(0, naming.GetFieldName(string.Empty, Fields.xAccessRights.xReferenceAuthorGroupID), true)
                .AddValueField(10, naming.GetFieldName(string.Empty, "Inherited"), true)
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID))
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessDirection))
                .AddValueField((int)accessTypeID, naming.GetFieldName(string.Empty, Fields.xAccessRights.AccessTypeID), true)
                .AddField(naming.GetFieldName(string.Empty, "-" + naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.UserID.EnumToString()), Fields.xAccessRights.PrimaryKey.EnumToString()))
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf))
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CredentialID))
                .AddField(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType))
                .WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), OperationType.Equal, credentialTargetTypeValue)
                .WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), OperationType.Equal, 1)
                .WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ReferenceID), OperationType.Equal, referenceId)
                .WithOneOfTermIf(credentialTargetTypeValue == 2 && objectId > 0, naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID), objectIds)
                .WithOneOfTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.UserID), userOrGroupIds)
                .Distinct();

            // Adds an OR block with two alternatives. The first matches rows on the object itself
            // with AccessDirection 0 or 2. The second matches rows on any other object, such as
            // the access object or object 0 admitted above, with AccessDirection 0 or 1. Together
            // they decide which directions count for the object itself and which count when the
            // credential sits elsewhere.
            TermBlock objectUsageGuard = sqb.Where.AddBlock(LogicalOperatorType.Or);
            TermBlock directGuard = objectUsageGuard.AddBlock();
            TermBlock inheritedGuard = objectUsageGuard.AddBlock();
            directGuard.AddTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID, OperationType.Equal, objectId);
            directGuard.AddOneOfTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessDirection, new[] { 0, 2 });
            inheritedGuard.AddTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID, OperationType.NotEqual, objectId);
            inheritedGuard.AddOneOfTerm("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessDirection, new[] { 0, 1 });

            // The builder is returned unexecuted, so callers can still add terms or ordering
            // before running it.
            return sqb;
        }

        /// <summary>
        /// Returns the subset of objectIds on which the session user may run the command, always
        /// with the same four columns: ObjectID, OnBehalfOf, CredentialID and IsAllowed. The access
        /// restrictions themselves come from AccessTermsBuilder. Only the source of the credential
        /// columns changes with the credential state, so a reader can use one column layout for
        /// both cases.
        /// </summary>
        public static SelectQueryBuilder BuildGetAllowedObjectsQuery(
            Gateway gateway,
            AccessCommandId command,
            ParameterGroup parameterGroup,
            IReadOnlyCollection<int> objectIds,
            int linkId = 0,
            AccessRightsManager.CredentialAccessState credentialAccessState = AccessRightsManager.CredentialAccessState.Disabled)
        {
            ArgumentsValidator.ThrowIfGatewayIsNull(gateway);

            DatabaseGateway database = gateway.Database;
            // Only the Enabled state turns on the credential join; every other state takes the
            // constant-column branch below.
            bool enableCredentialAccess = credentialAccessState == AccessRightsManager.CredentialAccessState.Enabled;

            // Selects distinct ids from the reference's own table, under NOLOCK, limited to the
            // requested ids. The Id column is aliased as ObjectID to match the credentials view.
            SelectQueryBuilder result = SelectQueryBuilder.Create(parameterGroup, database)
                .WithNoLock()
                .Distinct()
                .AddField(string.Empty, SystemFields.Id, CredentialAccessRightsViews.ActiveCredentials.ObjectID.EnumToString())
                .WithOneOfTerm(SystemFields.Id, objectIds);

            // The builder and its Where block are passed separately, so the access terms can add
            // joins to the query as well as conditions. objectIds, linkId and the credential state
            // go through unchanged.
            AccessTermsBuilder.AddAccessTerms(
                gateway,
                parameterGroup,
                null,
                result,
                result.Where,
                command,
                false,
                objectIds,
                linkId,
                credentialAccessState);

            if (enableCredentialAccess)
            {
                // The credential target type is derived from the command alone, unlike
                // BuildCredentialAccessRightsQuery, which also looks at reference, object and
                // stage.
                CredentialTargetTypes credentialTargetType = CredentialTargetTypesExtensions.GetCredentialTargetType(command);

                // Adds OnBehalfOf and CredentialID from the active-credentials join for the
                // session user. IsAllowed is the server's true literal, because every row that
                // survives the access terms is allowed.
                result
                    .AddField("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf)
                    .AddField("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CredentialID)
                    .AddValueField(database.ValuesManager.TrueValueString, "IsAllowed")
                    .WithActiveCredentialsJoin(
                        null,
                        parameterGroup,
                        gateway.Session.UserId,
                        credentialTargetType,
                        command,
                        true);
            }
            else
            {
                // Constant zeros under the same column names keep the result layout identical to
                // the credential branch.
                result
                    .AddValueField(0, CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf.EnumToString())
                    .AddValueField(0, CredentialAccessRightsViews.ActiveCredentials.CredentialID.EnumToString())
                    .AddValueField(database.ValuesManager.TrueValueString, "IsAllowed");
            }

            return result;
        }

        /// <summary>
        /// Finds the AccessId of the direct parent of objectId, taking one row at most.
        /// Non-hierarchical groups return null, so callers must check for null before running the
        /// query.
        /// </summary>
        public static SelectQueryBuilder BuildGetParentAccessIdQuery(Gateway gateway, ParameterGroup parameterGroup, int objectId)
        {
            ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

            if (parameterGroup.HierarchyType == ParameterGroupHierarchyType.None)
            {
                return null;
            }

            DatabaseGateway database = gateway.Database;
            SelectQueryBuilder result = SelectQueryBuilder
                .Create(parameterGroup, "parent", database)
                .AddField("parent", SystemFields.AccessId)
                .SetTop(1);

            switch (parameterGroup.HierarchyType)
            {
                case ParameterGroupHierarchyType.Simple:
                    // Simple hierarchy: the same table is joined as "child" on child.ParentId =
                    // parent.Id. Only the actual version of the child counts, and the Where clause
                    // picks the child by objectId.
                    Join vertJoin = result.AddJoin(parameterGroup, "child", JoinType.Inner);
                    vertJoin.On.AddTerm("child", SystemFields.ParentId, OperationType.Equal, "parent", SystemFields.Id);
                    vertJoin.On.AddTerm("child", SystemFields.IsActualVersion, OperationType.Equal, 1);
                    result.Where.AddTerm("child", SystemFields.Id, OperationType.Equal, objectId);
                    break;

                // Complex hierarchy: the hierarchy group is joined as "child". Every condition
                // sits in the join's ON clause, including ParameterType 1 and the actual-version
                // flag, so the main query has no Where terms.
                case ParameterGroupHierarchyType.Complex:
                    ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(gateway);
                    ParameterGroup hierarchyGroup = parameterGroupsGateway.GetHierarchyGroup(((PrimaryKey)parameterGroup.Key).Id, false);
                    Join paramJoin = result.AddJoin(hierarchyGroup, "child", JoinType.Inner);
                    paramJoin.On.AddTerm("child", SystemFields.ParentId, OperationType.Equal, "parent", SystemFields.Id);
                    paramJoin.On.AddTerm("child", SystemFields.Id, OperationType.Equal, objectId);
                    paramJoin.On.AddTerm("child", SystemFields.ParameterType, OperationType.Equal, 1);
                    paramJoin.On.AddTerm("child", SystemFields.IsActualVersion, OperationType.Equal, 1);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Access type ids accepted when reference-level rights are requested. The same set filters
        /// both xAccessRights.AccessTypeID and AccessGroups.TypeID.
        /// </summary>
        static readonly int[] ReferenceAccessTypes = { 1, 2, 4 };

        /// <summary>
        /// Reads the rights of the given references that are active now, meaning StartDate is on or
        /// before now and EndDate is on or after now. The two flags choose the type filter. Both
        /// true gives types 1, 2 and 4 on any object. References only gives types 1, 2 and 4 with
        /// ObjectID 0. Objects only gives type 2 with ObjectID other than 0. Both false adds no
        /// type or object filter.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessesQuery(DatabaseGateway database, int[] referenceIds, bool includeReferenceAccesses, bool includeObjectAccesses)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            SelectQueryBuilder result = SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
                .AddField("xar", Fields.xAccessRights.AccessGroupID)
                .AddField("xar", Fields.xAccessRights.UserID)
                .AddField("xar", Fields.xAccessRights.ReferenceID)
                .AddField("xar", Fields.xAccessRights.ObjectID)
                .AddField("xar", Fields.xAccessRights.LinkID)
                .AddField("xar", Fields.xAccessRights.AccessDirection)

                .WithOneOfTerm("xar", Fields.xAccessRights.ReferenceID, referenceIds)

                .WithTerm(database.Naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now())
                .WithTerm(database.Naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());
            
            // The terms on alias "ag" need the inner join to AccessGroups added below. That join
            // is added on every path, so the alias always exists.
            if (includeReferenceAccesses)
            {
                result
                    .WithOneOfTerm("xar", Fields.xAccessRights.AccessTypeID, ReferenceAccessTypes)
                    .WithOneOfTerm("ag", Fields.AccessGroups.TypeID, ReferenceAccessTypes)
                    .WithTermIf(!includeObjectAccesses, "xar", Fields.xAccessRights.ObjectID, OperationType.Equal, 0);
            }
            else if (includeObjectAccesses)
            {
                result
                    .WithTerm("xar", Fields.xAccessRights.AccessTypeID, OperationType.Equal, 2)
                    .WithTerm("ag", Fields.AccessGroups.TypeID, OperationType.Equal, 2)
                    .WithTerm("xar", Fields.xAccessRights.ObjectID, OperationType.NotEqual, 0);
            }

            // The inner join also drops rights rows whose group has no row in AccessGroups.
            result.AddJoin(SystemTables.AccessGroups, "ag", JoinType.Inner, false).On
                .AddTerm("xar", Fields.xAccessRights.AccessGroupID, OperationType.Equal, "ag", Fields.AccessGroups.PK);

            return result;
        }

        /// <summary>
        /// Reads every stored column of one reference's rights for import. There is no date filter,
        /// so expired and future rights are included too.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessesForImportQuery(DatabaseGateway database, int referenceId)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            return SelectQueryBuilder
                .Create(SystemTables.xAccessRights, "xar", database)
                .AddField("xar", Fields.xAccessRights.PrimaryKey)
                .AddField("xar", Fields.xAccessRights.AccessTypeID)
                .AddField("xar", Fields.xAccessRights.AccessGroupID)
                .AddField("xar", Fields.xAccessRights.UserID)
                .AddField("xar", Fields.xAccessRights.ReferenceID)
                .AddField("xar", Fields.xAccessRights.ObjectID)
                .AddField("xar", Fields.xAccessRights.StageID)
                .AddField("xar", Fields.xAccessRights.LinkID)
                .AddField("xar", Fields.xAccessRights.LinkTypeID)
                .AddField("xar", Fields.xAccessRights.AccessDirection)
                .AddField("xar", Fields.xAccessRights.xAuthorID)
                .AddField("xar", Fields.xAccessRights.xReferenceID)
                .AddField("xar", Fields.xAccessRights.xObjectID)
                .AddField("xar", Fields.xAccessRights.xAccessObjectID)
                .AddField("xar", Fields.xAccessRights.xReferenceAuthorGroupID)
                .AddField("xar", Fields.xAccessRights.StartDate)
                .AddField("xar", Fields.xAccessRights.EndDate)
                .WithTerm("xar", Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId);
        }

        /// <summary>
        /// Maps access-group ids to their Guids. The overload below does the reverse lookup and
        /// returns the same two columns.
        /// </summary>
        public static SelectQueryBuilder BuildGetGuidKeysQuery(DatabaseGateway database, ICollection<int> accessGroupIds)
        {
            return SelectQueryBuilder.Create(SystemTables.AccessGroups, database)
                .AddField(Fields.AccessGroups.PK)
                .AddField(Fields.AccessGroups.Guid)
                .WithOneOfTerm(Fields.AccessGroups.PK, accessGroupIds);
        }

        public static SelectQueryBuilder BuildGetGuidKeysQuery(DatabaseGateway database, ICollection<Guid> accessGroupGuids)
        {
            return SelectQueryBuilder.Create(SystemTables.AccessGroups, database)
                .AddField(Fields.AccessGroups.PK)
                .AddField(Fields.AccessGroups.Guid)
                .WithOneOfTerm(Fields.AccessGroups.Guid, accessGroupGuids);
        }

        /// <summary>
        /// Reads the access filters of one reference. The user restriction applies only when the
        /// current user is asked for or changing the reference is not allowed; otherwise
        /// userGroupIds is ignored and filters for all users come back.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessFiltersQuery(DatabaseGateway database, int referenceId, IList<int> userGroupIds, bool currentUser, bool isReferenceChangeAccessAllowed)
        {
            return SelectQueryBuilder.Create(SystemTables.AccessFilters, database)
                .AddField(Fields.AccessFilters.UserID)
                .AddField(Fields.AccessFilters.Filter)
                .WithTerm(Fields.AccessFilters.ReferenceID, OperationType.Equal, referenceId)
                .WithOneOfTermIf(currentUser || !isReferenceChangeAccessAllowed, Fields.AccessFilters.UserID, userGroupIds);
        }

        /// <summary>
        /// Reads every AccessGroupCommands column for the given groups, ordered by GroupID so each
        /// group's rows are adjacent. Each group key is cast to PrimaryKey, so a key of another
        /// type throws InvalidCastException while the id list is built.
        /// </summary>
        public static SelectQueryBuilder BuildReadAccessGroupCommandsQuery(DatabaseGateway database, IEnumerable<AccessGroup> groups)
        {
            return SelectQueryBuilder.Create(SystemTables.AccessGroupCommands, database)
                .AddFields(SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions.EnumHelper<Fields.AccessGroupCommands>.AllValues)
                .WithOneOfTerm(Fields.AccessGroupCommands.GroupID, groups.Select(group => ((PrimaryKey)group.Key).Id))
                .AddOrder(Fields.AccessGroupCommands.GroupID);
        }

        /// <summary>
        /// Reads every column of every access group, without any filter.
        /// </summary>
        public static SelectQueryBuilder BuildGetGroupsSelectQuery(DatabaseGateway database)
        {
            return SelectQueryBuilder.Create(SystemTables.AccessGroups, database)
                .AddFields(SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions.EnumHelper<Fields.AccessGroups>.AllValues);
        }

        /// <summary>
        /// Returns the type of each requested group that currently has at least one active rights
        /// row. Groups without such a row do not appear, and Distinct gives one row per group and
        /// type.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessGroupTypesQuery(DatabaseGateway database, IEnumerable<int> accessGroupIds)
        {
            SelectQueryBuilder sqb = SelectQueryBuilder.Create(SystemTables.xAccessRights, "xar", database)
                .WithNoLock()
                .Distinct()
                .AddField("xar", Fields.xAccessRights.AccessGroupID)
                .AddField("ag", Fields.AccessGroups.TypeID)
                .WithOneOfTerm("ag", Fields.AccessGroups.PK, accessGroupIds)
                .WithTerm(database.Naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now())
                .WithTerm(database.Naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());

            sqb.AddJoin(SystemTables.AccessGroups, "ag", JoinType.Inner, false).On
                .AddTerm("ag", Fields.AccessGroups.PK, OperationType.Equal, "xar", Fields.xAccessRights.AccessGroupID);

            return sqb;
        }

        /// <summary>
        /// Removes the type-4 rights rows that belong to one link of one reference, taking row
        /// locks.
        /// </summary>
        public static DeleteQueryBuilder BuildGetDeleteLinkAccessRightsQuery(DatabaseGateway database, int referenceID, int linkID)
        {
            return DeleteQueryBuilder.Create(SystemTables.xAccessRights, database)
                .DeleteWithRowLock()
                .WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, 4)
                .WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceID)
                .WithTerm(Fields.xAccessRights.LinkID, OperationType.Equal, linkID);
        }

        /// <summary>
        /// Deletes temporary groups that no xAccessRights row references. The subquery has no date
        /// filter, so even an expired rights row keeps its group alive.
        /// </summary>
        public static DeleteQueryBuilder BuildGetDeleteUnusedTemporaryGroupsQuery(DatabaseGateway database)
        {
            SelectQueryBuilder sqb = SelectQueryBuilder.Create(SystemTables.xAccessRights, database)
                .Distinct()
                .AddField(Fields.xAccessRights.AccessGroupID);

            return DeleteQueryBuilder.Create(SystemTables.AccessGroups, database)
                .SetQueryName("DeleteUnusedTemporaryGroups")
                .WithTerm(Fields.AccessGroups.Temporary, OperationType.Equal, 1)
                .WithNotOneOfTerm(Fields.AccessGroups.PK, sqb);
        }

        /// <summary>
        /// Removes one object's rights except types 5 and 7, and passes false so no second term
        /// block is added.
        /// </summary>
        public static DeleteQueryBuilder BuildQueryDeleteOldAccess(DatabaseGateway database, int referenceId, int objectId)
        {
            return BuildQueryDeleteAccessRights(database, referenceId, new[] { objectId }, new[] { 5, 7 }, false);
        }

        public static DeleteQueryBuilder BuildQueryDeleteAccessRights(DatabaseGateway database, int referenceId, IReadOnlyCollection<int> objectIds, int[] excludeAccessTypes = null, bool flagDelReLinks = true)
        {
            // A null exclusion list is treated as empty, which leaves the access type
            // unrestricted.
            excludeAccessTypes = excludeAccessTypes ?? Array.Empty<int>();
            DeleteQueryBuilder result = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database)
                .DeleteWithRowLock()
                .SetQueryName("DeleteAccessRights");
            result.Where.LogicalOperator = LogicalOperatorType.Or;

            // The first block limits the delete to this reference and the given object ids.
            TermBlock whereBlock = result.Where.AddBlock();
            whereBlock.AddTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId);
            whereBlock.AddOneOfTerm(Fields.xAccessRights.ObjectID, objectIds);

            if (flagDelReLinks)
            {
                TermBlock relatedBlock = result.Where.AddBlock();
                relatedBlock.AddTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId);
                relatedBlock.AddOneOfTerm(Fields.xAccessRights.ObjectID, objectIds);
            }

            if (excludeAccessTypes.Length > 0)
            {
                result.WithNotOneOfTerm(Fields.xAccessRights.AccessTypeID, excludeAccessTypes);
            }

            return result;
        }

        /// <summary>
        /// Создает запрос на сброс ссылок на родительское AccessID в объектах справочника
        /// </summary>
        public static UpdateQueryBuilder BuildQueryResetChildAccesses(DatabaseGateway database, ParameterGroup parameterGroup, int objectId, int accessObjectId)
        {
            // Single-object form; it wraps the id in an array and delegates.
            return BuildQueryResetChildAccesses(database, parameterGroup, new[] { objectId }, accessObjectId);
        }

        /// <summary>
        /// Создает запрос на сброс ссылок на родительское AccessID в объектах справочника
        /// </summary>
        public static UpdateQueryBuilder BuildQueryResetChildAccesses(DatabaseGateway database, ParameterGroup parameterGroup, IReadOnlyCollection<int> objectIds, int accessObjectId)
        {
            // Repoints every row whose AccessId is one of objectIds to accessObjectId. For
            // example, objectIds {15} with accessObjectId 7 changes each row that has AccessId 15
            // to 7. The object rows themselves change only if their own AccessId is in the list.
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

            return (UpdateQueryBuilder)UpdateQueryBuilder.Create(parameterGroup, database)
                .SetQueryName("ResetChildAccesses")
                .WithOneOfTerm(SystemFields.AccessId, objectIds)
                .SetFieldValue(SystemFields.AccessId, accessObjectId);
        }

        /// <summary>
        /// Deletes one rights row. A positive PrimaryKey wins and deletes by key alone. Otherwise a
        /// non-zero GroupId selects by reference, object, user, group, stage and link, leaving out
        /// type 5. For example, key 0 with GroupId 3 deletes the non-type-5 rows for that user and
        /// group at the given stage and link.
        /// </summary>
        public static DeleteQueryBuilder BuildQueryDeleteAccessObject(DatabaseGateway database, int referenceId, int objectId, int stageId, AccessObject accessObject)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfAccessObjectIsNull(accessObject);

            // With neither a key nor a group there is nothing to match, so null is returned and
            // callers must skip the query.
            if (accessObject.GroupId == 0 && accessObject.PrimaryKey <= 0)
            {
                return null;
            }

            DeleteQueryBuilder deleteAccessObject = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database)
                .DeleteWithRowLock();

            if (accessObject.PrimaryKey > 0)
            {
                deleteAccessObject
                    .WithTerm(Fields.xAccessRights.PrimaryKey, OperationType.Equal, accessObject.PrimaryKey);
            }
            else if (accessObject.GroupId != 0)
            {
                deleteAccessObject
                    .WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.NotEqual, 5)
                    .WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId)
                    .WithTerm(Fields.xAccessRights.ObjectID, OperationType.Equal, objectId)
                    .WithTerm(Fields.xAccessRights.UserID, OperationType.Equal, accessObject.UserId)
                    .WithTerm(Fields.xAccessRights.AccessGroupID, OperationType.Equal, accessObject.GroupId)
                    .WithTerm(Fields.xAccessRights.StageID, OperationType.Equal, stageId)
                    .WithTerm(Fields.xAccessRights.LinkID, OperationType.Equal, accessObject.LinkId);
            }

            return deleteAccessObject;
        }

        /// <summary>
        /// Создает пакет запросов для обновления ссылок на родительское AccessID в объектах справочника
        /// </summary>
        public static Batch BuildAccessObjectUpdateBatch(Gateway gateway, ParameterGroup group, ParameterGroup hierarchyGroup, int objectId, int oldAccessObjectId, int newAccessObjectId)
        {
            // Sets AccessId to newAccessObjectId on the object and on its descendants that still
            // point to oldAccessObjectId. The NotEqual term skips rows that already hold the new
            // value, so the update touches only rows that change.
            Batch batch = BuildAccessObjectsUpdateBatchCore(gateway, group, hierarchyGroup, new[] { objectId }, oldAccessObjectId, out UpdateQueryBuilder updateQuery);
            updateQuery
                .SetQueryName("CD1A720B-F2E3-4D67-AB5A-4D1A11646A3D")
                .SetFieldValue(SystemFields.AccessId, newAccessObjectId)
                .WithTerm(SystemFields.AccessId, OperationType.NotEqual, newAccessObjectId);
            return batch;
        }

        /// <summary>
        /// Создает пакет запросов для обновления ссылок на родительское AccessID в объектах справочника
        /// </summary>
        public static Batch BuildAccessObjectsUpdateBatch(Gateway gateway, ParameterGroup group, ParameterGroup hierarchyGroup, IReadOnlyCollection<int> objectIds, int oldAccessObjectId = 0)
        {
            // The value is the Id column expression, so each matched row's AccessId becomes its
            // own Id. Rows that already point to themselves are skipped.
            string objectsAccessId = gateway.Field(SystemFields.Id);
            Batch batch = BuildAccessObjectsUpdateBatchCore(gateway, group, hierarchyGroup, objectIds, oldAccessObjectId, out UpdateQueryBuilder updateQuery);
            updateQuery
                .SetQueryName("8446DDDF-9D26-4D6C-A1EF-314EA36A6089")
                .SetFieldValue(SystemFields.AccessId, objectsAccessId)
                .WithTerm(SystemFields.AccessId, OperationType.NotEqual, objectsAccessId);
            return batch;
        }

        /// <summary>
        /// Creates the batch and the row-locked update and hands the update back through the out
        /// parameter. The two public wrappers then add the SET value, the query name and the
        /// skip-unchanged term after this method has already placed the update in the batch.
        /// </summary>
        private static Batch BuildAccessObjectsUpdateBatchCore(
            Gateway gateway,
            ParameterGroup group,
            ParameterGroup hierarchyGroup,
            IReadOnlyCollection<int> objectIds,
            int oldAccessObjectId,
            out UpdateQueryBuilder updateQuery)
        {
            ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
            DatabaseGateway database = gateway.Database;

            var batch = new Batch(database);

            updateQuery = UpdateQueryBuilder.Create(group, database).UpdateWithRowLock();

            // Without a hierarchy, only the listed ids are updated, and the batch holds that
            // single query.
            if (group.HierarchyType == ParameterGroupHierarchyType.None)
            {
                updateQuery.WithOneOfTerm(SystemFields.Id, objectIds);
                batch.AddQuery(updateQuery);
                return batch;
            }

            // PostgreSQL tuning applies only when the non-recursive path is also available. In
            // that case the temp table is global, and an index and a planner setting are added
            // around the update. In all other cases the temp table is local.
            bool isPostgreSql = database.DatabaseServer == DatabaseServerType.PostgreSql;
            bool canExecuteNonRecursionQueries = BaseReferenceDataReader.CanExecuteNonRecursionQueries(group, true);
            bool tuneTempTableQueries = isPostgreSql & canExecuteNonRecursionQueries;
            bool isLocalTempTable = !tuneTempTableQueries;

            string table = gateway.Alias(group);
            string idColumn = gateway.Field("ID");

            // Seed of the walk: the listed ids, projected as an ID column.
            SelectQueryBuilder setIdSelectQuery = SelectQueryBuilder.Create(group, table, database)
                .SetQueryName("A451D687-FB0D-4C72-8844-2E87F542F44C")
                .Distinct()
                .AddField(string.Empty, SystemFields.Id, idColumn)
                .WithOneOfTerm(SystemFields.Id, objectIds);

            // Gets a unique name. On the non-recursive path it becomes a local temp-table name or
            // a regular table name, and a drop is queued first in case a table of that name
            // exists. On the CTE path the name serves only as the CTE name.
            string setIdTableName = gateway.Field(UniqueNaming.GenerateGlobalTempTableName());
            if (canExecuteNonRecursionQueries)
            {
                setIdTableName = isLocalTempTable ? CommonSqlExtensions.GetTempTableName(database, setIdTableName, true, false) : gateway.Table(setIdTableName);
                batch.AddQuery(new DropTableQueryBuilder(setIdTableName, database, isLocalTempTable, true))
                    .SetZeroAffectedRows = true;
            }
            // The recursive step reads from the set built so far; the hierarchy-specific core
            // below completes it.
            SelectQueryBuilder recursiveQuery = SelectQueryBuilder.Create(setIdTableName, string.Empty, database, false, isLocalTempTable);

            // Adds the joins so that each step yields children of rows already in the set whose
            // AccessId equals oldAccessObjectId.
            BuildAccessObjectUpdateWithHierarchyCore(gateway, recursiveQuery, setIdTableName, group, hierarchyGroup, oldAccessObjectId);

            if (canExecuteNonRecursionQueries)
            {
                // Fills the temp table one level at a time from level 1 with no upper limit, using
                // the seed and the step. Every helper statement is flagged SetZeroAffectedRows;
                // the update is the only query in the batch without that flag.
                NonRecursiveQueriesHelper.BuildNonRecursiveCteQueries(
                    database,
                    setIdSelectQuery,
                    recursiveQuery,
                    "h",
                    gateway.Field(SystemFields.Id),
                    setIdTableName,
                    idColumn,
                    isLocalTempTable,
                    1,
                    int.MaxValue)
                .ForEach(query => batch.AddQuery(query).SetZeroAffectedRows = true);
            }
            else
            {
                // Without the temp-table path, the update carries a recursive CTE whose union is
                // the seed followed by the step.
                updateQuery.RecursiveQuery = new CTEQueryBuilder(setIdTableName, updateQuery)
                    .AddField(idColumn);
                updateQuery.RecursiveQuery.RecursiveUnion.AddSelectQuery(setIdSelectQuery);
                updateQuery.RecursiveQuery.RecursiveUnion.AddSelectQuery(recursiveQuery);
            }

            // Either way, the update's id filter reads the ID column of the temp table or the CTE.
            SelectQueryBuilder sqb = SelectQueryBuilder.Create(setIdTableName, string.Empty, database, false, true)
                .AddField(idColumn);

            updateQuery.WithOneOfTerm(SystemFields.Id, sqb);

            // Adds the desktop and recycle-bin terms to the update, judged from the group's flags
            // and the client view.
            ReferenceTermsBuilder.AddDesktopTerms(string.Empty, updateQuery.Where, group.SupportsDesktop, group.SupportsRecycleBin, gateway.ClientViewId, null, false);

            if (tuneTempTableQueries)
            {
                // Indexes the filled temp table on ID and lowers RANDOM_PAGE_COST to 0.5. Both
                // must come before the update so that it can use them.
                CreateIndexQueryBuilder indexQuery = CreateIndexQueryBuilder.Create(UniqueNaming.GenerateGlobalUniqueAlias("IX_"), setIdTableName, database)
                    .AddField(idColumn);
                batch.AddQuery(indexQuery).SetZeroAffectedRows = true;

                RawQuery setRandomPageCostQuery = PostgreSqlDatabaseGateway.BuildSettingQuery(database, "RANDOM_PAGE_COST", 0.5, true);
                batch.AddQuery(setRandomPageCostQuery).SetZeroAffectedRows = true;
            }

            // Hierarchy-wide updates get eight times the default timeout.
            updateQuery.CommandTimeout = Timeouts.DefaultTimeout * 8;
            batch.AddQuery(updateQuery);

            if (tuneTempTableQueries)
            {
                // Restores RANDOM_PAGE_COST right after the update so that later statements in the
                // session run with the normal planner setting.
                RawQuery resetRandomPageCostQuery = PostgreSqlDatabaseGateway.BuildSettingQuery(database, "RANDOM_PAGE_COST", null, false);
                batch.AddQuery(resetRandomPageCostQuery).SetZeroAffectedRows = true;
            }

            if (canExecuteNonRecursionQueries)
            {
                // Drops the temp table after the update so that the global or local name does not
                // linger.
                batch.AddQuery(new DropTableQueryBuilder(setIdTableName, database, isLocalTempTable, true))
                    .SetZeroAffectedRows = true;
            }

            return batch;
        }

        /// <summary>
        /// Fills in the recursive step for the Simple and Complex shapes. The default branch
        /// throws; None never reaches here, because the core returns early for it. Both shapes end
        /// with desktop terms on the block that restricts the collected rows.
        /// </summary>
        private static void BuildAccessObjectUpdateWithHierarchyCore(Gateway gateway, SelectQueryBuilder recursiveQuery, string recursiveQueryAlias, ParameterGroup group, ParameterGroup hierarchyGroup, int oldAccessObjectId)
        {
            string aliasParameterGroup;
            TermBlock resultTermBlock;

            switch (group.HierarchyType)
            {
                case ParameterGroupHierarchyType.Simple:
                    // Simple: the group itself, aliased "main", is joined on main.ParentId = the
                    // set's ID, and only rows still pointing to oldAccessObjectId are kept.
                    recursiveQuery
                        .AddField("main", SystemFields.Id);
                    recursiveQuery
                        .AddJoin(group, "main", JoinType.Inner).On
                        .AddTerm("main", SystemFields.ParentId, OperationType.Equal, recursiveQueryAlias, "ID");
                    recursiveQuery
                        .WithTerm("main", SystemFields.AccessId, OperationType.Equal, oldAccessObjectId);
                    aliasParameterGroup = "main";
                    resultTermBlock = recursiveQuery.Where;
                    break;

                case ParameterGroupHierarchyType.Complex:
                    // When the caller passes no hierarchy group, it is loaded from the group's
                    // key.
                    if (hierarchyGroup == null)
                    {
                        ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(gateway);
                        hierarchyGroup = parameterGroupsGateway.GetHierarchyGroup(((PrimaryKey)group.Key).Id, false);
                    }

                    recursiveQuery.AddField("h", SystemFields.Id);
                    TermBlock forActualHierarchy = recursiveQuery
                            .AddJoin(hierarchyGroup, "h").On;
                    forActualHierarchy.AddTerm("h", SystemFields.ParentId, OperationType.Equal, recursiveQueryAlias, "ID");
                    forActualHierarchy.AddTerm("h", SystemFields.ParameterType, OperationType.Equal, 1);
                    // Nomenclature hierarchies that support the desktop also require
                    // NomenclatureCategory 0 on the hierarchy row.
                    if (group.SupportsDesktop && hierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
                    {
                        forActualHierarchy.AddTerm("h", SystemFields.NomenclatureCategory, OperationType.Equal, 0);
                    }
                    aliasParameterGroup = "h";
                    resultTermBlock = forActualHierarchy;

                    // The group row with the same id as the hierarchy row must still point to
                    // oldAccessObjectId and pass the desktop terms. Otherwise the walk does not
                    // add that node.
                    TermBlock forDependents = recursiveQuery
                        .AddJoin(group, "child").On;
                    forDependents.AddTerm("child", SystemFields.Id, OperationType.Equal, "h", SystemFields.Id);
                    forDependents.AddTerm("child", SystemFields.AccessId, OperationType.Equal, oldAccessObjectId);
                    ReferenceTermsBuilder.AddDesktopTerms("child", forDependents, group.SupportsDesktop, group.SupportsRecycleBin, gateway.ClientViewId, null, false);
                    break;

                default:
                    throw new NotSupportedException();
            }

            ReferenceTermsBuilder.AddDesktopTerms(aliasParameterGroup, resultTermBlock, group.SupportsDesktop, group.SupportsRecycleBin, gateway.ClientViewId, null, false);
        }

        /// <summary>
        /// <para>Создает пакет запросов на обновление Access ID объектов</para>
        /// </summary>
        internal static Batch BuildAccessObjectIdUpdateQueriesBatch(AccessGateway accessGateway, ParameterGroup group, IEnumerable<int> objectIds, int newValue = 0)
        {
            // Sets AccessId to newValue, 0 by default, on the given objects and on their
            // descendants. Descendants whose Id equals their AccessId are their own access objects
            // and are not collected; in the CTE form their subtrees are not walked either. An
            // empty objectIds throws before anything is built.
            ArgumentsValidator.ThrowIfGatewayIsNull(accessGateway);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds);

            DatabaseGateway database = accessGateway.Database;
            var batch = new Batch(database);

            UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(group, database);
            updateQuery
                .SetQueryName("28855641-086F-430C-95B5-13B458392771")
                .UpdateWithRowLock()
                .SetFieldValue(SystemFields.AccessId, newValue);

            if (group.HierarchyType == ParameterGroupHierarchyType.None)
            {
                updateQuery.WithOneOfTerm(SystemFields.Id, objectIds);
                batch.AddQuery(updateQuery);
            }
            else
            {
                // Unlike the batch core above, this method always uses a local temp table and
                // applies no PostgreSQL tuning.
                bool parameterSupportsNonRecursionQueries = BaseReferenceDataReader.CanExecuteNonRecursionQueries(group, true);

                string parameterTable = accessGateway.Alias(group);
                // Stays null for Simple; the Complex branch sets it and it is then passed to the
                // non-recursive helper.
                string hierarchyTable = null;
                string idColumn = accessGateway.Field("ID");

                SelectQueryBuilder setIdSelectQuery = SelectQueryBuilder.Create(group, parameterTable, database)
                    .SetQueryName("EE264E01-0FFB-42B4-A576-11BB4DC4EEBC")
                    .Distinct()
                    .AddField(string.Empty, SystemFields.Id, idColumn)
                    .WithOneOfTerm(SystemFields.Id, objectIds);

                string setIdTableName = accessGateway.Field(UniqueNaming.GenerateGlobalTempTableName());
                if (parameterSupportsNonRecursionQueries)
                {
                    setIdTableName = CommonSqlExtensions.GetTempTableName(database, setIdTableName, true, false);
                    batch.AddQuery(new DropTableQueryBuilder(setIdTableName, database, true, true))
                        .SetZeroAffectedRows = true;
                }
                SelectQueryBuilder recursiveQuery = SelectQueryBuilder.Create(setIdTableName, string.Empty, database, false, true);

                switch (group.HierarchyType)
                {
                    case ParameterGroupHierarchyType.Simple:
                        // Simple step: children joined on ParentId = the set's ID, except children
                        // that are their own access object.
                        recursiveQuery
                            .AddField(parameterTable, SystemFields.Id)
                            .WithTerm(parameterTable, SystemFields.Id, OperationType.NotEqual, parameterTable, SystemFields.AccessId)
                            .AddJoin(group, parameterTable).On
                            .AddTermEquals(parameterTable, SystemFields.ParentId, setIdTableName, idColumn);

                        // Desktop terms go on both the step and the seed, so deleted or
                        // non-current rows are neither updated nor walked through.
                        if (group.SupportsDesktop)
                        {
                            ReferenceTermsBuilder.AddDesktopTerms(parameterTable, recursiveQuery.Where, group.SupportsDesktop, group.SupportsRecycleBin, accessGateway.ClientViewId, null, false);
                            ReferenceTermsBuilder.AddDesktopTerms(parameterTable, setIdSelectQuery.Where, group.SupportsDesktop, group.SupportsRecycleBin, accessGateway.ClientViewId, null, false);
                        }
                        break;

                    case ParameterGroupHierarchyType.Complex:
                        // Complex step: hierarchy rows with ParameterType 1 under the set, joined
                        // to group rows with the same id that are not their own access object.
                        ParameterGroup parameterHierarchyGroup = new ParameterGroupsGateway((Gateway)accessGateway).GetHierarchyGroup(((PrimaryKey)group.Key).Id, false);

                        hierarchyTable = accessGateway.Alias(parameterHierarchyGroup);
                        recursiveQuery
                            .AddField(hierarchyTable, SystemFields.Id)
                            .WithTerm(hierarchyTable, SystemFields.ParameterType, OperationType.Equal, 1);
                        recursiveQuery.AddJoin(parameterHierarchyGroup, hierarchyTable).On
                            .AddTermEquals(hierarchyTable, SystemFields.ParentId, setIdTableName, idColumn);

                        TermBlock resultTermBlock = recursiveQuery.AddJoin(group, parameterTable).On;
                        resultTermBlock.AddTermEquals(parameterTable, SystemFields.Id, hierarchyTable, SystemFields.Id);
                        resultTermBlock.AddTerm(parameterTable, SystemFields.Id, OperationType.NotEqual, parameterTable, SystemFields.AccessId);
                        if (group.SupportsDesktop)
                        {
                            // On desktop groups both the hierarchy rows and the seed rows are
                            // limited to actual versions for the client view.
                            ReferenceTermsBuilder.AddActualVersionTermsExtended(hierarchyTable, recursiveQuery.Where, accessGateway.ClientViewId);
                            ReferenceTermsBuilder.AddActualVersionTermsExtended(parameterTable, setIdSelectQuery.Where, accessGateway.ClientViewId);
                            if (parameterHierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
                            {
                                recursiveQuery.WithTerm(hierarchyTable, SystemFields.NomenclatureCategory, OperationType.Equal, 0);
                            }
                        }
                        break;

                    default:
                        // None is handled before the switch, so any other value here is
                        // unsupported.
                        throw new InvalidOperationException(group.HierarchyType.EnumToString());
                }

                if (parameterSupportsNonRecursionQueries)
                {
                    NonRecursiveQueriesHelper.BuildNonRecursiveCteQueries(
                        database, 
                        setIdSelectQuery, 
                        recursiveQuery, 
                        hierarchyTable, 
                        accessGateway.Field(SystemFields.Id), 
                        setIdTableName, 
                        idColumn, 
                        true,
                        1,
                        int.MaxValue)
                    .ForEach(query => batch.AddQuery(query).SetZeroAffectedRows = true);
                }
                else
                {
                    updateQuery.RecursiveQuery = new CTEQueryBuilder(setIdTableName, updateQuery)
                        .AddField(idColumn);
                    updateQuery.RecursiveQuery.RecursiveUnion.AddSelectQuery(setIdSelectQuery);
                    updateQuery.RecursiveQuery.RecursiveUnion.AddSelectQuery(recursiveQuery);
                }

                SelectQueryBuilder sqb = SelectQueryBuilder.Create(setIdTableName, string.Empty, database, false, true)
                    .AddField(idColumn);

                updateQuery.WithOneOfTerm(SystemFields.Id, sqb);

                batch.AddQuery(updateQuery);

                if (parameterSupportsNonRecursionQueries)
                {
                    // Drops the local temp table after the update, which matches the drop queued
                    // before it.
                    batch.AddQuery(new DropTableQueryBuilder(setIdTableName, database, true, true))
                        .SetZeroAffectedRows = true;
                }
            }

            return batch;
        }

        /// <summary>
        /// Создает запрос для сброса AccessID в родительских ссылках по AccessID устаревшего объекта.
        /// <para>Используется при работе без объекта доступа</para>
        /// </summary>
        /// <param name="ignoreObjectEndDate">
        /// Флаг игнорирования точной даты окончания действия объекта.<br/>
        /// Используется для устаревшей логики сброса AccessID при операциях записи в иерархических справочниках.
        /// </param>
        public static UpdateQueryBuilder BuildResetAccessObjectIdQuery(DatabaseGateway database, ParameterGroup group, ParameterGroup hierarchyGroup, IEnumerable<int> objectIds, bool ignoreObjectEndDate = false)
        {
            // Recomputes AccessId from a CTE "src" of (forObject, AccessId) pairs. An object with
            // an active type-2 right on itself gets its own Id. Without one, it gets 0 when there
            // is no hierarchy, or its parent's AccessId, or 0 without a parent. For hierarchies,
            // the recursive member passes the new value down to children that are not their own
            // access object.
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

            // Groups with access disabled return null before the database and ids are checked, so
            // a null database is accepted in that case.
            if (group.IsAccessDisabled())
            {
                return null;
            }

            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds);

            string greater = OperationType.GreaterThan.GetOperation();

            // Adds (EndDate IS NULL OR EndDate > now) to a block. It does nothing for Complex
            // groups, for groups without activity dates, or when EndDate is among the group's
            // system parameters.
            void AddSupportActivityDates(TermBlock termBlock, string alias, ParameterGroup parameterGroup)
            {
                if (parameterGroup.HierarchyType == ParameterGroupHierarchyType.Complex
                    || !parameterGroup.SupportsActivityDates
                    || parameterGroup.SystemParameters.Contains(SystemFields.EndDate))
                {
                    return;
                }

                QueryBuilder query = (QueryBuilder)termBlock.Query;
                TermBlock activityBlock = termBlock.AddBlock(LogicalOperatorType.Or);
                activityBlock.AddTerm(alias, SystemFields.EndDate, OperationType.Is, database.ValuesManager.NullValueString);
                activityBlock.AddTerm(alias, SystemFields.EndDate, greater, query.SysFunc.Now());
            }

            int referenceId = ((PrimaryKey)group.Key).Id;
            // On SQL Server the id, actual-version and activity filters go straight onto the
            // update. On other servers the update is only linked to the CTE row through
            // src.forObject.
            bool updateIsAllowed = database.DatabaseServer == DatabaseServerType.SqlServer;
            UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(group, database).SetQueryName("E16A7B6C-A5AE-4F90-A5C1-37BDB303627C");
            // Qualified references to the CTE columns src.forObject and src.AccessId; the SET
            // clause and the join terms reuse them.
            string accessAlias = updateQuery.Field("src", "forObject");
            string accessClause = updateQuery.Field("src", SystemFields.AccessId.EnumToString());

            // The update reads its new values from the CTE, with AccessId taken from src.AccessId.
            updateQuery.UpdateModel = UpdateQueryBuilderModels.UpdateFromCte;
            updateQuery.SetFieldValue(SystemFields.AccessId, accessClause);
            if (updateIsAllowed)
            {
                updateQuery
                    .WithOneOfTerm(group.TableName, SystemFields.Id, objectIds)
                    .WithTerm(group.TableName, SystemFields.IsActualVersion, OperationType.Equal, 1);
                if (!ignoreObjectEndDate)
                {
                    AddSupportActivityDates(updateQuery.Where, group.TableName, group);
                }
            }
            else
            {
                updateQuery.WithTerm(group.TableName, SystemFields.Id, OperationType.Equal, accessAlias);
            }

            updateQuery.RecursiveQuery = new CTEQueryBuilder(updateQuery.Table("src", true), updateQuery)
                .AddField("forObject")
                .AddField(SystemFields.AccessId);
            // The anchor reads the group, aliased "main", for the requested ids, limited to actual
            // versions on desktop groups.
            SelectQueryBuilder sqb = updateQuery.RecursiveQuery.RecursiveUnion.AddSelect(group, "main");

            sqb
                .Distinct()
                .AddField(updateQuery.Field("main", SystemFields.Id, "forObject"))
                .WithOneOfTerm("main", SystemFields.Id, objectIds)
                .WithTermIf(group.SupportsDesktop, "main", SystemFields.IsActualVersion, OperationType.Equal, 1);

            // SQL Server links each updated row to its CTE row by id, adds a ROWNUM <= 1 term, and
            // on desktop groups also requires the actual version.
            if (database.DatabaseServer == DatabaseServerType.SqlServer)
            {
                updateQuery.LinkToCteTerm = new TermBlock(updateQuery, "LinkToCTE");
                updateQuery.LinkToCteTerm.AddTerm(group.TableName, SystemFields.Id, OperationType.Equal, accessAlias);
                updateQuery.LinkToCteTerm.AddTerm("ROWNUM", "<=", 1);
                if (group.SupportsDesktop)
                {
                    updateQuery.LinkToCteTerm.AddTerm(group.TableName, SystemFields.IsActualVersion, OperationType.Equal, 1);
                }
            }
            else
            {
                updateQuery
                    .WithTerm(group.TableName, SystemFields.Id, OperationType.Equal, accessAlias)
                    .WithTermIf(group.SupportsDesktop, group.TableName, SystemFields.IsActualVersion, OperationType.Equal, 1);
            }

            // A left join keeps objects without an active type-2 right on themselves; for those
            // objects xar.PrimaryKey is NULL, which the CASE below tests.
            TermBlock join = sqb
                .AddJoin(SystemTables.xAccessRights, "xar", JoinType.LeftOuter, false).On;
            join.AddTerm("xar", Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId);
            join.AddTerm("xar", Fields.xAccessRights.AccessTypeID, OperationType.Equal, 2);
            join.AddTerm("xar", Fields.xAccessRights.ObjectID, OperationType.Equal, "main", SystemFields.Id);
            join.AddTerm(database.Naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now());
            join.AddTerm(database.Naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());

            if (group.HierarchyType == ParameterGroupHierarchyType.None)
            {
                // CASE: no own right gives 0, otherwise main.Id. For example, object 15 with an
                // active right maps to 15, and without one it maps to 0.
                CaseField subCaseField = CaseFieldBuilder
                    .BuildTemplate(sqb, string.Empty)
                    .When(new Term(sqb.Field("xar", Fields.xAccessRights.PrimaryKey), OperationType.Is, database.ValuesManager.NullValueString))
                    .Then(0)
                    .Else(sqb.Field("main", SystemFields.Id));
                sqb.AddField(string.Empty, subCaseField.ToString(), SystemFields.AccessId.EnumToString());

                // Off SQL Server, only objects whose stored AccessId differs from the computed
                // value enter the CTE.
                if (!updateIsAllowed)
                {
                    sqb.WithTerm("main", SystemFields.AccessId, OperationType.NotEqual, subCaseField.ToString());
                }
            }
            else
            {
                CaseField subCaseField = CaseFieldBuilder.BuildTemplate(sqb, string.Empty);
                // Recursive member: starts from src rows and returns each child's Id with the
                // AccessId carried from src.
                SelectQueryBuilder childrenQuery = updateQuery.RecursiveQuery.RecursiveUnion.AddSelect("src")
                    .AddField("child", SystemFields.Id)
                    .AddField("src", SystemFields.AccessId);

                if (group.HierarchyType == ParameterGroupHierarchyType.Simple)
                {
                    // Simple: without its own right, an object takes its parent's AccessId, or 0
                    // when the parent is missing. For example, object 15 under parent 3 whose
                    // AccessId is 3 gets 3.
                    subCaseField
                        .When(new Term(sqb.Field("xar", Fields.xAccessRights.PrimaryKey), OperationType.Is, database.ValuesManager.NullValueString))
                        .Then(database.SystemFunctions.IsNull(sqb.Field("parent", SystemFields.AccessId), "0"))
                        .Else(sqb.Field("main", SystemFields.Id));

                    join = sqb.AddJoin(group, "parent", JoinType.LeftOuter).On;
                    join.AddTerm("main", SystemFields.ParentId, OperationType.Equal, "parent", SystemFields.Id);

                    // Children of forObject are walked only if they are not their own access
                    // object and do not already hold the new value, so recursion stops at both
                    // kinds of child.
                    join = childrenQuery.AddJoin(group, "child").On;
                    join.AddTerm("child", SystemFields.ParentId, OperationType.Equal, accessAlias);
                    join.AddTerm("child", SystemFields.AccessId, OperationType.NotEqual, "child", SystemFields.Id);
                    join.AddTerm("child", SystemFields.AccessId, OperationType.NotEqual, accessClause);
                    if (group.SupportsDesktop)
                    {
                        join.AddTerm("child", SystemFields.IsActualVersion, OperationType.Equal, 1);
                    }

                    if (!ignoreObjectEndDate)
                    {
                        AddSupportActivityDates(sqb.Where, "main", group);
                    }
                }
                else if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
                {
                    // Loads the hierarchy group through a session-less gateway when the caller
                    // passed none.
                    if (hierarchyGroup == null)
                    {
                        hierarchyGroup = new ParameterGroupsGateway(database, (ClientSessionData)null).GetHierarchyGroup(((PrimaryKey)group.Key).Id, false);
                    }

                    subCaseField
                        .When(new Term(sqb.Field("xar", Fields.xAccessRights.PrimaryKey), OperationType.Is, database.ValuesManager.NullValueString))
                        .Then(sqb.SysFunc.IsNull(sqb.Field("parent", SystemFields.AccessId), "0"))
                        .Else(sqb.Field("main", SystemFields.Id));

                    // The hierarchy row of main, with ParameterType 1, supplies ParentId, through
                    // which the parent group row is reached; activity-date terms are judged on the
                    // hierarchy group.
                    join = sqb.AddJoin(hierarchyGroup, "h", JoinType.LeftOuter).On;
                    join.AddTerm("h", SystemFields.Id, OperationType.Equal, "main", SystemFields.Id);
                    join.AddTerm("h", SystemFields.ParameterType, OperationType.Equal, 1);
                    sqb.AddJoin(group, "parent", JoinType.LeftOuter).On
                        .AddTerm("parent", SystemFields.Id, OperationType.Equal, "h", SystemFields.ParentId);
                    AddSupportActivityDates(join, "h", hierarchyGroup);

                    // Children come from hierarchy rows whose ParentId is forObject, matched to
                    // group rows that are not their own access object.
                    join = childrenQuery.AddJoin(hierarchyGroup, "h").On;
                    join.AddTerm("h", SystemFields.ParentId, OperationType.Equal, accessAlias);
                    join.AddTerm("h", SystemFields.ParameterType, OperationType.Equal, 1);

                    join = childrenQuery.AddJoin(group, "child").On;
                    join.AddTerm("child", SystemFields.Id, OperationType.Equal, "h", SystemFields.Id);
                    join.AddTerm("child", SystemFields.Id, OperationType.NotEqual, "child", SystemFields.AccessId);
                    if (group.SupportsDesktop)
                    {
                        join.AddTerm("child", SystemFields.IsActualVersion, OperationType.Equal, 1);
                    }
                }
                else
                {
                    throw new NotSupportedException(group.HierarchyType.EnumToString());
                }

                // ISNULL turns any NULL result of the CASE into 0, so the CTE always gives a
                // concrete AccessId.
                sqb.AddField(string.Empty, database.SystemFunctions.IsNull(subCaseField.ToString(), "0"), SystemFields.AccessId.EnumToString());
            }

            return updateQuery;
        }

        /// <summary>
        /// Returns the distinct users named by the given rights rows.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessRightsUserIdsQuery(DatabaseGateway database, IReadOnlyCollection<int> primaryKeys)
        {
            DatabaseNaming naming = database.Naming;
            return SelectQueryBuilder.Create(SystemTables.xAccessRights, database)
                .AddField(naming.GetFieldName(Fields.xAccessRights.UserID))
                .WithOneOfTerm(naming.GetFieldName(Fields.xAccessRights.PrimaryKey), primaryKeys)
                .Distinct();
        }

        /// <summary>
        /// Returns the distinct users who have a currently active right on any of the given objects
        /// of the reference.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessRightsUserIdsQuery(DatabaseGateway database, int referenceId, IReadOnlyCollection<int> objectIds)
        {
            DatabaseNaming naming = database.Naming;
            return SelectQueryBuilder.Create(SystemTables.xAccessRights, database)
                .AddField(naming.GetFieldName(Fields.xAccessRights.UserID))
                .WithTerm(naming.GetFieldName(Fields.xAccessRights.ReferenceID), "=", referenceId)
                .WithOneOfTerm(naming.GetFieldName(Fields.xAccessRights.ObjectID), objectIds)
                .WithTerm(naming.GetFieldName("", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now())
                .WithTerm(naming.GetFieldName("", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now())
                .Distinct();
        }

        /// <summary>
        /// Returns (ForObjectId, ChildrenId) pairs: each requested object paired with itself and
        /// with every descendant reached through nodes that are not their own access object. For
        /// example, 10 with child 11 and grandchild 12, both inheriting, gives (10,10), (10,11) and
        /// (10,12). If 11 were its own access object, neither 11 nor 12 would appear.
        /// </summary>
        public static SelectQueryBuilder BuildGetAccessDependedObjects(Gateway gateway, ParameterGroup reference, IReadOnlyCollection<int> objectIds)
        {
            DatabaseGateway database = gateway.Database;
            DatabaseNaming naming = database.Naming;
            string raw = naming.GetFieldName("rawData");
            string objects = naming.GetFieldName("Objects");
            string hierarchy = naming.GetFieldName("Hierarchy");
            string foreignObjIdName = naming.GetFieldName("ForObjectId");
            string childIdName = naming.GetFieldName("ChildrenId");

            // The outer query reads both columns from the recursive CTE named rawData.
            SelectQueryBuilder result = SelectQueryBuilder.Create(raw, raw, database, false, true)
                .AddField(foreignObjIdName)
                .AddField(childIdName);

            CTEQueryBuilder cte = new CTEQueryBuilder(raw, result)
                .AddField(foreignObjIdName)
                .AddField(childIdName);
            result.RecursiveQueries.AddCteQuery(cte, -1);

            // Anchor: each requested object paired with itself, filtered by the desktop terms.
            SelectQueryBuilder sqb = SelectQueryBuilder.Create(reference, objects, database)
                .AddField(objects, SystemFields.Id, foreignObjIdName)
                .AddField(objects, SystemFields.Id, childIdName)
                .WithOneOfTerm(SystemFields.Id, objectIds);

            ReferenceTermsBuilder.AddDesktopTerms(objects, sqb.Where, reference.SupportsDesktop, reference.SupportsRecycleBin, gateway.ClientViewId, null, false);
            cte.RecursiveUnion.AddSelectQuery(sqb);

            SelectQueryBuilder case1;
            string aliasParameterGroup;
            TermBlock resultTermBlock;
            switch (reference.HierarchyType)
            {
                case ParameterGroupHierarchyType.Simple:
                    // Simple step: rows whose ParentId is a collected ChildrenId, excluding rows
                    // that are their own access object, while ForObjectId is carried along
                    // unchanged.
                    case1 = SelectQueryBuilder.Create(raw, raw, database, false, true)
                        .AddField(raw, foreignObjIdName)
                        .AddField(objects, SystemFields.Id, childIdName)
                        .WithTerm(objects, SystemFields.AccessId, OperationType.NotEqual, objects, SystemFields.Id);

                    Join join = case1.AddJoin(reference, objects, JoinType.Inner);
                    join.On.AddTerm(raw, childIdName, OperationType.Equal, objects, SystemFields.ParentId);
                    aliasParameterGroup = objects;
                    resultTermBlock = join.On;
                    break;

                case ParameterGroupHierarchyType.Complex:
                    ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(gateway);
                    ParameterGroup hierarchyGroup = parameterGroupsGateway.GetHierarchyGroup(((PrimaryKey)reference.Key).Id, false);

                    // Complex step: hierarchy rows with ParameterType 1 under a collected id,
                    // joined to reference rows with the same id that are not their own access
                    // object.
                    case1 = SelectQueryBuilder.Create(raw, raw, database, false, true)
                        .AddField(raw, foreignObjIdName)
                        .AddField(objects, SystemFields.Id, childIdName)
                        .WithTerm(objects, SystemFields.AccessId, OperationType.NotEqual, objects, SystemFields.Id)
                        .WithTerm(hierarchy, SystemFields.ParameterType, OperationType.Equal, database.Escape(1));

                    join = case1.AddJoin(hierarchyGroup, hierarchy, JoinType.Inner);
                    join.On.AddTerm(raw, childIdName, OperationType.Equal, hierarchy, SystemFields.ParentId);
                    aliasParameterGroup = hierarchy;
                    resultTermBlock = join.On;

                    join = case1.AddJoin(reference, objects, JoinType.Inner);
                    join.On.AddTerm(hierarchy, SystemFields.Id, OperationType.Equal, objects, SystemFields.Id);

                    ReferenceTermsBuilder.AddDesktopTerms(objects, join.On, reference.SupportsDesktop, reference.SupportsRecycleBin, gateway.ClientViewId, null, false);
                    break;

                default:
                    // Non-hierarchical references are rejected, so callers must only pass
                    // references that have a hierarchy.
                    throw new NotSupportedException("HierarchyType");
            }

            // Desktop terms on the hierarchy join keep deleted or non-current nodes out of the
            // walk before the step joins the CTE union.
            ReferenceTermsBuilder.AddDesktopTerms(aliasParameterGroup, resultTermBlock, reference.SupportsDesktop, reference.SupportsRecycleBin, gateway.ClientViewId, null, false);
            cte.RecursiveUnion.AddSelectQuery(case1);

            return result;
        }
    }
}
