/*
 * Builds, for each produced product, a tree of assembly paths from the objects that support
 * assembly nodes, then rates each path as fully, partially or not used in the technological
 * process. ReadData must run first: it fills one dictionary of PaintPath nodes and then walks it
 * recursively to fill a second dictionary of usage values under the same keys. The two query
 * methods only read these dictionaries, so they reflect the last ReadData call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.ProductsUsing
{
	public class ProductsUsingService : IProductsUsingService
	{

		/// <summary>
		/// Roots are keyed by the product Guid string and other nodes by "linkGuid.childGuid". The
		/// dictionary is shared by all products in one ReadData call, so a link key created under
		/// one product is reused under a later one.
		/// </summary>
		readonly IDictionary<string, PaintPath> _tree;
		/// <summary>
		/// Filled only by the recursive walk at the end of ReadData.
		/// </summary>
		readonly IDictionary<string, UsingInTechnologicalProcess> _usingInSupportAssemblyNodeObject;

		public ProductsUsingService()
		{
			_tree = new Dictionary<string, PaintPath>();
			_usingInSupportAssemblyNodeObject = new Dictionary<string, UsingInTechnologicalProcess>();
		}

		public void ReadData(ISupportProducedProducts supportProducedProducts)
		{
			_tree.Clear();

			// Materialized because it is enumerated once here and again for every produced
			// product.
			List<ISupportAssemblyNode> usingParts = supportProducedProducts.GetObjectsSupportingAssemblyNodes().ToList();

			IDictionary<Guid, PaintPath> registeredParts = new Dictionary<Guid, PaintPath>();
			foreach (var usingPart in usingParts)
			{
				ISupportAssemblyNode item = usingPart;
				// A reference object with an editable copy is read through that copy; the second
				// pass does the same.
				if (item is SelroLia.DOCs.Model.References.ReferenceObject referenceObject && referenceObject.EditableObject != null) 
				{
					item = (ISupportAssemblyNode)referenceObject.EditableObject;
				}

				ICompositionObject usingObject = item.GetAssemblyNode();
				if (usingObject != null)
				{
					PaintPath registeredItem = new PaintPath(usingObject.Guid, usingObject.GetChildrenCount(), usingObject.Caption);
					foreach (var children in item.GetCompositionObjects())
					{
						registeredItem.Add(children);
					}

					// When two supporting objects share a node, only the first one's links are
					// kept.
					if (!registeredParts.ContainsKey(registeredItem.Guid))
					{
						registeredParts.Add(registeredItem.Guid, registeredItem);
					}
				}
			}

			foreach (var producedObject in supportProducedProducts.GetProducedProducts())
			{
				PaintPath parentRoot = new PaintPath(producedObject.Guid, producedObject.GetChildrenCount(), producedObject.Caption);
				string producedObjectKey = producedObject.Guid.ToString();
				// Overwrites any root left for the same product Guid, but child keys already in
				// the tree remain.
				_tree[producedObjectKey] = parentRoot;
				foreach (var usingPart in usingParts)
				{
					ISupportAssemblyNode item = usingPart;
					if (item is SelroLia.DOCs.Model.References.ReferenceObject referenceObject && referenceObject.EditableObject != null)
					{
						item = (ISupportAssemblyNode)referenceObject.EditableObject;
					}

					ICompositionObject usingObject = item.GetAssemblyNode();
					// An object with no assembly node puts its operation order on the root. Each
					// of its links becomes a direct root child, or, if that key already exists,
					// only receives the operation.
					if (usingObject == null)
					{
						PaintPath usingObjectPath = _tree[producedObjectKey];
						usingObjectPath.AddAssemblyOperation(item.OperationOrder);
						foreach (var linkGuid in item.GetCompositionObjects())
						{
							string linkGuidKey = string.Format("{0}.{1}", linkGuid.Guid, linkGuid.Child.Guid);
							if (_tree.TryGetValue(linkGuidKey, out PaintPath existChild))
							{
								existChild.AddAssemblyOperation(item.OperationOrder);
							}
							else 
							{
								existChild = new PaintPath(linkGuid.Child.Guid, 0,  linkGuid.Child.Caption);
								existChild.AddAssemblyOperation(item.OperationOrder);
								_tree[linkGuidKey] = existChild;
								usingObjectPath.Add(linkGuid);
							}
						}

						continue;
					}

					// The node is then found or created as a child of the root through this link;
					// without a link it is used only if it is the product itself.
					IComplexHierarchyLink linkToParent = usingObject.GetParentLink(producedObject);

					PaintPath parentInTreeGuid = null;
					if (linkToParent != null)
					{
						string parentInTreeGuidKey = string.Format("{0}.{1}", linkToParent.Guid, linkToParent.Child.Guid);
						if (_tree.TryGetValue(parentInTreeGuidKey, out PaintPath registeredParent))
						{
							parentInTreeGuid = registeredParent;
							registeredParent.AddAssemblyOperation(item.OperationOrder);
							// A node created earlier as a bare child borrows the registered link
							// list once its supporting object appears.
							if (registeredParent.Children.Count == 0 && registeredParts.TryGetValue(registeredParent.Guid, out PaintPath registeredNodeItem))
							{
								registeredParent.Children = registeredNodeItem.Children;
							}
						}
						else 
						{
							PaintPath paintPath = new PaintPath(linkToParent.Child.Guid, linkToParent.Child.GetChildrenCount(), linkToParent.Child.Caption);
							// Имеет смысл добавлять родителя только в том случае, который был передан на вход.
							// Дерево строится только для них.
							// Тогда список ссылок для родителя известен так как он является деталью
							if (registeredParts.TryGetValue(paintPath.Guid, out PaintPath registeredProductItem))
							{
								paintPath.Children = registeredProductItem.Children;
							}

							// The link is added under the root, but the new node becomes the
							// parent for the links below.
							parentInTreeGuid = _tree[producedObjectKey];
							parentInTreeGuid.Add(linkToParent);
							paintPath.AddAssemblyOperation(item.OperationOrder);
							_tree[parentInTreeGuidKey] = paintPath;
							parentInTreeGuid = paintPath;
						}
					}
					else if (usingObject.Guid == producedObject.Guid)
					{
						parentInTreeGuid = _tree[producedObjectKey];
						parentInTreeGuid.AddAssemblyOperation(item.OperationOrder);
					}

					// Вошли в зацеплении только у самой верхней детали может не быть linkToParent
					if (parentInTreeGuid != null)
					{
						foreach (var linkToChild in item.GetCompositionObjects())
						{
							string childKey = string.Format("{0}.{1}", linkToChild.Guid, linkToChild.Child.Guid);
							// Existing link nodes are left without this object's operation; only
							// new ones receive it.
							if (!_tree.ContainsKey(childKey))
							{
								PaintPath paintPath = new PaintPath(linkToChild.Child.Guid, 0, linkToChild.Child.Caption);
								paintPath.AddAssemblyOperation(item.OperationOrder);
								_tree[childKey] = paintPath;
								// Under a non-root parent, new link nodes are only registered,
								// since that parent's Children come from the registered lookup.
								if (parentInTreeGuid.Guid == producedObject.Guid)
								{
									parentInTreeGuid.Add(linkToChild);
								}
							}
						}
					}
				}
			}

			// A key reachable from several products keeps the value from the last walk.
			_usingInSupportAssemblyNodeObject.Clear();
			foreach (var producedObject in supportProducedProducts.GetProducedProducts())
			{
				FillUsingInSupportAssemblyNodeObjectRecursive(producedObject.Guid.ToString(), _tree);
			}
		}

		/// <summary>
		/// A comma-separated path is judged as a set: Full if all parts are Full, NotUsing if none
		/// is, otherwise Partial. For "a,b,c" with a Full, b Partial and c unknown, the count is 2,
		/// so the result is Partial.
		/// </summary>
		public UsingInTechnologicalProcess GetUsingInTechnologicalProcess(string path)
		{		
			if(path.Contains(','))
			{
				var assemblyNodePaths = path.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				int countDependedAssemblyNodes = assemblyNodePaths.Length;
				foreach (var assemblyNodePath in assemblyNodePaths)
				{
					_usingInSupportAssemblyNodeObject.TryGetValue(assemblyNodePath, out UsingInTechnologicalProcess assemblyNodeUsingInTechnologicalProcess);
					if (assemblyNodeUsingInTechnologicalProcess == UsingInTechnologicalProcess.Full)
					{
						countDependedAssemblyNodes--;
					}
				}

				if(countDependedAssemblyNodes == 0)
				{
					return UsingInTechnologicalProcess.Full;
				}

				if(countDependedAssemblyNodes == assemblyNodePaths.Length)
				{
					return UsingInTechnologicalProcess.NotUsing;
				}

				if(0 < countDependedAssemblyNodes || countDependedAssemblyNodes < assemblyNodePaths.Length)
				{
					return UsingInTechnologicalProcess.Partial;
				}
			}

			string assemblyNodeCompositionObjectKey = path;
			// A single-segment path such as "guid" or "guid." is looked up by that segment,
			// matching the root keys; any other path is used whole.
			string[] keys = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			if (keys.Length == 1)
			{
				assemblyNodeCompositionObjectKey = keys[0];
			}

			if (_usingInSupportAssemblyNodeObject.TryGetValue(assemblyNodeCompositionObjectKey, out UsingInTechnologicalProcess value))
			{
				return value;
			}

			return UsingInTechnologicalProcess.NotUsing;
		}

		/// <summary>
		/// Combined paths name no single node and return an empty string; otherwise the tree node
		/// found by the key rule above formats its own operations.
		/// </summary>
		public string GetUsingInOperations(string path)
		{
			if (path.Contains(','))
			{
				return string.Empty;
			}

			string assemblyNodeCompositionObjectKey = path;
			string[] keys = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			if (keys.Length == 1)
			{
				assemblyNodeCompositionObjectKey = keys[0];
			}

			_tree.TryGetValue(assemblyNodeCompositionObjectKey, out PaintPath value);
			if (value != null)
			{
				return value.GetUsingInOperations();
			}

			return string.Empty;
		}

		/// <summary>
		/// Depth-first walk over the path tree that stores and returns the usage of each node it
		/// reaches; a key missing from the tree is NotUsing and is not stored. A node drops to
		/// Partial if any child is not Full. If all children are Full, it is compared with
		/// ActualCountOfChildren: 2 tree children out of 3 gives Partial, and 0 out of 3 gives
		/// NotUsing. A node with no children and an ActualCountOfChildren of 0 stays Full.
		/// </summary>
		UsingInTechnologicalProcess FillUsingInSupportAssemblyNodeObjectRecursive(string key, IDictionary<string, PaintPath> registeredParts)
		{
			if (!registeredParts.TryGetValue(key, out PaintPath usingAssemblyNode))
			{
				return UsingInTechnologicalProcess.NotUsing;
			}

			// Set before visiting the children, so that any child below can lower it.
			_usingInSupportAssemblyNodeObject[key] = UsingInTechnologicalProcess.Full;
			foreach (var paintWrapper in usingAssemblyNode.Children)
			{
				var childUsing = FillUsingInSupportAssemblyNodeObjectRecursive(string.Format("{0}.{1}", paintWrapper.Guid, paintWrapper.Child.Guid), registeredParts);
				if (UsingInTechnologicalProcess.NotUsing == childUsing || childUsing == UsingInTechnologicalProcess.Partial)
				{
					_usingInSupportAssemblyNodeObject[key] = UsingInTechnologicalProcess.Partial;
				}
			}

			// A Partial from the children stands and skips the count checks below.
			if (_usingInSupportAssemblyNodeObject[key] == UsingInTechnologicalProcess.Partial)
			{
				return _usingInSupportAssemblyNodeObject[key];
			}

			// Если часть Дереве, но не всё можно выделять как обозначение присутствия в разложении
			if (0 < usingAssemblyNode.Children.Count && usingAssemblyNode.Children.Count < usingAssemblyNode.ActualCountOfChildren)
			{
				_usingInSupportAssemblyNodeObject[key] = UsingInTechnologicalProcess.Partial;
			}

			// Если в дереве не все дети, возможно используются зацепалки
			if (usingAssemblyNode.Children.Count == 0 && usingAssemblyNode.ActualCountOfChildren > 0)
			{
				_usingInSupportAssemblyNodeObject[key] = UsingInTechnologicalProcess.NotUsing;
			}

			return _usingInSupportAssemblyNodeObject[key];
		}
	}
}
