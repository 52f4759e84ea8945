/*
 * Contract for a source that yields a sequence of template strings.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	using System.Collections.Generic;

	public interface IDseTemplatesProvider
	{
		IEnumerable<string> GetTemplates();
	}
}
