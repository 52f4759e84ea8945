/*
 * Lets an element manage an assembly node together with the parts linked to it as
 * IComplexHierarchyLink values. Parts can be added singly or in bulk, deleted, cleared, loaded
 * from the node, or added straight to the node from a composition object. A node can be linked
 * from existing info, or created from a type Guid, name and denotation plus a produced-product
 * strategy.
 */
using System.Collections.Generic;
using SelroLia.Model.Technology.AssemblyNodeSupporting;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ISupportAssemblyNode
	{
		string OperationOrder { get; }
		string OperationName { get; }
		ICompositionObject GetProducedProduct();
		IEnumerable<ICompositionObject> GetProducedProducts();
		ICompositionObject GetAssemblyNode();
		IEnumerable<IComplexHierarchyLink> GetCompositionObjects();
		void AddPart(IComplexHierarchyLink materialObject);
		void AddParts(IEnumerable<IComplexHierarchyLink> materialObject);
		void DeletePart(IComplexHierarchyLink link);
		void ClearParts();
		/// <summary>
		/// Unlike AddPart, this takes a composition object rather than a link, and returns a link.
		/// </summary>
		IComplexHierarchyLink AddPartToAssemblyNode(ICompositionObject part);
		void LoadPartsFromAssemblyNode();
		void LinkAssemblyNode(IAssemblyNodeInfo assemblyNodeInfo);
		void CreateAssemblyNode(System.Guid typeGuid, string name, string denotation, IGetProducedProductStrategy producedProductStrategy);
		ISupportProducedProducts GetParentSupportedProducedProducts();
	}
}
