using SelroLia.Reporting.CAD.MacroGenerator.Macros;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class CellAccessor : TemplatedAccessor<CellObject>
	{
		internal CellAccessor()
		{
		}

		internal void Initialize(CellObject cell, RowAccessor row)
		{
			base.Initialize(cell);
			Row = row;
		}

		/// <summary>
		/// The row the cell belongs to; null for a cell no row holds.
		/// </summary>
		internal RowAccessor Row { get; private set; }

		public string Tag => Template.Tag;

		/// <summary>
		/// Starts as the text of the cell's template.
		/// </summary>
		public string Text
		{
			get => Template.Text;
			set => Template.Text = value;
		}

		public string Тег => Tag;

		public string Текст
		{
			get => Text;
			set => Text = value;
		}
	}

	public class Ячейка : CellAccessor
	{
		public Ячейка()
		{
		}
	}

	public class Cell : CellAccessor
	{
		public Cell()
		{
		}
	}

	/// <summary>
	/// The cell a row gives for a tag none of its cells has: recorded as not found, it takes the
	/// text written to it and writes it nowhere.
	/// </summary>
	internal class DummyCell : CellAccessor
	{
		internal DummyCell(string tag)
		{
			ExceptionHandler.Instance.CellNotFound(tag);
			Initialize(new CellObject(new CellObjectTemplate(tag, 0, null)), null);
		}

		public static explicit operator Cell(DummyCell dummyCell)
			=> Convert<Cell>(dummyCell);

		public static explicit operator Ячейка(DummyCell dummyCell)
			=> Convert<Ячейка>(dummyCell);

		private static T Convert<T>(DummyCell dummyCell) where T : CellAccessor, new()
		{
			var cell = new T();
			cell.Initialize(dummyCell.Template, dummyCell.Row);

			return cell;
		}
	}
}
