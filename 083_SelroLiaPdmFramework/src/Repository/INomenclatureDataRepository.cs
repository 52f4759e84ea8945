/*
 * Two file readers expose nomenclature data: one gives a single assembly tree, the other a
 * dictionary of assembly trees.
 */
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.Repository
{
	public interface INomenclatureDataRepository : IFileReader
	{
		NomenclatureTreeNode AssemblyTree { get; }
	}

	public interface INomenclatureDataExRepository : IFileReader
	{
		AssemblyDictionary AssemblyTrees { get; }
	}
}
