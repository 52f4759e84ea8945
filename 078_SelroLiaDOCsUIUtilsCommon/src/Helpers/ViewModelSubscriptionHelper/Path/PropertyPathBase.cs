/*
 * Immutable base for node paths that always begin with a Root node. ReplaceLastNode and AddNode
 * build a new list and hand it to the derived Create, so every new path runs the derived
 * constructor's checks and the original stays untouched. Equality and hashing both come from the
 * ordered sequence of node hash codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	public abstract class PropertyPathBase<TNode, TPath> : IEquatable<PropertyPathBase<TNode, TPath>>
		where TNode : PathNodeBase<TNode>
		where TPath : PropertyPathBase<TNode, TPath>
	{
		public readonly ReadOnlyCollection<TNode> Path;

		protected PropertyPathBase(TNode root)
		{
			if (root.NodeType != PathNodeType.Root)
			{
				throw new ArgumentException();
			}

			this.Path = new List<TNode> { root }.AsReadOnly();
		}

		protected PropertyPathBase(List<TNode> path)
		{
			if (path.Count == 0)
			{
				throw new ArgumentException();
			}

			if (path.First().NodeType != PathNodeType.Root)
			{
				throw new ArgumentException();
			}

			if (path.Any(x => x.NodeType == PathNodeType.None))
			{
				throw new ArgumentException();
			}

			// AsReadOnly wraps the given list without copying it.
			this.Path = path.AsReadOnly();
		}

		protected abstract TPath Create(List<TNode> path);

		public TPath ReplaceLastNode(TNode node)
		{
			// On a one-node path this replaces the root, so the new node must itself be Root or
			// the constructor throws.
			var newPath = this.Path.Take(this.Path.Count - 1).Concat(node).ToList();

			return this.Create(newPath);
		}

		public TPath AddNode(TNode node)
		{
			var newPath = this.Path.Concat(node).ToList();

			return this.Create(newPath);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Example: a root of type Person, a property Orders, then a collection item give
			// "Person.Orders.[*]".
			return string.Join(".", this.Path.Select(x =>
			{
				switch (x.NodeType)
				{
				case PathNodeType.Root:
					return x.ElemenType.Name;
				case PathNodeType.CollectionItem:
					return "[*]";
				case PathNodeType.Property:
					return x.PropertyName;
				case PathNodeType.Any:
					return "*";
				case PathNodeType.AnyWithChildren:
					return "*\\*";
				case PathNodeType.Repeat:
					return $"({x})";
				default:
					throw new ArgumentOutOfRangeException();
				}
			}));
		}

		/// <inheritdoc />
		public bool Equals(PropertyPathBase<TNode, TPath> other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Two distinct paths compare equal exactly when their combined hash codes are equal.
			return Equals(this.GetHashCode(), other.GetHashCode());
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Objects of different runtime types never compare equal here, even when their nodes
			// match.
			if (obj.GetType() != this.GetType())
			{
				return false;
			}

			return Equals((PropertyPathBase<TNode, TPath>)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			if (this.Path.Count == 0)
			{
				return 0;
			}

			var hash = this.Path[0].GetHashCode();

			for (int i = 1; i < this.Path.Count; i++)
			{
				// Order matters: node hashes 1 then 2 give 1 * 397 ^ 2 = 399, while 2 then 1 give
				// 794 ^ 1 = 795. Overflow wraps in the default unchecked context.
				hash = (hash * 397) ^ this.Path[i].GetHashCode();
			}

			return hash;
		}

		public static bool operator ==(PropertyPathBase<TNode, TPath> left, PropertyPathBase<TNode, TPath> right)
		{
			// Static object.Equals handles null on either side before calling the overridden
			// Equals.
			return Equals(left, right);
		}

		public static bool operator !=(PropertyPathBase<TNode, TPath> left, PropertyPathBase<TNode, TPath> right)
		{
			return !Equals(left, right);
		}
	}
}
