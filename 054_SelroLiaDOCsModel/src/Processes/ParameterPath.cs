/*
 * A parameter reference path that adds only a default constructor and one taking a ReferencePath.
 */
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes
{
	public class ParameterPath : ReferencePath
	{
		public ParameterPath() { }

		public ParameterPath(ReferencePath source)
			: base(source)
		{
		}
	}
}
