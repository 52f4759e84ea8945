/*
 * Manages variable-data objects tied to composition objects. A new one can be created from an
 * existing IVariableDataObject, and they can be deleted for one material object or all at once.
 * They can be listed, or fetched singly for one material object. The interface also exposes a
 * Guid, an order number and a recycle-bin flag.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public interface ISupportVariableData
	{
		Guid Guid { get; }
		int OrderNumber { get; }
		bool IsInRecycleBin { get; }
		IVariableDataObject CreateVariableData(IVariableDataObject referenceObject, ICompositionObject materialObject);
		/// <summary>
		/// This overload also takes a references storage and a save service, and names its
		/// composition argument product, with the same ICompositionObject type as materialObject.
		/// </summary>
		IVariableDataObject CreateVariableData(ReferencesStorage storage, IVariableDataObject referenceObject, ICompositionObject product, ISaveService saveService);

		/// <summary>
		/// Удалить переменные данные, созданные для материального объекта.
		/// </summary>
		/// <param name="materialObject">Материальный объект.</param>
		void DeleteVariableData(ICompositionObject materialObject);

		/// <summary>
		/// Удалить все переменные данные.
		/// </summary>
		void DeleteAllVariableData();

		IEnumerable<IVariableDataObject> GetVariableDataObjects();
		IVariableDataObject GetVariableDataObject(ICompositionObject materialObject);
	}
}
