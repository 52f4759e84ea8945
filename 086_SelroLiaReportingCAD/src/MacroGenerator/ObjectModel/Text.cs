/*
 * Wraps one template text for macros: its row templates, its table and its text content.
 * Initialize builds a row-template accessor for each of the text's templates. The table accessor
 * is built on the first use of Table and then reused. The English Text and Cyrillic Текст
 * subclasses choose the row-template and table types and publish typed members that cast the base
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class TextAccessor : TemplatedAccessor<TextObject>
	{
		private List<RowTemplateAccessor> _templates;
		private TableAccessor _table;

		internal TextAccessor()
		{
		}

		protected abstract IEnumerable<RowTemplateAccessor> CreateRows(IEnumerable<RowObjectTemplate> templates);

		protected abstract TableAccessor CreateTableAccessor(TableObject table);

		/// <summary>
		/// The Select is deferred; Initialize copies it into a list at once, so each template is
		/// wrapped exactly once.
		/// </summary>
		protected static IEnumerable<T> CreateRows<T>(IEnumerable<RowObjectTemplate> templates) where T : RowTemplateAccessor, new()
		{
			return templates.Select(r =>
			{
				var accessor = new T();
				accessor.Initialize(r);

				return accessor;
			});
		}

		protected static TableAccessor CreateTableAccessor<T>(TableObject table) where T : TableAccessor, new()
		{
			var accessor = new T();
			accessor.Initialize(table);

			return accessor;
		}

		internal override void Initialize(TextObject text)
		{
			base.Initialize(text);

			// Template must already be set by the base Initialize, because the row templates are
			// read from it.
			_templates = new List<RowTemplateAccessor>(CreateRows(Template.Templates));
		}

		/// <summary>
		/// Finds the first row template that contains a cell with the tag. If none does, it throws
		/// ArgumentException with the RowTemplateNotFound message.
		/// </summary>
		protected RowTemplateAccessor this[string tag]
			=> _templates.FirstOrDefault(t => t.ContainsCell(tag)) ?? throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.RowTemplateNotFound, tag));

		/// <summary>
		/// Created lazily and cached, so every row added through the table goes through one
		/// accessor and one row list.
		/// </summary>
		protected TableAccessor Table => _table ?? (_table = CreateTableAccessor(Template.Table));

		protected IEnumerable<RowTemplateAccessor> Templates
			=> _templates;

		/// <summary>
		/// Overwrites the text object's text directly.
		/// </summary>
		protected void SetTextInternal(string text)
			=> Template.Text = text;
	}

	public class Текст : TextAccessor
	{
		internal Текст()
		{
		}

		protected override IEnumerable<RowTemplateAccessor> CreateRows(IEnumerable<RowObjectTemplate> templates)
			=> CreateRows<ШаблонСтроки>(templates);

		protected override TableAccessor CreateTableAccessor(TableObject table)
			=> CreateTableAccessor<Таблица>(table);

		/// <summary>
		/// The as-cast does not fail here, because CreateRows builds only ШаблонСтроки.
		/// </summary>
		public new ШаблонСтроки this[string тег]
			=> base[тег] as ШаблонСтроки;

		public Таблица Таблица
			=> Table as Таблица;

		public IEnumerable<ШаблонСтроки> Шаблоны
			=> Templates.OfType<ШаблонСтроки>();

		/// <summary>
		/// Method form of the indexer, which throws the same way for an unknown tag.
		/// </summary>
		public ШаблонСтроки Шаблон(string тег)
			=> this[тег];

		public void ВставитьТекст(string текст)
			=> SetTextInternal(текст);
	}

	public class Text : TextAccessor
	{
		public Text()
		{
		}

		protected override IEnumerable<RowTemplateAccessor> CreateRows(IEnumerable<RowObjectTemplate> templates)
			=> CreateRows<RowTemplate>(templates);

		protected override TableAccessor CreateTableAccessor(TableObject table)
			=> CreateTableAccessor<Table>(table);

		public new RowTemplate this[string tag]
			=> base[tag] as RowTemplate;

		public new Table Table
			=> base.Table as Table;

		public new IEnumerable<RowTemplate> Templates
			=> base.Templates.OfType<RowTemplate>();

		/// <summary>
		/// Method form of the indexer, with the same ArgumentException for an unknown tag.
		/// </summary>
		public RowTemplate Template(string tag)
			=> this[tag];

		public void InsertText(string text) => SetTextInternal(text);
	}
}
