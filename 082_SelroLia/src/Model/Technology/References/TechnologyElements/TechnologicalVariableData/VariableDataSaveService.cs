/*
 * Adapts variable data objects to a ReferenceObjectSaveSet: objects to save and to delete are
 * collected in the set, Pull ends its changes, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	/// <summary>
	///   Сервис сохранения вариативных данных
	/// </summary>
	public class VariableDataSaveService : ISaveService, IDisposable
	{
		private readonly ReferenceObjectSaveSet _saveSet;
		private bool _disposed;

		/// <summary>
		///   Создать сервис сохранения вариативных данных
		/// </summary>
		/// <param name="saveSet">Набор объектов справочника</param>
		public VariableDataSaveService(ReferenceObjectSaveSet saveSet)
		{
			_saveSet = saveSet;
		}

		public void Add(IEnumerable<IVariableDataObject> referenceObjects)
			=> _saveSet.AddRange(referenceObjects.OfType<ReferenceObject>());

		public void Add(IVariableDataObject referenceObject)
		{
			// Objects that are not ReferenceObject instances are skipped silently, here as in the
			// list overload and AddToDelete.
			var saveObject = referenceObject as ReferenceObject;
			if (saveObject == null)
				return;

			_saveSet.Add(saveObject);
		}

		public void AddToDelete(IVariableDataObject referenceObject)
		{
			var deleteObject = referenceObject as ReferenceObject;
			if (deleteObject == null)
				return;

			_saveSet.AddObjectToDelete(deleteObject);
		}

		/// <summary>
		/// Everything collected so far is committed through the set's EndChanges.
		/// </summary>
		public void Pull()
			=> _saveSet.EndChanges();

		public void CancelChanges()
			=> _saveSet.CancelChanges();

		/// <summary>
		///   Метод Dispose
		/// </summary>
		public void Dispose()
		{
			// The flag makes repeated Dispose calls release the save set only once.
			if (_disposed)
				return;

			_saveSet?.Dispose();
			GC.SuppressFinalize(this);
			_disposed = true;
		}
	}
}
