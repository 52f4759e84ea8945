/*
 * Changes the Code column of one fixed reference group's table from an integer to a nullable
 * NVarChar(255) column while keeping its values. Run first reads the type recorded for Code in the
 * Parameters metadata and does nothing unless it is Int. When it is Int, Run renames Code to
 * CodeTmp, defines a new Code column, copies CodeTmp into it and drops CodeTmp. It then records
 * the new type and length in Parameters. The steps must keep this order because each one depends
 * on the state left by the previous one.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    sealed class ConvertCodeToNVarcharInCNDirectives : SetupAction
    {
        /// <summary>
        /// Identifies the reference group whose table holds Code; Run looks it up with
        /// GetParameterGroup before using its TableName and key.
        /// </summary>
        private Guid _CNDirectivesGuid = new Guid("AE32C9F4-40CD-47CA-9BB6-B2434CF6CB6F");
        private string _parameterCodeName = "Code";
        /// <summary>
        /// Holds the old integer values while a Code column of the new type is defined under the
        /// original name.
        /// </summary>
        private string _tmpParameterCodeName = "CodeTmp";

        /// <summary>
        /// Identity, name and comment are fixed here in the constructor rather than through
        /// property overrides.
        /// </summary>
        public ConvertCodeToNVarcharInCNDirectives()
        {
            ActionGuid = new Guid("87E417DF-233A-47CA-ABA6-ECD14B8F8B28");
            ActionName = "Convert type of CNDirectives.Code";
            ActionComment = "Преобразование поля CNDirectives.Code из Int в NVarChar";
        }

        protected override void Run(DatabaseSession session)
        {
            var groupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var group = groupsGateway.GetParameterGroup(_CNDirectivesGuid, true);
            var groupTableName = this.Database.Naming.GetTableName(group.TableName);

            var naming = session.Database.Naming;

            // Reads the stored type of the Code parameter from Parameters, filtered by this
            // group's id and the field name Code.
            var parametersQueryBuilder = SelectQueryBuilder.Create(naming.GetTableName("Parameters"), Database);
            parametersQueryBuilder.AddField(naming.GetFieldName(Parameters.Type));
            parametersQueryBuilder.Where.AddTerm(naming.GetFieldName(Parameters.GroupID), OperationType.Equal, group.Key.Id);
            parametersQueryBuilder.Where.AddTerm(naming.GetFieldName(Parameters.FieldName), OperationType.Equal, parametersQueryBuilder.Escape(_parameterCodeName));

            // The conversion runs only while the metadata still says Int. The final update writes
            // NVarChar, so a repeated run finds no Int and changes nothing.
            if (parametersQueryBuilder.ExecuteInt() == (int)ParameterTypeId.Int)
            {
                // Renaming first frees the name Code for the new column and keeps the old values
                // in CodeTmp.
                new RenameFieldAction(groupTableName, _parameterCodeName, _tmpParameterCodeName, true) { Database = Database }.Run();

                var batch = new Batch(Database);
                // Nullable, because the column is defined on a table that already has rows before
                // any values are copied into it.
                batch.AddQuery(new AlterFieldQueryBuilder(groupTableName, _parameterCodeName, ParameterTypeId.NVarChar, Database, null)
                {
                    Size = 255,
                    Nullable = true,
                });

                batch.Execute();

                var updateQueryBuilder = UpdateQueryBuilder.Create(groupTableName, Database);
                // The value argument is a field name, so each row's CodeTmp is copied into Code.
                // There is no WHERE term, so every row is updated; a row with CodeTmp 42 ends with
                // 42 stored in the text column.
                updateQueryBuilder.SetFieldValue(naming.GetFieldName(_parameterCodeName), naming.GetFieldName(_tmpParameterCodeName));
                updateQueryBuilder.ExecuteNonQuery();

                // Dropped only after the copy, so no value is lost.
                new DeleteColumnAction(groupTableName, _tmpParameterCodeName) { Database = Database }.Run();

                // Updated last, so the metadata matches the column just defined: type NVarChar and
                // length 255.
                var upDateParametersQueryBuilder = UpdateQueryBuilder.Create(naming.GetTableName("Parameters"), Database);
                upDateParametersQueryBuilder.SetFieldValue(naming.GetFieldName(Parameters.Type), ((int)ParameterTypeId.NVarChar));
                upDateParametersQueryBuilder.SetFieldValue(naming.GetFieldName(Parameters.Length), 255);
                upDateParametersQueryBuilder.Where.AddTerm(naming.GetFieldName(Parameters.GroupID), OperationType.Equal, group.Key.Id);
                upDateParametersQueryBuilder.Where.AddTerm(naming.GetFieldName(Parameters.FieldName), OperationType.Equal, upDateParametersQueryBuilder.Escape(_parameterCodeName));

                upDateParametersQueryBuilder.ExecuteNonQuery();
            }
        }
    }
}
