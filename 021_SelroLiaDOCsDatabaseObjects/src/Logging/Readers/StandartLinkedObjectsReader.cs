/*
 * Reads the objects linked to one master object through a link table and wraps them in a LogLink
 * for logging. GetLinkedObjects drives the sequence. BuildQueryGetObjects joins the master table
 * to the link table and the slave group's table, AddWhereGetLinkedObjects narrows the query to the
 * requested object and version, and ReadLinkedObjects runs it and turns each row into a
 * LogLinkedObject. The reader depends on the column order the builder sets: slave guid first, then
 * the slave's default parameter field.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
    /// <summary>
    /// Класс для построчного чтеюния LinkedObjects для объекта.
    /// </summary>
    sealed class StandartLinkedObjectsReader
    {
        #region Константы 

        /// <summary>
        /// These aliases are shared by the join builder and the where clause, so that terms added
        /// in both places refer to the same joined tables.
        /// </summary>
        const string MasterAlias = "mainTable";
        const string LinkAlias =   "lnkTable";
        const string SlaveAlias =  "slaveTable";

        #endregion

        #region Поля 

        readonly DatabaseGateway _openedDatabaseGateway;
        readonly ParameterGroupsGateway _parameterGroupsGateway;

        #endregion

        #region Конструкторы

        public StandartLinkedObjectsReader(DatabaseGateway openedDatabaseGateway, ParameterGroupsGateway parameterGroupsGateway)
        {
            this._openedDatabaseGateway = openedDatabaseGateway;
            this._parameterGroupsGateway = parameterGroupsGateway;
        }

        #endregion

        #region Чтение LinkedObjects
        
        public LogLink GetLinkedObjects(LinkedObjectsReadParameters loadParams, ParameterGroup masterGroup, ParameterGroup linkParameter)
        {
            var parameterName = linkParameter.Caption;

            // The slave group's caption and guid come back through out parameters, so that group
            // is looked up only once per call.
            var selectLinkedObjects = this.BuildQueryGetObjects(masterGroup, linkParameter, out string slaveReferenceName, out Guid slaveReferenceGuid);
            AddWhereGetLinkedObjects(selectLinkedObjects, loadParams);
            List<LogLinkedObject> references = ReadLinkedObjects(selectLinkedObjects, slaveReferenceName, slaveReferenceGuid);

            // The LogLink is keyed by the link parameter's own TableName, not by the name resolved
            // through GetTableName.
            var resultLink = new LogLink(linkParameter.TableName, parameterName, references);

            return resultLink;
        }

        private SelectQueryBuilder BuildQueryGetObjects(ParameterGroup masterGroup, ParameterGroup linkParameter, out string slaveReferenceName, out Guid slaveReferenceGuid)
        {
            var masterTableName = this._openedDatabaseGateway.GetTableName(masterGroup.TableName);
            var linkTableName = this._openedDatabaseGateway.GetTableName(linkParameter.TableName);
            
            var slaveReference = this._parameterGroupsGateway.GetParameterGroup(linkParameter.GetSlaveGroupId(), true, false);
            slaveReferenceName = slaveReference.Caption;
            slaveReferenceGuid = slaveReference.Key.Guid;

            var slaveTableName = this._openedDatabaseGateway.GetTableName(slaveReference.TableName);
            // Single throws unless exactly one parameter of the slave group has the group's
            // DefaultParameterId.
            var slaveDefaultParameterFieldName = slaveReference.Parameters.Single(p => p.Key.Id == slaveReference.DefaultParameterId).FieldName;

            var selectLinkedObjects = SelectQueryBuilder.Create(masterTableName, MasterAlias, this._openedDatabaseGateway);

            // Both joins are inner joins. A master object with no link rows, or whose links point
            // to missing slave rows, gives an empty list rather than an error.
            selectLinkedObjects.AddJoin(linkTableName, LinkAlias, JoinType.Inner)
                               .On
                               .AddTerm(MasterAlias, SystemFields.Id, "=", LinkAlias, LinkSystemFields.MasterID);

            selectLinkedObjects.AddJoin(slaveTableName, SlaveAlias, JoinType.Inner)
                               .On
                               .AddTerm(SlaveAlias, SystemFields.Id, "=", LinkAlias, LinkSystemFields.SlaveID);

            selectLinkedObjects.AddField(SlaveAlias, SystemFields.Guid);
            selectLinkedObjects.AddField(SlaveAlias, slaveDefaultParameterFieldName);

            return selectLinkedObjects;
        }

        private static List<LogLinkedObject> ReadLinkedObjects(QueryBuilder selectLinkedObjects, string slaveReferenceName, Guid slaveReferenceGuid)
        {
            var result = new List<LogLinkedObject>();

            using (var reader = selectLinkedObjects.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Ordinals 0 and 1 follow the AddField order in BuildQueryGetObjects, so
                    // reordering those fields would mix up guid and display value.
                    var objectGuid = reader.GetGuid(0);
                    var displayValue = reader.GetNullableString(1);

                    // Every row gets the same "CREATE_LINK" action and the same slave group name
                    // and guid. Only the display value and object guid differ.
                    var linkedValue = new LogLinkedObject("CREATE_LINK", slaveReferenceName, slaveReferenceGuid, displayValue, objectGuid);
                    result.Add(linkedValue);
                }
            }

            return result;
        }

        private static void AddWhereGetLinkedObjects(QueryBuilder selectQuery, LinkedObjectsReadParameters loadParams)
        {
            selectQuery.Where.AddTerm(MasterAlias, SystemFields.Id, "=", loadParams.ObjectId);
            // With SupportDesktop set, only link rows whose master flag equals 0 and whose slave
            // flag is nonzero are kept.
            if (loadParams.SupportDesktop)
            {
                selectQuery.Where.AddTerm(LinkAlias, LinkSystemFields.MasterIsDesktop, "=", 0);
                selectQuery.Where.AddTerm(LinkAlias, LinkSystemFields.SlaveIsDesktop, "<>", 0);
            }

            // Version 0 selects the master row marked Current = 1. Any other value is compared to
            // the State column, so ObjectVersion 3 adds the term State = 3.
            if (loadParams.ObjectVersion == 0)
                selectQuery.Where.AddTerm(MasterAlias, SystemFields.Current, "=", 1);
            else
                selectQuery.Where.AddTerm(MasterAlias, SystemFields.State, "=", loadParams.ObjectVersion);

            //please, be carefull about effective of this statement: if (Table) "slaveTable" does not have not-deleted objects then all select would be returned nothing
            selectQuery.Where.AddTerm(SlaveAlias, SystemFields.Current, "=", 1);
        }

        #endregion
    }
}
