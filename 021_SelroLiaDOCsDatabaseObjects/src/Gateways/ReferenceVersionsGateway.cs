/*
 * Reads and deletes versions of objects that belong to one reference-type parameter group. Both
 * constructors resolve the group once through InitGroup, and every version lookup is then built
 * against the stored ParameterGroup. The version lookups each build a single-row select and return
 * its integer result. The actuality check also adds history terms when the group supports desktop.
 * DeleteObjectsVersion keeps only the objects the user may delete, writes access-log records for
 * the others, logs the deletion when the group logs data, and then runs one batch of delete and
 * changelist update queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class ReferenceVersionsGateway : Gateway
    {
        /// <summary>
        /// Alias for the group table, shared by the field, term and order clauses of the version
        /// lookups so they all refer to the same source.
        /// </summary>
        private const String _aliasRef = "ref";

        public ReferenceVersionsGateway(Int32 groupId, DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
            this.InitGroup(groupId);
        }

        public ReferenceVersionsGateway(Int32 groupId, Gateway gateway) : base(gateway)
        {
            this.InitGroup(groupId);
        }

        public ParameterGroup ParameterGroup { get; private set; }

        /// <summary>
        /// Both constructors call this. An unknown group id raises a fault and a non-Reference
        /// group raises InvalidOperationException, so an instance only ever holds a reference
        /// group.
        /// </summary>
        private void InitGroup(Int32 groupId) 
        {
            ParameterGroupsGateway gateway = new ParameterGroupsGateway(this);
            this.ParameterGroup = gateway.GetParameterGroup(groupId) ?? throw Fault.Build(FaultType.UnsupportedValue, $"groupId = {groupId}");
            if (!this.ParameterGroup.GroupType.OneOf(ParameterGroupType.Reference))
                throw new InvalidOperationException(this.ParameterGroup.GroupType.EnumToString());
        }

        /// <summary>
        /// True only when the version stored as actual equals the given version. For example, if
        /// the actual version is 3 and the caller passes 2, the result is false.
        /// </summary>
        public Boolean IsObjectVersionActual(Guid objectGuid, Int32 version) => this.GetObjectActualVersion(objectGuid) == version;
        public Boolean IsObjectVersionActual(Int32 objectid, Int32 version) => this.GetObjectActualVersion(objectid) == version;
        /// <summary>
        /// The query selects the constant 1 from at most one matching row. ExecuteInt therefore
        /// equals 1 only when some row meets every term.
        /// </summary>
        public Boolean CheckIsObjectVersionActual(Int32 objectId, Int32 version, DateTime editDateTime)
        {
            using (var session = new DatabaseSession(this.Database))
            {
                var actualQuery = this.BuildIsActualObjectVersionQuery(objectId, version, editDateTime);
                return actualQuery.ExecuteInt() == 1;
            }
        }
        private SelectQueryBuilder BuildIsActualObjectVersionQuery(Int32 objectId, Int32 version, DateTime editDateTime)
        {
            // SupportsDesktop decides how actuality is tested. Without it, the IsActualVersion
            // flag is enough. With it, the flag term is skipped and ReferenceTermsBuilder adds the
            // actuality terms for the client view.
            Boolean isBackLogEnabled = this.ParameterGroup.SupportsDesktop;
            
            SelectQueryBuilder query = SelectQueryBuilder.Create(this.ParameterGroup, this.Database).AddValueField(1, "IsActual")
                .WithTerm(SystemFields.ObjectID, "=", objectId)
                .WithTerm(SystemFields.ObjectVersion, "=", version)
                .WithTermIf(!isBackLogEnabled, SystemFields.IsActualVersion, "=", 1)
                .SetTop(1);

            //если включена история/возможны откаты, то нужно учитывать VersionDeleted (хотя вроде там не может быть перехода в статус окончания жизни)
            if (isBackLogEnabled)
            {
                // ReferenceTermsBuilder is given the bare table name rather than query.TableName
                // as stored in the builder.
                String tableNameOnly = this.Database.Naming.GetTableNameOnly(query.TableName);
                ReferenceTermsBuilder.AddActualVersionTerms(tableNameOnly, query.Where, this.ClientViewId);
            }

            //для жц учитываем дату модификации ссылки
            if (this.ParameterGroup.GroupType.OneOf(ParameterGroupType.Reference))
            {
                // Rows edited after editDateTime do not match. So a version that was changed later
                // than the caller's timestamp counts as not actual, even when its number is right.
                query.WithTerm(SystemFields.EditDate, "<=", query.EscapeDateTimeAsIs(editDateTime));
            }

            return query;
        }
        
        /// <summary>
        /// Looks up by GUID, filters on the IsActual flag and takes the first row only.
        /// </summary>
        public Int32 GetObjectActualVersion(Guid objectGuid)
        {
            var query = SelectQueryBuilder.Create(this.ParameterGroup, _aliasRef, this.Database)
                .AddField(_aliasRef, SystemFields.ObjectVersion)
                .WithTerm(_aliasRef, SystemFields.ObjectGUID, "=", this.Database.Escape(objectGuid))
                .WithTerm(_aliasRef, SystemFields.IsActual, "=", 1);
            query.Top = 1;

            return query.ExecuteInt();
        }
        
        public Int32 GetObjectActualVersion(Int32 objectId)
        {
            var query = SelectQueryBuilder.Create(this.ParameterGroup, _aliasRef, this.Database)
                .AddField(_aliasRef, SystemFields.ObjectVersion)
                .WithTerm(_aliasRef, SystemFields.ObjectID, "=", this.Database.Escape(objectId))
                .WithTerm(_aliasRef, SystemFields.IsActual, "=", 1);
            query.Top = 1;

            return query.ExecuteInt();
        }
        
        /// <summary>
        /// Has no actuality filter: it sorts by version in descending order and takes one row. With
        /// versions 1, 2 and 3 stored it returns 3, even when version 2 is the actual one.
        /// </summary>
        public Int32 GetObjectLastVersion(Guid objectGuid)
        {
            var query = SelectQueryBuilder.Create(this.ParameterGroup, _aliasRef, this.Database)
                .AddField(_aliasRef, SystemFields.ObjectVersion)
                .WithTerm(_aliasRef, SystemFields.ObjectGUID, "=", this.Database.Escape(objectGuid))
                .AddOrder(_aliasRef, SystemFields.ObjectVersion, SortOrder.Descending);
            query.Top = 1;

            return query.ExecuteInt();
        }
        
        public Int32 GetObjectLastVersion(Int32 objectId)
        {
            var query = SelectQueryBuilder.Create(this.ParameterGroup, _aliasRef, this.Database)
                .AddField(_aliasRef, SystemFields.ObjectVersion)
                .WithTerm(_aliasRef, SystemFields.ObjectID, "=", this.Database.Escape(objectId))
                .AddOrder(_aliasRef, SystemFields.ObjectVersion, SortOrder.Descending);
            query.Top = 1;

            return query.ExecuteInt();
        }

        /// <summary>
        /// The group is read again from groupId for the access check and the logging. The delete
        /// queries themselves target this.ParameterGroup, and the changelist terms use groupId.
        /// </summary>
        public Boolean DeleteObjectsVersion(Int32 groupId, List<ObjectVersion> objectsWithVersion)
        {
            var pg = DatabaseObjectsReader.GetParameterGroup(groupId, this.Database);

            var allObjIds = objectsWithVersion.Select(o => o.ObjectId);

            // оставляем только доступные по DeleteReferenceObjectVersion
            var allowedObjects =
                new AccessGateway(this).GetAllowedObjects(AccessCommandId.ObjectVersionDelete, pg,
                    allObjIds);

            IEnumerable<Int32> allowedObjIds = allowedObjects.Select(allowedObject => allowedObject.ObjectId);
            
            // Except yields distinct ids. An object that was requested with several versions and
            // was denied therefore gets only one denied record.
            foreach (var objId in allObjIds.Except(allowedObjIds).ToList())
            {
                var acLogRecord = new AccessesLogRecord(AccessesLog.AccessesLogEventType.DeleteReferenceObjectVersionDenied,
                    this.Session.UserId, this.Session.HostId, pg.Key.Guid, objId);
                
                WriterAccessesLogRecord wr = new WriterAccessesLogRecord();
                wr.WriteLogRecord(acLogRecord);
            }


            // Keeps every requested version of each allowed object and drops the rest, so the
            // later steps only see permitted objects.
            objectsWithVersion = objectsWithVersion
                .Where(obj => allowedObjects.Any(allObj => allObj.ObjectId == obj.ObjectId)).ToList();
            
            // This runs before the batch, so the reader below still finds the versions it
            // describes.
            if (pg.LogData)
            {
                var logParamGroup = new DataLogParameterGroup(pg);
                var logSession = new LogSession(this.Session);

                var ridr = new ReferenceObjectDescriptionReader(this.Database, this.Session,
                    pg.Key.Id);
                
                var objectsToLog = new List<(DataLogContext logContext, ReferenceObjectDescription obj)>(objectsWithVersion.Count);

                List<ObjectVersion> forLog = new List<ObjectVersion>();
                // Builds new ObjectVersion values that carry only the id and the version of each
                // filtered entry.
                forLog.AddRange(objectsWithVersion.Select(x => new ObjectVersion(x.ObjectId, x.Version)));
                var versions = ridr.GetReferenceObjects(forLog);

                foreach (var reference in versions)
                {
                    var oldObj = reference.Value;

                    // The class is resolved from its GUID through ClassesCache. Each object gets
                    // its own DataLogContext, which shares the group, the log session and the date
                    // and event-GUID providers.
                    var classObject = new LogClassObject(ClassesCache.GetOrAdd(oldObj.ClassDescription.Guid));
                    
                    var logContext = new DataLogContext(logParamGroup, classObject, logSession,
                        this.ObjectActionDateTimeProvider, this.EventGuidProvider);
                        
                    objectsToLog.Add((logContext, oldObj));
                }

                var dataLogger = new DataLoggerObjects();

                dataLogger.LogEventDeleteVersionRecords(objectsToLog);
            }
            

            // Each allowed object adds two queries to the batch, a delete and an update, and all
            // of them run together at the end.
            Batch batch = new Batch(this.Database);

            foreach (var obj in objectsWithVersion)
            {
                DeleteQueryBuilder delQuery= DeleteQueryBuilder.Create(this.ParameterGroup, this.Database)
                    .WithTerm(SystemFields.ObjectID, OperationType.Equal.GetOperation(), obj.ObjectId)
                    .WithTerm(SystemFields.ObjectVersion, OperationType.Equal.GetOperation(), obj.Version);
                // The delete happens only if this select finds nothing. It looks for a
                // changelist-object row with the same group, object and version whose joined
                // changelist has a label different from the database's empty-string value. So a
                // version recorded under such a changelist is not removed.
                delQuery.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.ChangelistObjects, "clo", this.Database);
                delQuery.CheckNotExistsSelect.AddField("clo", Fields.ChangelistObjects.ObjectID);
                delQuery.CheckNotExistsSelect
                    .WithTerm("clo", Fields.ChangelistObjects.GroupID, OperationType.Equal.GetOperation(), groupId)
                    .WithTerm("clo", Fields.ChangelistObjects.ObjectID, OperationType.Equal.GetOperation(), obj.ObjectId)
                    .WithTerm("clo", Fields.ChangelistObjects.ObjectVersion, OperationType.Equal.GetOperation(),
                        obj.Version)
                    .WithTerm(Fields.Changelists.Label, OperationType.NotEqual.GetOperation(),
                        delQuery.Database.ValuesManager.EmptyStringValue);
                // A left outer join links each changelist-object row to its changelist by the
                // changelist's key, so that the label term can be tested.
                delQuery.CheckNotExistsSelect.AddJoin(SystemTables.Changelists, "cl", JoinType.LeftOuter).On
                    .AddTerm("cl", Fields.Changelists.PK, OperationType.Equal.GetOperation(), "clo",
                        Fields.ChangelistObjects.ChangelistID);
                batch.AddQuery(delQuery);

                // Sets VersionDeleted on the changelist-object rows for this group, object and
                // version. Rows whose SourceVersion equals that same version are left unchanged.
                FieldValuesQueryBuilder updQuery = UpdateQueryBuilder
                    .Create(SystemTables.ChangelistObjects, this.Database)
                    .SetFieldValue(Fields.ChangelistObjects.VersionDeleted, "1")
                    .WithTerm(Fields.ChangelistObjects.GroupID, OperationType.Equal.GetOperation(), groupId)
                    .WithTerm(Fields.ChangelistObjects.ObjectID, OperationType.Equal.GetOperation(), obj.ObjectId)
                    .WithTerm(Fields.ChangelistObjects.ObjectVersion, OperationType.Equal.GetOperation(), obj.Version)
                    .WithTerm(Fields.ChangelistObjects.SourceVersion, OperationType.NotEqual.GetOperation(), obj.Version);
                batch.AddQuery(updQuery);
            }

            // True when the batch reports a count above zero. When no object was allowed, the
            // batch holds no queries.
            return batch.Execute() > 0;
        }
    }
}
