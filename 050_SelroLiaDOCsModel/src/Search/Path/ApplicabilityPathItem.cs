/*
 * Exposes the product applicability records of an object or hierarchy link as a searchable,
 * one-to-many path value. Create builds an item only when the connection offers an applicability
 * reference with a parameter group. GetValue and Match both fetch records through
 * GetApplicability, which first checks a cache in the reference's storage and otherwise loads them
 * from the applicability reference under temporarily changed configuration settings. Match either
 * hands each record to the next path item or, at the path's end, handles only null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public sealed class ApplicabilityPathItem : GroupPathItem
	{
		internal const string Id = "$Applicability";

		private ApplicabilityPathItem(GroupPathItem parent, ParameterGroup parameterGroup)
			: base(parent, parameterGroup)
		{
		}

		internal static ApplicabilityPathItem Create(GroupPathItem parent)
		{
			// Returns null when the applicability reference or its parameter group is absent, so
			// callers must handle a missing item.
			if (parent.Group.Connection.References.ProductsApplicability?.ParameterGroup is not ParameterGroup parameterGroup)
			{
				return null;
			}

			return new ApplicabilityPathItem(parent, parameterGroup);
		}

		internal static string DefaultName
		{
			get { return Texts.Applicability; }
		}

		#region PathItem members

		public override string Name
		{
			get { return DefaultName; }
		}

		public override PathItemType Type
		{
			get { return PathItemType.Applicability; }
		}

		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

		protected override PathItem Clone(PathItem parent)
		{
			// The copy reuses this item's parameter group under the new parent; CopyTo then
			// carries over the base state.
			var copy = new ApplicabilityPathItem((GroupPathItem)parent, Group);

			CopyTo(copy);

			return copy;
		}

		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			var applicability = GetApplicability(@object, link);

			if (applicability.IsNullOrEmpty())
			{
				return ObjectValue.Null;
			}

			return GetValueCollection(index, settings, applicability);
		}

		private static List<IntervalReferenceObject> GetApplicability(ReferenceObject @object, ComplexHierarchyLink link)
		{
			// The object's reference is preferred; the link's reference is read only when the
			// object is null.
			var reference = @object?.Reference ?? link.Reference;

			if (!reference.ParameterGroup.SupportsApplicability)
			{
				return null;
			}

			DesktopObject relationObject;

			// In complex hierarchies applicability belongs to the link, otherwise to the object,
			// so a complex reference with a null link yields null below.
			if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				relationObject = link;
			}
			else
			{
				relationObject = @object;
			}

			if (relationObject == null)
			{
				return null;
			}

			var objectGuid = relationObject.Guid;

			// The cache is keyed by parameter group Guid, then object Guid; a hit returns the
			// cached list as is, without the deleted-record filter applied when loading.
			if ((reference.Storage?["Applicability"] is Dictionary<Guid, Dictionary<Guid, List<IntervalReferenceObject>>> applicabilities) &&
				applicabilities.TryGetValue(reference.ParameterGroup.Guid, out var applicability) &&
				applicability.TryGetValue(objectGuid, out var objects))
			{
				return objects;
			}

			return LoadApplicability(objectGuid, reference);
		}

		private static List<IntervalReferenceObject> LoadApplicability(Guid objectGuid, Reference reference)
		{
			ProductsApplicabilityReference productsApplicability = reference.Connection.References.ProductsApplicability;
			// Settings are copied so the reference's own settings stay untouched, and the design
			// context is cleared when the group does not support design contexts.
			ConfigurationSettings settings = new ConfigurationSettings(reference.ConfigurationSettings);

			if (!reference.ParameterGroup.SupportsDesignContexts)
			{
				settings.DesignContext = null;
			}

			using (productsApplicability.ChangeAndHoldConfigurationSettings(settings))
			{
				// Records deleted in the design context are dropped; a null result from
				// GetApplicability stays null.
				return productsApplicability.GetApplicability(new SingleItemCollection<Guid>(objectGuid))?.Where((a) => !a.SystemFields.DeletedInDesignContext).ToList();
			}
		}

		private ListObjectValueCollection GetValueCollection(int index, PathCalculationSettings settings, List<IntervalReferenceObject> objects)
		{
			// Each record contributes its values through AddValues, in record order.
			var listObjectValues = new List<ObjectValue>(objects.Count);

			foreach (var applicabilityObject in objects)
			{
				AddValues(index, settings, listObjectValues, applicabilityObject);
			}

			return new ListObjectValueCollection(listObjectValues);
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			// Only null checks are offered directly on this item.
			return new List<ComparisonOperator>(2)
			{
				ComparisonOperator.IsNull, ComparisonOperator.IsNotNull
			};
		}

		internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			return false;
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			var applicability = GetApplicability(@object, link);

			// Example: with three path items and this one at index 1, 3 > 2, so each record is
			// matched against item 2 and the first success returns true; no records gives false.
			if (Path.Count > index + 1)
			{
				if (applicability != null)
				{
					foreach (var applicabilityObject in applicability)
					{
						if (Path[index + 1].Match(index + 1, applicabilityObject, null, null, @operator, value))
						{
							return true;
						}
					}
				}
				return false;
			}
			else if (@operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull)
			{
				// A null or empty list compares as null, so IsNull holds for an object without
				// records.
				return @operator.Compare(applicability?.FirstOrDefault(), value);
			}

			return false;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			// Throws when the parent has no applicability child to map to.
			return parent.FindChildItem<ApplicabilityPathItem>(PathItemType.Applicability) ??
				throw new InvalidOperationException(PathItemType.Applicability.EnumToString());
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			switch (mode)
			{
				// Name mode writes the localized display text; every other mode writes the fixed
				// Id.
				case ObjectSerializationMode.Name:
					return Name;
				default:
					return Id;
			}
		}

		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			return loadSettings.AddApplicabilityRelation();
		}

		public override bool IsOneToMany()
		{
			// One object can have several applicability records.
			return true;
		}
		#endregion
	}
}
