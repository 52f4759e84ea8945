/*
 * A visitor over the text-editor object types, with one Visit overload per concrete type, so the
 * compiler picks the handler from the argument's static type.
 */
using SelroLia.Model.Technology.TextEditor;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IMarkdownObjectsVisitor
	{
		/// <summary>
		/// Adding a new text object type means adding an overload here, and every implementing
		/// visitor must then implement it or stop compiling.
		/// </summary>
		void Visit(TextObject markdownObject);
		void Visit(ParagraphTextObject markdownObject);
		void Visit(SpecialTableTextObject markdownObject);
		void Visit(WordTextObject markdownObject);
		void Visit(ToleranceTextObject markdownObject);
		void Visit(ImageTextObject markdownObject);
		void Visit(TableTextObject markdownObject);
		void Visit(CadSymbolObject markdownObject);
		void Visit(HyperLinkTextObject hyperLink);
		void Visit(FormulaObject markdownObject);
		void Visit(ParameterTextObject markdownObject);
		void Visit(SymbolTextObject markdownObject);
		void Visit(OptionalTextObject markdownObject);
		void Visit(ColumnTextObject markdownObject);
	}
}
