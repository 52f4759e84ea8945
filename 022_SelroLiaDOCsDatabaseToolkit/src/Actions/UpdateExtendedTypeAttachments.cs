/*
 * Moves ExtendedType and ExtendedData from the old mail attached files and attached objects tables
 * into MailAttachments, then drops those two columns from each old table. Each table is handled on
 * its own, so a table whose columns are already gone is skipped.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateExtendedTypeAttachments : SetupAction
	{
		/// <summary>
		/// Holds one old row's id and extended values until the reader is closed.
		/// </summary>
		private class Item
		{
			public int Id;
			public string Type;
			public string Data;
		}

		protected override void Run(DatabaseSession session)
		{
			// Attachment type 0 marks file rows and 1 marks object rows in MailAttachments, so
			// each old id is matched with the right kind.
			Update(SystemTables.MailAttachedFiles, MailAttachedFiles.PK, 0);
			Update(SystemTables.MailAttachedObjects, MailAttachedObjects.PK, 1);
		}

		private void Update<TEnum>(SystemTables table, TEnum idField, int type) where TEnum : struct, Enum, IComparable, IFormattable, IConvertible
		{
			// Returns when the column is absent, so running the action again after the drop does
			// nothing.
			if (FieldExistsQuery.GetExistingFieldName(table.ToString(), "ExtendedType", Database) == null)
				return;

			var query = SelectQueryBuilder.Create(table, Database)
				.AddField(idField)
				.AddField(Field("ExtendedType"))
				.AddField(Field("ExtendedData"))
				.WithTerm(Field("ExtendedType"), "<>", Database.Escape(string.Empty));

			// Rows are buffered so the reader is closed before any update runs on the same
			// database.
			List<Item> list = new List<Item>();
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Add(new Item
					{
						Id = reader.GetInt32(0),
						Type = reader.GetString(1),
						Data = reader.GetString(2),
					});
				}
			}

			foreach (var item in list)
			{
				var updateQuery = UpdateQueryBuilder.Create(SystemTables.MailAttachments, Database);
				updateQuery.SetFieldValue(MailAttachments.ExtendedType, updateQuery.Escape(item.Type));
				updateQuery.SetFieldValue(MailAttachments.ExtendedData, updateQuery.Escape(item.Data));
				// The target row is found by both attachment type and id, because file and object
				// ids can repeat across the two kinds.
				updateQuery.Where.AddTerm(MailAttachments.AttachmentType, "=", type);
				updateQuery.Where.AddTerm(MailAttachments.AttachmentID, "=", item.Id);
				updateQuery.ExecuteNonQuery(false);
			}

			DeleteField(table, "ExtendedType");
			DeleteField(table, "ExtendedData");
		}

		private void DeleteField(SystemTables table, string fieldName)
		{
			var dropQuery = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, Database);
			dropQuery.SetParameters(dropQuery.Escape(table.ToString()), dropQuery.Escape(fieldName));

			// On PostgreSql this stored procedure is not run; the column drop below runs on every
			// server.
			if (Database.DatabaseServer != DatabaseServerType.PostgreSql)
				dropQuery.ExecuteNonQuery(false);

			new DeleteFieldQueryBuilder(Table(table), Field(fieldName), Database).ExecuteNonQuery(false);
		}

		public override bool Visible { get { return false; } }
	}
}
