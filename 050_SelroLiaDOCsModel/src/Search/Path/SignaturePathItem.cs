/*
 * Models the signature branch of a search path that sits under a group node. Its children are one
 * parameter item per SignatureParameter value, sorted by name, followed by a single
 * signature-types node. AddItem resolves one name segment in this order: a GUID goes to a
 * signature type, then a parameter by enum name or display name, then a signature type by name,
 * and finally the base handling. GetValue either hands evaluation to the next item in Path or,
 * when this item is last, wraps each signature of the object as a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Resources.Strings;

using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class SignaturePathItem : PathItem
	{
		/// <summary>
		/// Serialized form of this item in every mode except Name.
		/// </summary>
		internal const string Id = "$Signature";

		internal static string DefaultName
		{
			get { return Texts.SignatureText; }
		}

		internal SignaturePathItem(GroupPathItem parent)
			: base(parent)
		{
			// GetOwnerGroup and SignatureTypesItem both cast this parent to GroupPathItem, so a
			// parent is required.
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
		}

		#region Properties

		public override string Name
		{
			get { return DefaultName; }
		}

		public override PathItemType Type
		{
			get { return PathItemType.Signature; }
		}

		#endregion

		#region Overrides

		protected override List<PathItem> GetItems()
		{
			// Parameter items are sorted by Name, and the types node is appended after sorting, so
			// it is always the last child.
			var items = EnumHelper<SignatureParameter>.AllValues
				.Select(p => new SignatureParameterItem(this, p))
				.OrderBy(i => i.Name)
				.ToList<PathItem>();

			items.Add(new SignatureTypesItem(this));

			return items;
		}

		protected override PathItem TryCreateChildItem(object searchParameter)
		{
			// A string is first tried as an enum identifier (Enum.TryParse also accepts numeric
			// text) and then matched against each value's GetName() text.
			if (searchParameter is string stringValue)
			{
				if (Enum.TryParse(stringValue, out SignatureParameter parameter))
				{
					return new SignatureParameterItem(this, parameter);
				}
				else
				{
					foreach (SignatureParameter p in EnumHelper<SignatureParameter>.AllValues)
					{
						if (p.GetName() == stringValue)
							return new SignatureParameterItem(this, p);
					}
				}
			}
			else
			{
				if (searchParameter is SignatureParameter signatureParameter)
				{
					return new SignatureParameterItem(this, signatureParameter);
				}

				// Of all PathItemType values, only SignatureTypes creates a child here; any other
				// value returns null.
				if (searchParameter is PathItemType pathItemType)
				{
					if (pathItemType == PathItemType.SignatureTypes)
					{
						return new SignatureTypesItem(this);
					}
				}
			}

			return null;
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			// The signature node offers no comparison operators of its own.
			return new List<ComparisonOperator>();
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			// Name mode gives the localized text; any other mode gives the fixed "$Signature" id.
			return mode == ObjectSerializationMode.Name ? Name : Id;
		}

		internal override Model.References.ObjectValue GetValue(int index, PathCalculationSettings settings, Model.References.ReferenceObject @object, Model.References.ComplexHierarchyLink link, Model.References.ObjectsInstances.ReferenceObjectInstance objectInstance)
		{
			// A null Signatures collection is treated as empty.
			var sc = @object.Signatures;
			var signatures = sc == null ? Array.Empty<Signature>() : sc.ToArray();

			List<Model.References.ObjectValue> values;
			// When another item follows at index + 1, that item computes the value, and
			// objectInstance is passed to it as null.
			if (Path.Count > (index + 1))
			{
				var translatedValue = Path[index + 1].GetValue(index + 1, settings, @object, link, null);
				if (translatedValue.IsCollection)
				{
					// A collection result is enumerated into a new list; a single value becomes a
					// one-element list.
					values = new List<Model.References.ObjectValue>((IEnumerable<Model.References.ObjectValue>)translatedValue);
				}
				else
				{
					values = new List<Model.References.ObjectValue>(1) { translatedValue };
				}
			}
			else
			{
				// This item is last in Path, so each signature becomes one value; an object with
				// no signatures yields an empty collection.
				values = signatures.Select(s => new Model.References.ObjectValue<Signature>(s)).ToList<Model.References.ObjectValue>();
			}

			return new Model.References.ListObjectValueCollection(values);
		}

		protected override PathItem Clone(PathItem parent)
		{
			// The cast throws if the new parent is not a GroupPathItem.
			var item = new SignaturePathItem((GroupPathItem)parent);
			CopyTo(item);

			return item;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// Throws, with the type name as message, when the parent has no signature child.
			return parent.FindChildItem<SignaturePathItem>(PathItemType.Signature) ??
			   throw new InvalidOperationException(PathItemType.Signature.EnumToString());
		}

		public override bool IsOneToMany()
		{
			return true;
		}

		#endregion

		#region Methods

		internal Model.Structure.ParameterGroup GetOwnerGroup(ReferencePath path)
		{
			// With a parent, the group comes from that GroupPathItem; with no parent, it comes
			// from the path's MasterGroup, which is null when the path is null.
			return Parent == null ? path?.MasterGroup : ((GroupPathItem)Parent).Group;
		}

		protected override bool EqualsCore(PathItem other)
		{
			// Any two signature items are equal at this level, and the hash depends only on the
			// owner group, or int.MinValue when there is none.
			return true;
		}

		protected override int GetHashCodeCore()
		{
			return GetOwnerGroup(null)?.GetHashCode() ?? int.MinValue;
		}

		#endregion

		#region Internal methods

		internal override bool AddItem(string name, bool throwOnError)
		{
			// A name that parses as a GUID skips the parameter lookup and is matched against each
			// signature type's Guid.
			if (Guid.TryParse(name, out Guid guid))
			{
				return AddSignatureTypeItem(name, throwOnError, items => items.FirstOrDefault(i => i.SignatureType.Guid == guid));
			}

			var signature = FindChildItem<SignatureParameterItem>(
				name,
				items =>
				{
					// Enum identifier first; otherwise the name must equal an item's display Name.
					if (Enum.TryParse(name, out SignatureParameter parameter))
					{
						return items.FirstOrDefault(i => i.Parameter == parameter);
					}
					else
					{
						return items.FirstOrDefault(i => i.Name == name);
					}
				});

			if (signature != null)
			{
				Path.Add(signature);

				return true;
			}
			else
			{
				// Example: a name such as "Approval" that is neither a GUID nor a parameter falls
				// through to a signature type whose Name is "Approval".
				return AddSignatureTypeItem(name, throwOnError, items => items.FirstOrDefault(i => i.SignatureType.Name == name));
			}
		}

		private bool AddSignatureTypeItem(string name, bool throwOnError, Func<IEnumerable<SignatureTypeItem>, SignatureTypeItem> searchFunc)
		{
			// Throws if the types child cannot be found.
			var typesItem = FindChildItem<SignatureTypesItem>(PathItemType.SignatureTypes) ??
				throw new InvalidOperationException(PathItemType.SignatureTypes.EnumToString());

			SignatureTypeItem item = typesItem.FindChildItem(name, searchFunc);
			if (item != null)
			{
				// Both the types node and the type node are appended, in that order, so Path
				// follows the tree levels.
				Path.Add(typesItem);
				Path.Add(item);

				return true;
			}

			// With no match, the unchanged name and throwOnError go to the base AddItem.
			return base.AddItem(name, throwOnError);
		}

		#endregion
	}
}
