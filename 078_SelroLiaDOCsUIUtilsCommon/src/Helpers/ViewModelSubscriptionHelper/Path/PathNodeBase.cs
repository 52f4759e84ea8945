using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	/// <summary>
	/// An immutable node of a property path: its kind, the property's name (Property nodes) and the
	/// type of the value it reaches. Nodes of the same kind, name and type are equal.
	/// </summary>
	public abstract class PathNodeBase<TNode> : IEquatable<PathNodeBase<TNode>>
		where TNode : PathNodeBase<TNode>
	{
		protected PathNodeBase(PathNodeType nodeType, string propertyName, Type elemenType)
		{
			NodeType = nodeType;
			PropertyName = propertyName;
			ElemenType = elemenType;
		}

		public PathNodeType NodeType { get; }

		public string PropertyName { get; }

		public Type ElemenType { get; }

		/// <summary>
		/// A copy of the node with another element type.
		/// </summary>
		public abstract TNode SetElemenType(Type type);

		public bool Equals(PathNodeBase<TNode> other)
		{
			if (ReferenceEquals(other, null))
				return false;

			return NodeType == other.NodeType && PropertyName == other.PropertyName && ElemenType == other.ElemenType;
		}

		public override bool Equals(object obj) => obj is PathNodeBase<TNode> other && obj.GetType() == GetType() && Equals(other);

		public override int GetHashCode()
		{
			unchecked
			{
				var hash = NodeType.GetHashCode();
				hash = (hash * 397) ^ (PropertyName?.GetHashCode() ?? 0);
				hash = (hash * 397) ^ (ElemenType?.GetHashCode() ?? 0);
				return hash;
			}
		}
	}
}
