/*
 * Extension helpers for products classifier objects that pick the option values a product may use,
 * test a product's linked option table set against a date, find the enclosing product and build
 * filter data. GetAvalableProducOptionValues starts from GetProjectOptionValues, which applies the
 * date check in IsValidByActionDate only when options management is on. MatchByActivityDate
 * reloads the link through HasLinkedOptionTableSet before reading its dates. Both date checks
 * accept a start date equal to the activity date and reject an end date equal to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsClassifier.Helpers
{
    public static class ProductsClassifierReferenceObjectHelper
    {
		/// <summary>
		/// Получить список доступных значений опций изделия.
		/// </summary>
		/// <param name="product">Объект вариантов проекта и изделий.</param>
		/// <param name="activityDate">Дата актуальности. Если <see cref="DateTime.MinValue"/> или <see cref="DateTime.MaxValue">DateTime.Max</see>, 
		/// то в выборке будут все значения</param>
		/// <param name="isLimitedByProduct">Признак ограничения вариантами проекта.</param>
		/// <returns>Список ссылочных объектов значений опций изделия</returns>
		public static List<ProductOptionValuesReferenceObject> GetAvalableProducOptionValues(this ProductsClassifierReferenceObject product, DateTime? activityDate,
			out bool isLimitedByProduct)
		{
			// The out parameter is set first so that it is assigned on every path, including the
			// null return.
			isLimitedByProduct = false;

			if (product == null)
			{
				return null;
			}
			
			var projectOptionValues = GetProjectOptionValues(product, activityDate);
			// An empty list, including one emptied by the date filter, falls back to every option
			// value that has an option, and isLimitedByProduct stays false.
			if (projectOptionValues.IsEmpty())
			{
				return product.Reference.Connection.References.ProductOptionValues.Objects.AsList.Where(v => v.Option != null).ToList();
			}

			isLimitedByProduct = true;
			var result = new List<ProductOptionValuesReferenceObject>();
			foreach (var pov in projectOptionValues)
			{
				// Entries without a linked option value are skipped, so the result can be empty
				// while isLimitedByProduct is true.
				if (pov.ProductOptionValue != null)
				{
					result.Add(pov.ProductOptionValue);
				}
			}
			
			return result;
		}

		public static bool MatchByActivityDate(this ProductsClassifierReferenceObject product, DateTime? activityDate)
		{
			// A missing date, a project, or a product with no linked option table set all count as
			// a match.
			if (!activityDate.HasValue || product.Class.IsProject || !HasLinkedOptionTableSet(product))
			{
				return true;
			}

			if (product.LinkedOptionTableSet.SystemFields.StartDate > activityDate)
			{
				return false;
			}

			if (product.LinkedOptionTableSet.SystemFields.EndDate <= activityDate)
			{
				return false;
			}

			return true;
		}

		public static ProductsClassifierReferenceObject GetParentProduct(this ProductsClassifierReferenceObject obj)
		{
			// Only modifications and configurations have a parent product; a project or a product
			// returns null here.
			if (!obj.Class.IsProductModification && !obj.Class.IsProductConfiguration)
			{
				return null;
			}

			ProductsClassifierReferenceObject product = obj.Parent;
			// The loop climbs through nested modifications and configurations and yields null if
			// no ancestor is a product.
			while (product != null && !product.Class.IsProduct)
			{
				product = product.Parent;
			}

			return product;
		}

		internal static ProductFilterData CreateProductFilterData(this ProductsClassifierReferenceObject productsClassifierObject)
		{
			if (productsClassifierObject == null)
			{
				return new ProductFilterData();
			}

			if (productsClassifierObject.Class.IsProject)
			{
				return new ProductFilterData(productsClassifierObject.Id, 0, string.Empty);
			}
			
			if (productsClassifierObject.Class.IsProduct)
			{
				// A product pairs its own parent's id with its own id and has an empty path.
				return new ProductFilterData(productsClassifierObject._baseObject.ObjectInfo.ParentId, productsClassifierObject.Id, string.Empty);
			}

			// The stack reverses the upward walk, so the path reads from the top down. For product
			// P, modification M and configuration C, starting at C gives "M/C" as guids, and the
			// loop stops at P, which supplies both ids.
			var productPath = new Stack<ProductsClassifierReferenceObject>();
			var currentObj = productsClassifierObject;
			while (currentObj != null && (currentObj.Class.IsProductModification || currentObj.Class.IsProductConfiguration))
			{
				productPath.Push(currentObj);
				currentObj = currentObj.Parent;
			}

			var builder = new System.Text.StringBuilder();
			while (productPath.Count > 0)
			{
				builder.Append(productPath.Pop().Guid.ToString() + "/");
			}

			var guidPath = builder.ToString().TrimEnd('/');
			return new ProductFilterData(currentObj._baseObject.ObjectInfo.ParentId, currentObj.Id, guidPath);
		}

		private static bool HasLinkedOptionTableSet(ProductsClassifierReferenceObject product)
		{
			// The link is reloaded inside the disposable scope before the null check, so the
			// answer depends on the reload rather than on the previously held value.
			using (product.LinkedOptionTableSetLink.LinkReference.ClearAndHoldUseConfigurationSettings())
			{
				product.LinkedOptionTableSetLink.Reload();
				return product.LinkedOptionTableSet != null;
			}
		}

		private static List<ProjectOptionValuesReferenceObject> GetProjectOptionValues(ProductsClassifierReferenceObject product, DateTime? activityDate)
		{
			if (product.ProjectOptionValues.IsNullOrEmpty())
			{
				return new List<ProjectOptionValuesReferenceObject>();
			}

			if (!product.OptionsManagement)
			{
				// Without options management, every project value is kept whatever the date.
				return product.ProjectOptionValues.ToList();
			}
			
			return product.ProjectOptionValues.Where(v => IsValidByActionDate(v.OptionsTableSet, activityDate)).ToList();
		}

		private static bool IsValidByActionDate(OptionsTableSetReferenceObject optionTableSet, DateTime? activityDate)
		{
            // A missing date, MinValue or MaxValue selects all values, and a value with no option
            // table set also passes.
            if (!activityDate.HasValue || activityDate == DateTime.MinValue || activityDate == DateTime.MaxValue || optionTableSet == null)
            {
				return true;
			}

			if (optionTableSet.SystemFields.StartDate > activityDate)
			{
				return false;
			}

			if (optionTableSet.SystemFields.EndDate <= activityDate)
            {
				return false;
			}

			return true;
		}
	}
}
