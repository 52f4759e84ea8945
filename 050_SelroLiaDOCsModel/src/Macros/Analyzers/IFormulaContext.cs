/*
 * Internal contract for evaluating macro formula paths. Build creates a PathPerformer from
 * settings. The Try methods resolve link or parameter paths, either from the macro context's
 * current object or from a given object, and return success as a bool with the value as an out
 * parameter.
 */
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path.Performers;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	interface IFormulaContext
	{
		PathPerformer Build(PathPerformerSettings settings);

		bool TryCalculateCurrentObject(MacroContext context, out object result);

		bool TryCalculateCurrentObjectLinkPath(MacroContext context, StringPathCodeBlock codeBlock, out object result);
		bool TryCalculateObjectLinkPath(object obj, StringPathCodeBlock codeBlock, out object result);

		bool TryCalculateCurrentObjectParameterPath(MacroContext context, StringPathCodeBlock codeBlock, out object result);
		bool TryCalculateObjectParameterPath(object obj, StringPathCodeBlock codeBlock, out object result);
	}
}
