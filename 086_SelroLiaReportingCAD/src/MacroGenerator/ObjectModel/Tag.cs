/*
 * Exposes a cell template's tag, text and size limits to macros. The Cyrillic-named properties
 * forward to the English ones, so both names read and write the same template fields.
 */
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class CellTemplateAccessor : TemplatedAccessor<CellObjectTemplate>
	{
		public CellTemplateAccessor()
		{
		}

		public string Tag => Template.Tag;

		public string Text
		{
			get => Template.Text;
			set => Template.Text = value;
		}

		public int MaxSymbolCount
		{
			// An unset limit reads as int.MaxValue, which means no limit. A set stores the given
			// value into the template.
			get => (int)(Template.MaxSymbolCount ?? int.MaxValue);
			set => Template.MaxSymbolCount = value;
		}

		public int MaxRowCount
		{
			// Same rule for the row count: null reads as int.MaxValue.
			get => (int)(Template.MaxRowCount ?? int.MaxValue);
			set => Template.MaxRowCount = value;
		}

		public string Тег => Tag;

		public string Текст
		{
			get => Text;
			set => Text = value;
		}

		public int ДлинаСтроки
		{
			get => MaxSymbolCount;
			set => MaxSymbolCount = value;
		}

		public int КоличествоСтрок
		{
			get => MaxRowCount;
			set => MaxRowCount = value;
		}
	}

	public class ШаблонЯчейки : CellTemplateAccessor
	{
		public ШаблонЯчейки()
		{
		}
	}

	public class CellTemplate : CellTemplateAccessor
	{
		public CellTemplate()
		{
		}
	}
}
