/*
 * Gives macros access to a template's text objects by name and wraps each one in an English or
 * Cyrillic TextAccessor the first time it is requested. Initialize must run before the indexer,
 * because it creates the accessor cache. The subclass chooses the accessor type through
 * CreateTextAccessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class ReportTemplateAccessor : MarshalByRefObject
	{
		private readonly List<TextObject> _texts;
		/// <summary>
		/// Cache of accessors keyed by text name, so repeated lookups return the same accessor. It
		/// stays null until Initialize runs.
		/// </summary>
		private SortedList<string, TextAccessor> _textAccessors;

		internal ReportTemplateAccessor()
		{
			_texts = new List<TextObject>();
		}

		internal void Initialize(IEnumerable<TextObject> texts)
		{
			_texts.AddRange(texts);
			_textAccessors = new SortedList<string, TextAccessor>();
		}

		internal TextAccessor this[string name]
		{
			get
			{
				if (!_textAccessors.TryGetValue(name, out var textAccessor))
				{
					// Takes the first text whose name matches. An unknown name throws
					// ArgumentException with the ParagraphTextNotFound message, and nothing is
					// cached for it.
					var text = _texts.FirstOrDefault(t => t.Name == name);
					if (text == null)
						throw new ArgumentException(string.Format(Messages.ParagraphTextNotFound, name));

					textAccessor = CreateTextAccessor(text);

					_textAccessors.Add(name, textAccessor);
				}

				return textAccessor;
			}
		}

		protected abstract TextAccessor CreateTextAccessor(TextObject textObject);

		public override object InitializeLifetimeService()
			=> null;
	}

	public class ReportTemplateAccessorRU : ReportTemplateAccessor
	{
		public ReportTemplateAccessorRU()
		{
		}

		/// <summary>
		/// Hides the base indexer so that it returns the Cyrillic Текст type. The cast holds
		/// because CreateTextAccessor here builds only Текст.
		/// </summary>
		public new Текст this[string name]
			=> base[name] as Текст;

		protected override TextAccessor CreateTextAccessor(TextObject textObject)
		{
			var textAccessor = new Текст();
			textAccessor.Initialize(textObject);

			return textAccessor;
		}
	}

	public class ReportTemplateAccessorEN : ReportTemplateAccessor
	{
		public ReportTemplateAccessorEN()
		{
		}

		public new Text this[string name]
			=> base[name] as Text;

		protected override TextAccessor CreateTextAccessor(TextObject textObject)
		{
			var textAccessor = new Text();
			textAccessor.Initialize(textObject);

			return textAccessor;
		}
	}
}
