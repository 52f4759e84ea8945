/*
 * Saves complex-hierarchy links and default primary links for reference records after they are
 * added or updated, for one record or a batch. Each entry point first gathers links from the
 * records and saves them through a ComplexHierarchyReferenceGateway. It then gives a default
 * primary link to each record whose state lacks IsPrimaryLinkDefined. The hierarchy gateway is
 * created only when a step needs it and is reused by the later step of the same call; the batch
 * update passes it by ref between its two helpers. On update, groups that support object instances
 * also get instances created, either for root records or for their hierarchy links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    internal static class HierarchyWriter
    {
        /// <summary>
        /// Saves the record's prepared links, if any, then sets a default primary link when the
        /// record's state lacks IsPrimaryLinkDefined. The second step reuses the gateway from the
        /// first.
        /// </summary>
        public static void AddHierarchyLinks(ReferenceGateway gateway, ReferenceDataObject dataObject, ImportContext importContext = null)
        {
            ComplexHierarchyReferenceGateway hierarchyGateway = null;
            ICollection<HierarchyLinkData> links = GetPreparedHierarchyLinks(gateway.Group, dataObject, importContext);

            // Null means the record had no links of its own and none could be built from ParentId
            // during import.
            if (links != null)
            {
                hierarchyGateway = CreateHierarchyGateway(gateway);

                hierarchyGateway.SaveLinks(links, false, true, importContext);
            }

            if (!dataObject.State.HasFlag(ReferenceDataObject.States.IsPrimaryLinkDefined))
            {
                hierarchyGateway ??= CreateHierarchyGateway(gateway);

                // The ??= leaves an empty list on the record when it had none, so
                // SetDefaultPrimaryLink always gets a non-null collection and the record keeps
                // whatever it is given.
                hierarchyGateway.SetDefaultPrimaryLink(dataObject.Key.Id, dataObject.ComplexHierarchyLinks ??= new List<HierarchyLinkData>());
            }
        }

        /// <summary>
        /// Batch form of AddHierarchyLinks. Links from every record go into one save, and every
        /// record still lacking IsPrimaryLinkDefined goes into one PrimaryLinkBuilder call.
        /// </summary>
        public static void AddManyHierarchyLinks(ReferenceGateway gateway, ReferenceDataObjectCollection dataObjects, ImportContext importContext = null)
        {
            // The capacity assumes about one link per record and is only a starting size.
            List<HierarchyLinkData> allLinks = new List<HierarchyLinkData>(dataObjects.Count);

            foreach (ReferenceDataObject dataObject in dataObjects)
            {
                ICollection<HierarchyLinkData> links = GetPreparedHierarchyLinks(gateway.Group, dataObject, importContext);

                if (links != null)
                {
                    allLinks.AddRange(links);
                }
            }

            // When no record in the batch has links, the save is skipped and the gateway is
            // created only if a default primary link is needed.
            ComplexHierarchyReferenceGateway hierarchyGateway = null;

            if (allLinks.Count != 0)
            {
                hierarchyGateway = CreateHierarchyGateway(gateway);

                hierarchyGateway.SaveLinks(allLinks, false, true);
            }

            // The state is checked after the save, so only records that still lack the flag get a
            // default link.
            ReferenceDataObject[] dataObjectsWithoutLinks = dataObjects.Where(obj => !obj.State.HasFlag(ReferenceDataObject.States.IsPrimaryLinkDefined)).ToArray();

            if (dataObjectsWithoutLinks.Length == 0)
            {
                return;
            }

            hierarchyGateway ??= CreateHierarchyGateway(gateway);

            DatabaseObjects.Gateways.ReferenceHierarchy.PrimaryLinkBuilder.SetDefaultPrimaryLink(hierarchyGateway, dataObjectsWithoutLinks);
        }

        /// <summary>
        /// Returns the record's own link collection, edited in place, or a new one-link list built
        /// from ParentId during import, or null. A zero id in a link is filled with the record's
        /// id. For example, ObjectId 0 and ParentId 42 on record 7 becomes ObjectId 7. A link with
        /// both ids zero is skipped and stays zero.
        /// </summary>
        private static ICollection<HierarchyLinkData> GetPreparedHierarchyLinks(ParameterGroup parameterGroup, ReferenceDataObject dataObject, ImportContext importContext = null)
        {
            ICollection<HierarchyLinkData> links = null;

            if (!dataObject.ComplexHierarchyLinks.IsNullOrEmpty())
            {
                links = dataObject.ComplexHierarchyLinks;

                foreach (HierarchyLinkData link in links)
                {
                    if (link.ObjectId == 0 && link.ParentId == 0)
                    {
                        continue;
                    }

                    if (link.ObjectId == 0)
                    {
                        link.ObjectId = dataObject.Key.Id;
                    }
                    else if (link.ParentId == 0)
                    {
                        link.ParentId = dataObject.Key.Id;
                    }
                }
            }
            else if (dataObject.ParentId != 0 && importContext != null)
            {
                // A link is built from ParentId only when the import reports no hierarchy type for
                // this group, or reports Complex.
                ParameterGroupHierarchyType? importingReferenceHierarchyType = importContext.GetImportingReferenceHierarchyType(parameterGroup.Key.Guid);
                if (!importingReferenceHierarchyType.HasValue || importingReferenceHierarchyType == ParameterGroupHierarchyType.Complex)
                {
                    links = new List<HierarchyLinkData>(1)
                    {
                        new HierarchyLinkData
                        {
                            // Each built link gets a fresh Guid and version 1, and copies the
                            // record's author, editor and dates.
                            Guid = Guid.NewGuid(),
                            ParentId = dataObject.ParentId,
                            ObjectId = dataObject.Key.Id,
                            Version = 1,
                            AuthorId = dataObject.AuthorId,
                            EditorId = dataObject.EditorId,
                            CreationDate = dataObject.CreationDate,
                            EditDate = dataObject.EditDate
                        }
                    };
                }
            }

            return links;
        }

        /// <summary>
        /// Saves any links on the updated record. It sets a default primary link only when the flag
        /// is present in data.ObjectState but absent from the record's current State.
        /// </summary>
        public static void UpdateHierarchy(ReferenceGateway gateway, TempDataObject data)
        {
            ReferenceDataObject dataObject = data.DataObject;
            ComplexHierarchyReferenceGateway hierarchyGateway = null;

            // Stays true only when the record brought no links of its own, so the instance step
            // can tell links the record supplied from links the default step added.
            bool isNomenclatureCreated = true;
            if (!dataObject.ComplexHierarchyLinks.IsNullOrEmpty())
            {
                isNomenclatureCreated = false;

                hierarchyGateway = CreateHierarchyGateway(gateway);

                hierarchyGateway.SaveLinks(dataObject.ComplexHierarchyLinks);
            }

            if (data.ObjectState.HasFlag(ReferenceDataObject.States.IsPrimaryLinkDefined) && !dataObject.State.HasFlag(ReferenceDataObject.States.IsPrimaryLinkDefined))
            {
                hierarchyGateway ??= CreateHierarchyGateway(gateway);

                hierarchyGateway.SetDefaultPrimaryLink(dataObject.Key.Id, dataObject.ComplexHierarchyLinks ??= new List<HierarchyLinkData>());

                if (gateway.Group.SupportsObjectsInstances)
                {
                    // Only links added by SetDefaultPrimaryLink can be on the record here. If the
                    // list is still empty the record is treated as a root; otherwise instances
                    // follow those links.
                    if (isNomenclatureCreated)
                    {
                        if (dataObject.ComplexHierarchyLinks.IsNullOrEmpty())
                        {
                            new InstancesGateway(gateway).CreateInstancesForRootObjects(new[] { dataObject });
                        }
                        else
                        {
                            new InstancesGateway(gateway).CreateInstancesForHierarchyLinks(dataObject.ComplexHierarchyLinks);
                        }

                    }
                    else if (gateway.Group.Key.Guid == SystemParameterGroups.Nomenclature && dataObject.State == ReferenceDataObject.States.Normal && dataObject.ComplexHierarchyLinks.Where(x => x.ObjectId == dataObject.Key.Id).IsNullOrEmpty())
                    {
                        // For a Normal record in the Nomenclature group, root instances are made
                        // only if none of its links has the record itself as ObjectId.
                        new InstancesGateway(gateway).CreateInstancesForRootObjects(new[] { dataObject });
                    }
                }
            }
        }

        /// <summary>
        /// The save runs before the primary-link step, so one gateway serves both steps when both
        /// need it.
        /// </summary>
        public static void UpdateHierarchy(ReferenceGateway gateway, Dictionary<int, TempDataObject> tempData)
        {
            ComplexHierarchyReferenceGateway hierarchyGateway = null;

            UpdateSaveLinks(gateway, ref hierarchyGateway, tempData);
            UpdateSetDefaultPrimaryLink(gateway, ref hierarchyGateway, tempData);
        }

        /// <summary>
        /// Returns without creating the gateway when no record has links, leaving hierarchyGateway
        /// null for the next step.
        /// </summary>
        private static void UpdateSaveLinks(ReferenceGateway gateway, ref ComplexHierarchyReferenceGateway hierarchyGateway, Dictionary<int, TempDataObject> tempData)
        {
            List<HierarchyLinkData> allHierarchyLinks = new List<HierarchyLinkData>(tempData.Count);

            foreach (TempDataObject data in tempData.Values)
            {
                if (!data.DataObject.ComplexHierarchyLinks.IsNullOrEmpty())
                {
                    allHierarchyLinks.AddRange(data.DataObject.ComplexHierarchyLinks);
                }
            }

            if (allHierarchyLinks.Count == 0)
            {
                return;
            }

            hierarchyGateway = CreateHierarchyGateway(gateway);

            hierarchyGateway.SaveLinks(allHierarchyLinks);
        }

        private static void UpdateSetDefaultPrimaryLink(ReferenceGateway gateway, ref ComplexHierarchyReferenceGateway hierarchyGateway, Dictionary<int, TempDataObject> tempData)
        {
            // Each value is taken before PrimaryLinkBuilder runs and is true when the record had
            // no links of its own. ToDictionary throws ArgumentException if the same record object
            // appears under two keys of tempData.
            Dictionary<ReferenceDataObject, bool> dataObjectsWithoutLinks = tempData.Values.Where(d => d.ObjectState.HasFlag(ReferenceDataObject.States.IsPrimaryLinkDefined) && !d.DataObject.State.HasFlag(ReferenceDataObject.States.IsPrimaryLinkDefined))
                                                                                           .ToDictionary(item => item.DataObject, item => item.DataObject.ComplexHierarchyLinks.IsNullOrEmpty());

            if (dataObjectsWithoutLinks.Count == 0)
            {
                return;
            }

            hierarchyGateway ??= CreateHierarchyGateway(gateway);

            DatabaseObjects.Gateways.ReferenceHierarchy.PrimaryLinkBuilder.SetDefaultPrimaryLink(hierarchyGateway, dataObjectsWithoutLinks.Keys.ToArray());

            if (gateway.Group.SupportsObjectsInstances)
            {
                List<ReferenceDataObject> rootObjects = new List<ReferenceDataObject>();
                List<HierarchyLinkData> hierarchyLinks = new List<HierarchyLinkData>();

                foreach (KeyValuePair<ReferenceDataObject, bool> keyValuePair in dataObjectsWithoutLinks)
                {
                    ReferenceDataObject dataObject = keyValuePair.Key;
                    bool isNomenclatureCreated = keyValuePair.Value;
                    // Because && binds tighter than ||, this holds for records without their own
                    // links, or for Normal records in the Nomenclature group.
                    if (isNomenclatureCreated || gateway.Group.Key.Guid == SystemParameterGroups.Nomenclature && dataObject.State == ReferenceDataObject.States.Normal)
                    {
                        ICollection<HierarchyLinkData> links = dataObject.ComplexHierarchyLinks;

                        // The collection is read after PrimaryLinkBuilder ran, so a record with no
                        // links of its own may now have links added by the builder.
                        if (links.IsNullOrEmpty())
                        {
                            rootObjects.Add(dataObject);
                        }
                        else
                        {
                            // A record that supplied its own links contributes only the links
                            // whose ObjectId is its own id. Others contribute all their links.
                            hierarchyLinks.AddRange(isNomenclatureCreated ? links : links.Where(x => x.ObjectId == dataObject.Key.Id));
                        }
                    }
                }

                InstancesGateway instancesGateway = new InstancesGateway(gateway);

                // Both calls run even when a list is empty.
                instancesGateway.CreateInstancesForRootObjects(rootObjects);

                instancesGateway.CreateInstancesForHierarchyLinks(hierarchyLinks);
            }
        }

        /// <summary>
        /// Each new hierarchy gateway uses the caller's group and copies its EncryptionSupported
        /// setting.
        /// </summary>
        private static ComplexHierarchyReferenceGateway CreateHierarchyGateway(ReferenceGateway gateway)
        {
            return new ComplexHierarchyReferenceGateway(gateway, gateway.Group)
            {
                EncryptionSupported = gateway.EncryptionSupported
            };
        }
    }
}
