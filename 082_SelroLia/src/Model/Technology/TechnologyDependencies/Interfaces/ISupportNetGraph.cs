using System.Collections.Generic;

using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Schemes.Scheme;

namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	/// <summary>
	/// Vertices come from GetVertices, and the drawing is reached through AddGraph and GetNetGraph.
	/// </summary>
	public interface ISupportNetGraph
	{
		IEnumerable<ISupportDependencies> GetVertices();

		void AddGraph(IScheme schemeObject);

		IScheme GetNetGraph();

		/// <summary>
		/// Получить единицу измерения трудоемкости вестей на основной деятельности
		/// </summary>
		/// <returns></returns>
		Unit GetUnit();

		void SetUnit(Unit unit);

		/// <summary>
		/// Проолжительность выполнения всей цели
		/// </summary>
		double GetDurationInMinutes();

		/// <summary>
		/// Takes a bare double. The signature does not fix its unit, while durations are read in
		/// minutes.
		/// </summary>
		void SetCriticalPathTime(double value);

		ReferenceObject GetCoreObject();
	}
}
