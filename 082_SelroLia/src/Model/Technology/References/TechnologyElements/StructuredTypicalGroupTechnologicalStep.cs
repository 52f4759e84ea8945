/*
 * Represents a typical technological step inside a group technological process that owns
 * per-product variable data records, linked through VariableDataRelationGuid. It follows the same
 * pattern as the typical group operation: records are created here, lookup and deletion go through
 * VariableDataCommonService, and SetParent keeps the data only when the step stays within the same
 * group process. The storage-based CreateVariableData overload also copies each technological
 * parameter of the step into the new record as a list entry with a name and unit.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;
using System;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters;
using System.Collections;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredTypicalGroupTechnologicalStep : StructuredTechnologicalStep, ISupportVariableData
    {
        /// <summary>
        /// Link group Guid for this step's variable data, distinct from the one the typical group
        /// operation uses.
        /// </summary>
        public static readonly Guid VariableDataRelationGuid = new Guid("4bb83d22-ea5b-44f8-ac03-5a87cda15ee1");

        public StructuredTypicalGroupTechnologicalStep(TechnologicalProcessReference reference) : base(reference) { }

        public OneToManyLink GetVariableData()
        {
            // A step whose link groups lack this Guid yields null rather than indexing a missing
            // group.
            if (Links.ToMany.LinkGroups.Find(VariableDataRelationGuid) == null)
                return null;

            return Links.ToMany[VariableDataRelationGuid] as OneToManyLink;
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
            // This overload creates a fresh reference on this object's connection, commits the
            // record with EndChanges and copies no parameters.
            var dataReference = new TechnologicalVariableDataReference(Reference.Connection);

            ClassObject dataClass = dataReference.ParameterGroup.Classes.Find(TechnologicalVariableDataTypes.Keys.StepVariableData);

            // Both casts throw InvalidCastException if referenceObject is not a ReferenceObject or
            // the created object is not step variable data.
            var stepVariableDataReference = (StepVariableDataReferenceObject)dataReference.CreateReferenceObject((ReferenceObject)referenceObject, dataClass);
            stepVariableDataReference.SetProduct(product.GetCoreObject());
            stepVariableDataReference.SetGroupTechnologicalStep(this);
            stepVariableDataReference.Name.Value = product[NomenclatureReferenceObject.FieldKeys.Object].GetString();

            stepVariableDataReference.EndChanges();

            return stepVariableDataReference;
        }

        public IVariableDataObject CreateVariableData(ReferencesStorage storage, IVariableDataObject referenceObject, ICompositionObject product, ISaveService saveService)
        {
            // Reuses the variable data reference held by storage instead of opening a new one.
            var dataReference = storage.Get<TechnologicalVariableDataReference>(true);

            ClassObject dataClass = dataReference.ParameterGroup.Classes.Find(TechnologicalVariableDataTypes.Keys.StepVariableData);

            var stepVariableDataReference = (StepVariableDataReferenceObject)dataReference.CreateReferenceObject((ReferenceObject)referenceObject, dataClass);
            stepVariableDataReference.SetProduct(product.GetCoreObject());
            stepVariableDataReference.SetGroupTechnologicalStep(this);
            // The record is named after the product's Object field value, and the record itself
            // gets no EndChanges call in this overload.
            stepVariableDataReference.Name.Value = product[NomenclatureReferenceObject.FieldKeys.Object].GetString();

            // Копирование TechnologicalParameter
            foreach (TechnologicalParameter parameter in this.Parameters.Objects.OfType<TechnologicalParameter>())
            {
                // Only TechnologicalParameter entries among the step's parameters are visited,
                // because OfType skips other kinds; each one supplies its name and unit Guid.
                var unit = parameter.GetUnitObjectGuid();
                var paramName = (string)parameter.Name;
                // Each list entry is created under VariableDataParametersReference and committed
                // by its own EndChanges, so a step with three technological parameters yields
                // three entries.
                var varListObject = (VariableDataParametersReferenceObject)stepVariableDataReference.CreateListObject(VariableDataParametersReference.ReferenceId);
                varListObject.Name.Value = paramName;
                varListObject.Unit.Value = unit;
                varListObject.EndChanges();
            }

            return stepVariableDataReference;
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

            // Matching Guids mean both locations share one group process, so the step keeps its
            // variable data; any other group process leads to deletion below.
            if (currentGroupParent.Guid == currentTechParent.Guid)
            {
                return base.SetParent(parentObject);
            }

            DeleteAllVariableData();
            return base.SetParent(parentObject);
        }

        public void DeleteAllVariableData()
        {
            VariableDataCommonService.DeleteAllVariableData(this);
        }

        public IEnumerable<IVariableDataObject> GetVariableDataObjects()
        {
            return VariableDataCommonService.GetVariableDataObjects(this, VariableDataRelationGuid);
        }

        public IVariableDataObject GetVariableDataObject(ICompositionObject materialObject)
        {
            return VariableDataCommonService.GetVariableDataObject(this, VariableDataRelationGuid, materialObject);
        }

        protected override void OnDelete()
        {
            // Base deletion runs first; the records are then removed by calling the service
            // directly, the same call that DeleteAllVariableData makes.
            base.OnDelete();

            VariableDataCommonService.DeleteAllVariableData(this);
        }
    }
}
