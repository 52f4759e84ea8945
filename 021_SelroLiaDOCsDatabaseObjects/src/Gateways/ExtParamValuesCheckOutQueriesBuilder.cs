/*
 * Builds INSERT ... SELECT queries that copy the extended parameter values of a set of objects
 * back into the same values table under a new object version, one query per value table. The
 * constructor resolves the reference parameter group's table name. SetCheckOutVersion and
 * AddNewObjectsVersion fill the state that BuildQueryTemplate and BuildNewVersionsSelectQuery
 * read, so they should be called before BuildBatch. BuildBatch asks for a template for every
 * ValueTables value. BuildQuery then inner-joins each template to a per-object subquery that
 * computes the new version number and writes it into ObjectVersion.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal sealed class ExtParamValuesCheckOutQueriesBuilder : ExtParamValuesModifyQueriesBuilder<InsertSelectQueryBuilder>
    {
        /// <summary>
        /// Column aliases produced by the new-versions subquery, and the alias that subquery gets
        /// when joined; the template and the join refer to the subquery's columns through them.
        /// </summary>
        private const string _objectIdColumnName = "BaseObjectID";
        private const string _newVersionColumnName = "NewVersion";
        private const string _newVersionJoinName = "NewVersionsJoin";

        private readonly int _clientViewID;
        /// <summary>
        /// A set, so repeated IDs collapse; successive AddNewObjectsVersion calls add to it rather
        /// than replace it.
        /// </summary>
        private readonly HashSet<int> _objectIdsPart = new HashSet<int>();

        /// <summary>
        /// Zero means copy from the version just below the computed new version; a positive value
        /// restricts the source rows to that exact ObjectVersion.
        /// </summary>
        private int _checkOutVersion;

        public ExtParamValuesCheckOutQueriesBuilder(DatabaseGateway database, int clientViewID, int referenceId, int valuesStorageId = 0)
            : base(database, referenceId, valuesStorageId, false)
        {
            this._clientViewID = clientViewID;
            // A missing group or an empty table name fails construction, because the new-versions
            // subquery joins on this table.
            ReferenceTableName = new ParameterGroupsGateway(database, null).GetParameterGroup(referenceId, true)?.TableName;
            if (string.IsNullOrEmpty(ReferenceTableName))
            {
                throw new InvalidOperationException($"{nameof(ParameterGroup)}.{nameof(SelroLia.DOCs.Data.ParameterGroup.TableName)} is null or empty");
            }

            PreparedReferenceTableName = this.Database.Naming.GetTableName(ReferenceTableName);
        }

        public string ReferenceTableName { get; }

        public string PreparedReferenceTableName { get; }
        
        public void SetCheckOutVersion(int checkOutVersion)
        {
            if (checkOutVersion < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(checkOutVersion));
            }

            this._checkOutVersion = checkOutVersion;
        }
        
        public void AddNewObjectsVersion(IEnumerable<int> objectIds)
        {
            ArgumentsValidator.ThrowIfCollectionIsNull(objectIds, nameof(objectIds));

            this._objectIdsPart.AddRange(objectIds);
        }

        public override Batch BuildBatch()
        {
            // Requests a template for every value table, not only those already requested, so the
            // batch copies values of every type.
            foreach (var table in AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
            {
                GetOrAddQueryTemplate(table);
            }

            return base.BuildBatch();
        }

        protected internal override InsertSelectQueryBuilder BuildQuery(ValueTables table, InsertSelectQueryBuilder query)
        {
            var insertSelectQueryBuilder = base.BuildQuery(table, query);
            var selectNewVersionsQuery = BuildNewVersionsSelectQuery(table);

            var joinPart = insertSelectQueryBuilder.Select.AddJoinQuery(selectNewVersionsQuery, _newVersionJoinName, JoinType.Inner);

            // Pairs each source row with the new-version row of its own object.
            joinPart.On.AddTerm(insertSelectQueryBuilder.Select.SelectAlias, Values.ObjectID, "=", _newVersionJoinName, _objectIdColumnName);

            // Without an explicit version, source rows are limited to ObjectVersion = NewVersion -
            // 1; for example, a NewVersion of 5 copies only rows at version 4.
            if (this._checkOutVersion == 0)
            {
                joinPart.On.AddTerm(insertSelectQueryBuilder.Select.SelectAlias, Values.ObjectVersion, "=", insertSelectQueryBuilder.Field(_newVersionJoinName, _newVersionColumnName) + " - 1");
            }

            // Copied rows are written with the new version instead of the source version.
            insertSelectQueryBuilder.SetFieldValue(Values.ObjectVersion, insertSelectQueryBuilder.Field(_newVersionJoinName, _newVersionColumnName));

            return insertSelectQueryBuilder;
        }

        private SelectQueryBuilder BuildNewVersionsSelectQuery(ValueTables table)
        {
            string equalOperation = OperationType.Equal.GetOperation();

            string valuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);
            string preparedValuesTableName = Database.Naming.GetTableName(valuesTableName);

            // Groups by ObjectID and takes the database's IncrementedMax over ObjectVersion as
            // each object's NewVersion.
            var selectQueryBuilder = SelectQueryBuilder.Create(preparedValuesTableName, Database)
                .WithNoLock()
                .AddField(string.Empty, Values.ObjectID, _objectIdColumnName)
                .AddField(string.Empty, Database.SystemFunctions.IncrementedMax(Values.ObjectVersion), _newVersionColumnName)
                .AddGroup(string.Empty, Values.ObjectID);

            // A ReferenceId of 0 leaves the group unfiltered.
            selectQueryBuilder.WithTermIf(ReferenceId != 0, string.Empty, Values.GroupID, equalOperation, selectQueryBuilder.EscapeInt(ReferenceId));

            // Only value rows whose object exists in the reference table at the same version, is
            // flagged Template = 1 and is listed in _objectIdsPart take part in the version
            // calculation.
            var parameterGroupJoin = selectQueryBuilder.AddJoin(PreparedReferenceTableName, ReferenceTableName, JoinType.Inner);
            parameterGroupJoin.On.AddTerm(ReferenceTableName, SystemFields.ID, equalOperation, preparedValuesTableName, Values.ObjectID);
            parameterGroupJoin.On.AddTerm(ReferenceTableName, SystemFields.ObjectVersion, equalOperation, preparedValuesTableName, Values.ObjectVersion);
            parameterGroupJoin.On.AddTerm(ReferenceTableName, SystemFields.Template, equalOperation, selectQueryBuilder.EscapeInt(1));
            parameterGroupJoin.On.AddOneOfTerm(ReferenceTableName, SystemFields.ID, this._objectIdsPart);

            return selectQueryBuilder;
        }

        protected override InsertSelectQueryBuilder BuildQueryTemplate(ValueTables table)
        {
            string valuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table.EnumToString(), ValuesStorageId);
            string preparedValuesTableName = this.Database.Naming.GetTableName(valuesTableName);

            var insertSelectQueryBuilder = InsertSelectQueryBuilder.Create(preparedValuesTableName, preparedValuesTableName, this.Database)
                .SetQueryName(nameof(ExtParamValuesCheckOutQueriesBuilder));

            // ObjectID is taken from the joined subquery's BaseObjectID column, which BuildQuery
            // adds later. ParameterID and Value are copied unchanged, while GroupID and
            // ClientViewID are set to this builder's values.
            insertSelectQueryBuilder
                .SetFieldValue(Values.GroupID, insertSelectQueryBuilder.EscapeInt(ReferenceId))
                .SetFieldValue(insertSelectQueryBuilder.Field(Values.ObjectID), insertSelectQueryBuilder.Field(_objectIdColumnName))
                .SetFieldValue(Values.ParameterID, Values.ParameterID)
                .SetFieldValue(Values.Value, Values.Value)
                .SetFieldValue(Values.ClientViewID, insertSelectQueryBuilder.EscapeInt(this._clientViewID))
                .WithTermIf(ReferenceId != 0, Values.GroupID, "=", insertSelectQueryBuilder.EscapeInt(ReferenceId))
                .WithTermIf(this._checkOutVersion != 0, Values.ObjectVersion, "=", insertSelectQueryBuilder.EscapeInt(this._checkOutVersion))
                .WithOneOfTerm(string.Empty, Values.ObjectID, this._objectIdsPart);

            return insertSelectQueryBuilder;
        }
    }
}
