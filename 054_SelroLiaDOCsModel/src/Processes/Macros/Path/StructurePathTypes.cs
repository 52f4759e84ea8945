/*
 * Adds the state element and both indirect executor elements to StructurePath's type registry, so
 * that paths containing their keys can be parsed.
 */
using SelroLia.DOCs.Model.Macros.Path;

namespace SelroLia.DOCs.Model.Processes.Macros.Path
{
	public static class StructurePathTypes
	{
		internal static void Register()
		{
			StructurePath.RegisterType(StatePathElement.PathType);
			StructurePath.RegisterType(IndirectExecutorPathElement.PathType);
			StructurePath.RegisterType(IndirectExecutorsPathElement.PathType);
		}
	}
}
