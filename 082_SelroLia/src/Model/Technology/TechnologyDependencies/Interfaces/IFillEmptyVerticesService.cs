/*
 * Internal contract that fills empty vertices, given read-only vertices and a mutable edge list.
 */
using System.Collections.Generic;

namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	internal interface IFillEmptyVerticesService
	{
		void FillEmptyVertices(IReadOnlyList<ISupportDependencies> vertices, IList<ITechnologyElementDependency> edges);
	}
}
