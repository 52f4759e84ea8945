/*
 * Reads the desktop table, which links client views to parameter groups and object keys, and turns
 * it into per-group object lists, counts and existence checks, and reads changelist history. Each
 * public method opens a DatabaseSession and, where it reads the desktop, first collects the
 * distinct group IDs found there. It then keeps only groups that are active references and queries
 * each group in turn through ReferenceGateway, with DesktopObjectsQueryModifier adding the desktop
 * join. The static settings builders add an extra state entry for administrators only when admins
 * are exempt from access checks. GetChangelists builds a separate filtered join of changelists
 * with hosts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesktopGateway : DesktopBaseGateway
    {
        public DesktopGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
        }

        /// <summary>
        /// Returns key lists grouped by parameter group for objects in an error state that belong
        /// to client views visible to the session. Groups that are missing, not references or not
        /// Normal are skipped, so they are absent from the result.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> GetErrorDesktopObjects()
        {
            var parameterGroupGateway = new ParameterGroupsGateway(this);
            var accessGateway = new AccessGateway(this);

            ParameterGroupsWithIdentifiers<int> clientViewIdsMap = new ParameterGroupsWithIdentifiers<int>();
            List<int> parameterGroupIds = new();

            // The desktop read and every per-group query below run inside this one session, which
            // the using block closes at the end.
            using (new DatabaseSession(Database))
            {
                // This is passed as a query value rather than a list of IDs, and it is reused
                // twice: once to filter desktop rows by client view and once to filter objects by
                // author.
                var clientViewsQuery = GetAvailableClientViewIds();
                var selectQuery = SelectQueryBuilder.Create(SystemTables.Desktop, Database);
                selectQuery.AddField(Fields.Desktop.GroupID);
                selectQuery.WithOneOfTerm(Fields.Desktop.ClientViewID, clientViewsQuery);
                selectQuery.Distinct = true;
                using (DbDataReader reader = selectQuery.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        parameterGroupIds.Add(reader.GetInt32(0));
                    }
                }

                // IDs are collected fully before this loop, so the reader above is closed before
                // any further query is issued.
                foreach (var parameterGroupId in parameterGroupIds)
                {
                    var parameterGroup = parameterGroupGateway.GetParameterGroup(parameterGroupId);

                    bool IsReferenceActive(ParameterGroup reference) => reference.GroupType == ParameterGroupType.Reference && reference.ActivityStatus == GroupActivityStatus.Normal;
                    if (parameterGroup is null || !IsReferenceActive(parameterGroup))
                    {
                        continue;
                    }
                    SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(parameterGroup, Database);
                    queryBuilder.AddField(SystemFields.PrimaryKey);
                    queryBuilder.WithOneOfTerm(SystemFields.State, ReferenceDataObject.ErrorStates);
                    queryBuilder.WithOneOfTerm(SystemFields.ObjectAuthor, clientViewsQuery);
                    // Adds read-access conditions to the WHERE block, so only primary keys the
                    // session may read are returned.
                    accessGateway.AddAccessTerms(parameterGroup, null, queryBuilder, queryBuilder.Where, AccessCommandId.ObjectRead, false);

                    List<int> referenceIds = queryBuilder.Get<List<int>>(false);
                    clientViewIdsMap.AddObjects(parameterGroupId, referenceIds);
                }
            }

            return MakeObjectsList(clientViewIdsMap);
        }

        /// <summary>
        /// Returns the distinct group IDs in the desktop table. A null or empty collection means no
        /// client view filter, so every group with desktop rows is returned.
        /// </summary>
        private List<int> GetCheckedOutReferences(IReadOnlyCollection<int> clientViewIDs)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Desktop, Database);
            query.Distinct = true;
            query.AddField(Fields.Desktop.GroupID);

            // если передали вьюхи, то вытаскиваем объекты только по ним, иначе по всем
            if (clientViewIDs != null && clientViewIDs.Count > 0)
            {
                query.WithOneOfTerm(Fields.Desktop.ClientViewID, clientViewIDs);
            }

            return query.Get<List<int>>(false);
        }

        /// <summary>
        /// Loads the given groups and keeps only those of type Reference with Normal activity
        /// status. The Where filter is lazy and is applied when the caller enumerates the result.
        /// </summary>
        private IEnumerable<ParameterGroup> GetActiveReferences(List<int> referenceIds)
        {
            bool IsReferenceActive(ParameterGroup reference) => reference.GroupType == ParameterGroupType.Reference && reference.ActivityStatus == GroupActivityStatus.Normal;
            ParameterGroupsGateway parameterGroupGateway = new ParameterGroupsGateway(this);
            return parameterGroupGateway.GetParameterGroups(referenceIds, false).Where(IsReferenceActive);
        }

        /// <summary>
        /// Inner-joins the desktop table as alias D, so only objects whose primary key and group ID
        /// appear there are kept. Objects are further limited by author: authored by one of the
        /// given views, or, when none are given, authored by 0.
        /// </summary>
        internal static void DesktopObjectsQueryModifier(SelectQueryBuilder query, int[] clientViewIDs, ParameterGroup reference)
        {
            TermBlock on = query.AddJoin(SystemTables.Desktop, "D", JoinType.Inner).On;
            on.AddTerm("D", Fields.Desktop.ObjectPK, OperationType.Equal, reference, SystemFields.PrimaryKey);
            on.AddTerm("D", Fields.Desktop.GroupID, OperationType.Equal, reference.Key.Id);
            // With a null or empty array, GetCheckedOutReferences still scans every group, but
            // this branch keeps only objects whose author is 0.
            if (!clientViewIDs.IsNullOrEmpty())
            {
                on.AddOneOfTerm(reference, SystemFields.ObjectAuthor, clientViewIDs);
            }
            else
            {
                on.AddTerm(reference, SystemFields.ObjectAuthor, OperationType.Equal, 0);
            }
        }

        /// <summary>
        /// Builds load settings for one reference group in the given mode, asking for children
        /// counts and restricting loading to that group's ID.
        /// </summary>
        private static DataLoadSettings CreateDesktopObjectsLoadSettings(ParameterGroup reference, DataLoadSettings.LoadingMode loadMode, ClientSessionData clientSession)
        {
            var loadSettings = new DataLoadSettings
            {
                LoadMode = loadMode,
                LoadChildrenCount = true,
                States = new List<ReferenceDataObject.States>(2)
                {
                    ReferenceDataObject.States.Normal,
                    ReferenceDataObject.States.Normal
                }
            };

            // The extra state entry is added only when the session is an administrator and
            // AccessGateway.AccessRightsChecksAdmins is false.
            if (clientSession.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
            {
                loadSettings.States.Add(ReferenceDataObject.States.Normal);
            }

            loadSettings.LoadParameters.Groups.Add(reference.Key.Id);

            return loadSettings;
        }

        /// <summary>
        /// Same state rules as CreateDesktopObjectsLoadSettings, but for object loading. The
        /// group's default parameter is requested only when its ID is positive, so 0 or a negative
        /// value adds no parameter.
        /// </summary>
        internal static ObjectLoadSettings CreateDesktopLoadSettings(ParameterGroup referenceGroup, ClientSessionData clientSession)
        {
            ObjectLoadSettings loadSettings = new ObjectLoadSettings
            {
                Parameters = new List<LoadParameter>(),
                CheckRelations = new List<CheckRelation>(),
                States = new List<ReferenceDataObject.States>(2)
                {
                    ReferenceDataObject.States.Normal,
                    ReferenceDataObject.States.Normal
                }
            };

            if (clientSession.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
            {
                loadSettings.States.Add(ReferenceDataObject.States.Normal);
            }

            if (referenceGroup.DefaultParameterId > 0)
            {
                loadSettings.Parameters.Add(new LoadParameter(referenceGroup.DefaultParameterId));
            }

            return loadSettings;
        }

        /// <summary>
        /// Returns as soon as one active reference group reports any matching object, so later
        /// groups are not queried. It returns false when the desktop has no rows for the views or
        /// no group passes the filter.
        /// </summary>
        public bool HasDesktopObjects(int[] clientViewIDs)
        {
            using (new DatabaseSession(Database))
            {
                List<int> referenceIds = GetCheckedOutReferences(clientViewIDs);
                if (referenceIds.Count == 0)
                {
                    return false;
                }

                foreach (ParameterGroup reference in GetActiveReferences(referenceIds))
                {
                    // CheckExistence mode lets the reference gateway answer yes or no rather than
                    // load rows.
                    DataLoadSettings loadSettings = CreateDesktopObjectsLoadSettings(reference, DataLoadSettings.LoadingMode.CheckExistence, Session);
                    if (new ReferenceGateway(this, reference) { SupportsDesktop = false }.HasReferenceData(loadSettings, query => DesktopObjectsQueryModifier(query, clientViewIDs, reference)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sums per-group counts. For example, two active groups with 3 and 5 matching desktop
        /// objects give 8. Groups that are inactive or not references add nothing.
        /// </summary>
        public int GetDesktopObjectsCount(int[] clientViewIDs)
        {
            int totalCount = 0;

            using (new DatabaseSession(Database))
            {
                List<int> referenceIds = GetCheckedOutReferences(clientViewIDs);
                if (referenceIds.Count == 0)
                {
                    return 0;
                }

                foreach (ParameterGroup reference in GetActiveReferences(referenceIds))
                {
                    DataLoadSettings loadSettings = CreateDesktopObjectsLoadSettings(reference, DataLoadSettings.LoadingMode.CountOnly, Session);
                    ReferenceGateway referenceGateway = new ReferenceGateway(this, reference) { SupportsDesktop = false };
                    totalCount += referenceGateway.GetReferenceDataCount(loadSettings, query => DesktopObjectsQueryModifier(query, clientViewIDs, reference));
                }
            }

            return totalCount;
        }

        /// <summary>
        /// Returns the active reference groups that have desktop rows for the given views, or an
        /// empty list. ToList runs inside the session so the group list is fully built before the
        /// session closes.
        /// </summary>
        public List<ParameterGroup> GetDesktopReferenceGroups(int[] clientViewIDs)
        {
            using (new DatabaseSession(Database))
            {
                List<int> referenceIds = GetCheckedOutReferences(clientViewIDs);
                if (referenceIds.Count == 0)
                {
                    return new List<ParameterGroup>();
                }

                return GetActiveReferences(referenceIds).ToList();
            }
        }

        /// <summary>
        /// Returns one entry per active reference group, keyed by group ID. A group is added even
        /// when its loaded list holds no objects.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> GetDesktopObjects(int[] clientViewIDs)
        {
            var result = new List<GroupObjects<ReferenceDataObject>>();

            using (new DatabaseSession(Database))
            {
                List<int> referenceIds = GetCheckedOutReferences(clientViewIDs);
                if (referenceIds.Count == 0)
                {
                    return result;
                }

                foreach (ParameterGroup reference in GetActiveReferences(referenceIds))
                {
                    DataLoadSettings loadSettings = CreateDesktopObjectsLoadSettings(reference, DataLoadSettings.LoadingMode.Select, Session);
                    var referenceGateway = new ReferenceGateway(this, reference) { SupportsDesktop = false };
                    var resultList = referenceGateway.GetReferenceData(loadSettings, query => DesktopObjectsQueryModifier(query, clientViewIDs, reference));
                    var resultItem = new GroupObjects<ReferenceDataObject>(reference.Key.Id, resultList);
                    result.Add(resultItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает список наборов изменений, накопившихся на источнике данных.
        /// </summary>
        /// <param name="userId">Уникальный идентификатор пользователя.</param>
        /// <param name="fromDateTime">Дата и время Начала периода, в течении которого необходимо отобразить наборы изменений.</param>
        /// <param name="toDateTime">Дата и время окончания периода, в течении которого необходимо отобразить наборы изменений.</param>
        /// <param name="fromNumber">Номер, начиная с которого необходимо отобразить наборы изменений.</param>
        /// <param name="toNumber">Номер, по который необходимо отобразить наборы изменений.</param>
        /// <param name="hostName">Имя рабочей станции. Если параметр hostName равен null или пустое значение, то отбор по рабочей станции не выполняется.</param>
        /// <param name="loadType">Тип загрузки данных.</param>
        /// <returns>Список наборов изменений</returns>
        public List<Changelist> GetChangelists(int userId, DateTime? fromDateTime, DateTime? toDateTime, int fromNumber, int toNumber, string hostName, ChangelistLoadType loadType)
        {
            // Filters are added in this order: user, date range, number range, label presence and
            // host name. Rows are ordered by date, newest first.
            var result = new List<Changelist>();

            using (new DatabaseSession(Database))
            {
                SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Changelists, "c", Database);
                // Adds the first seven Fields.Changelists values by casting, so reader ordinals 0
                // to 6 follow that enum's order. The host name joined below becomes ordinal 7.
                for (int i = 0; i < 7; i++)
                {
                    query.AddField("c", (Fields.Changelists)i);
                }

                // A left outer join keeps changelists that have no matching host row. For those
                // rows the host name column is null.
                query.AddJoin(SystemTables.Hosts, "h", JoinType.LeftOuter).On.AddTerm("h", Fields.Hosts.HostID, OperationType.Equal, "c",
                    Fields.Changelists.HostID);

                query.AddField("h", Fields.Hosts.HostName).AddOrder("c", Fields.Changelists.Date, SortOrder.Descending);

                // The caller's userId is honoured only for administrators exempt from access
                // checks. Everyone else sees only their own changelists.
                if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
                {
                    userId = UserId;
                }

                if (userId > 0)
                {
                    query.WithTerm("c", Fields.Changelists.UserID, OperationType.Equal, userId);
                }

                if (fromDateTime != null)
                {
                    // Both date bounds are exclusive, so a changelist dated exactly at
                    // fromDateTime or toDateTime is not returned.
                    query.WithTerm("c", Fields.Changelists.Date, OperationType.GreaterThan, query.Escape(fromDateTime.Value));
                }

                if (toDateTime != null)
                {
                    query.WithTerm("c", Fields.Changelists.Date, OperationType.LessThan, query.Escape(toDateTime.Value));
                }

                if (fromNumber > 0)
                {
                    // Number bounds are also exclusive on the primary key. For example, fromNumber
                    // 10 and toNumber 20 return numbers 11 through 19, and 0 or a negative value
                    // disables that bound.
                    query.WithTerm("c", Fields.Changelists.PK, OperationType.GreaterThan, fromNumber);
                }

                if (toNumber > 0)
                {
                    query.WithTerm("c", Fields.Changelists.PK, OperationType.LessThan, toNumber);
                }

                if (userId > 0)
                {
                    query.WithTerm("c", Fields.Changelists.UserID, OperationType.Equal, userId);
                }

                if (fromDateTime != null)
                {
                    query.WithTerm("c", Fields.Changelists.Date, OperationType.GreaterThan, query.Escape(fromDateTime.Value));
                }

                if (toDateTime != null)
                {
                    query.WithTerm("c", Fields.Changelists.Date, OperationType.LessThan, query.Escape(toDateTime.Value));
                }

                if (fromNumber > 0)
                {
                    query.WithTerm("c", Fields.Changelists.PK, OperationType.GreaterThan, fromNumber);
                }

                if (toNumber > 0)
                {
                    query.WithTerm("c", Fields.Changelists.PK, OperationType.LessThan, toNumber);
                }

                // WithoutLabel keeps rows whose label equals the empty string, and WithLabel keeps
                // the rest. Any other load type adds no label filter.
                switch (loadType)
                {
                    case ChangelistLoadType.WithoutLabel:
                        query.WithTerm("c", Fields.Changelists.Label, OperationType.Equal, query.Escape(string.Empty));
                        break;
                    case ChangelistLoadType.WithLabel:
                        query.WithTerm("c", Fields.Changelists.Label, OperationType.NotEqual, query.Escape(string.Empty));
                        break;
                }

                if (!string.IsNullOrEmpty(hostName))
                {
                    // The escaped host name is used as-is as the LIKE pattern. Null or empty adds
                    // no host filter.
                    query.WithTerm("h", Fields.Hosts.HostName, OperationType.Like, query.Escape(hostName));
                }

                using (DbDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Ordinal 3 is selected but not read into the changelist.
                        var changelist = new Changelist(reader.GetInt32(0))
                        {
                            UserId = reader.GetInt32(1),
                            UserName = reader.GetString(2),
                            Date = reader.GetDateTime(4),
                            Comment = reader.GetString(5),
                            Label = reader.GetString(6)
                        };
                        const int hostNameOrdinal = 7;
                        // The null check is needed because of the outer join; without a host row,
                        // HostName is left at its default.
                        if (!reader.IsDBNull(hostNameOrdinal))
                        {
                            changelist.HostName = reader.GetString(hostNameOrdinal);
                        }

                        result.Add(changelist);
                    }
                }
            }

            return result;
        }
    }
};
