/*
 * Replaces the primary keys of the link tables with wider composite keys. The cross-link table is
 * handled first: its PK_CrossLinks constraint is dropped, the DeletedChangelist column goes
 * through a drop-field query and then an alter-field query that makes it a nullable Int, and a new
 * key over nine columns is added. The table names of all other Link-type parameter groups are then
 * read into a list. For each of those tables that exists, both changelist columns are renamed to
 * the LinkSystemFields names before a six-column key is added.
 */
using System;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateLinkPrimaryKeysAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            // The old constraint has to go first because the add query below builds its constraint
            // name from "PK_" plus "CrossLinks", which is the same name dropped here.
            string query = "ALTER TABLE " + Database.Naming.GetTableName(SystemTables.CrossLinks) + " DROP CONSTRAINT " +
                Database.Naming.GetConstraintName("PK_CrossLinks");
            Database.ExecuteNonQuery(query);

            var dropQueryBuilder = new DropFieldQueryBuilder(Database.Naming.GetTableName(SystemTables.CrossLinks),
                Database.Naming.GetFieldName("DeletedChangelist"), Database);
            dropQueryBuilder.ExecuteNonQuery(false);

            var alterQueryBuilder = new AlterFieldQueryBuilder(SystemTables.CrossLinks.EnumToString(), "DeletedChangelist",
                Data.ParameterTypeId.Int, Database)
            {
                Nullable = true
            };

            alterQueryBuilder.ExecuteNonQuery(false);

            query = GetAddPrimaryKeyQuery(SystemTables.CrossLinks.ToString(), "LinkType", "ParentId",
                "ChildId", "CreatededChangelist", "DeletedChangelist",
                "SetNum", "SetId", "ChildComputerId");

            Database.ExecuteNonQuery(query);

            // Only link groups are read, except the cross-link table's own group, since that table
            // was handled above.
            var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                .AddField(Fields.ParameterGroups.TableName);
            selectQueryBuilder.Where.AddTerm(Fields.ParameterGroups.Type, "=", (int)Data.ParameterGroupType.Link);
            selectQueryBuilder.Where.AddOneOfTerm(Fields.ParameterGroups.TableName, new[] { SystemTables.CrossLinks.ToString() }).Not = true;

            // Names are copied into a list so that the reader is disposed before the loop sends
            // its own alter queries to the database.
            var tableNames = new System.Collections.Generic.List<string>();
            using (DbDataReader reader = selectQueryBuilder.ExecuteReader())
            {
                while (reader.Read())
                    tableNames.Add(reader.GetString(0));
            }

            foreach (var tableName in tableNames)
            {
                // Link groups whose table is absent from the database are skipped, so no renaming
                // or key is attempted for them.
                if (!TableExistCache.Instance.CheckTableExists(Database, tableName))
                    continue;

                var renameQueryBuilder = new RenameFieldQueryBuilder(Database.Naming.GetTableName(tableName),
                    Database.Naming.GetFieldName("CreatededChangelist"), Database.Naming.GetFieldName(LinkSystemFields.CreatedChangelistID), Database);
                renameQueryBuilder.ExecuteNonQuery(false);

                renameQueryBuilder = new RenameFieldQueryBuilder(Database.Naming.GetTableName(tableName),
                    Database.Naming.GetFieldName("DeletedChangelist"), Database.Naming.GetFieldName(LinkSystemFields.DeletedChangelistID), Database);
                renameQueryBuilder.ExecuteNonQuery(false);

                // This must run after both renames, because the key columns are given by the new
                // LinkSystemFields names rather than the old ones.
                query = GetAddPrimaryKeyQuery(tableName, "Id", "GroupId", "UserId", 
                    "Salt", LinkSystemFields.CreatedChangelistID, LinkSystemFields.DeletedChangelistID);
                Database.ExecuteNonQuery(query);
            }
        }

        /// <summary>
        /// Each field may be an enum, converted with EnumToString, or a string; any other type
        /// fails the cast. For table "T" with fields "Id" and "GroupId" this yields ALTER TABLE,
        /// then the naming of "T", ADD CONSTRAINT with the naming of "PK_T", and PRIMARY KEY
        /// listing both field names joined by ", ".
        /// </summary>
        private string GetAddPrimaryKeyQuery(string tableName, params object[] fields)
        {
            var fieldsString = String.Join(", ", fields.Select(f => Database.Naming.GetFieldName(f is Enum e ? e.EnumToString() : (string)f)));
            return String.Format("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY ({2})", Database.Naming.GetTableName(tableName),
                Database.Naming.GetConstraintName("PK_" + tableName), fieldsString);
        }

        public override bool Visible => false;
        public override string ActionComment => Texts.CreateLinkPrimaryKeysAction;
    }
}
