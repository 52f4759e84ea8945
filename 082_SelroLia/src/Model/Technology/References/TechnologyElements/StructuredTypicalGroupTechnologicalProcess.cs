/*
 * Links variable data records to a typical group technological process. It also collects the
 * records of its typical group operations for assembly-node handling. Records are reached through
 * a to-many link group with a fixed Guid. Lookup and deletion go through
 * VariableDataCommonService, and creation builds a process-class record in the technological
 * variable data reference. GetObjectsSupportingAssemblyNodes reads the operations' link groups,
 * not this process's.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.Common.Interfaces;
using System.Collections.Generic;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;
using SelroLia.DOCs.Model.Classes;
using SelroLia.Model.Technology.ProductStructure;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredTypicalGroupTechnologicalProcess : StructuredTechnologicalProcess, ISupportVariableData
    {
        /// <summary>
        /// Link group key for process records. It differs from the operation and step keys, so each
        /// level reads only its own group.
        /// </summary>
        public static readonly Guid VariableDataRelationGuid = new Guid("0e10539e-8761-4732-b610-b663b9a0aa21");

        public StructuredTypicalGroupTechnologicalProcess(TechnologicalProcessReference reference) : base(reference) { }

        public OneToManyLink GetVariableData()
        {
            // A missing link group gives null instead of an indexer lookup with an unknown key.
            if (Links.ToMany.LinkGroups.Find(VariableDataRelationGuid) == null)
                return null;

            return Links.ToMany[VariableDataRelationGuid] as OneToManyLink;
        }

        public int OrderNumber
        {
            get { return SystemFields.Order ?? 0; }
        }

        bool ISupportVariableData.IsInRecycleBin
        {
            get { return base.IsInRecycleBin; }
        }

        /// <summary>
        /// Creates and commits one process record for product. CreateReferenceObject is called with
        /// the class alone, so no parent object is passed.
        /// </summary>
        public IVariableDataObject CreateVariableData(IVariableDataObject referenceObject, ICompositionObject product)
        {
            var dataReference = new TechnologicalVariableDataReference(Reference.Connection);

            // The created object is cast to TechProcessVariableDataReferenceObject, so this class
            // must produce that type or the cast throws.
            ClassObject dataClass = dataReference.ParameterGroup.Classes.Find(TechnologicalVariableDataTypes.Keys.TechProcessVariableData);

            var techProcessReference = (TechProcessVariableDataReferenceObject)dataReference.CreateReferenceObject(dataClass);
            techProcessReference.SetProduct(product.GetCoreObject());
            techProcessReference.SetGroupTechProcess(this);
            // The name is taken as a string from the product's Object field.
            techProcessReference.Name.Value = product[NomenclatureReferenceObject.FieldKeys.Object].GetString();

            techProcessReference.EndChanges();

            return techProcessReference;
        }

        public IVariableDataObject CreateVariableData(ReferencesStorage storage, IVariableDataObject referenceObject, ICompositionObject product, ISaveService saveService)
        {
            // Sets the same fields as the overload above, but takes the reference from storage and
            // does not call EndChanges.
            var dataReference = storage.Get<TechnologicalVariableDataReference>(true);

            ClassObject dataClass = dataReference.ParameterGroup.Classes.Find(TechnologicalVariableDataTypes.Keys.TechProcessVariableData);

            var techProcessReference = (TechProcessVariableDataReferenceObject)dataReference.CreateReferenceObject(dataClass);
            techProcessReference.SetProduct(product.GetCoreObject());
            techProcessReference.SetGroupTechProcess(this);
            techProcessReference.Name.Value = product[NomenclatureReferenceObject.FieldKeys.Object].GetString();

            return techProcessReference;
        }

        public void DeleteVariableData(ICompositionObject materialObject)
        {
            VariableDataCommonService.DeleteVariableData(this, materialObject);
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

        /// <summary>
        /// Runs lazily, so operations and their records are read only while the caller enumerates.
        /// Each StructuredTypicalGroupOperation adds its OperationVariableDataReferenceObject
        /// records. Other operations, and this process's own records, yield nothing. Example: two
        /// group operations holding three and two records give five items.
        /// </summary>
        public override IEnumerable<ISupportAssemblyNode> GetObjectsSupportingAssemblyNodes()
        {
            foreach (var operation in GetOperations())
            {
                var groupOperation = operation as StructuredTypicalGroupOperation;
                if (groupOperation != null)
                {
                    // OfType skips any record from the shared service that is not an operation
                    // record.
                    foreach (var variableDataObject in groupOperation.GetVariableDataObjects().OfType<OperationVariableDataReferenceObject>())
                    {
                        yield return variableDataObject;
                    }
                }
            }
        }
    }
}
