/*
 * Reads data from a source of produced products, then answers usage queries for a given path.
 */
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.ProductsUsing
{
	/// <summary>
	/// Three grades of use: not used, partially used, or fully used.
	/// </summary>
	public enum UsingInTechnologicalProcess
	{
		NotUsing,
		Partial,
		Full
	}

	public interface IProductsUsingService
	{
		/// <summary>
		/// The two queries below take only a path string and no source object.
		/// </summary>
		void ReadData(ISupportProducedProducts supportProducedProducts);
		UsingInTechnologicalProcess GetUsingInTechnologicalProcess(string path);
		string GetUsingInOperations(string path);
	}
}
