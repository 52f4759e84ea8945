/*
 * Represents an object's remarks as one step of a search path, whose children reach the fields and
 * related groups of a remark. Create finds the remarks reference in the connection's catalog and
 * yields null when it is absent. GetValue and Match read the remarks from the object being
 * evaluated and hand each remark to the next path item at index + 1. When this item ends the path,
 * it supports only the null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.References.Remarks;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Элемент пути, который представляет примечания объекта.
	/// </summary>
	public sealed class ObjectRemarksPathItem : GroupPathItem
	{
		internal const string Id = "$ObjectRemarks";

		private ObjectRemarksPathItem(GroupPathItem parent, ParameterGroup parameterGroup)
			: base(parent, parameterGroup)
		{
		}

		internal static ObjectRemarksPathItem Create(GroupPathItem parent)
		{
			// A catalog without the remarks reference gives no item, so callers of Create must
			// handle null.
			ReferenceInfo referenceInfo = parent.Group.Connection.ReferenceCatalog.Find(SystemParameterGroups.Remarks);
			if (referenceInfo == null)
			{
				return null;
			}

			return new ObjectRemarksPathItem(parent, referenceInfo.Description);
		}

		internal static string DefaultName => SelroLia.DOCs.Resources.Strings.Texts.RemarksForObject;

		/// <inheritdoc/>
		public override string Name => DefaultName;

		/// <inheritdoc/>
		public override PathItemType Type => PathItemType.ObjectRemarks;

		/// <inheritdoc/>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

		/// <inheritdoc/>
		protected override PathItem Clone(PathItem parent)
		{
			ObjectRemarksPathItem item = Create((GroupPathItem)parent);
			CopyTo(item);
			return item;
		}

		/// <inheritdoc/>
		protected override List<PathItem> GetItems()
		{
			// Children come in a fixed order: system parameters, the root object, to-one groups
			// sorted by name, then ordinary parameters sorted by their text. Parameters that are
			// system or extended are left out.
			List<PathItem> items = new List<PathItem>
			{
				new SystemParametersPathItem(this),
				new RootObjectPathItem(this),
			};

			foreach (ParameterGroup parameterGroup in Group.GetToOneTables().OrderBy(t => t.Name))
			{
				items.Add(new GroupPathItem(this, parameterGroup));
			}

			items.AddRange(
				Group.Parameters
					.Where(p => !p.IsSystem && !p.IsExtended)
					.OrderBy(p => p.ToString())
					.Select(p => new ParameterPathItem(this, p)));

			return items;
		}

		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
            IReadOnlyCollection<RemarkReferenceObject> remarks = @object.GetRemarks();

            // Both a null result and an empty collection give ObjectValue.Null, not an empty
            // collection.
            if (remarks is null || !remarks.Any())
			{
				return ObjectValue.Null;
			}

			return GetValueCollection(index, settings, remarks);
		}

		internal override void AddToSearchField(SearchField searchField)
		{
			base.AddToSearchField(searchField);

			if (Path.CurrentItem == this)
			{
				// The -2 parameter id is set only when this item is the path's current item;
				// otherwise the value from the base call stays.
				searchField.ParameterId = -2;
			}
		}

		private ObjectValue GetValueCollection(int index, PathCalculationSettings settings, IReadOnlyCollection<RemarkReferenceObject> objects)
		{
			// Capacity is one slot per remark, but AddValues may add more or fewer values for each
			// one, and every remark is passed with a null link.
			List<ObjectValue> values = new List<ObjectValue>(objects.Count);

            foreach (RemarkReferenceObject item in objects)
			{
				AddValues(index, settings, values, item, null);
			}

			return new ListObjectValueCollection(values);
		}

		/// <inheritdoc/>
		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
			};
		}

		internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			// Always reports not loaded, whatever the index or object.
			return false;
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
            IReadOnlyCollection<RemarkReferenceObject> remarks = @object.GetRemarks();

			// If the path goes on past this item, each remark is tested against the next item, and
			// the first remark that matches returns true. For example, with index 1 and a
			// Path.Count of 3, each remark is checked by Path[2].
			if (Path.Count > index + 1)
			{
				foreach (RemarkReferenceObject item in remarks)
				{
					if (Path[index + 1].Match(index + 1, item, null, null, @operator, value))
					{
						return true;
					}
				}
			}
			else
			{
				bool isNullOrNotNull = @operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull;

				if (isNullOrNotNull)
				{
					// The operator compares the first remark, or null when there are none, with
					// the value. At the end of the path, every other operator falls through to
					// false.
					return @operator.Compare(remarks.FirstOrDefault(), value);
				}
			}

			return false;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			// A parent with no remarks child is an error, not a null result.
			return parent.FindChildItem<ObjectRemarksPathItem>(PathItemType.ObjectRemarks) ??
				throw new InvalidOperationException(PathItemType.ObjectRemarks.EnumToString());
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			// Name mode gives the localized display text, and every other mode gives the constant
			// Id.
			return mode == ObjectSerializationMode.Name ? Name : Id;
		}

		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			return null;
		}

		/// <inheritdoc/>
		public override bool IsOneToMany() => true;
	}
}
