/*
 * Gives the produced products, the objects that support assembly nodes, and a check that the
 * products exist in the configuration.
 */
using System.Collections.Generic;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public interface ISupportProducedProducts
	{
		IEnumerable<ISupportAssemblyNode> GetObjectsSupportingAssemblyNodes();
		IEnumerable<ICompositionObject> GetProducedProducts();
		bool CheckProductExistInConfiguration();
    }
}
