/*
 * Models one signature type, drawn from the connection, as a path node under the signature-types
 * node. Its children are one parameter item per SignatureParameter value, sorted by name. It
 * serializes as the type's Guid, and equality and hashing come from the wrapped SignatureType.
 * AddItem accepts a parameter name with an optional trailing "(n)" and stores n in the matched
 * item's SignatureIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Signatures;

using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class SignatureTypeItem : PathItem
	{
		/// <summary>
		/// Also used as the icon of SignatureTypesItem.
		/// </summary>
		internal static readonly IconImage ItemIcon = IconImage.Get("SignatureTypes_small");

		public override IconImage Icon => ItemIcon;

		internal SignatureTypeItem(SignatureTypesItem parent, SignatureType type)
			: base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// The type is required because Name, Serialize, equality and hashing all read it.
			SignatureType = type ?? throw new ArgumentNullException(nameof(type));
		}

		#region Properties

		public override string Name
		{
			get { return SignatureType.Name; }
		}

		public override SupportSearchTypes SupportSearchType
		{
			// The type node itself cannot be searched.
			get { return SupportSearchTypes.NotSupported; }
		}

		public override PathItemType Type
		{
			get { return PathItemType.SignatureType; }
		}

		public SignatureType SignatureType { get; }

		#endregion

		#region Overrides

		protected override List<PathItem> GetItems()
			=> EnumHelper<SignatureParameter>.AllValues
				.Select(p => new SignatureParameterItem(this, p))
				.OrderBy(i => i.Name)
				.ToList<PathItem>();

		internal override string Serialize(ObjectSerializationMode mode)
		{
			// The Guid form matches the GUID branch of SignaturePathItem.AddItem.
			return mode == ObjectSerializationMode.Name ? Name : SignatureType.Guid.ToString();
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>();
		}

		protected override PathItem Clone(PathItem parent)
		{
			// Creates a fresh item for the same type; the cast throws if the new parent is not a
			// SignatureTypesItem.
			return new SignatureTypeItem((SignatureTypesItem)parent, SignatureType);
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// Looks up the copy by type Id and throws with the type name when it is absent.
			return parent.FindChildItem<SignatureTypeItem>(
				SignatureType.Id,
				items => items.FirstOrDefault(i => i.SignatureType.Id == SignatureType.Id)) ??
				   throw new InvalidOperationException(SignatureType.Name);
		}

		internal override bool AddItem(string name, bool throwOnError)
		{
			// -1 means no index was given.
			int index = -1;
			if (name.EndsWith(")"))
			{
				// Example: "Date(2)" has start 4 and length 7, so Substring(5, 1) is "2", index
				// becomes 2 and name becomes "Date"; for "(2)", start is 0, so nothing is
				// stripped.
				int start = name.LastIndexOf('(');
				if (start > 0)
				{
					if (int.TryParse(name.Substring(start + 1, name.Length - start - 2), out index))
					{
						name = name.Substring(0, start);
					}
					else
					{
						// A failed int.TryParse leaves index at 0, so it is reset to -1, and the
						// name keeps its parentheses.
						index = -1;
					}
				}
			}

			var item = FindChildItem<SignatureParameterItem>((object)name, items =>
			{
				if (Enum.TryParse(name, out SignatureParameter parameter))
				{
					return items.FirstOrDefault(i => i.Parameter == parameter);
				}
				else
				{
					return items.FirstOrDefault(i => i.Name == name);
				}
			});

			if (item != null)
			{
				// The parsed index, or -1, is written onto the matched child item before it is
				// appended.
				item.SignatureIndex = index;
				Path.Add(item);

				return true;
			}
			else
			{
				// When an index was parsed, the base handling receives the name with the "(n)"
				// suffix already removed.
				return base.AddItem(name, throwOnError);
			}
		}

		protected override PathItem TryCreateChildItem(object searchParameter)
		{
			// An enum value is used as is; a string is tried as an enum identifier and then as a
			// display name; anything else returns null.
			if (searchParameter is SignatureParameter signatureParameter)
			{
				return new SignatureParameterItem(this, signatureParameter);
			}

			if (searchParameter is string stringValue)
			{
				if (Enum.TryParse(stringValue, out SignatureParameter parameter))
				{
					return new SignatureParameterItem(this, parameter);
				}
				else
				{
#pragma warning disable RKH0003 // System.Linq.Enumerable.Select can be simplified
					foreach (var p in EnumHelper<SignatureParameter>.AllValues
						.Select(p => new { Parameter = p, Name = p.GetName() }))
					{
						if (p.Name == stringValue)
						{
							return new SignatureParameterItem(this, p.Parameter);
						}
					}
#pragma warning restore RKH0003 // System.Linq.Enumerable.Select can be simplified
				}
			}

			return null;
		}

		protected override bool EqualsCore(PathItem other)
		{
			// Two items are equal only when they wrap the same SignatureType by ==.
			return (other is SignatureTypeItem otherItem) && SignatureType == otherItem.SignatureType;
		}

		protected override int GetHashCodeCore()
		{
			return SignatureType.GetHashCode();
		}

		#endregion
	}
}
