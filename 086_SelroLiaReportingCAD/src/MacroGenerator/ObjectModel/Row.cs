/*
 * Wraps a generated table row and its cells for macros. The English Row and Cyrillic Строка
 * variants only choose the cell type. Initialize stores the row object and its template accessor,
 * then builds one cell accessor per cell object, each linked back to this row. The base tag lookup
 * never returns null, because an unknown tag yields a DummyCell.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class RowAccessor : TemplatedAccessor<RowObject>
	{
		private List<CellAccessor> _cells;
		private RowTemplateAccessor _templateAccessor;

		internal RowAccessor()
		{
		}

		protected abstract IEnumerable<CellAccessor> CreateCells(IEnumerable<CellObject> cells);

		/// <summary>
		/// The Select is deferred, so no cell accessor exists until the sequence is enumerated.
		/// Initialize enumerates it at once by copying it into a list.
		/// </summary>
		protected IEnumerable<T> CreateCells<T>(IEnumerable<CellObject> cells)
			where T : CellAccessor, new()
		{
			return cells.Select(c =>
			{
				var cellAccessor = new T();
				cellAccessor.Initialize(c, this);

				return cellAccessor;
			});
		}
		internal void Initialize(RowObject rowObject, RowTemplateAccessor templateAccessor)
		{
			base.Initialize(rowObject);

			_templateAccessor = templateAccessor;
			// Template and cells are set only here, so a row must be initialized before its cells
			// or template are read.
			_cells = new List<CellAccessor>(CreateCells(rowObject.Cells));
		}

		internal RowTemplateAccessor TemplateAccessor
			=> _templateAccessor;

		protected IEnumerable<CellAccessor> Cells
			=> _cells;

		/// <summary>
		/// The first cell with the tag wins. A missing tag gives a new DummyCell for that tag
		/// instead of null.
		/// </summary>
		protected CellAccessor this[string tag]
			=> Cells.FirstOrDefault(c => c.Tag == tag) ?? new DummyCell(tag);
	}

	public class Строка : RowAccessor
	{
		public Строка()
		{
		}

		protected override IEnumerable<CellAccessor> CreateCells(IEnumerable<CellObject> cells)
			=> CreateCells<Ячейка>(cells);

		public IEnumerable<Ячейка> Ячейки
			=> Cells.OfType<Ячейка>();

		public new Ячейка this[string тег]
		{
			get
			{
				var cell = base[тег];
				// A DummyCell is handled apart from the as-cast below and goes through the
				// explicit conversion to Ячейка.
				if (cell is DummyCell dummyCell)
					return (Ячейка)dummyCell;

				return cell as Ячейка;
			}
		}
	}

	public class Row : RowAccessor
	{
		public Row()
		{
		}

		protected override IEnumerable<CellAccessor> CreateCells(IEnumerable<CellObject> cells)
			=> CreateCells<Cell>(cells);

		public new Cell this[string tag]
		{
			get
			{
				var cell = base[tag];
				if (cell is DummyCell dummyCell)
					return (Cell)dummyCell;

				return cell as Cell;
			}
		}

		/// <summary>
		/// Hides the protected base Cells with a public sequence filtered to Cell.
		/// </summary>
		public new IEnumerable<Cell> Cells
			=> base.Cells.OfType<Cell>();
	}
}
