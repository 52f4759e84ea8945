/*
 * Collects the IDs of parameter groups that are references and active, and by default also
 * published. It then asks ParameterGroupsGateway to create auto functions for each ID. The
 * selection is built in a virtual method, so a subclass can reuse it with the published filter
 * off. The action is visible only when it is constructed with a non-empty name.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class CreateReferencesFunctionsAction : SetupAction
    {
        /// <summary>
        /// A null or empty name keeps the action hidden, and ToString then returns that same null
        /// or empty value.
        /// </summary>
        private string _name;
        public override bool Visible
        {
            get { return !string.IsNullOrEmpty(_name); }
        }
        public override string ToString()
        {
            return _name;
        }
        public CreateReferencesFunctionsAction(string name = null)
        {
            _name = name; 
        }

        protected override void Run(DatabaseSession session)
        {
            var sfuns = BuildSelectGroupsQuery();

            List<int> ids = new List<int>();
            // All IDs are read and the reader is disposed before any gateway call is made.
            using(var reader = sfuns.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(0));
                }
            }

            // No matching groups means there is nothing to create, so the gateway is never built.
            if (ids.Count == 0)
                return;

            ParameterGroupsGateway gwPG = new ParameterGroupsGateway(Database, DefaultSession);
            foreach (int id in ids)
            {
                gwPG.CreateAutoFunctions(id);
            }
        }

        protected virtual SelroLia.DOCs.Database.Select.SelectQueryBuilder BuildSelectGroupsQuery(bool checkAccess = true)
        {
            string fP = "pg";
            var sfrom = SelroLia.DOCs.Database.Select.SelectQueryBuilder.Create(SystemTable.ParameterGroups, fP, Database);
            sfrom.AddField(fP, Fields.ParameterGroups.PK);
            sfrom.Where.AddTerm(fP, Fields.ParameterGroups.Reference, "=", 1);
            // Passing false drops the AccessType filter, and the subclass does exactly that.
            if (checkAccess)
                sfrom.Where.AddTerm(fP, Fields.ParameterGroups.AccessType, "<>", 0);                    // только опубликованные
            sfrom.Where.AddTerm(fP, Fields.ParameterGroups.GroupState, "=", 2);  // только активные группы параметров
            return sfrom;
        }
    }
}
