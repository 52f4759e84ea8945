/*
 * Imports the object-data part of an XML package into one parameter group. Objects are read and
 * sent to ImportObjects in batches through one reference gateway and one data cache.
 * Complex-hierarchy links and product-structure details are read, and stored only when
 * IncludeObjects is set. Imported hierarchy links are remapped to new ids, and links that exist in
 * the database but are missing from the imported data are recorded as deleted. In every section
 * the reader is advanced past the section even when nothing is stored, so the sections after it
 * can still be read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    public partial class XmlImportGateway : ImportGateway
    {
        /// <summary>
        /// Passed to the reference gateway created for each objects section, so its reads and
        /// writes use the same encryption setting as this gateway.
        /// </summary>
        public override bool EncryptionSupported { get; set; }

        /// <summary>
        /// Проверяет необходимость обработки 
        /// ссылок на конфигураторов.
        /// </summary>
        private static bool NeedProcessConfigurators(
            ImportContext context,
            out Guid[] keysToProcess )
        {
            // The out value must be set before any return; every path below returns true, and
            // callers use this array as the result.
            keysToProcess = Array.Empty<Guid>();

            // Pairs are matched by their value against configurator guids further down, so each
            // pair maps a reference key to the guid of the configurator it needs.
            var configurationReferencesToCheck = context.ConfigurationGuidReferencesToCheck;
            // Zero means the configurators system group was not part of this import.
            var confId = context.FindOldObject(
                SystemParameterGroups.Configurators );
            if ( confId == 0 )
            {
                // не загружались конфигуратора 
                //-> передаём все ключи
                keysToProcess = configurationReferencesToCheck.Keys.ToArray();
                return true;
            }

            // A missing entry leaves loadedConfigurators null, and the next check handles that
            // case.
            context.ImportedObjects.TryGetValue(
                confId,
                out var loadedConfigurators );

            // The configurator group is known but has no entry among imported objects, so every
            // reference key has to be checked.
            if ( loadedConfigurators is null )
            {
                keysToProcess = configurationReferencesToCheck.Keys.ToArray();
                return true;
            }

            // если конфигуратора ещё не загружались ->
            // возвращаем все ключи
            if ( loadedConfigurators.IsNullOrEmpty() )
            {
                keysToProcess = configurationReferencesToCheck.Keys.ToArray();
                return true;
            }

            // собираем множество идентификаторов загруженных конфигураторов
            var configuratorsGuids = loadedConfigurators
                .Select( conf => conf.Key.Guid )
                .ToHashSet();

            // выбираем ключи от тех конфигураторов, которые ещё не были загружены
            keysToProcess = configurationReferencesToCheck
                .Where( pair => !configuratorsGuids.Contains( pair.Value ) )
                .Select( pair => pair.Key )
                .ToArray();

            return true;
        }

        /// <summary>
        /// Remaps the imported links of the master group to new ids, then adds deleted links for
        /// existing database links that the import left out.
        /// </summary>
        private void UpdateNomenclatureHierarchyLinksLinksData(
            ImportContext context,
            ComplexHierarchyReferenceGateway gateway)
        {
            var links = context.ImportedHierarchyLinks[
                gateway.MasterGroup.Key.Id];
            if (links.IsNullOrEmpty())
                return;

            // Each link is rewritten in place through GetSlaveGroupId, so later steps see new
            // group ids.
            links.ForEach(
                lnk =>
                {
                    // подставляем правильные ссылки
                    lnk.ReplaceImportedLinks(
                        context,
                        gateway.HierarchyGroup.Key.Id,
                        GetSlaveGroupId);
                });

            var parameterGroupsGateway = new ParameterGroupsGateway(gateway);
            // Only link groups that are not one-to-one are compared against the database.
            var linkGroups = parameterGroupsGateway.GetParameterGroupTree(
                gateway.HierarchyGroup.Key.Guid,
                    LoadChildParameterGroupsMode.All,
                    false)
                .GetLinks(gateway.HierarchyGroup.Key.Id)
                .Where(l => l.LinkType != LinkType.OneToOne);

            // Link ids must be unique here, because ToDictionary throws on a duplicate key.
            var linkLookup = links.ToDictionary( li => li.Id );
            // Ids are split into chunks no larger than the database's IN-list limit; each chunk is
            // queried once per link group.
            foreach ( var someLinkIds in linkLookup.Keys
                .SplitBy(
                    gateway.Database.Features.MaxInListItemsCount ) ) {
                foreach (var link in linkGroups)
                {
                    FillDeletedLinkedObjects(
                        gateway,
                        link,
                        someLinkIds.TakeReadOnlyCollection(),
                        linkLookup);
                }
            }
        }

        /// <summary>
        /// Queries live rows of one link table for the given master ids; each slave found there but
        /// missing from the imported links of its master is added as a deleted link in result.
        /// </summary>
        private static void FillDeletedLinkedObjects(
            ComplexHierarchyReferenceGateway gateway,
            ParameterGroup link,
            IReadOnlyCollection<int> masterIds,
            Dictionary<int, HierarchyLinkData> result)
        {
            const LinkSystemFields
                masterIdField = LinkSystemFields.MasterID,
                slaveIdField = LinkSystemFields.SlaveID;
            // Columns are read back by position, so master id is column 0 and slave id is column
            // 1; only rows with DeletedChangelistID 0 are returned.
            var selectQueryBuilder = SelectQueryBuilder.Create( link, gateway.Database )
                .AddField(masterIdField).AddField(slaveIdField)
                .WithOneOfTerm(masterIdField, masterIds)
                .WithTerm(LinkSystemFields.DeletedChangelistID, "=", 0);

            selectQueryBuilder.EncryptionSupported = gateway.EncryptionSupported;

            // In a client view, a row is taken when it was added in the base view (0) or in this
            // view and has not been deleted in this view; otherwise only base-view rows are taken.
            if (gateway.ClientViewId > 0)
            {
                selectQueryBuilder
                    .WithOneOfTerm(
                        LinkSystemFields.AddedClientViewID,
                        new[] { 0, gateway.ClientViewId })
                    .WithTerm( LinkSystemFields.DeletedClientViewID, "<>", gateway.ClientViewId );
            }
            else
            {
                selectQueryBuilder
                    .WithTerm( LinkSystemFields.AddedClientViewID, "=", 0 );
            }

            using var reader = selectQueryBuilder.ExecuteReader();
            while (reader.Read())
            {
                var masterId = reader.GetInt32(0);
                var slaveId = reader.GetInt32(1);
                // Every master id comes from result's keys, so this lookup finds an entry.
                var linkData = result[masterId];
                var links = linkData.GetLinks(link.Key.Id);
                // A null link list means the import has no data for this link group, so no
                // deletion is inferred for it.
                if (slaveId > 0 && links is not null && !links.Contains(slaveId))
                {
                    linkData.AddDeletedLink(link.Key.Id, slaveId);
                }
            }
        }

        /// <summary>
        /// Maps an imported link id to the group on the other side of the link, relative to
        /// groupId; 0 means the link or a group could not be resolved.
        /// </summary>
        internal int GetSlaveGroupId(IImportContext context, int linkId, int groupId)
        {
            var id = context.FindNewObject(linkId, ImportedObjectType.ParameterGroup);
            if (id == 0)
                return 0;

            var parameterGroup = ParameterGroupsGateway.GetParameterGroup(id, true);

            if (parameterGroup is null)
                return 0;

            // Example: a link with MasterGroupId 10 and SlaveGroupId 20 gives 20 for groupId 10
            // and 10 for any other groupId.
            var slaveGroupId = parameterGroup.MasterGroupId == groupId ? parameterGroup.SlaveGroupId : parameterGroup.MasterGroupId;
            // For a negative link id or in convert mode the id is returned negated, e.g. −20, with
            // no lookup by guid.
            if (linkId < 0 || context.IsConvertMode)
                return -slaveGroupId;

            parameterGroup = ParameterGroupsGateway.GetParameterGroup(slaveGroupId, true);

            if (parameterGroup is null)
                return 0;

            // Uses the id mapped from the slave group's guid when there is one, and falls back to
            // the group's current id.
            var newId = context.FindOldObject(parameterGroup.Key.Guid);
            if (newId == 0)
                newId = parameterGroup.Key.Id;

            return newId;
        }

        /// <summary>
        /// Returns the number of objects with a non-zero ClassId that were read; the count grows
        /// even when IncludeObjects is off.
        /// </summary>
        private async Task<int> ImportObjectDataSectionObjects(TextDataReader reader, ImportContext context,
            ParameterGroup group, ReferenceClassesInfo classes)
        {
            if (!reader.ReadStartArray("Objects"))
                return 0;

            var importObjectsGateway = new ReferenceGateway(this, group) { EncryptionSupported = EncryptionSupported };
            var objectParametersGroupsProvider = new ImportObjectParameterGroupsProvider(context, importObjectsGateway, this);
            // One provider and one cache are shared by all batches of this section.
            var dataCache = new ReferenceDataCache(objectParametersGroupsProvider);
            var loadedObjects = new List<ReferenceDataObject>();
            var numberOfImportedObjects = 0;
            while (reader.IsElement)
            {
                var dataObject = ReadDataObject(reader);

                RecoverLinks(dataObject);

                // Objects with ClassId 0 are read and repaired but never imported or counted.
                if (dataObject.ClassId != 0)
                {
                    loadedObjects.Add(dataObject);
                }

                // A batch is flushed when it is full or when no element follows. Example: with a
                // step size of 100 and 250 importable objects, the calls get 100, 100 and 50
                // objects.
                if (loadedObjects.Count == XmlImportGateway.ImportStepSize || !reader.IsElement)
                {
                    numberOfImportedObjects += loadedObjects.Count;
                    if (IncludeObjects)
                        await ImportObjects(loadedObjects, importObjectsGateway, context, dataCache, classes).ConfigureAwait(false);
                    loadedObjects.Clear();
                }
            }

            reader.ReadEndArray();

            return numberOfImportedObjects;
        }

        /// <summary>
        /// Removes duplicate ids from each link group of the object and of its nested linked
        /// objects, recursively.
        /// </summary>
        private static void RecoverLinks(ReferenceDataObject dataObject)
        {
            if (dataObject.Links is not null)
            {
                foreach (var linkGroup in dataObject.Links)
                {
                    // A group with fewer than two ids cannot hold a duplicate.
                    if (linkGroup.Objects is not null && linkGroup.Objects.Count >= 2)
                    {
                        var linkedObjects = new HashSet<int>(linkGroup.Objects);
                        // Example: [5, 7, 5] gives a set of 2 ids against 3 in the list, so a
                        // warning is logged and the list becomes the set's two ids, in the set's
                        // enumeration order.
                        if (linkedObjects.Count != linkGroup.Objects.Count)
                        {
                            var message = string.Format(
                                Strings.Texts.ReadLinkWithDuplicateDataError,
                                linkGroup.GroupId,
                                dataObject.Key.Guid,
                                string.Join(",", linkGroup.Objects));
                            GatewayLogger.Warn(message);
                            linkGroup.Objects = linkedObjects.ToList();
                        }
                    }
                }
            }

            // Восстанавливаем связи вложенных объектов
            if (dataObject.LinkedObjects is not null)
            {
                foreach (var linkedObjectGroup in dataObject.LinkedObjects)
                {
                    if (!linkedObjectGroup.Objects.IsNullOrEmpty())
                    {
                        foreach (var linkedObject in linkedObjectGroup.Objects)
                        {
                            RecoverLinks(linkedObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a Links array of a complex-hierarchy group and stores it only when IncludeObjects
        /// is set.
        /// </summary>
        private void ImportObjectDataSectionLinks(TextDataReader reader, ImportContext context, ParameterGroup group)
        {
            if (!reader.ReadStartArray("Links"))
                return;
            // The check comes after the array was opened, so on a wrong group type the reader
            // stays inside the array when the exception is thrown.
            if (group.HierarchyType != ParameterGroupHierarchyType.Complex)
                throw new InvalidOperationException("group.HierarchyType != ParameterGroupHierarchyType.Complex");


            var linkReader = new XmlHierarchyLinkReader(group, this, context);
            var addedLinks = linkReader.ReadHierarchyLinksData(reader);

            reader.ReadEndArray();

            if (IncludeObjects)
                ImportComplexHierarchyLinks(group, addedLinks, context);
        }

        /// <summary>
        /// Reads the excluded-link and added-link lists of the products-structures group, then,
        /// only when IncludeObjects is set, stores the added links first and the excluded links
        /// second.
        /// </summary>
        private void ImportObjectDataSectionProductStructureDetails(TextDataReader reader, ImportContext context, ParameterGroup group)
        {
            if (!reader.ReadStartElement("ProductStructureDetails"))
                return;

            if (group.Key.Guid != SystemParameterGroups.ProductsStructures)
                throw new InvalidOperationException("group.Key.Guid != SystemParameterGroups.ProductsStructures");

            List<ProductStructureExcludedLink>? excludedList = null;
            if (reader.ReadStartArray("ExcludedLinks"))
            {
                excludedList = new List<ProductStructureExcludedLink>();

                while (reader.IsElement)
                {
                    var link = new ProductStructureExcludedLink();
                    // The PSId attribute has to be read in the callback while the element's
                    // attributes are current.
                    if (reader.ReadStartObject("ExcludedLink", () => link.Id = reader.ReadIntAttribute("PSId")))
                    {
                        reader.ReadArray("Links", link.ExcludedLinks = new List<Guid>());

                        reader.ReadEndObject();
                    }
                    // The link is added whether or not its element opened.
                    excludedList.Add(link);
                }

                reader.ReadEndArray();
            }

            List<HierarchyLinkData>? addedLinksList = null;

            if (reader.ReadStartArray("AddedLinks"))
            {
                var linkReader = new XmlHierarchyLinkReader(group, this, context);
                addedLinksList = linkReader.ReadHierarchyLinksData(reader);

                reader.ReadEndArray();
            }

            reader.ReadEndElement();

            if (IncludeObjects)
            {
                if (!addedLinksList.IsNullOrEmpty())
                {
                    addedLinksList.ForEach(addedLink =>
                    {
                        // Each added link's product structure id is replaced by the id this import
                        // mapped for it in the products-structures group before storing.
                        addedLink.ProductStructure = context.FindNewObject(addedLink.ProductStructure, group.Key.Guid);
                    });

                    ImportComplexHierarchyLinks(group, addedLinksList, context);
                }

                if (!excludedList.IsNullOrEmpty())
                {
                    new ProductStructuresGateway(Database, this.Session).ImportExcludedLinks(excludedList, context, group.Key.Guid);
                }
            }
        }
    }
}
