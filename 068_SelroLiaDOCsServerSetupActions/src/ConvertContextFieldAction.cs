/*
 * Converts the Context column into a nullable varbinary column in each dbo user table where it is
 * listed in INFORMATION_SCHEMA.COLUMNS and matches the column-name and data-type terms. Table
 * names are read in full first, and only then are the tables altered. If a table has no non-empty
 * Context value, the column is dropped and recreated empty. Otherwise it is renamed to OldContext,
 * a new Context column is added, and each non-empty value is copied in as bytes. OldContext is
 * dropped after the copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertContextFieldAction : SetupAction
	{
		public ConvertContextFieldAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var selectTablesWithContextField = SelectQueryBuilder.Create("[INFORMATION_SCHEMA].[COLUMNS]", Database)
				.AddField(ParameterGroups.TableName)
				.WithTerm("COLUMN_NAME", "=", 5)
				.WithTerm("DATA_TYPE", "<>", 5);
			// Keeps only names that OBJECT_ID resolves to an existing user table ('U') in the dbo
			// schema.
			selectTablesWithContextField.Where.Add(new Term(String.Format("OBJECT_ID(N'[dbo].' + [{0}], N'U')", ParameterGroups.TableName), "IS NOT", Database.ValuesManager.NullValueString));

			// All names are buffered so the reader is disposed before any rename, drop or add
			// runs.
			List<string> tableNames = new List<string>();
			using (DbDataReader reader = selectTablesWithContextField.ExecuteReader())
			{
				while (reader.Read())
				{
					tableNames.Add(reader.GetString(0));
				}
			}

			foreach (var tableName in tableNames)
			{
				var selectContextField = SelectQueryBuilder.Create(tableName, Database);
				selectContextField.Top = 1;
				selectContextField.AddField("1");
				selectContextField.Where.AddTerm(LinkSystemFields.Context, "<>", "N''");
				// The TOP 1 select of the constant 1 returns 1 only when some row has a non-empty
				// Context, so any other result means there is no data to keep.
				if (selectContextField.ExecuteInt(false) != 1)
				{
					DropField(tableName, LinkSystemFields.Context.ToString());
					CreateContextField(tableName);
					continue;
				}

				// Doubling ] and ' keeps the name valid inside the bracketed identifier and the
				// quoted sp_rename argument. For example, a]b becomes a]]b.
				string escapedTableName = tableName.Replace("]", "]]").Replace("'", "''");
				Database.ExecuteNonQuery(string.Format("EXEC {0} '[dbo].[{1}].[{2}]','{3}','COLUMN'", "sp_rename", escapedTableName, LinkSystemFields.Context, "OldContext"));

				CreateContextField(tableName);

				var selectLinks = SelectQueryBuilder.Create(tableName, Database)
					.AddField("Link1")
					.AddField("Link2")
					.AddField("Link3")
					.AddField("Link4")
					.AddField("Link5")
					.AddField("Link6")
					.AddField("OldContext")
					.WithTerm("OldContext", "<>", "N''");

				// Updates are collected while reading and executed only after the reader is
				// disposed.
				List<UpdateQueryBuilder> updates = new List<UpdateQueryBuilder>();
				using (DbDataReader reader = selectLinks.ExecuteReader())
				{
					while (reader.Read())
					{
						// Each update targets its row by all six Link columns.
						var updateNewContext = UpdateQueryBuilder.Create(tableName, Database)
							.WithTerm("Link1", "=", reader.GetInt32(0))
							.WithTerm("Link2", "=", reader.GetInt32(1))
							.WithTerm("Link3", "=", reader.GetInt32(2))
							.WithTerm("Link4", "=", reader.GetInt32(3))
							.WithTerm("Link5", "=", reader.GetInt32(4))
							.WithTerm("Link6", "=", reader.GetInt32(5));
						string oldContextVal = reader.GetString(6);
						byte[] oldContextBytes;
						// A StreamWriter with no encoding argument writes UTF-8 without a BOM, so
						// "abc" becomes 3 bytes and non-ASCII characters take more. The stream
						// length is only an initial capacity. Disposing the writer flushes it, and
						// ToArray still works on the closed stream.
						using (MemoryStream stream = new MemoryStream(oldContextVal.Length))
						{
							using (StreamWriter writer = new StreamWriter(stream))
							{
								writer.Write(oldContextVal);
							}

							oldContextBytes = stream.ToArray();
						}

						updateNewContext.SetFieldValue(LinkSystemFields.Context, updateNewContext.Escape(oldContextBytes));
						updates.Add(updateNewContext);
					}
				}

				foreach (var update in updates)
				{
					update.ExecuteNonQuery(false);
				}

				DropField(tableName, "OldContext");
			}
		}

		/// <summary>
		/// Adds Context back as a nullable varbinary column, so existing rows hold null until they
		/// are updated.
		/// </summary>
		private void CreateContextField(string tableName)
		{
			var alterFieldQuery = new AlterFieldQueryBuilder(tableName, LinkSystemFields.Context.EnumToString(), ParameterTypeId.VarBinary, Database)
			{
				Add = true,
				Nullable = true
			};
			alterFieldQuery.ExecuteNonQuery(false);
		}

		/// <summary>
		/// On servers other than PostgreSQL, the stored procedure runs first on the escaped table
		/// and column names. The column itself is then dropped on every server.
		/// </summary>
		private void DropField(string tableName, string fieldName)
		{
			StoredProcedureBuilder dropColumnObjects = new StoredProcedureBuilder(DatabaseObjects.StoredProcedures.DropColumnObjects, Database);
			dropColumnObjects.SetParameters(dropColumnObjects.Escape(tableName), dropColumnObjects.Escape(fieldName));
			if (Database.DatabaseServer != DatabaseServerType.PostgreSql)
				dropColumnObjects.ExecuteNonQuery(false);

			DropFieldQueryBuilder deleteFieldQuery = new DropFieldQueryBuilder(tableName, fieldName, Database);
			deleteFieldQuery.ExecuteNonQuery(false);
		}

		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.ConvertContextFieldAction;
	}
}
