/*
 * Creates a system table from a ".tbl" definition in the setup repository and seeds it from a
 * matching ".txt" resource. Both files are found under "Setup.Tables.{name}" for the current
 * database server. Rows are inserted one at a time, and subscribers to FillRow can inspect each
 * row through FillTableRowEventArgs and cancel its insert. DropSystemTablePrimaryKeyAction builds
 * the same resource path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class CreateSystemTableAction : SetupAction
	{
		private string _table;

		#region Constructors

		public CreateSystemTableAction(SystemTable table) : this(table.EnumToString())
		{
		}

		public CreateSystemTableAction(string table)
		{
			_table = table;
		}

		#endregion

		#region Methods

		protected override void Run(DatabaseSession session)
		{
			ToolkitLogger.NLog.Trace(string.Format("{0}: '{1}.tbl'", nameof(CreateSystemTableAction), Resource));
			TableInfo table = TableInfo.Deserialize(Repository.GetFile(Database.DatabaseServer, Resource + ".tbl"));

			// When CheckTableExistance is false the table is always created. When it is true,
			// creation happens only if no table with the definition's name exists. The data fill
			// below runs in either case.
			if (!CheckTableExistance || !TableExistsQuery.TableExists(table.Name, Database, RDBMSItemType.IsTable))
			{
				ToolkitLogger.NLog.Trace("...CreateTable()");
				table.CreateTable(Database);
			}
				
			string data = Repository.GetFile(Database.DatabaseServer, Resource + ".txt");
			// A null or empty ".txt" resource means the table gets no rows.
			if (!string.IsNullOrEmpty(data))
			{
				ToolkitLogger.NLog.Trace("...FillData()");
				try
				{
					FillData(session, data, table);
				}
				catch (Exception exception)
				{
					// Any failure while filling, such as a malformed row or a failed insert, is
					// rethrown with the resource name. The original exception is kept as the inner
					// exception.
					throw new Exception(string.Format(Properties.Resources.InvalidResource, Resource), exception);
				}
			}
		}

		public event EventHandler<FillTableRowEventArgs> FillRow;

		/// <summary>
		/// The data must be rows split on exactly "\r\n", with a tab-separated header of column
		/// names and at least one more row. For example, "Id\tName\r\n1\tA" yields two rows and one
		/// insert with Id=1, Name=A.
		/// </summary>
		private void FillData(DatabaseSession session, string data, TableInfo table)
		{
			string[] rows = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			if (rows.Length < 2)
			{
				throw new ArgumentException(data);
			}

			char[] delimeter = { '\t' };
			string[] columns = rows[0].Split(delimeter);
			if (columns.Length < 1)
			{
				throw new ArgumentException(data);
			}
			// Each header column is matched by name to a field of the table definition, in header
			// order. Values are escaped with that field's type, nullability and length.
			FieldInfo[] fields = columns.Select(column => table.Fields.Find(f => f.Name == column)).ToArray();
			if (ToolkitLogger.NLog.IsTraceEnabled)
			{
				string columnNames = string.Join(",", table.Fields.ConvertAll(f => f.Name).ToArray());
				ToolkitLogger.NLog.Trace(string.Format("Fields: {0}", columnNames));
				ToolkitLogger.NLog.Trace(string.Format("Rows: {0}", rows.Length));
			}

			// The handler list is copied once before the loop, so subscriptions made during the
			// fill take no effect until the next fill.
			EventHandler<FillTableRowEventArgs> event_FillRow = FillRow;
			for (int rowNumber = 1; rowNumber < rows.Length; rowNumber++)
			{
				string[] values = rows[rowNumber].Split(delimeter);
				// Every data row must have exactly as many tab-separated values as the header. An
				// empty row splits to a single empty value.
				if (columns.Length != values.Length)
				{
					throw new ArgumentException(data);
				}

				if (event_FillRow != null)
				{
					var args = new FillTableRowEventArgs(columns, values);
					event_FillRow(this, args);

					// A cancelled row is skipped without an insert, and the fill continues with
					// the next row.
					if (args.Cancel)
						continue;
				}

				// Inserts go to the table name given to the constructor, not the name read from
				// the definition.
				InsertQueryBuilder query = InsertQueryBuilder.Create(_table, Database);
				for (int columnNumber = 0; columnNumber < columns.Length; columnNumber++)
				{
					query.SetFieldValue(fields[columnNumber].Name, query.Escape(values[columnNumber],
							fields[columnNumber].Type,
							fields[columnNumber].Nullable,
							fields[columnNumber].Length,
							fields[columnNumber].Type,
							false));
				}
				query.ExecuteNonQuery(false);
			}
		}

		#endregion

		#region Properties

		public bool CheckTableExistance { get; set; }

		public string Resource
		{
			get { return string.Format("Setup.Tables.{0}", _table); }
		}

		public override bool Visible
		{
			get { return false; }
		}

		#endregion
	}

	/// <summary>
	/// Gives FillRow handlers read access to one data row by column name, with Cancel to skip its
	/// insert.
	/// </summary>
	public class FillTableRowEventArgs : System.ComponentModel.CancelEventArgs
	{
		private Dictionary<string, string> _values;
		internal FillTableRowEventArgs(string[] columns, string[] values)
		{
			// If the header repeats a column name, the last value for that name wins.
			_values = new Dictionary<string, string>(columns.Length);

			for (int i = 0; i < columns.Length; i++)
				_values[columns[i]] = values[i];
		}

		public string this[string column]
		{
			get
			{
				string result;
				// An unknown column returns null instead of throwing.
				if (!_values.TryGetValue(column, out result))
					return null;

				return result;
			}
		}
	}

}
