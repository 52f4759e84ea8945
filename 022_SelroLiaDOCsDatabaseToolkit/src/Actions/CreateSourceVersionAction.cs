using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Adds a non-null Boolean ObjectVersion field, defaulting to 0, with an index, to every
    /// reference group table that lacks it.
    /// </summary>
    public class CreateSourceVersionAction : SetupAction
    {
        public CreateSourceVersionAction() { }

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

            List<int> classList = new List<int>();
            DbDataReader reader = null;
            try
            {
                // All ids are read and the reader is closed before any schema change, so no open
                // reader remains during the alters.
                reader = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session.Database).AddField(ParameterGroups.PK).
                    WithTerm(ParameterGroups.Type, "=", (int)ParameterGroupType.Reference).
                    ExecuteReader();

                while (reader.Read())
                {
                    classList.Add(reader.GetInt32(0));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            foreach (int classId in classList)
            {
                ParameterGroup group = parameterGroupsGateway.GetParameterGroup(classId, false, true);
                // Ids that the gateway cannot resolve to a group are skipped.
                if (group == null)
                    continue;

                Batch batch = new Batch(Database);

                // The existence check makes the action safe to run again; tables that already have
                // the field are left as they are.
                if (FieldExistsQuery.GetExistingFieldName(group.TableName, SystemFields.ObjectVersion.ToString(), Database) == null)
                {
                    ModifyFieldQueryBuilder addField = new ModifyFieldQueryBuilder(batch.Table(group), batch.Field(SystemFields.ObjectVersion), ParameterTypeId.Boolean, session.Database);
                    addField.Add = true;
                    addField.Size = -1;
                    addField.Nullable = false;
                    // The default lets NOT NULL be added to tables that already have rows.
                    addField.DefaultValue = "0";
                    batch.AddQuery(addField);

                    batch.AddQuery(CreateIndexQueryBuilder.Create(group, SystemFields.ObjectVersion, Database, "ASC", false));

                    batch.Execute();
                }
            }
        }

        public override string ToString()
        {
            return Properties.Resources.CreatingVersionField;
        }
    }
}
