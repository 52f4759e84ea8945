using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.ValuesObfuscators;

namespace SelroLia.DOCs.DbObfuscatorCore.QueryBuilders
{
    internal static class CommonQueryBuilders
    {
        internal static SelectQueryBuilder BuildSelectObfuscatedFieldsQuery(DatabaseGateway database, ReferenceInfo referenceInfo)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            if (referenceInfo == null)
            {
                throw new ArgumentNullException(nameof(referenceInfo));
            }

            TableInfo table = referenceInfo.TableInfo;
            string identityFieldName = referenceInfo.IdentityFieldName;

            return SelectQueryBuilder.Create(database.Naming.GetTableName(table.Name), database)
                    .AddField(identityFieldName)
                    .AddFields(null, referenceInfo.Parameters.Select(parameter => parameter.FieldName));
        }

        internal static DbCommand BuildUpdateObfuscatedFieldsCommand(DatabaseGateway database, ReferenceInfo referenceInfo)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            if (referenceInfo == null)
            {
                throw new ArgumentNullException(nameof(referenceInfo));
            }

            var queryParameters = new List<DbParameter>(referenceInfo.Parameters.Count + 1);
            DbParameter primaryKeyParameter = BuildPrimaryKeyParameter(database, referenceInfo, queryParameters);
            List<string> obfuscatedParameters = BuildObfuscatedParameters(database, referenceInfo, queryParameters);

            // With two fields the text has the form "UPDATE <table>  SET <f1>=<p1>,<f2>=<p2> WHERE
            // <id>=<pk>", where table and field names are formatted by database.Naming and
            // parameter names are taken from the created parameters.
            StringBuilder query = BuildUpdateObfuscatedFieldsSql(database, referenceInfo, primaryKeyParameter.ParameterName, obfuscatedParameters);

            return database.CreateCommand(query.ToString(), queryParameters.ToArray(), System.Data.CommandType.Text);
        }

        internal static void PrepareObfuscateFieldsUpdateCommand(DatabaseGateway database, ReferenceInfo referenceInfo, DbDataReader reader, DbCommand updateCommand, RawValuesObfuscator valuesObfuscator)
        {
            if (referenceInfo == null)
            {
                throw new ArgumentNullException(nameof(referenceInfo));
            }

            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (updateCommand == null)
            {
                throw new ArgumentNullException(nameof(updateCommand));
            }

            object primaryKeyFieldValue = reader.GetValue(0);

            // An Int identity is converted to Int32. Every other identity type is converted to
            // Int64.
            updateCommand.Parameters[0].Value =
                referenceInfo.IdentityField.Type == ParameterTypeId.Int
                    ? primaryKeyFieldValue.GetInt32Value()
                    : primaryKeyFieldValue.GetInt64Value();

            // Index 0 holds the key, so the loop starts at 1. The same index i is passed on
            // because reader column i and command parameter i refer to the same field.
            for (int i = 1; i < updateCommand.Parameters.Count; i++)
            {
                updateCommand.Parameters[i].Value = ParameterValuesObfuscator.Obfuscate(database, referenceInfo, reader, valuesObfuscator, i);
            }
        }

        private static DbParameter BuildPrimaryKeyParameter(DatabaseGateway database, ReferenceInfo referenceInfo, List<DbParameter> queryParameters)
        {
            FieldInfo primaryKeyFieldInfo = referenceInfo.IdentityField;

            // The parameter is created without a value; a value is assigned for each row when the
            // command is prepared.
            DbParameter primaryKeyParameter = database.ValuesManager.CreateParameter(
                primaryKeyFieldInfo.Type,
                primaryKeyFieldInfo.Length,
                null,
                primaryKeyFieldInfo.Nullable,
                primaryKeyFieldInfo.Type,
                false,
                "");

            queryParameters.Add(primaryKeyParameter);

            return primaryKeyParameter;
        }

        /// <summary>
        /// Returns one "field=parameter" assignment per field, in the same order as the parameters
        /// it appends to queryParameters.
        /// </summary>
        private static List<string> BuildObfuscatedParameters(DatabaseGateway database, ReferenceInfo referenceInfo, List<DbParameter> queryParameters)
        {
            var obfuscatedParameters = new List<string>(referenceInfo.Parameters.Count);

            foreach (ParameterInfo parameter in referenceInfo.Parameters)
            {
                DbParameter obfuscatedParameter = database.ValuesManager.CreateParameter(
                    parameter.ParameterType,
                    parameter.Length,
                    null,
                    parameter.Nullable,
                    parameter.ParameterType,
                    false,
                    "");

                queryParameters.Add(obfuscatedParameter);
                obfuscatedParameters.Add(database.Naming.GetFieldName(parameter.FieldName) + "=" + obfuscatedParameter.ParameterName);
            }

            return obfuscatedParameters;
        }

        private static StringBuilder BuildUpdateObfuscatedFieldsSql(DatabaseGateway database, ReferenceInfo referenceInfo, string identityFieldParameterName, List<string> obfuscatedParametersNames)
        {
            var query = new StringBuilder("UPDATE " + database.Naming.GetTableName(referenceInfo.TableInfo.Name) + " ");
            query.Append(" SET ");
            query.Append(obfuscatedParametersNames.Join(","));
            query.Append(" WHERE ");
            // The WHERE clause on the identity field limits each execution to the single row whose
            // key was set in parameter 0.
            query.Append(database.Naming.GetFieldName(referenceInfo.IdentityField.Name) + "=" + identityFieldParameterName);

            return query;
        }
    }
}
