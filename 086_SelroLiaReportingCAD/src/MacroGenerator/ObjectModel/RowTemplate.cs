/*
 * Wraps a row template and its cell templates so macros can read and edit cell settings by tag.
 * Initialize builds one cell-template accessor per cell template, and the subclass picks the type.
 * A text uses ContainsCell to find which row template owns a tag. A lookup of a missing tag does
 * not throw: it records a MacroException with the shared ExceptionHandler and returns null.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting.CAD.MacroGenerator.Macros;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;
using MacroException = SelroLia.DOCs.Model.Macros.MacroException;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class RowTemplateAccessor : TemplatedAccessor<RowObjectTemplate>
	{
		private List<CellTemplateAccessor> _cells;

		internal RowTemplateAccessor()
		{
		}

		protected abstract IEnumerable<CellTemplateAccessor> CreateCells(IEnumerable<CellObjectTemplate> cellTemplates);

		internal override void Initialize(RowObjectTemplate rowTemplate)
		{
			base.Initialize(rowTemplate);
			_cells = new List<CellTemplateAccessor>(CreateCells(rowTemplate.Cells));
		}

		/// <summary>
		/// Each accessor is initialized with its template when it is created. Initialize copies the
		/// lazy sequence into a list, so this happens once per template.
		/// </summary>
		protected IEnumerable<T> CreateCells<T>(IEnumerable<CellObjectTemplate> cellTemplates)
			where T : CellTemplateAccessor, new()
		{
			return cellTemplates.Select(c =>
			{
				var cellTemplate = new T();
				cellTemplate.Initialize(c);

				return cellTemplate;
			});
		}

		/// <summary>
		/// Used by TextAccessor to choose the first row template that holds a cell with this tag.
		/// </summary>
		internal bool ContainsCell(string tag)
			=> _cells.Any(c => c.Tag == tag);

		protected CellTemplateAccessor this[string tag]
		{
			get
			{
				var template = _cells.FirstOrDefault(c => c.Tag == tag);
				// A missing tag is reported but not thrown, so macro execution goes on and the
				// caller receives null.
				if (template == null)
					ExceptionHandler.Instance.AddException(new MacroException(string.Format(Messages.CellTemplateNotFound, tag)));

				return template;
			}
		}


		/// <summary>
		/// Both properties filter the same list by type. Only the one matching the subclass's cell
		/// type yields items, and the other is empty.
		/// </summary>
		public IEnumerable<CellTemplate> Cells
			=> _cells.OfType<CellTemplate>();

		public IEnumerable<ШаблонЯчейки> Ячейки
			=> _cells.OfType<ШаблонЯчейки>();
	}

	public class ШаблонСтроки : RowTemplateAccessor
	{
		public ШаблонСтроки()
		{
		}

		public new ШаблонЯчейки this[string тег]
			=> (ШаблонЯчейки)base[тег];

		protected override IEnumerable<CellTemplateAccessor> CreateCells(IEnumerable<CellObjectTemplate> cellTemplates)
			=> CreateCells<ШаблонЯчейки>(cellTemplates);
	}

	public class RowTemplate : RowTemplateAccessor
	{
		public RowTemplate()
		{
		}

		public new CellTemplate this[string tag]
			=> (CellTemplate)base[tag];

		protected override IEnumerable<CellTemplateAccessor> CreateCells(IEnumerable<CellObjectTemplate> cellTemplates)
			=> CreateCells<CellTemplate>(cellTemplates);
	}
}
