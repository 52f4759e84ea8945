/*
 * Factory contract that creates dependency objects, with synchronous and task-based variants.
 */
using System.Threading.Tasks;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	public interface ITechnologyElementDependencyFactory
	{
		Task<ITechnologyElementDependency> CreateAsync();
		ITechnologyElementDependency Create();
	}
}
