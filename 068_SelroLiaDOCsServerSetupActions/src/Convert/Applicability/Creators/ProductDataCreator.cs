/*
 * Builds an in-memory tree of product classifier objects once, then turns applicability records
 * into ProductData entries and produces their display name and description. The constructor reads
 * every non-deleted object with subtype 0 into a dictionary keyed by object GUID, links parents
 * and children from the ParentId values, and only then hands that dictionary to ProductDataHelper
 * and OptionDataHelper. CreateProductData picks one helper method by the shape of the record's
 * start product, end product and conditions, and records GUIDs it cannot convert in the shared
 * context. GenerateName and GenerateDescription look objects up in the same dictionary by
 * ProductData.ObjectGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.ContextDataObjects;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Database = SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data.Search;
using System.Data.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Creators
{
    /// <summary>
    /// Представляет собой класс для создания данных кнфигураций.
    /// </summary>
    internal class ProductDataCreator
    {
        #region Private fields

        private readonly ReferenceGateway _applicabilityGateway;
        private readonly ConvertApplicabilityContext _context;

        /// <summary>
        /// Keyed by object GUID and filled by LoadDataObjects. It is also passed to
        /// ProductDataHelper, so its objects carry the Parent and Children links set by
        /// CreateHierarchyData.
        /// </summary>
        private readonly Dictionary<Guid, LoadedProductDataObject> _dataObjects;

        private readonly ProductDataHelper _productHelper;
        private readonly OptionDataHelper _optionHelper;

        #endregion Private fields

        #region Constructors

        public ProductDataCreator(ReferenceGateway applicabilityGateway, ConvertApplicabilityContext context)
        {
            _applicabilityGateway = applicabilityGateway;
            _context = context;

            _dataObjects = new Dictionary<Guid, LoadedProductDataObject>(100);

            // Loading must come before CreateHierarchyData, which links only objects already in
            // the dictionary. Both run before the helpers are built, so the helpers receive a
            // complete, linked set.
            LoadDataObjects();
            CreateHierarchyData();

            _productHelper = new ProductDataHelper(_dataObjects);
            _optionHelper = new OptionDataHelper(context, _productHelper);
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Создает данные конфигураций (фактически комбинаций)
        /// </summary>
        /// <param name="applicabilityData"></param>
        public List<ProductData> CreateProductData(ApplicabilityDataObject applicabilityData)
        {
            var startProduct = _dataObjects.GetDictValueOrDefault(applicabilityData.StartProductGuid);
            var endProduct = _dataObjects.GetDictValueOrDefault(applicabilityData.EndProductGuid);

            // A record whose start or end product is a project is added to NotConvertedData and
            // yields an empty list. A product that was not loaded gives null here and does not
            // take this branch.
            if (startProduct?.IsProject == true || endProduct?.IsProject == true)
            {
                _context.NotConvertedData.Add(applicabilityData.DataObject.Key.Guid);
                return new List<ProductData>();
            }

            // Records of the base or changed applicability class also yield nothing, but unlike
            // the project case they are not reported as not converted.
            if (applicabilityData.DataObject.ClassId == _context.BaseApplicabilityClassId ||
                applicabilityData.DataObject.ClassId == _context.ChangedApplicabilityClassId)
            {
                return new List<ProductData>();
            }

            var productDataCollection = new List<ProductData>(5);

            // Conditions take priority over the start/end range. The remaining branches are tested
            // in order, so equal start and end GUIDs are handled before the open-ended cases.
            if (!applicabilityData.Conditions.IsNullOrEmpty())
            {
                productDataCollection.AddRange(_optionHelper.GetProductDataForConditions(applicabilityData));
            }
            else if (applicabilityData.StartProductGuid == applicabilityData.EndProductGuid && startProduct != null)
            {
                productDataCollection.Add(_productHelper.GetEqualProductData(startProduct));
            }
            else if (applicabilityData.EndProductGuid == Guid.Empty && startProduct != null)
            {
                productDataCollection.AddRange(_productHelper.GetMoreProductData(startProduct, true));
            }
            else if (applicabilityData.StartProductGuid == Guid.Empty && endProduct != null)
            {
                productDataCollection.AddRange(_productHelper.GetLessProductData(endProduct, true));
            }
            else if (applicabilityData.StartProductGuid != applicabilityData.EndProductGuid && startProduct != null && endProduct != null)
            {
                productDataCollection.AddRange(_productHelper.GetIntermediateProductData(startProduct, endProduct, _context));
            }
            else
            {
                _context.NotConvertedData.Add(applicabilityData.DataObject.Key.Guid);
            }
            return productDataCollection;
        }

        public string GenerateName(ProductData productData)
        {
            var builder = CacheStringBuilder.GetBuilder();
            var productDataObject = _dataObjects.GetDictValueOrDefault(productData.ObjectGuid);

            if (productDataObject != null)
            {
                builder.Append(Resources.Strings.Texts.ForText + " '" + productDataObject.Denotation + "', ");
            }
            if (productData.OptionExpressionString != null)
            {
                builder.Append(productData.OptionExpressionString ?? "");
            }
            // With no loaded object and no option expression nothing was appended. Returning here
            // also keeps the Replace below from getting an index of -1 on an empty builder.
            if (builder.Length == 0)
            {
                return string.Empty;
            }

            // Removes a comma only when it is the last character after TrimEnd, as the object part
            // leaves one when no option expression follows. Example: a denotation A-1 alone gives
            // "… 'A-1', ", which trims to "… 'A-1'," and ends as "… 'A-1'".
            return builder.TrimEnd().Replace(",", "", builder.Length - 1, 1).ToString();
        }

        public string GenerateDescription(ProductData productData)
        {
            var builder = CacheStringBuilder.GetBuilder();
            var pdObject = _dataObjects.GetDictValueOrDefault(productData.ObjectGuid);
            if (pdObject != null)
            {
                LoadedProductDataObject projectObject = null;
                LoadedProductDataObject productObject = null;
                LoadedProductDataObject variantObject = null;

                // Walks from the object up to the root. Later assignments overwrite earlier ones,
                // so projectObject and productObject end as the topmost project and product in the
                // chain. variantObject keeps the nearest object that is neither a project nor a
                // product.
                for (LoadedProductDataObject o = pdObject; o != null; o = o.Parent)
                {
                    if (o.IsProject)
                        projectObject = o;
                    else if (o.IsProduct)
                        productObject = o;
                    else if (variantObject == null)
                        variantObject = o;
                }

                if (projectObject != null)
                    builder.AppendLine(string.Format(Resources.Strings.Texts.ApplyInProjectText, projectObject.Denotation));

                if (productObject != null)
                    builder.Append(Resources.Strings.Texts.ProductText + ": " + productObject.Denotation + " ");

                // Example: the chain V → P (product) → R (project) gives the project line for R,
                // then the product text with P followed by "/V" on one line. With no variant, the
                // product line is simply ended.
                if (variantObject != null)
                    builder.AppendLine("/" + variantObject.Denotation);
                else if (productObject != null)
                    builder.AppendLine();
            }
            if (productData.OptionExpressionString != null)
            {
                builder.Append(productData.OptionExpressionString ?? "");
            }
            return builder.TrimEnd().ToString();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Загружает все что есть в DataObjects
        /// </summary>
        private void LoadDataObjects()
        {
            // The denotation column is required. If the classifier group lacks that parameter, the
            // load fails with ParameterNotFound.
            var denotationParameter = _context.ProductsClassifierGroup.Parameters.Find(Parameters.Denotation);
            if (denotationParameter == null)
                throw Fault.Build(FaultType.ParameterNotFound, $"parameter = {Parameters.Denotation}");

            //Сделано на чистом ADO, дабы не затрагивать ReferenceObjectGateway и классификатор configurator
            var query = Database.Select
                .SelectQueryBuilder.Create(_context.ProductsClassifierGroup, _applicabilityGateway.Database)
                .AddField(SystemFields.ObjectID)
                .AddField(SystemFields.ObjectGuid)
                .AddField(SystemFields.ParentID)
                .AddField(SystemFields.Type)
                .AddField(SystemFields.DeletionMark)
                .AddField(denotationParameter)
                .WithTerm(SystemFields.SubType, OperationType.Equal, 0, Database.Terms.LogicalOperatorType.And)
                .WithTerm(SystemFields.DeletionMark, OperationType.Equal, 0, Database.Terms.LogicalOperatorType.And);

            using DbDataReader reader = query.ExecuteReader();
            // Columns are read by position, so the order of the AddField calls above must match
            // ordinals 0 to 5. Dictionary.Add throws if two rows share an object GUID.
            while (reader.Read())
            {
                var objectId = reader.GetInt32(0);
                var objectGuid = reader.GetGuid(1);
                var parentId = reader.GetInt32(2);
                var type = reader.GetInt32(3);
                var deleteMark = reader.GetInt32(4);
                var denotation = reader.GetString(5);

                var productData = new LoadedProductDataObject(objectId, objectGuid, parentId, type, deleteMark, denotation, _context.ProductClassesContext);

                _dataObjects.Add(objectGuid, productData);
            }
        }

        /// <summary>
        /// Создает связи 
        /// </summary>
        private void CreateHierarchyData()
        {
            // Groups the loaded objects by ParentId and takes those with ParentId 0 as roots. An
            // object whose parent was filtered out by the query stays in the dictionary but gets
            // no Parent and is never reached from a root.
            var hierarchyData = _dataObjects.Values.ToLookup(o => o.ParentId);

            foreach (var data in hierarchyData[0])
            {
                FillChildren(data, hierarchyData);
            }
        }

        /// <summary>
        /// Заполняет детей родителя
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="lookupCollection"></param>
        private void FillChildren(LoadedProductDataObject parent, ILookup<int, LoadedProductDataObject> lookupCollection)
        {
            if (parent == null)
                return;

            // A missing key in an ILookup yields an empty sequence, so the recursion stops at
            // leaves without an explicit check. The recursion depth equals the depth of the tree.
            foreach (var child in lookupCollection[parent.Id])
            {
                parent.Children.Add(child);
                child.Parent = parent;
                FillChildren(child, lookupCollection);
            }
        }

        #endregion Private methods

        #region Private types

        private static class Parameters
        {
            // Параметры из справочника Изделия
            public static readonly Guid Denotation = new Guid("b30dfe93-bf95-43a5-b2d5-acbf057498da");
        }

        #endregion Private types
    }
}
