/*
 * Extends a technological process with two one-to-many link groups, one for linked nomenclature
 * items and one for variable-data records. When a nomenclature item is linked, OnLinkChanged
 * creates a variable-data record for it. When an item is unlinked, it is removed from each record
 * that references it, and records whose only item it was are deleted. A reentrancy flag keeps the
 * link edits made during this handling from rerunning the same logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.Model.Technology.References;

namespace SelroLia.Technology.References
{
    public class TypicalTechnologyProcess : TechnologicalProcess
    {
        public static class TypicalTechnologyProcessOneToManyGroups
        {
            public static readonly Guid VariableData = new Guid("0f3abada-deaa-4f34-998d-15e54cce33d0");

            public static readonly Guid TPLinksNomenclatureDSE = new Guid("e1e8fa07-6598-444d-8f57-3cfd1a3f4360");
        }

        internal TypicalTechnologyProcess(TechnologicalProcessReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Set while OnLinkChanged synchronizes variable data. While it is true, further link
        /// changes skip synchronization and go straight to the base handler.
        /// </summary>
        internal bool OnLinkChangedLock { get; set; }

        public OneToManyRelation VariableData
        {
            get
            {
                // Returns null when the process's links do not include the group, without calling
                // the indexer.
                if (this.Links.ToMany.LinkGroups.Find(TypicalTechnologyProcessOneToManyGroups.VariableData) != null)
                {
                    return this.Links.ToMany[TypicalTechnologyProcessOneToManyGroups.VariableData];
                }
                return null;
            }
        }

        public OneToManyRelation TPLinksNomenclatureDSE
        {
            get
            {
                if (this.Links.ToMany.LinkGroups.Find(TypicalTechnologyProcessOneToManyGroups.TPLinksNomenclatureDSE) != null)
                {
                    return this.Links.ToMany[TypicalTechnologyProcessOneToManyGroups.TPLinksNomenclatureDSE];
                }
                return null;
            }
        }

        public ReferenceObject AddTPLinksNomenclatureDSE(ReferenceObject referenceObject)
        {
            // Linking through this group raises OnLinkChanged, which creates the matching
            // variable-data record.
            return this.AddLinkedObject(TypicalTechnologyProcessOneToManyGroups.TPLinksNomenclatureDSE, referenceObject);
        }

        /// <summary>
        /// Remove a value from link with name TPLinksNomenclatureDSE.
        /// </summary>
        public bool RemoveTPLinksNomenclatureDSE(ReferenceObject referenceObject)
        {
            return this.RemoveLinkedObject(TypicalTechnologyProcessOneToManyGroups.TPLinksNomenclatureDSE, referenceObject);
        }

        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            if (!OnLinkChangedLock)
            {
                // Raised before any link edits below, so the nested OnLinkChanged calls they cause
                // do not synchronize again.
                OnLinkChangedLock = true;
                if (link.LinkGroup.Guid == TypicalTechnologyProcessOneToManyGroups.TPLinksNomenclatureDSE)
                {
                    if (addedObject != null)
                    {
                        // Creates a discrete-class record in the VariableData group, links it to
                        // the added item and names it after the item. addedObject is expected to
                        // be a NomenclatureObject, because the as cast would otherwise be null.
                        TechnologicalProcessVariableData newVarDataObj = this.CreateListObject(TypicalTechnologyProcessOneToManyGroups.VariableData, TechnologyClasses.TechnologicalProcessVariableDataDiscreteType) as TechnologicalProcessVariableData;
                        newVarDataObj.AddVariableDSE(addedObject);
                        newVarDataObj.DSEGroupName.Value = (addedObject as NomenclatureObject).Name.GetString();
                        newVarDataObj.EndChanges();
                    }
                    else if (removedObject != null)
                    {
                        // The records are loaded, and so are each record's linked items, before
                        // the removed item is searched for by Guid.
                        VariableData.Objects.Load();

                        List<TechnologicalProcessVariableData> varDataObjectsForDelete = new List<TechnologicalProcessVariableData>();
                        foreach (TechnologicalProcessVariableData varDataObj in VariableData.Objects.OfType<TechnologicalProcessVariableData>())
                        {
                            varDataObj.VariableDSE.Load();
                            ReferenceObject varDSEObj = varDataObj.VariableDSE.FirstOrDefault(o => o.SystemFields.Guid == removedObject.SystemFields.Guid);
                            if (varDSEObj != null)
                            {
                                // A record whose only loaded item is the removed one is queued for
                                // deletion; otherwise only that item is unlinked. For example, a
                                // record linking A and B just loses A, while one linking only A is
                                // deleted.
                                if (varDataObj.VariableDSE.CountLoaded == 1)
                                {
                                    varDataObjectsForDelete.Add(varDataObj);
                                }
                                else
                                {

                                    varDataObj.BeginChanges(true);
                                    varDataObj.RemoveVariableDSE(varDSEObj);
                                    varDataObj.EndChanges();
                                }
                            }
                        }
                        if (varDataObjectsForDelete.Count > 0)
                        {
                            // Deletions run after the loop rather than while VariableData.Objects
                            // is being enumerated.
                            varDataObjectsForDelete.ForEach(obj =>
                            {
                                obj.Delete();
                            });
                        }
                    }
                }
                OnLinkChangedLock = false;
            }
            // The base handler runs whether or not synchronization took place.
            base.OnLinkChanged(link, addedObject, removedObject);

        }
    }
}
