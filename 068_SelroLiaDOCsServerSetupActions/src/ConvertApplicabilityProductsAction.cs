/*
 * Copies product Guids into the applicability reference table, filling StartProductGuid and
 * EndProductGuid from the products classifier rows that StartProductId and EndProductId point to.
 * Run loads both parameter groups into the instance fields, then stops if either group is missing
 * or if either Id column is absent. Only after those checks does it run the start pass and then
 * the end pass. Each pass joins the applicability table to the products table, reads the resulting
 * id-to-Guid pairs, and issues one update per distinct product id.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertApplicabilityProductsAction : SetupAction
    {
        /// <summary>
        /// Plain column names: the Id columns are checked, selected and filtered on, while the Guid
        /// columns are only written, after going through Database.Naming.GetFieldName.
        /// </summary>
        private static readonly string _startProductIdFieldName = "StartProductId";
        private static readonly string _startProductGuidFieldName = "StartProductGuid";
        private static readonly string _endProductIdFieldName = "EndProductId";
        private static readonly string _endProductGuidFieldName = "EndProductGuid";
        /// <summary>
        /// Table aliases for the select, letting AddField and the join term say which of the two
        /// joined tables each column belongs to.
        /// </summary>
        private static readonly string _applicabilityAlias = "Applicability";
        private static readonly string _productsAlias = "Products";
        /// <summary>
        /// Assigned at the start of Run and read by every other method, so CheckFieldsExist and
        /// both Replace methods work only after Run has loaded the groups.
        /// </summary>
        private ParameterGroup _applicabilityReferenceGroup;
        private ParameterGroup _productsReferenceGroup;

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            _applicabilityReferenceGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true);
            _productsReferenceGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifier, true);

            // If either reference group is not found, the action ends without touching any data.
            if (_applicabilityReferenceGroup == null || _productsReferenceGroup == null)
                return;

            // Only the two Id columns are checked here; the Guid columns they feed are not.
            if (!CheckFieldsExist())
                return;

            // The two passes write different columns, so neither depends on the other's result.
            ReplaceStartProducts();
            ReplaceEndProducts();
        }

        /// <summary>
        /// True only when both StartProductId and EndProductId exist in the applicability table;
        /// &amp;&amp; skips the second lookup once the first column is missing.
        /// </summary>
        private bool CheckFieldsExist()
        {
            return TableColumnsExistCache.Instance.CheckColumnExists(Database, _applicabilityReferenceGroup.TableName, _startProductIdFieldName, true)
                && TableColumnsExistCache.Instance.CheckColumnExists(Database, _applicabilityReferenceGroup.TableName, _endProductIdFieldName, true);
        }

        private void ReplaceStartProducts()
        {
            // Builds a select of (StartProductId, product Guid) over the applicability table
            // joined to the products table.
            SelectQueryBuilder queryBuilderForApplicabilityTable = SelectQueryBuilder.Create(_applicabilityReferenceGroup, _applicabilityAlias, Database)
                .AddField(_applicabilityAlias, _startProductIdFieldName)
                .AddField(_productsAlias, SystemFields.Guid);

            // The left outer join on StartProductId = products Id keeps applicability rows even
            // when no product has that id.
            queryBuilderForApplicabilityTable.AddJoin(_productsReferenceGroup, _productsAlias, JoinType.LeftOuter).On
                .AddTerm(_applicabilityAlias, _startProductIdFieldName, OperationType.Equal, _productsAlias, SystemFields.Id);

            // Column 0 is the key and column 1 is the value, so each distinct StartProductId
            // yields one update. For example, if product Id 5 has Guid G, one update sets
            // StartProductGuid = G on every applicability row whose StartProductId is 5.
            foreach (KeyValuePair<int, Guid> pair in queryBuilderForApplicabilityTable.ExecuteDictionary<int, Guid>(0, 1, true, false))
            {
                // A fresh builder per pair, because each update carries its own SET value and
                // WHERE id.
                UpdateQueryBuilder queryBuilder = UpdateQueryBuilder.Create(_applicabilityReferenceGroup, Database);
                queryBuilder
                    .SetFieldValue(Database.Naming.GetFieldName(_startProductGuidFieldName), Database.ValuesManager.Escape(pair.Value))
                    .WithTerm(_startProductIdFieldName, OperationType.Equal, pair.Key)
                    .ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same steps as ReplaceStartProducts, but reading EndProductId and writing EndProductGuid.
        /// </summary>
        private void ReplaceEndProducts()
        {
            SelectQueryBuilder queryBuilderForApplicabilityTable = SelectQueryBuilder.Create(_applicabilityReferenceGroup, _applicabilityAlias, Database)
                .AddField(_applicabilityAlias, _endProductIdFieldName)
                .AddField(_productsAlias, SystemFields.Guid);

            queryBuilderForApplicabilityTable.AddJoin(_productsReferenceGroup, _productsAlias, JoinType.LeftOuter).On
                .AddTerm(_applicabilityAlias, _endProductIdFieldName, OperationType.Equal, _productsAlias, SystemFields.Id);

            foreach (KeyValuePair<int, Guid> pair in queryBuilderForApplicabilityTable.ExecuteDictionary<int, Guid>(0, 1, true, false))
            {
                UpdateQueryBuilder queryBuilder = UpdateQueryBuilder.Create(_applicabilityReferenceGroup, Database);
                queryBuilder
                    .SetFieldValue(Database.Naming.GetFieldName(_endProductGuidFieldName), Database.ValuesManager.Escape(pair.Value))
                    .WithTerm(_endProductIdFieldName, OperationType.Equal, pair.Key)
                    .ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Hidden action, so it is not listed among visible setup actions.
        /// </summary>
        public override Boolean Visible
        {
            get { return false; }
        }

        public override string ActionComment
        {
            get { return Strings.Texts.ConvertApplicabilityProductsAction; }
        }
    }
}
