using SelroLia.Model.Technology.Common.Interfaces;

// ReSharper disable once CheckNamespace
namespace SelroLia.Model.Technology.AssemblyNodeSupporting
{
	/// <summary>
	/// Supplies the produced product to use when an assembly node is created.
	/// </summary>
	public interface IGetProducedProductStrategy
	{
		ICompositionObject GetProducedProduct();
	}
}
