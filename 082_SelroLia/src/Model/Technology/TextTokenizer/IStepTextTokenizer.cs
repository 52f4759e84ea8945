/*
 * Contract that parses a string into a step parameter provider.
 */
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.TextTokenizer
{
	public interface IStepTextTokenizer
	{
		ITechnologicalParameterParametersProvider GetStepParameterFromString(string str);
	}
}
