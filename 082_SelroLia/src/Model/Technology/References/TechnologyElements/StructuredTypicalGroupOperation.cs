/*
 * Represents a typical operation inside a group technological process that keeps per-product
 * variable data records, reached through the one-to-many link identified by
 * VariableDataRelationGuid. The records are created here, while lookup and deletion go to
 * VariableDataCommonService with this object and the relation Guid. SetParent keeps the variable
 * data only when the old and new locations resolve to the same group process, and deleting the
 * operation also removes all of its variable data.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;
using System.Collections;
using SelroLia.Model.Technology.ProductStructure;
using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredTypicalGroupOperation : StructuredTechnologicalOperation, ISupportVariableData
    {
        /// <summary>
        /// Identifies the link group that holds this operation's variable data; the typical step
        /// uses a different Guid for the same purpose.
        /// </summary>
        public static readonly Guid VariableDataRelationGuid = new Guid("3047ec79-8495-4909-83bb-e7cecf8fa779");

        public StructuredTypicalGroupOperation(TechnologicalProcessReference reference) : base(reference) { }

        public OneToManyLink GetVariableData()
        {
            // Checking that the link group exists first means an operation without a variable data
            // link returns null instead of indexing a missing group.
            if (Links.ToMany.LinkGroups.Find(VariableDataRelationGuid) == null)
                return null;

            return Links.ToMany[VariableDataRelationGuid] as OneToManyLink;
        }
 
        public void DeleteAllVariableData()
        {
            VariableDataCommonService.DeleteAllVariableData(this);
        }

        public IVariableDataObject GetVariableDataObject(ICompositionObject materialObject)
        {
            return VariableDataCommonService.GetVariableDataObject(this, VariableDataRelationGuid, materialObject);
        }

        public IEnumerable<IVariableDataObject> GetVariableDataObjects()
        {
            return VariableDataCommonService.GetVariableDataObjects(this, VariableDataRelationGuid);
        }

        public int OrderNumber
        {
            // An object with no stored order reports 0.
            get { return SystemFields.Order ?? 0; }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the inherited recycle-bin flag through
        /// ISupportVariableData.
        /// </summary>
        bool ISupportVariableData.IsInRecycleBin
        {
            get { return base.IsInRecycleBin; }
        }

        public IVariableDataObject CreateVariableData(IVariableDataObject referenceObject, ICompositionObject product)
        {
            // Opens its own variable data reference on this object's connection, while the other
            // overload reuses one held by storage.
            var dataReference = new TechnologicalVariableDataReference(Reference.Connection);

            ClassObject dataClass = dataReference.ParameterGroup.Classes.Find(TechnologicalVariableDataTypes.Keys.OperationVariableData);

            // Both casts throw InvalidCastException if referenceObject is not a ReferenceObject or
            // the created object is not operation variable data.
            var operationVariableDataReference = (OperationVariableDataReferenceObject)dataReference.CreateReferenceObject((ReferenceObject)referenceObject, dataClass);
            operationVariableDataReference.SetProduct(product.GetCoreObject());
            operationVariableDataReference.SetGroupOperation(this);
            operationVariableDataReference.Name.Value = product[NomenclatureReferenceObject.FieldKeys.Object].GetString();

            // Commits the new record at once; the storage overload leaves committing to the save
            // service.
            operationVariableDataReference.EndChanges();

            return operationVariableDataReference;
        }

        public IVariableDataObject CreateVariableData(ReferencesStorage storage, IVariableDataObject referenceObject, ICompositionObject product, ISaveService saveService)
        {
            var dataReference = storage.Get<TechnologicalVariableDataReference>(true);

            ClassObject dataClass = dataReference.ParameterGroup.Classes.Find(TechnologicalVariableDataTypes.Keys.OperationVariableData);

            var operationVariableDataReference = (OperationVariableDataReferenceObject)dataReference.CreateReferenceObject((ReferenceObject)referenceObject, dataClass);
            // The record is registered with saveService before its product, operation link and
            // name are set, and EndChanges is not called here, so persisting it is up to the
            // caller's save step.
            saveService.Add(operationVariableDataReference);
            operationVariableDataReference.SetProduct(product.GetCoreObject());
            operationVariableDataReference.SetGroupOperation(this);
            operationVariableDataReference.Name.Value = product[NomenclatureReferenceObject.FieldKeys.Object].GetString();

            return operationVariableDataReference;
        }

        public void DeleteVariableData(ICompositionObject materialObject)
        {
            VariableDataCommonService.DeleteVariableData(this, materialObject);
        }

        public override bool SetParent(ReferenceObject parentObject)
        {
            // A null parent is rejected before any variable data is touched.
            if (parentObject == null)
            {
                throw new ArgumentNullException(nameof(parentObject));
            }
            var currentGroupParent = (ReferenceObject)Parent;

            // The search starts at the new parent itself, so it may be the group process.
            var currentTechParent = parentObject;

            // Climbs from the current parent, itself included, to the nearest enclosing group
            // process, and ends with null if there is none.
            while (currentGroupParent != null)
            {
                if (currentGroupParent is StructuredGroupTechnologicalProcess)
                {
                    break;
                }

                currentGroupParent = currentGroupParent.Parent;
            }

            while (currentTechParent != null)
            {
                if (currentTechParent is StructuredGroupTechnologicalProcess)
                {
                    break;
                }

                currentTechParent = currentTechParent.Parent;
            }

            // If either the old or the new location has no enclosing group process, all variable
            // data is deleted before reparenting.
            if (currentGroupParent == null || currentTechParent == null)
            {
                DeleteAllVariableData();
                return base.SetParent(parentObject);
            }

            // Example: moving from a step under group process A to another step under A finds A on
            // both sides, so the data is kept; moving under group process B deletes it.
            if (currentGroupParent.Guid == currentTechParent.Guid)
            {
                return base.SetParent(parentObject);
            }

            DeleteAllVariableData();
            return base.SetParent(parentObject);
        }

        protected override void OnDelete()
        {
            // Base deletion runs first, and the operation's variable data records are removed
            // after it.
            base.OnDelete();

            DeleteAllVariableData();
        }
    }
}
