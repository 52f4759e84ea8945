/*
 * Text editor extension that returns the tool groups for a given interface language.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Tools;

namespace SelroLia.DOCs.Model.Macros
{
	public interface ITextCodeEditExtension : ICodeEditBaseExtension
	{
		List<ToolGroup> GetToolGroups(Language language);
	}
}
