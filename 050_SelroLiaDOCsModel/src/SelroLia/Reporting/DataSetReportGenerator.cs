using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SelroLia.Reporting
{
	/// <summary>
	/// A generator that works on a data set: it builds the schema of the master table (and the
	/// tables related to it), lets the context's reader fill it with the report's objects, then
	/// writes the report from the filled tables.
	/// </summary>
	public abstract class DataSetReportGenerator : IReportGenerator
	{
		/// <summary>
		/// The name of the master table of a report's data set.
		/// </summary>
		public const String MasterTableName = "__Master";

		public const String DataSetName = "ReportData";

		protected DataSetReportGenerator()
		{
		}

		/// <summary>
		/// The context of the report being generated.
		/// </summary>
		public IReportGenerationContext Context { get; private set; }

		public virtual String DefaultReportFileExtension
		{
			get { return null; }
		}

		/// <summary>
		/// Builds and fills the data set and writes the report from it; the second pass of a set of
		/// reports only updates the document written in the first.
		/// </summary>
		public virtual void Generate(IReportGenerationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			Context = context;

			if (context.UpdateOutputDocument)
			{
				UpdateOutputDocument(context);
				return;
			}

			using (var dataSet = new DataSet(DataSetName))
			{
				var masterTable = dataSet.Tables.Add(MasterTableName);

				GetSchema(masterTable, context);
				FillDataSet(context, dataSet, masterTable);
				Generate(masterTable, context);
			}
		}

		/// <summary>
		/// Adds to the master table (and to its data set) the columns, tables and relations the
		/// report reads.
		/// </summary>
		public virtual void GetSchema(DataTable masterTable, IReportGenerationContext context)
		{
		}

		/// <summary>
		/// Writes the report from the filled master table.
		/// </summary>
		public abstract void Generate(DataTable masterTable, IReportGenerationContext context);

		protected virtual void FillDataSet(IReportGenerationContext context, DataSet dataSet, DataTable masterTable)
		{
			var reader = context.ReportDataSetReader;
			if (reader == null)
			{
				throw new InvalidOperationException(nameof(IReportGenerationContext.ReportDataSetReader));
			}

			try
			{
				reader.FillDataSet(masterTable);
			}
			finally
			{
				// The reader keeps the formulas it compiled for the columns; they are freed here.
				(reader as IDisposable)?.Dispose();
			}
		}

		/// <summary>
		/// Updates the document written before (the page numbers of a set of reports); nothing by
		/// default.
		/// </summary>
		protected virtual void UpdateOutputDocument(IReportGenerationContext context)
		{
		}

		public virtual Boolean EditTemplateProperties(ref Byte[] data, IReportGenerationContext context, IWin32Window owner)
		{
			return false;
		}

		/// <summary>
		/// The first row flagged as selected (the row of the object the report was asked for), or
		/// null.
		/// </summary>
		public DataRow GetSelectedRow(DataTable table)
		{
			if (table == null || !table.Columns.Contains(SpecialFields.Selected))
			{
				return null;
			}

			return table.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r.GetBool(SpecialFields.Selected));
		}

		/// <summary>
		/// The key column of the table, added (auto-numbered from 1) when the table has none. It is
		/// no primary key (no index), so the rows keep the order they were added in: a Select()
		/// without a sort gives that order, which the BOM generator's merging reads.
		/// </summary>
		public static DataColumn GetPrimaryKeyColumn(DataTable table)
		{
			if (table == null)
			{
				throw new ArgumentNullException(nameof(table));
			}

			if (table.PrimaryKey.Length > 0)
			{
				return table.PrimaryKey[0];
			}

			var column = table.Columns[SpecialFields.PrimaryKey];
			if (column == null)
			{
				column = table.Columns.Add(SpecialFields.PrimaryKey, typeof(Int32));
				column.AutoIncrement = true;
				column.AutoIncrementSeed = 1;
				column.AutoIncrementStep = 1;
			}

			column.AllowDBNull = false;
			table.AcceptChanges();

			return column;
		}

		/// <summary>
		/// The column with the key of the parent row, added with the row level and the relation
		/// from the rows to their parents when the table has none.
		/// </summary>
		public static DataColumn GetParentColumn(DataTable table)
		{
			var keyColumn = GetPrimaryKeyColumn(table);

			var column = table.Columns[SpecialFields.ParentId];
			if (column == null)
			{
				column = table.Columns.Add(SpecialFields.ParentId, keyColumn.DataType);
				column.AllowDBNull = true;
			}

			if (!table.Columns.Contains(SpecialFields.Level))
			{
				var levelColumn = table.Columns.Add(SpecialFields.Level, typeof(Int32));
				levelColumn.AllowDBNull = false;
				levelColumn.DefaultValue = 0;
			}

			var relationName = SpecialFields.GetParentRelationName(table);
			if (!table.ChildRelations.Contains(relationName))
			{
				table.ChildRelations.Add(relationName, keyColumn, column, false);
			}

			table.AcceptChanges();

			return column;
		}

		/// <summary>
		/// The column with the guid of the hierarchy link a row's object was reached by (complex
		/// hierarchies; Guid.Empty for none), added when the table has none.
		/// </summary>
		public static DataColumn GetParentReferenceObjectColumn(DataTable table)
		{
			var column = table.Columns[SpecialFields.ParentComplexLinkId];
			if (column == null)
			{
				column = table.Columns.Add(SpecialFields.ParentComplexLinkId, typeof(Guid));
				column.AllowDBNull = false;
				column.DefaultValue = Guid.Empty;
				table.AcceptChanges();
			}

			return column;
		}

		/// <summary>
		/// The column rows are ordered by; when the table has none it is added if asked for,
		/// otherwise null is returned.
		/// </summary>
		public static DataColumn GetOrderColumn(DataTable table, Boolean create)
		{
			var column = table.Columns[SpecialFields.Order];
			if (column == null && create)
			{
				column = table.Columns.Add(SpecialFields.Order, typeof(Int32));
				column.AllowDBNull = false;
				column.DefaultValue = 0;
				table.AcceptChanges();
			}

			return column;
		}

		/// <summary>
		/// The relation from the table's rows to their parent rows (see <see cref="GetParentColumn"/>).
		/// </summary>
		public static DataRelation GetTreeParentRelation(DataTable table)
		{
			GetParentColumn(table);
			return table.ChildRelations[SpecialFields.GetParentRelationName(table)];
		}
	}
}
