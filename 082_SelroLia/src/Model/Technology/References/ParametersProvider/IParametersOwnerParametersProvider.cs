/*
 * Exposes an owner's technological parameters, and creates a new parameter from a given provider,
 * returning a provider for it.
 */
using System.Collections.Generic;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface IParametersOwnerParametersProvider
	{
		IEnumerable<ITechnologicalParameterParametersProvider> Parameters { get; }
		ITechnologicalParameterParametersProvider CreateParameter(ITechnologicalParameterParametersProvider parameter);
	}
}
