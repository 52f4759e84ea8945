/*
 * Represents a search path step from an interval object to its end product in the products
 * classifier. GetValue and Match both find the end product by reading a Guid field from an
 * IntervalReferenceObject and looking it up in the classifier; any other object gives null. Match
 * either passes the comparison on to the next path step, with the end product as its object, or,
 * when this is the last step, evaluates only IsNull and IsNotNull, as offered by GetOperators.
 * IsLoaded always returns false, and AddToLoadSettings requests the end-product relation.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Search.Path
{
	public sealed class EndProductPathItem : GroupPathItem
	{
		#region Static members

		/// <summary>
		/// Serialized form for every mode except Name.
		/// </summary>
		internal const string Id = "$EndProduct";

		private EndProductPathItem(GroupPathItem parent, ParameterGroup parameterGroup)
			: base(parent, parameterGroup)
		{
		}

		/// <summary>
		/// Returns null instead of a step when the connection has no products classifier, so
		/// callers must check the result.
		/// </summary>
		internal static EndProductPathItem Create(GroupPathItem parent)
		{
			var pg = parent.Group.Connection.References.ProductsClassifier?.ParameterGroup;
			if (pg is null)
			{
				return null;
			}

			return new EndProductPathItem(parent, pg);
		}

		internal static string DefaultName => SelroLia.DOCs.Resources.Strings.Texts.EndProductPath;

		#endregion

		#region Properties

		public override string Name => DefaultName;

		public override PathItemType Type => PathItemType.EndProduct;

		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

		#endregion

		#region Methods

		/// <summary>
		/// The new parent must be an ApplicabilityPathItem, or the cast throws; CopyTo then carries
		/// over base-class state.
		/// </summary>
		protected override PathItem Clone(PathItem parent)
		{
			var result = new EndProductPathItem((ApplicabilityPathItem)parent, Group);
			CopyTo(result);
			return result;
		}

		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			var endProduct = GetEndProduct(@object);

			// The end product, which may be null, is passed to GetLinkedObjectValue for this
			// position in the path.
			return this.GetLinkedObjectValue(index, settings, endProduct);
		}

		private static ProductsClassifierReferenceObject GetEndProduct(ReferenceObject @object)
		{
			if (!(@object is IntervalReferenceObject intervalReferenceObject))
			{
				return null;
			}

			// The interval stores its end product as a Guid field, which Find resolves in the
			// connection's products classifier.
			var endProductProductsClassifierGuid = intervalReferenceObject[IntervalReferenceObject.FieldKeys.EndProductGuid].GetGuid();

			return intervalReferenceObject.Reference.Connection.References.ProductsClassifier.Find(endProductProductsClassifierGuid);
		}

		/// <summary>
		/// Only presence tests are offered, since Match compares nothing else when this is the last
		/// step.
		/// </summary>
		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>(2)
			{
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
			};
		}

		internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			return false;
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			var endProduct = GetEndProduct(@object);

			// If a step follows, for example index 2 in a path of four items, Path[3] is matched
			// with the end product as its object and no link or instance; a false result there
			// gives false.
			if (Path.Count > index + 1)
			{
				if (Path[index + 1].Match(index + 1, endProduct, null, null, @operator, value))
				{
					return true;
				}
			}
			else
			{
				// As the last step, only IsNull and IsNotNull are compared against the end
				// product; any other operator falls through to false.
				if (@operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(endProduct, value);
				}
			}

			return false;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent is null)
			{
				throw new ArgumentNullException(nameof(parent));
			}

			// The item is found among the parent's children by the EndProduct type; if it is
			// missing, the exception message is the type's name.
			return parent.FindChildItem<EndProductPathItem>(PathItemType.EndProduct) ?? throw new InvalidOperationException(PathItemType.EndProduct.EnumToString());
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			// No mode is rejected here: every mode other than Name returns the Id.
			return mode == ObjectSerializationMode.Name ? Name : Id;
		}

		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
			=> loadSettings.AddEndProductRelation();

		#endregion
	}
}
