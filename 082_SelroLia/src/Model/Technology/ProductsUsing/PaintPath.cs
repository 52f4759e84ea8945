/*
 * Represents a node of a usage tree. It holds the node guid, its caption, the child count known to
 * the database, the child links collected so far and the operation orders that use the node.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.ProductsUsing
{
	public class PaintPath
	{
		readonly int _childrenCountInDataBase;
		readonly string _name;
		readonly Guid _guid;
		IList<string> _operations;
		IList<IComplexHierarchyLink> _children;

		public PaintPath(Guid guid, int childrenCountInDatabase, string name)
		{
			_childrenCountInDataBase = childrenCountInDatabase;
			_name = name;
			_guid = guid;
			_operations = new List<string>();
			_children = new List<IComplexHierarchyLink>();
		}

		public Guid Guid => _guid;
		public IList<IComplexHierarchyLink> Children
		{
			get => _children;
			// Replaces the list by reference, so later Add calls also reach every other holder of
			// the same list.
			set => _children = value;
		}
		public string Name => _name;
		/// <summary>
		/// Comes from the constructor, not from Children, so the two can differ;
		/// ProductsUsingService compares them.
		/// </summary>
		public int ActualCountOfChildren => _childrenCountInDataBase;
		public void AddAssemblyOperation(string operationOrder)
		{
			_operations.Add(operationOrder);
		}

		/// <summary>
		/// Joins the orders with ", ", so "005" and "010" give "005, 010". With no orders the
		/// result is an empty string.
		/// </summary>
		public string GetUsingInOperations()
		{
			var result = new StringBuilder();
			foreach (var operation in _operations)
			{
				result.AppendFormat("{0}, ", operation);
			}

			return result.ToString().TrimEnd(new char[] { ',', ' ' });
		}

		public void Add(IComplexHierarchyLink linkGuid)
		{
			_children.Add(linkGuid);
		}
	}
}
