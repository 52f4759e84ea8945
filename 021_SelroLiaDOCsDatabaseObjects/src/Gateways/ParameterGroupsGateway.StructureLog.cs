/*
 * Helpers for saving parameter groups: building the hierarchy-table companion of a master group,
 * attaching a new reference to a catalog folder, granting default access, and turning the
 * requested table name into a unique database name. Catalog, access and logging work is handed to
 * ReferenceCatalogGateway, AccessGateway and StructureLogWriteGateway, each constructed from this
 * gateway. Structure-log events go through dispatchers that do nothing when
 * StructureLogContext.EnableStructureLog is off and otherwise pick one writer call from the group
 * type, the master group id and whether the group is new. The last method only builds a
 * CheckAccess update and leaves running it to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.Model.Structure;
using GroupActivityStatus = SelroLia.DOCs.Data.GroupActivityStatus;
using LinkType = SelroLia.DOCs.Data.LinkType;
using ParameterGroupHierarchyType = SelroLia.DOCs.Data.ParameterGroupHierarchyType;
using SelroLia.DOCs.Model.References;

using Fields = SelroLia.DOCs.DatabaseObjects.Fields;


namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
    {
        /// <summary>
        /// Создает иерархическое представление справочника
        /// </summary>
        private ParameterGroup CreateHierarchyGroup( ParameterGroup masterGroup, ImportContext importContext )
        {
            // The companion table is named after the master table plus the _hierarchy suffix,
            // points back through MasterGroupId, starts in NeedRegenerate status and has the
            // class, system object, desktop, order and signature features switched off; its
            // content is not built here.
            var hierarchyGroup = new ParameterGroup
            {
                TableName = masterGroup.TableName + ParameterGroupsGateway._hierarchy,
                ActivityStatus = GroupActivityStatus.NeedRegenerate,
                GroupType = ParameterGroupType.HierarchyTable,
                Caption = masterGroup.Caption,
                MasterGroupId = masterGroup.Key.Id,
                SlaveGroupId = 0,
                Visibility = ParameterGroupVisibility.Visible,
                DefaultParameterId = 0,

                SupportsClasses = false,
                SupportsSystemObjects = false,
                SupportsDesktop = false,
                SupportsOrder = false,
                SupportsSignature = false,
                UseAllSignatureTypes = true,

                PrivateFolderPrototypeId = 0,

                HierarchyType = ParameterGroupHierarchyType.None
            };

            // The six option flags are copied before saving, so they are stored together with the
            // rest of the new row.
            FillHierarchyGroupOptions(hierarchyGroup, masterGroup);

            // SaveParameterGroup returns the stored id, and the group is re-read by that id, so
            // the caller gets the stored state rather than the local object built above.
            int resultId = SaveParameterGroup(hierarchyGroup, importContext: importContext);

            return GetParameterGroup(resultId);
        }

        /// <summary>
        /// Only these six Supports flags follow the reference group; every other property of the
        /// target keeps its current value.
        /// </summary>
        private static void FillHierarchyGroupOptions(
            ParameterGroup hierarchyGroup,
            ParameterGroup reference )
        {
            hierarchyGroup.SupportsRevisions = reference.SupportsRevisions;
            hierarchyGroup.SupportsConfigurationSettings = reference.SupportsConfigurationSettings;
            hierarchyGroup.SupportsActivityDates = reference.SupportsActivityDates;
            hierarchyGroup.SupportsDesignContexts = reference.SupportsDesignContexts;
            hierarchyGroup.SupportsApplicability = reference.SupportsApplicability;
            hierarchyGroup.SupportsStructureTypes = reference.SupportsStructureTypes;
        }

        private void PlaceNewParameterGroupIntoCatalog(
            ParameterGroup group,
            bool createNewGroup,
            int? catalogFolderId,
            ref bool fallbackToRoot )
        {
            // Only a newly created group of type Reference with a folder id gets a catalog item;
            // edits, links, hierarchy tables and a null folder id leave the catalog untouched.
            if (!createNewGroup || !catalogFolderId.HasValue || group.GroupType != ParameterGroupType.Reference)
            {
                return;
            }

            var gateway = new ReferenceCatalogGateway( this );

            ReferenceCatalogFolder referenceCatalogFolder = gateway.GetReferenceCatalog( catalogFolderId.Value, false );

            // When the requested folder is not found, folder 0 is fetched with the second argument
            // true as a fallback; if that also fails, ReferenceCatalogFolderNotFound is thrown.
            if (referenceCatalogFolder == null)
            {
                referenceCatalogFolder = gateway.GetReferenceCatalog( 0, true );

                if (referenceCatalogFolder == null)
                {
                    throw Fault.Build( FaultType.ReferenceCatalogFolderNotFound );
                }

                // The flag is only ever set to true here and never reset, so on the normal path
                // the caller's own value stays as it was.
                fallbackToRoot = true;
            }

            // The key of the folder actually found is used, which is the fallback folder when the
            // requested one was missing, and the insert runs at once.
            gateway.CreateReferenceCatalogItemQuery( Database, group.Key.Id, referenceCatalogFolder.Key.Id )
                .ExecuteNonQuery();
        }

        private void SaveDefaultAccesses( ImportContext importContext, ParameterGroup group )
        {
            // During import no access is written directly: the group id is queued in the import
            // context, and in setup mode the access cache is initialised first.
            if (importContext is not null)
            {
                if (importContext.IsSetupMode)
                {
                    AccessCache.Instance.Initialize( Database );
                }

                //Важно использовать group.Key.Id, т.к. переменная group может ссылаться на объект из кэша параметров
                importContext.AddGroupWithDefaultAccess( group.Key.Id );

                return;
            }

            var gateway = new AccessGateway( this );

            // For a non-link group the query reads at most one xAccessRights row for this
            // reference with access type 1 or 2; defaults are set only when none exists, so saving
            // the same group again does not add them twice.
            if (!group.IsLink)
            {
                //Предоставление доступа на чтение и просмотр прав доступа для справочника

                //Если запись о доступе для справочника ещё не добавлена
                if (SelectQueryBuilder.Create( SystemTables.xAccessRights, "ar", Database )
                        .SetTop( 1 )
                        .AddValueField( 1, "value", true )
                        .WithTerm( "ar", Fields.xAccessRights.ReferenceID, OperationType.Equal, group.Key.Id )
                        .WithOneOfTerm( "ar", Fields.xAccessRights.AccessTypeID, new[] { 1, 2 } )
                        .Get<List<int>>().Count == 0)
                {
                    gateway.SetDefaultReferenceAccess( group, false );
                }

                return;
            }

            //Предоставление доступа на чтение и просмотр прав доступа для ссылки на внешний справочник

            ParameterGroup masterGroup = GetMasterGroup( group );

            gateway.SetDefaultLinkAccess( masterGroup.Key.Id, group.Key, false );
        }

        /// <summary>
        /// Проверка и приведение имени таблицы к допустимому состоянию 
        /// так чтобы она содержала допустимые для oracle-базы символы и не пересекалась по имени с другими таблицами.
        /// </summary>
        /// <param name="group">объект с обязательно заполненным таблицей.</param>
        /// <param name="renameTableIfExists">при ложном значении в случае, когда таблица группы уже существует будет выброшено исключение.</param>
        /// <param name="createNewGroup">false - при проверке занятости имени учитывается идентификатор группы</param>
        private void CheckupTableName( ParameterGroup group, bool renameTableIfExists, bool createNewGroup )
        {
            // A null or empty name is rejected before any lookup.
            if (string.IsNullOrEmpty( group.TableName ))
            {
                throw new ArgumentNullException( "TableName" );
            }

            if (group.LinkType == LinkType.AnyReference)
            {
                // AnyReference links get a stub name from the factory and skip both the
                // reserved-name check and the uniqueness loop.
                group.TableName = DbSystemObjectsNameFactory.GetStubTableNameForAnyReferencesLink( group );
                return;
            }

            if (TableNameSystemReserved( group.TableName ))
            {
                throw Fault.Build( FaultType.TableNameReserved );
            }

            // A null suffix yields the plain database form of the requested name.
            string databaseName = Database.PrepareTableName( group.TableName, null );

            int i = 0;
            // For a new group -1 is passed, so no existing group is excluded; for an existing one
            // its own id is passed, so its own table does not count as a clash.
            int groupKeyId = createNewGroup ? -1 : group.Key.Id;

            // The loop runs until a free name is found. Example: if "Parts" is taken, the next try
            // is "Parts_1", then "Parts_2"; each suffix is applied to the original TableName, so
            // suffixes never pile up.
            while (true)
            {
                i++;

                if (!Database.NamePickup.IsTableNameOccupied( databaseName, groupKeyId, TableType.Reference ))
                {
                    break;
                }

                bool isTableNameGenerated = group.TableNameGenerated;

                // Renaming is allowed when the caller asks for it or the name was generated;
                // otherwise the first clash throws TableExistsError with the requested name.
                if (!(renameTableIfExists | isTableNameGenerated))
                {
                    throw Fault.Build( FaultType.TableExistsError, group.TableName );
                }

                databaseName = Database.PrepareTableName( group.TableName, $"_{i}" );
            }

            // The name is replaced with its database form even when no clash occurred.
            group.TableName = databaseName;

            // Checked again because the prepared or suffixed name may differ from the name checked
            // before the loop.
            if (TableNameSystemReserved( group.TableName ))
            {
                throw Fault.Build( FaultType.TableNameReserved );
            }
        }

        #region structure log

        /// <summary>
        /// Dispatch: logging off writes nothing; a new link logs only a link creation; a new
        /// non-link group logs a reference creation when its master id is 0 and a group-reference
        /// creation otherwise; an existing group logs an update with the previous group and its
        /// previous tree.
        /// </summary>
        private void WriteStructureLogEventSaveReference(
            ParameterGroup parameterGroup, 
            ParameterGroup previousParameterGroup,
            ParameterGroupCollection previousParameterGroupTree,
            bool createNewGroup )
        {
            if (!StructureLogContext.EnableStructureLog)
            {
                return;
            }

            if (createNewGroup)
            {
                if (parameterGroup.GroupType == ParameterGroupType.Link)
                {
                    WriteStructureLogEventCreateLinkReference( parameterGroup );
                    return;
                }

                if (parameterGroup.GetMasterGroupId() == 0)
                {
                    WriteStructureLogEventCreateReference( parameterGroup );
                }
                else
                {
                    WriteStructureLogEventCreateGroupReference( parameterGroup );
                }
            }
            else
            {
                WriteStructureLogEventUpdateReference( parameterGroup, previousParameterGroup, previousParameterGroupTree );
            }
        }

        /// <summary>
        /// This writer and the next three do not check the logging flag themselves and rely on the
        /// dispatcher above for that.
        /// </summary>
        private void WriteStructureLogEventCreateReference( ParameterGroup parameterGroup )
        {
            var structureLogWriteGateway = new StructureLogWriteGateway( this );

            structureLogWriteGateway.WriteEventCreateReference( parameterGroup );
        }

        private void WriteStructureLogEventUpdateReference( 
            ParameterGroup parameterGroup, 
            ParameterGroup previousParameterGroup,
            ParameterGroupCollection previousParameterGroupTree )
        {
            var structureLogWriteGateway = new StructureLogWriteGateway( this );

            structureLogWriteGateway.WriteEventUpdateReference( parameterGroup, previousParameterGroup, previousParameterGroupTree );
        }

        private void WriteStructureLogEventCreateGroupReference( ParameterGroup parameterGroup )
        {
            var structureLogWriteGateway = new StructureLogWriteGateway( this );

            structureLogWriteGateway.WriteEventCreateGroupReference( parameterGroup );
        }

        private void WriteStructureLogEventCreateLinkReference( ParameterGroup parameterGroup )
        {
            var structureLogWriteGateway = new StructureLogWriteGateway( this );

            structureLogWriteGateway.WriteEventCreateLinkReference( parameterGroup );
        }

        /// <summary>
        /// Deletion is classified the same way as creation: link first, then by whether the master
        /// group id is 0.
        /// </summary>
        private void WriteStructureLogEventDeleteReference( ParameterGroup deletingGroup )
        {
            if (!StructureLogContext.EnableStructureLog)
            {
                return;
            }

            var structureLogWriteGateway = new StructureLogWriteGateway( this );

            if (deletingGroup.GroupType == ParameterGroupType.Link)
            {
                structureLogWriteGateway.WriteEventDeleteLinkReference( deletingGroup );
                return;
            }

            if (deletingGroup.GetMasterGroupId() == 0)
            {
                structureLogWriteGateway.WriteEventDeleteReference( deletingGroup );
            }
            else
            {
                structureLogWriteGateway.WriteEventDeleteGroupReference( deletingGroup );
            }
        }

        /// <summary>
        /// The enable and disable writers below check the logging flag again, so they stay safe to
        /// call without this dispatcher.
        /// </summary>
        private void WriteStructureLogEventSetReferenceActivity( ParameterGroup parameterGroup, bool activate )
        {
            if (!StructureLogContext.EnableStructureLog)
            {
                return;
            }

            if (activate)
            {
                WriteStructureLogEventEnableReference( parameterGroup );
            }
            else
            {
                WriteStructureLogEventDisableReference( parameterGroup );
            }
        }

        private void WriteStructureLogEventEnableReference( ParameterGroup parameterGroup )
        {
            if (!StructureLogContext.EnableStructureLog)
            {
                return;
            }

            var structureLogWriteGateway = new StructureLogWriteGateway( this );
            structureLogWriteGateway.WriteEventEnableReference( parameterGroup );
        }

        private void WriteStructureLogEventDisableReference( ParameterGroup parameterGroup )
        {
            if (!StructureLogContext.EnableStructureLog)
            {
                return;
            }

            var structureLogWriteGateway = new StructureLogWriteGateway( this );
            structureLogWriteGateway.WriteEventDisableReference( parameterGroup );

        }
        #endregion

        /// <summary>
        /// The returned builder is not executed here; it sets CheckAccess on the ParameterGroups
        /// row whose primary key equals groupId.
        /// </summary>
        private UpdateQueryBuilder GetUpdateGroupCheckAccessQuery( int groupId, int checkAccess )
        {
            UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create( SystemTables.ParameterGroups, Database );

            // where
            updateQueryBuilder.Where.AddTerm( Fields.ParameterGroups.PK, OperationType.Equal, groupId );

            //set
            updateQueryBuilder.SetFieldValue( Fields.ParameterGroups.CheckAccess, checkAccess );
            return updateQueryBuilder;
        }


    }
}
