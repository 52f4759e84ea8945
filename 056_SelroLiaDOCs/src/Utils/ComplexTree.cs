/*
 * Builds an upward hierarchy from a set of leaf reference objects. CreateTree checks the leaves,
 * optionally loads their ancestors, then walks up from each leaf through its parents. It creates
 * one node per object id and adds each node to its parents' Children lists. Objects with no kept
 * parents become roots. A node can sit under several parents, so the result may be a graph rather
 * than a strict tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.Projects;
using SelroLia.DOCs.Model.References.DataStructure;

namespace SelroLia.DOCs.Utils
{
	public class ComplexTree<TObject> where TObject : ReferenceObject
	{
		/// <summary>
		/// Keyed by SystemFields.Id and holds each object once, so a shared ancestor is created and
		/// walked only once.
		/// </summary>
		private Dictionary<int, ComplexTreeNode<TObject>> _nodes;
		private List<ComplexTreeNode<TObject>> _roots;
		/// <summary>
		/// The distinct leaves given to CreateTree, used by GetSourceObjects and IsSourceObject;
		/// null until CreateTree sets it.
		/// </summary>
		List<TObject> _sourceCollecion;

		private ComplexTree()
		{
			_nodes = new Dictionary<int, ComplexTreeNode<TObject>>();
			_roots = new List<ComplexTreeNode<TObject>>();
		}

		public IEnumerable<TObject> GetRootObjects()
		{
			return _roots.Select(n => n.Element).ToArray();
		}

		public IEnumerable<TObject> GetChildren(TObject @object)
		{
			ComplexTreeNode<TObject> node;
			// Objects not in the tree, including unknown ids, yield an empty sequence rather than
			// an exception.
			if (_nodes.TryGetValue(@object.SystemFields.Id, out node))
			{
				return node.Children.Select(n => n.Element).ToArray();
			}

			return Enumerable.Empty<TObject>();
		}

		public IEnumerable<TObject> GetSourceObjects()
		{
			return _sourceCollecion;
		}

		public bool IsSourceObject(TObject @object)
		{
			if (@object == null || _sourceCollecion == null || _sourceCollecion.Count == 0)
				return false;

			return _sourceCollecion.Contains(@object);
		}

		/// <summary>
		/// Создает вариант дерева на основе переданной коллекции объектов
		/// Все родительские объекты входяшие в коллекцию src добавляются как дочерние по отношению к каждому объекту
		/// <param name="leaves">Объекты, для которых строится дерев</param>
		/// <param name="direction">Вспомогательная функция позволяющая определить, какие объекты учитывать вообще при построении дерева</param>
		/// <param name="reloadHierarchy">Флаг, указывающие на необходимости дозгрузки иерархии</param>
		/// </summary>
		public static ComplexTree<TObject> CreateTree(IEnumerable<TObject> leaves, Func<TObject, List<int>> direction, bool reloadHierarchy = true)
		{
			if (leaves == null || !leaves.Any())
				throw new ArgumentException(nameof(leaves));

			leaves = leaves.Distinct();
			// The reference is taken from the first leaf that is not a
			// GroupUsedResourcesUsedReferenceObject; such group objects are also exempt from the
			// single-reference check below.
			Reference reference = leaves.FirstOrDefault(x => !(x is GroupUsedResourcesUsedReferenceObject))?.Reference ?? leaves.First().Reference;
			foreach (TObject leafObject in leaves)
			{
				if (leafObject.Reference != reference && !(leafObject is GroupUsedResourcesUsedReferenceObject))
					throw new ArgumentException("leaves must have one reference");
			}

			if (reloadHierarchy)
				reference.RecursiveLoad(leaves, RelationLoadSettings.RecursiveLoadDirection.UpOnly);

			ComplexTree<TObject> tree = new ComplexTree<TObject>();
			tree._sourceCollecion = new List<TObject>(leaves);

			foreach (TObject leafObject in leaves)
			{
				// A leaf already added as an ancestor of an earlier leaf is skipped, so its
				// parents are not walked twice.
				if (!tree._nodes.ContainsKey(leafObject.SystemFields.Id))
				{
					ComplexTreeNode<TObject> node = new ComplexTreeNode<TObject>(tree, leafObject);
					tree._nodes.Add(node.ObjectId, node);

					CreateParentsNodes(node, direction);
				}
			}

			return tree;
		}

		private static void CreateParentsNodes(ComplexTreeNode<TObject> node, Func<TObject, List<int>> direction)
		{
			// для строк WorkResourceSchedule ищем ссылки по-другому, поэтому наследников строить не нужно
			List<TObject> allParents = node.Element is GroupUsedResourcesUsedReferenceObject ? new List<TObject>() : node.Element.Parents.OfType<TObject>().ToList();
			// A null result keeps every parent; a list keeps only parents whose ids it contains,
			// e.g. parents 5 and 7 with result [7] keep only 7.
			List<int> directionResult = direction?.Invoke(node.Element);
			List<TObject> parents = directionResult == null
				? allParents.ToList()
				: allParents.Where(p => directionResult.Contains(p.SystemFields.Id)).ToList();

			// With no kept parents (or for group objects, which get none) the node becomes a root.
			if (parents.Count == 0)
			{
				node.Tree._roots.Add(node);
				return;
			}

			foreach (TObject parent in parents)
			{
				ComplexTreeNode<TObject> parentNode;
				// An existing parent node is only linked, not walked again, since its ancestors
				// were handled when it was created; this also ends the recursion.
				if (node.Tree._nodes.TryGetValue(parent.SystemFields.Id, out parentNode))
				{
					parentNode.Children.Add(node);
				}
				else
				{
					parentNode = new ComplexTreeNode<TObject>(node.Tree, parent);
					parentNode.Children.Add(node);
					node.Tree._nodes.Add(parent.SystemFields.Id, parentNode);

					CreateParentsNodes(parentNode, direction);
				}
			}
		}
	}
	
	/// <summary>
	/// ObjectId is copied from SystemFields.Id at construction and is the key the tree stores the
	/// node under.
	/// </summary>
	class ComplexTreeNode<TObject> where TObject : ReferenceObject
	{
		public ComplexTreeNode(ComplexTree<TObject> tree, TObject @object)
		{
			Element = @object;
			ObjectId = @object.SystemFields.Id;

			Tree = tree;
			Children = new List<ComplexTreeNode<TObject>>();			
		}

		public int ObjectId { get; private set; }
		public TObject Element { get; private set; }
		public ComplexTree<TObject> Tree { get; private set; }
		public List<ComplexTreeNode<TObject>> Children { get; private set; }

		public override string ToString()
		{
			return Element.ToString();
		}
	}
}
