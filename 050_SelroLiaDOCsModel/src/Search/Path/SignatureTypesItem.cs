/*
 * Serves as the intermediate node between the signature node and the individual signature types.
 * Its children are read from the SignatureTypes of the connection that belongs to the group two
 * levels up. Child lookup accepts a name, a GUID string or an integer Id. The node is not
 * serializable and is identified by a fixed key, and equality treats all such nodes as the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class SignatureTypesItem : PathItem
	{
		internal SignatureTypesItem(SignaturePathItem parent)
			: base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
		}

		public override string Name => Texts.SignatureTypesText;

		public override PathItemType Type => PathItemType.SignatureTypes;

		public override IconImage Icon => SignatureTypeItem.ItemIcon;

		/// <summary>
		/// Parent.Parent must be a GroupPathItem, as it is when this node sits under a
		/// SignaturePathItem; children are sorted by Name.
		/// </summary>
		protected override List<PathItem> GetItems()
			=> ((GroupPathItem)Parent.Parent).Group.Connection.SignatureTypes
				.Select(st => new SignatureTypeItem(this, st))
				.OrderBy(i => i.Name)
				.ToList<PathItem>();

		protected override PathItem TryCreateChildItem(object searchParameter)
		{
			var types = ((GroupPathItem)Parent.Parent).Group.Connection.SignatureTypes;

			SignatureType item = null;

			if (searchParameter is string nameOrGuid)
			{
				// A GUID string matches the type's Guid; any other string matches its Name.
				if (Guid.TryParse(nameOrGuid, out Guid guid))
				{
					item = types.FirstOrDefault(st => st.Guid == guid);
				}
				else
				{
					item = types.FirstOrDefault(st => st.Name == nameOrGuid);
				}
			}
			else
			{
				// An int matches the type's Id; any other parameter type finds nothing.
				if (searchParameter is int id)
				{
					item = types.FirstOrDefault(st => st.Id == id);
				}
			}

			// Returns null when no signature type matches.
			return item == null ? null : new SignatureTypeItem(this, item);
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>();
		}

		#region Overrides

		internal override bool Serializable
		{
			get { return false; }
		}

		protected override string GetNonSerializableUniqueId()
		{
			// A fixed key, the same for every instance, which agrees with EqualsCore always
			// returning true.
			return "$SignatureTypes";
		}

		public override SupportSearchTypes SupportSearchType
		{
			// Searches run through the child type nodes, not this node.
			get { return SupportSearchTypes.SupportedByChildren; }
		}

		protected override PathItem Clone(PathItem parent)
		{
			// The cast throws if the new parent is not a SignaturePathItem.
			var item = new SignatureTypesItem((SignaturePathItem)parent);
			CopyTo(item);

			return item;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// Throws, with the type name as message, when the parent has no types child.
			return parent.FindChildItem<SignatureTypesItem>(PathItemType.SignatureTypes) ??
			   throw new InvalidOperationException(PathItemType.SignatureTypes.EnumToString());
		}

		protected override bool EqualsCore(PathItem other)
		{
			return true;
		}

		protected override int GetHashCodeCore()
		{
			// Type is constant for this class, so every instance shares one hash.
			return Type.GetHashCode();
		}

		#endregion
	}
}
