/*
 * Contract for deciding whether an object satisfies a reference object term under a macro context.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Search.Extensions
{
	public interface IReferenceObjectMatcher
	{
		bool Match(ReferenceObjectTerm term, object obj, MacroContext formulaContext);
	}
}
