/*
 * Creates assembly operations on a technological process from its produced product. That product
 * must exist in the configuration and be linked, otherwise an InvalidOperationException carrying a
 * resource message is thrown. One method adds an operation for each distinct child that has
 * children of its own; the other adds a single operation for the product itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.AssemblyNodeSupporting
{
	public class TechProcessAssemblyNodeSupportingService
	{
        public void CreateAssemblyOperations(ITechnologicalProcess technologicalProcess)
        {
            var producedProduct = GetProducedProduct(technologicalProcess);
            // Children are tracked by Guid, so a child reached through several links gets only one
            // operation; links to X, X and Y create two operations.
            var createdAssemblies = new HashSet<Guid>();
            var assemblyNodeLinks = producedProduct.GetComplexHierarchyLinksToChildren()
                .Where(l => l.Child.GetChildrenCount() > 0);
            foreach (var assemblyNodeLink in assemblyNodeLinks)
            {
                if (!createdAssemblies.Contains(assemblyNodeLink.Child.Guid))
                {
                    technologicalProcess.CreateAssemblyOperation(assemblyNodeLink.Child);
                    createdAssemblies.Add(assemblyNodeLink.Child.Guid);
                }
            }
        }

        public void CreateAssemblyOperationFromMainProduct(ITechnologicalProcess technologicalProcess)
        {
            var producedProduct = GetProducedProduct(technologicalProcess);
            technologicalProcess.CreateAssemblyOperation(producedProduct);
        }

		private ICompositionObject GetProducedProduct(ITechnologicalProcess technologicalProcess)
		{
			if (!technologicalProcess.CheckProductExistInConfiguration())
			{
				throw new InvalidOperationException(Messages.TechnologyProducedProductNotExistInConfiguration);
			}
			// When several produced products are returned, only the first is used.
			var producedProduct = technologicalProcess.GetProducedProducts().FirstOrDefault();
			if (producedProduct == null)
			{
				throw new InvalidOperationException(Messages.TechnologyProducedProductNotLinked);
			}
			return producedProduct;
		}
	}
}
