using System.Collections.Generic;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	/// <summary>
	/// Классы объектов иерархии трехуровнего наблюдателя (ISupportReports) 
	/// необходимо привести к данному интерфейсу.
	/// </summary>
	public interface ISupportReports
	{
		IClassObject Class { get; }

		System.Guid Guid { get; }

		/// <summary>
		/// Children are of this same type, so the hierarchy is a tree walked by recursion.
		/// </summary>
		IEnumerable<ISupportReports> GetChildren();

		string Name { get; }

		string GetDesignation();

		ReferenceObject GetCoreObject();
	}
}
