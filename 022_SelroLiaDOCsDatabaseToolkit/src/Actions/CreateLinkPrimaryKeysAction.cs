/*
 * Rebuilds primary keys on the cross-links table and on each matching link table as composite keys
 * over the listed columns. For cross-links, Run drops PK_CrossLinks, deletes the ChildId column
 * and re-adds it as a nullable int, then adds the new key. It then reads the table names of
 * parameter groups with class type 5 and a system group id other than 5 or 0. For each such table
 * that exists, it renames the two changelist columns and adds a PK_<table> key.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class CreateLinkPrimaryKeysAction : SetupAction
    {
        public CreateLinkPrimaryKeysAction() { }

        protected override void Run(DatabaseSession session)
        {
            QueryCreator creator = new QueryCreator(Database);

            // The old key is dropped before the columns change, and a key with the same name is
            // added back afterwards.
            string query = $"ALTER TABLE {creator.Table(SystemTables.CrossLinks)} DROP CONSTRAINT {creator.Constraint("PK_CrossLinks")}";
            Database.ExecuteNonQuery(query);
            new DeleteFieldQueryBuilder(creator.Table(SystemTables.CrossLinks), creator.Field(CrossLinks.ChildId), Database).ExecuteNonQuery();
            // ChildId is recreated empty and nullable, so any values it held are not kept.
            new ModifyFieldQueryBuilder(creator.Table(SystemTables.CrossLinks), creator.Field(CrossLinks.ChildId), ParameterTypeId.Int, Database) { Nullable = true }.ExecuteNonQuery();

            query = GetAddPrimaryKeyQuery(creator, SystemTables.CrossLinks.ToString(),
                CrossLinks.Id, CrossLinks.ClassId, CrossLinks.LinkTypeId, CrossLinks.ParentObjectId, CrossLinks.ChildObjectId,
                CrossLinks.CreatedUser, CrossLinks.CreatededChangelist, CrossLinks.DeletedChangelist);

            Database.ExecuteNonQuery(query);

            SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database);
            select.AddField(ParameterGroups.TableName);
            select.Where.AddTerm(ParameterGroups.ClassType, "=", 5);
            // Setting Not inverts the one-of term, so system group ids 5 and 0 are excluded.
            select.Where.AddOneOfTerm(ParameterGroups.SystemGroupId, new int[] { 5, 0 }).Not = true;

            List<string> tableList = new List<string>();
            // All names are collected and the reader is disposed before any ALTER runs, so no DDL
            // executes while the reader is open.
            using (DbDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                    tableList.Add(reader.GetString(0));
            }

            foreach (string tableName in tableList)
            {
                // Tables named by a group but absent from the database are skipped.
                if (TableExistsQuery.TableExists(tableName, Database, RDBMSItemType.IsTable))
                {
                    // Renames from the literal column names to the names given in
                    // LinkSystemFields, before the key is built over them.
                    new RenameFieldQueryBuilder(creator.Table(tableName), creator.Field("CreatededChangelist"), creator.Field(LinkSystemFields.CreatededChangelist), Database).ExecuteNonQuery();
                    new RenameFieldQueryBuilder(creator.Table(tableName), creator.Field("DeletedChangelist"), creator.Field(LinkSystemFields.DeletedChangelist), Database).ExecuteNonQuery();

                    query = GetAddPrimaryKeyQuery(creator, tableName,
                        LinkSystemFields.Id, LinkSystemFields.ParentId,
                        LinkSystemFields.ChildId, LinkSystemFields.CreatedUser, LinkSystemFields.CreatededChangelist, LinkSystemFields.DeletedChangelist);

                    Database.ExecuteNonQuery(query);
                }
            }
        }

        private string GetAddPrimaryKeyQuery(QueryCreator q, string tableName, params Enum[] fields)
        {
            // Each enum becomes a quoted field name; for example, table L with Id and ParentId
            // gives ADD CONSTRAINT PK_L PRIMARY KEY over those two fields.
            return $"ALTER TABLE {q.Table(tableName)} ADD CONSTRAINT {q.Constraint("PK_" + tableName)} PRIMARY KEY ({string.Join(", ", fields.Select(f => q.Field(f.EnumToString())))})";
        }

        public override bool Visible => false;
    }
}
