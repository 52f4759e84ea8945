namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	using System;

	using SelroLia.DOCs.Model.References;

	using SelroLia.Model.Technology.Common.Interfaces;

	/// <summary>
	/// Guid is get-only, so identity cannot be reassigned through this interface.
	/// </summary>
	public interface IVariableDataObject
	{
		Guid Guid { get; }
		/// <summary>
		/// Получить производимую деталь
		/// </summary>
		/// <returns>
		/// В случае успеха объект - состав
		/// </returns>
		ICompositionObject GetProduct();

		/// <summary>
		/// Получить аналог <see cref="ISupportVariableData" /> для данного объекта
		/// </summary>
		ISupportVariableData GetSupportVariableDataObject();

		/// <summary>
		/// Exposes the underlying ReferenceObject that this wrapper stands for.
		/// </summary>
		ReferenceObject GetCoreObject();
	}
}
