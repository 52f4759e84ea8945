namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	using System.Collections.Generic;

	using SelroLia.Model.Technology.Common.Interfaces;

	/// <summary>
	/// Edits run in a bracket. BeginChanges opens it, EndChanges or CancelChanges closes it, and
	/// Changing reports whether it is open.
	/// </summary>
	public interface ITechnologicalProcessVariableData : IVariableDataObject
	{
		IEnumerable<ITechnologicalOperation> GetOperations();

		ISupportVariableData GetGroupTechProcess();

		void AddOperation(ITechnologicalOperation operationInfoOperation);

		void RemoveOperation(ITechnologicalOperation operationInfoOperation);

		void SynchronizeVariableData(ITypicalGroupTechnologyElementSyncInfo groupElementsInfo);

		/// <summary>
		/// Выполняется ли сейчас изменение
		/// </summary>
		bool Changing { get; }

		/// <summary>
		/// Начать изменение
		/// </summary>
		void BeginChanges();

		/// <summary>
		/// Отменить изменения
		/// </summary>
		void CancelChanges();

		/// <summary>
		/// Применить изменения
		/// </summary>
		/// <returns>В случае успеха <b>true</b></returns>
		bool EndChanges();
	}
}
