/*
 * A technological element with a settable name, search string, complexity flag and orientation,
 * and a read-only type system name. It also exposes its process, its linked elements and the
 * parameters it owns.
 */
using System.Collections.Generic;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalElementParametersProvider : ITechnologicalObjectParametersProvider, IParametersOwnerParametersProvider
	{
		string Name { get; set; }
		string SearchString { get; set; }
		string TypeSystemName { get; }
		bool IsComplex { get; set; }
		string Orientation { get; set; }
		ITechnologicalProcessParametersProvider TechnologicalProcess { get; }
		IEnumerable<ITechnologicalElementParametersProvider> LinkedTechnologicalElements { get; }
	}
}
