using System;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;
using System.Collections.Generic;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	/// <summary>
	///   Объект справочника "Вариативные данные ТП"
	/// </summary>
	public class TechProcessVariableDataReferenceObject : TechnologicalVariableDataReferenceObject, ITechnologicalProcessVariableData
	{
		/// <summary>
		///   Создать объект справочника "Вариативные данные ТП"
		/// </summary>
		internal TechProcessVariableDataReferenceObject(TechnologicalVariableDataReference reference) : base(reference)
		{
		}

		/// <summary>
		///   Групповой техпроцесс
		/// </summary>
		/// <returns>Объект справочника 'Групповые ТП'</returns>
		public ReferenceObject GetGroupTechProcess()
		{
			return GetObject(RelationKeys.GroupTechProcess);
		}

		/// <summary>
		///   Групповой техпроцесс
		/// </summary>
		/// <param name="referenceObject">Объект справочника 'Групповые ТП'</param>
		public void SetGroupTechProcess(ReferenceObject referenceObject)
		{
			SetLinkedObject(RelationKeys.GroupTechProcess, referenceObject);
		}

		/// <summary>
		///   Материалы
		/// </summary>
		/// <returns>Множество объектов справочника 'Материалы'</returns>
		public ReferenceObjectCollection GetMaterials()
		{
			return Links.ToMany[RelationKeys.Materials].Objects;
		}

		/// <summary>
		///   Групповые операции
		/// </summary>
		/// <returns>Множество объектов справочника 'Групповые операции'</returns>
		public ReferenceObjectCollection GetOperations()
		{
			return Links.ToMany[RelationKeys.Operations].Objects;
		}

		/// <summary>
		///   Добавить групповую операцию
		/// </summary>
		/// <param name="groupOperation">Объект справочника 'Групповые операции'</param>
		/// <returns>Добавленный объект связи</returns>
		public ReferenceObject AddOperation(ReferenceObject groupOperation)
		{
			return AddLinkedObject(RelationKeys.Operations, groupOperation);
		}

		/// <summary>
		///   Удалить групповую операцию
		/// </summary>
		/// <param name="groupOperation">Объект справочника 'Групповые операции'</param>
		/// <returns>True - если объект удален, иначе - false</returns>
		public bool RemoveOperation(ReferenceObject groupOperation)
		{
			return RemoveLinkedObject(RelationKeys.Operations, groupOperation);
		}

		/// <summary>
		///   Добавить материал
		/// </summary>
		/// <param name="newLinkedObject">Объект справочника 'Материалы'</param>
		/// <returns>Добавленный объект связи</returns>
		public ReferenceObject AddMaterial(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.Materials, newLinkedObject);
		}

		/// <summary>
		///   Удалить материал
		/// </summary>
		/// <param name="linkedObject">Объект справочника 'Материалы'</param>
		/// <returns>True - если объект удален, иначе - false</returns>
		public bool RemoveMaterial(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.Materials, linkedObject);
		}

		IEnumerable<ITechnologicalOperation> ITechnologicalProcessVariableData.GetOperations()
		{
			return GetOperations().OfType<StructuredTechnologicalOperation>();
		}

		ICompositionObject IVariableDataObject.GetProduct()
		{
			var product = GetProduct();
			return product != null
				? SelroLia.Model.Technology.Common.Adapters.CompositionObjectAdapterFactory.Create(product as SelroLia.DOCs.Model.References.Nomenclature.MaterialObject)
				: null;
		}

		ISupportVariableData ITechnologicalProcessVariableData.GetGroupTechProcess()
		{
			return (StructuredTypicalGroupTechnologicalProcess)GetGroupTechProcess();
		}

		public override ISupportVariableData GetSupportVariableDataObject()
		{
			return (StructuredTypicalGroupTechnologicalProcess)GetGroupTechProcess();
		}

		public void AddOperation(ITechnologicalOperation operation)
		{
			var referenceObject = operation as ReferenceObject;
			if (referenceObject == null)
				throw new InvalidOperationException(operation.Name + " не является объектом справочника");
			AddOperation(referenceObject);
		}

		public void RemoveOperation(ITechnologicalOperation operation)
		{
			var referenceObject = operation as ReferenceObject;
			if (referenceObject == null)
				throw new InvalidOperationException(operation.Name + " не является объектом справочника");
			RemoveOperation(referenceObject);
		}

		public void SynchronizeVariableData(ITypicalGroupTechnologyElementSyncInfo groupElementsInfo)
		{
			var data = new SynchronizeVariableDataService();

			using (var packetSet = new VariableDataSaveService(new ReferenceObjectSaveSet()))
			{
				var enableReferenceObjectSaving = new ReferencesStorageSettings(true, true, false, false, false, null, false, false);

				using (var referencesStorage = new ReferencesStorage(Reference.Connection, enableReferenceObjectSaving))
					data.SynchronizeVariableData(groupElementsInfo, this, packetSet, referencesStorage,
						new SortService(Reference.Connection));
			}
		}
	}
}
