/*
 * Imports stages from the legacy database into one default stage scheme in the destination. Run
 * loads the destination schemes, initializes AccessCache if needed, and finds or creates the
 * default scheme by a fixed GUID. For each legacy stage, and for each RefrenceStatus row, it
 * matches an existing destination stage by converted GUID or by name. When nothing matches, it
 * creates the stage and grants access on it. It then adds the stage to the default scheme, saves
 * the scheme and registers the old-to-new key mapping in the import context. ImportObjectsProcess
 * turns paged progress into an overall count.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Import;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Converter.Properties;

namespace SelroLia.DOCs.Converter.Actions
{
    class ImportStagesAction : ImportRefrenceObjectsAction
    {
        private DatabaseSession _destinationDatabaseSession;
        public ImportStagesAction(DatabaseGateway SourceDatabase, int SourceRefrence, Guid SourceGroupGuid, string Caption, SelroLia.DOCs.DatabaseObjects.Import.ImportContext context, bool objectAccess, Guid destinationGroupGuid)
            : base(SourceDatabase, SourceRefrence, SourceGroupGuid, Caption, context, objectAccess, destinationGroupGuid, 2)
        {
            _sourceGroupGuid = SourceGroupGuid;
            this._context = context;
            this.findObjectstTroughLegacy = true;
        }
        protected override void Run(DatabaseSession session)
        {
            // All destination gateways below are built from this session's Database.
            this._destinationDatabaseSession = session;

            using (var sourceDatabaseGateway = DatabaseGateway.CreateSqlGateway(this._sourceDatabase.ServerName, this._sourceDatabase.DatabaseName, this._sourceDatabase.UserName, this._sourceDatabase.Password, 1433, 600))
            {
                var destinationSchemeGateway = new SchemeStageGateway(this._destinationDatabaseSession.Database, this.DefaultSession);
                // Schemes and stages are read once, before the loop, and every row's GUID lookup
                // uses this snapshot.
                var destinationSchemeData = destinationSchemeGateway.GetSchemes(null);
                // AccessGroups is read later to choose the group for new stages, so the cache must
                // be initialized from the destination database first.
                if (!AccessCache.Instance.IsValid)
                    AccessCache.Instance.Initialize(this._destinationDatabaseSession.Database);
                // If no scheme has the fixed GUID, one is created with Id 0 and the resource name
                // and saved, so every imported stage has a scheme to join.
                var defaultScheme = destinationSchemeData.Schemes.FirstOrDefault(s => s.Key.Guid == SelroLia.DOCs.Converter.OldDatabaseMetods.OldObjectsGuid.DefaultOldStagesScheme);
                if (defaultScheme == null)
                {
                    defaultScheme = new Data.Stages.Scheme();
                    defaultScheme.Key = new GuidKey(0, SelroLia.DOCs.Converter.OldDatabaseMetods.OldObjectsGuid.DefaultOldStagesScheme);
                    defaultScheme.Name = Converter.Properties.Resources.DefaultOldStagesScheme;
                    destinationSchemeGateway.SaveScheme(defaultScheme);
                }
                using (var sourceDatabaseSession = new DatabaseSession(sourceDatabaseGateway))
                {
                    // The union adds one row per RefrenceStatus row with StageID 0, an empty
                    // comment and zero flags. Only its caption and rowguid carry data, so each
                    // status is imported as a stage named by its StatusCaption.
                    var cmd = @"Select StageID,Name,Comment,CanEdit,CanEditInclude,NeedSignature,NeedII,NeedGI,StageType,ColorScheme,litera,StageTable.rowguid From StageTable,StageDescription Where StageTable.Code=StageDescription.StageID 
union Select 0,StatusCaption,'',0,0,0,0,0,0,0,'',rowguid From RefrenceStatus";


                    bool canEdit = false;
                    bool canEditInclude = false;
                    using (var stagereader = sourceDatabaseSession.Database.ExecuteReader(cmd, -1, ""))
                        while (stagereader.Read())
                        {
                            var oldStage = new Data.Stages.Stage();
                            oldStage.Key = new Data.GuidKey();
                            // Columns are matched by lower-cased name, so their order in the
                            // SELECT does not matter. Null values are skipped and leave the Stage
                            // defaults.
                            for (var i = 0; i < stagereader.FieldCount; i++)
                            {
                                if (!stagereader.IsDBNull(i))
                                {
                                    if (stagereader.GetName(i).ToLower() == "StageID".ToLower())
                                        oldStage.Key.Id = stagereader.GetInt32(i);
                                    else if (stagereader.GetName(i).ToLower() == "rowguid".ToLower())
                                        oldStage.Key.Guid = stagereader.GetGuid(i);
                                    else if (stagereader.GetName(i).ToLower() == "Name".ToLower())
                                        oldStage.Name = stagereader.GetString(i);
                                    else if (stagereader.GetName(i).ToLower() == "Comment".ToLower())
                                        oldStage.Comment = stagereader.GetString(i);
                                    else if (stagereader.GetName(i).ToLower() == "CanEdit".ToLower())
                                        canEdit = stagereader.GetInt32(i) > 0;
                                    else if (stagereader.GetName(i).ToLower() == "CanEditInclude".ToLower())
                                        canEditInclude = stagereader.GetInt32(i) > 0;
                                }

                            }
                            // A stage is matched first by the GUID that CompareStageGuid derives
                            // from the legacy rowguid, then by name. A new stage is created only
                            // when both lookups fail.
                            var stage = destinationSchemeData.Stages.FirstOrDefault(st => st.Key.Guid == SelroLia.DOCs.Converter.OldDatabaseMetods.OldObjectsGuid.CompareStageGuid(oldStage.Key.Guid));
                            if (stage == null)
                                stage = destinationSchemeGateway.FindStage(oldStage.Name);
                            if (stage == null)
                            {
                                stage = new Data.Stages.Stage();
                                // The new stage keeps the legacy rowguid with Id 0. Access is
                                // granted on the Id returned by SaveStage.
                                stage.Key = new GuidKey(0, oldStage.Key.Guid);
                                stage.Name = oldStage.Name;
                                stage.Comment = oldStage.Comment;

                                var result = destinationSchemeGateway.SaveStage(stage);
                                // Grants one Own access entry of type Stage on the new stage: the
                                // Edit system group if either legacy flag was set, otherwise
                                // ReadOnly. Example: CanEdit 0 and CanEditInclude 1 give Edit.
                                new AccessGateway(destinationSchemeGateway).SetAccess(0, 0, result.Id,
                                            new[]{new AccessObject{StageId = result.Id, GroupId = canEdit || canEditInclude ?
                                            AccessCache.Instance.AccessGroups[Common.SystemAccessGroups.ReferenceObject.Edit]:
                                            AccessCache.Instance.AccessGroups[Common.SystemAccessGroups.ReferenceObject.ReadOnly],
                                                AccessTypeID = Common.AccessTypeID.Stage,
                                                 InheritedFrom = Common.AccessInheritedFrom.Own
                                       }}, null);
                            }
                            // This runs for matched and newly created stages alike, and the scheme
                            // is saved after every row.
                            defaultScheme.Stages.Add(new Data.Stages.SchemeStage { StageId = stage.Key.Id });
                            destinationSchemeGateway.SaveScheme(defaultScheme);
                            // Maps the legacy key to the destination stage Id under type Stage in
                            // the shared context.
                            this._context.RegisterCompleteImportedObject(oldStage.Key, stage.Key.Id, ImportedObjectType.Stage);
                        }
                }
            }
        }

        public override void ImportObjectsProcess(int TotalCount, int Counter)
        {
            // TotalCount is ignored. The total reported is subTotalCount, and the position is
            // Counter offset by the finished pages: page 2 with Counter 5 reports 2 ×
            // WriteCollectionPageSize + 5.
            RaiseMessage(this.subTotalCount, (this._importPageNumber * ImportRefrenceObjectsAction.WriteCollectionPageSize) + Counter);
        }

        public override string ToString()
        {
            // Fixed resource caption; unlike other actions it does not include the caption
            // argument.
            return Converter.Properties.Resources.ImportStages;
        }
    }
}
