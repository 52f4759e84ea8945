/*
 * Builds ProductData entries from the option terms that OptionTermHelper parses out of an
 * applicability object. The constructor runs one query that maps each option value's guid to its
 * own code and the code of its linked option, and every later step reads that map.
 * GetProductDataForConditions returns one entry for the whole term set when no child term lists
 * products. Otherwise it returns one entry per product-free child term and one per listed product.
 * FillProductData creates each entry, adds a pair of code strings for each code set that
 * OptionFilterParser yields, and then lets a callback rewrite the entry's XML conditions before
 * storing it.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers
{
	internal class OptionDataHelper
	{
		private static readonly char _splitter = '\u001F';
		private readonly ConvertApplicabilityContext _context;
		private readonly ProductDataHelper _productHelper;
		/// <summary>
		/// Maps an option value guid to its own code (Code) and to the code of the option it is
		/// linked to (FullCode).
		/// </summary>
		private readonly Dictionary<Guid, (string Code, string FullCode)> _optionValuesDictionary;

		public OptionDataHelper(ConvertApplicabilityContext context, ProductDataHelper productHelper)
		{
			_context = context;
			_productHelper = productHelper;
			// Loaded once here, so later calls do not see option values added to the database
			// afterwards.
			_optionValuesDictionary = CreateOptionValuesDictionary(context);
		}

		public List<ProductData> GetProductDataForConditions(ApplicabilityDataObject applicabilityData)
		{
			OptionTerm optionTerms = OptionTermHelper.Parse(applicabilityData, _context);
			// A null parse result yields an empty list rather than null.
			if (optionTerms == null)
			{
				return new List<ProductData>();
			}

			List<ProductData> result = new List<ProductData>();

			// If any child term names products, the work splits per term and per product, and the
			// XML conditions are regenerated for each term; otherwise one entry keeps the original
			// conditions, only updated.
			if (optionTerms.Terms.Any(t => !t.Products.IsEmpty()))
			{
				FillProductDataForProducts(applicabilityData, optionTerms, result);
				return result;
			}

			FillProductData(applicabilityData, optionTerms, (pd) => { pd.UpdateXmlConditions(applicabilityData.Conditions); }, result);
			return result;
		}

		private void FillProductDataForProducts(ApplicabilityDataObject applicabilityData, OptionTerm optionTerm, List<ProductData> result)
		{
			foreach (OptionTerm term in optionTerm.Terms)
			{
				if (term.Products.IsEmpty())
				{
					// The local function captures the current term, so the regenerated conditions
					// belong to this term alone.
					void xmlChanging(ProductData pd) { pd.GenerateNewXmlConditions(applicabilityData.Conditions, term); }

					FillProductData(applicabilityData, term, xmlChanging, result);
					continue;
				}

				foreach (Guid product in term.Products)
				{
					void xmlChanging(ProductData pd) { pd.GenerateNewXmlConditions(applicabilityData.Conditions, term); }

					// Supplies the project, product, modification and object identifiers copied
					// into the new entry.
					ProductData original = _productHelper.CreateProductData(product);

					FillProductData(applicabilityData, term, xmlChanging, result, original);
				}
			}
		}

		private void FillProductData(ApplicabilityDataObject applicabilityData, OptionTerm optionTerm, Action<ProductData> xmlChanging, List<ProductData> result, ProductData original = null)
		{
			string expr = LogicalExpressionGenerator.GenerateOptionExpressionString(optionTerm, _optionValuesDictionary);

			// An empty expression adds nothing, so a term can contribute no entry at all.
			if (expr.IsNullOrEmpty())
			{
				return;
			}

			OptionFilterParser parser = new OptionFilterParser(optionTerm, _optionValuesDictionary);

			// Without an original, the identifiers fall back to 0, an empty string and Guid.Empty.
			ProductData productData = new ProductData(expr)
			{
				ProjectId = original?.ProjectId ?? 0,
				ProductId = original?.ProductId ?? 0,
				ModificationString = original?.ModificationString ?? String.Empty,
				ObjectGuid = original?.ObjectGuid ?? Guid.Empty,
				OptionExpressionString = OptionTermHelper.GenerateOptionTermString(optionTerm, _optionValuesDictionary)
			};

			// Each code set yields one pair: the raw codes with negation shown as '!', and the
			// codes of the matching options.
			foreach (HashSet<string> optionValueCodes in parser.GetOptionValueCodesCollection(applicabilityData, _context))
			{
				var code = GenerateCodeString(optionValueCodes);
				var optionValueCode = GenerateOptionValueCodeString(optionValueCodes);
				productData.CodesDictionary.Add((code, optionValueCode));
			}

			xmlChanging(productData);
			result.Add(productData);
		}

		private string GenerateCodeString(IEnumerable<string> codes)
		{
			var builder = new StringBuilder();

			foreach (var item in codes)
			{
				// Assumes LogicalNotSymbol is a char, because it is passed to the char overload of
				// Replace.
				builder.Append($"{item.Replace(OptionFilterParser.LogicalNotSymbol, '!')}{_splitter}");
			}

			return builder.ToString();
		}

		/// <summary>
		/// Ёта магия нужна дл€ формировани€ кода значени€ опции согласно новой логике работы предикатов.
		/// </summary>
		private string GenerateOptionValueCodeString(HashSet<string> optionValueCodes)
		{
			optionValueCodes = PrepareOptionValueCodes(optionValueCodes);
			IEnumerable<string> codes = _optionValuesDictionary.Where(kp => optionValueCodes.Contains(kp.Value.Code)).Select(kp => kp.Value.FullCode).Distinct();

			if (codes.IsNullOrEmpty())
			{
				return string.Empty;
			}

			return GenerateCodeString(codes);
		}

		private static HashSet<string> PrepareOptionValueCodes(HashSet<string> optionValueCodes)
		{
			// Removing the mark can make two codes equal, and the set then keeps only one of them.
			HashSet<string> result = new HashSet<string>(optionValueCodes.Count);
			foreach (string optionValueCode in optionValueCodes)
			{
				result.Add(optionValueCode.Replace($"{OptionFilterParser.LogicalNotSymbol}", string.Empty));
			}

			return result;
		}

		private static Dictionary<Guid, (string Code, string FullCode)> CreateOptionValuesDictionary(ConvertApplicabilityContext context)
		{
			// Parameters are looked up by the fixed guids in ValueParameters and OptionParameters.
			ParameterInfo parameterValueCode = context.ProductOptionValuesGroup.Parameters.Find(ValueParameters.Code);
			ParameterInfo parameterOptionCode = context.ProductOptionsGroup.Parameters.Find(OptionParameters.Code);

			var result = new Dictionary<Guid, (string Code, string FullCode)>();

			const string values = "pv";
			const string options = "po";
			const string link = "pov";

			// The reader columns are 0 for the value guid, 1 for the value code and 2 for the
			// option code, and rows are limited to values with IsHidden and State equal to 0.
			SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(context.ProductOptionValuesGroup, values, context.Database)
				.AddField(values, SystemFields.ObjectGuid)
				.AddField(values, parameterValueCode)
				.AddField(options, parameterOptionCode)
				.WithTerm(values, SystemFields.IsHidden, OperationType.Equal.GetOperation(), 0)
				.WithTerm(values, SystemFields.State, OperationType.Equal.GetOperation(), 0);

			// The value joins the link on MasterID, and the link's SlaveID joins the option. A
			// value linked to two options returns its guid twice, and Dictionary.Add then throws.
			queryBuilder.AddJoin(context.ProductOptionValuesToOptionLink, link).On.AddTermEquals(values, SystemFields.ObjectId, link, LinkSystemFields.MasterID);
			queryBuilder.AddJoin(context.ProductOptionsGroup, options).On.AddTermEquals(link, LinkSystemFields.SlaveID, options, SystemFields.ObjectId);

			using (var r = queryBuilder.ExecuteReader())
			{
				while (r.Read())
				{
					Guid guid = r.GetGuid(0);
					string code = r.GetString(1);
					string parentCode = r.GetString(2);

					result.Add(guid, (code, parentCode));
				}

				return result;
			}
		}

		/// <summary>
		/// Holds the guid of the code parameter in the option value group.
		/// </summary>
		private static class ValueParameters
		{
			public static readonly Guid Code = new Guid("be2b7087-a11f-4d92-8852-92037c90c90f");
		}

		/// <summary>
		/// Holds the guid of the code parameter in the option group.
		/// </summary>
		private static class OptionParameters
		{
			public static readonly Guid Code = new Guid("f5ad2563-9d77-42fe-aa3f-988e7ce77e61");
		}
	}
}
