using System.Collections.Generic;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;

namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	public interface ISupportDependencies : IReferenceObject
	{
		int OrderNumber { get; }

		/// <summary>
		/// The unit arrives as a raw ReferenceObject, while the created dependency exposes it as
		/// Unit. delay is in that unit.
		/// </summary>
		ITechnologyElementDependency CreateDependency(
			DependencyType dependencyType,
			ISupportDependencies toObject,
			double delay,
			ReferenceObject unit);

		IEnumerable<ITechnologyElementDependency> GetDependencies();

		/// <summary>
		/// Lets callers test for dependencies without enumerating GetDependencies.
		/// </summary>
		bool HasDependencies { get; }

		/// <summary>
		/// Получить единицу измерения трудоемкости вестей на основной деятельности
		/// </summary>
		/// <returns></returns>
		Unit GetUnit();

		/// <summary>
		/// Получить длительность занятости данным этапом
		/// </summary>
		double GetDurationInMinutes();

		/// <summary>
		/// Штучное время изготовления
		/// </summary>
		/// <returns></returns>
		double GetProductionUnitTime();
	}
}
