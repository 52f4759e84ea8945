/*
 * Lets macros add rows to a generated table from row templates and insert page breaks. AddRow
 * first asks the underlying table object to add a row for the template. It then wraps that row in
 * the accessor type the subclass picks and records it. Initialize must run first, because it
 * creates the row list.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class TableAccessor : TemplatedAccessor<TableObject>
	{
		private List<RowAccessor> _rows;

		protected TableAccessor()
		{
		}

		protected abstract RowAccessor AddRow(RowTemplateAccessor template);

		internal override void Initialize(TableObject template)
		{
			base.Initialize(template);

			_rows = new List<RowAccessor>();
		}

		/// <summary>
		/// Rows are kept in the order they are added, and each row accessor keeps the template
		/// accessor it was built from.
		/// </summary>
		protected T AddRow<T>(RowTemplateAccessor template)
			where T : RowAccessor, new()
		{
			var rowObject = Template.AddRow(template.Template);

			var row = new T();
			row.Initialize(rowObject, template);

			_rows.Add(row);

			return row;
		}

		/// <summary>
		/// Rows and Строки filter the same list by type. On a Таблица only Строки yields items, and
		/// on a Table only Rows does.
		/// </summary>
		public IEnumerable<Row> Rows
			=> _rows.OfType<Row>();

		/// <summary>
		/// Routes through the protected abstract overload, so the subclass decides the row type. On
		/// a Таблица the as-cast gives null.
		/// </summary>
		public Row AddRow(RowTemplate rowTemplate)
			=> AddRow((RowTemplateAccessor)rowTemplate) as Row;

		/// <summary>
		/// Delegates straight to the table object, so the break sits in the model between rows
		/// added before and after it.
		/// </summary>
		public void AddPageBreak()
			=> Template.AddPageBreak();

		public IEnumerable<Строка> Строки
			=> _rows.OfType<Строка>();

		public Строка ДобавитьСтроку(ШаблонСтроки шаблонСтроки)
			=> AddRow((RowTemplateAccessor)шаблонСтроки) as Строка;

		public void ДобавитьРазрывСтраницы()
			=> AddPageBreak();
	}

	public class Таблица : TableAccessor
	{
		public Таблица()
		{
		}

		protected override RowAccessor AddRow(RowTemplateAccessor template)
			=> AddRow<Строка>(template);
	}

	public class Table : TableAccessor
	{
		public Table()
		{
		}

		protected override RowAccessor AddRow(RowTemplateAccessor template)
			=> AddRow<Row>(template);
	}
}
