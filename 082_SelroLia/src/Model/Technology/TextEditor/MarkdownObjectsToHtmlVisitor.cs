/*
 * Walks a tree of text objects and appends HTML for each to one string builder, which Html
 * returns. Visit(TextObject) writes the page shell and styles, then hands each child back through
 * Accept so the matching overload runs; container overloads recurse the same way. The
 * _paragraphIsOpen flag is shared by all calls to keep <p> tags balanced: paragraphs and tables
 * close and reopen it, and the root closes it last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    /// <summary>
    /// Посетитель, составляющий HTML из объектов текста
    /// </summary>
    class MarkdownObjectsToHtmlVisitor : IMarkdownObjectsVisitor
    {
        /// <summary>
        /// Коэффициент перевода размера шрифта в размер изображения
        /// </summary>
        private const double _standartConversionFactor = 1.333;

        private readonly string _fontFamily;
        private readonly int _fontSize;
        private readonly CancellationToken _token;
        protected readonly StringBuilder _html;
        /// <summary>
        /// True while a &lt;p&gt; written by this visitor is unclosed; every overload that opens or
        /// closes a paragraph updates it.
        /// </summary>
        private bool _paragraphIsOpen;
        /// <summary>
        /// Высота изображений в тексте
        /// </summary>
        private readonly int _imageSize;

        /// <summary>
        /// Создает посетителя, составляющего HTML из объектов текста
        /// </summary>
        /// <param name="fontFamily">Вид шрифта</param>
        /// <param name="fontSize">Размер шрифта</param>
        /// <param name="token"></param>
        public MarkdownObjectsToHtmlVisitor(string fontFamily, int fontSize, CancellationToken token)
        {
            _fontFamily = fontFamily;
            _fontSize = fontSize;
            _token = token;
            _html = new StringBuilder();
            // Images follow the text size: a font size of 12 gives (int)(12 * 1.333) = (int)15.996
            // = 15, as the cast truncates.
            _imageSize = (int)(_fontSize * _standartConversionFactor);
        }

        /// <summary>
        /// html-код объекта текста
        /// </summary>
        public string Html
        {
            get
            {
                return _html.ToString();
            }
        }

        public void Visit(TextObject markdownObject)
        {
            _html.Append(@"<!DOCTYPE html>");
            _html.Append(@"<html>");
            _html.Append(@"<head><style>table, th, td {border: 1px solid black;border-collapse: collapse;}");
            // Doubled braces escape the CSS braces for String.Format, so only {0} and {1} are
            // replaced.
            _html.Append(String.Format(@"p{{ margin:0; font-family: ""{0}""; font-size: {1}pt;}}", _fontFamily, _fontSize));
            _html.Append(@".fake-table-row {display: -webkit-inline-box;display: -ms-inline-flexbox;display: inline-flex;border: 1px solid #ccc;margin: 0 5px;background-color: #f9f9f9;}");
            _html.Append(@".fake-cell {padding: 2px 8px;border-right: 1px solid #ddd;display: block;}");
            _html.Append(@".fake-cell:last-child {border-right: none;}");
            _html.Append(@"</style></head>");
            _html.Append(@"<body>");

            // The flag starts false on a new visitor, so this opens the first paragraph; children
            // that are not paragraphs land inside it.
            if (!_paragraphIsOpen)
            {
                _paragraphIsOpen = true;
                _html.Append("<p>");
            }
            foreach (TextObjectBase o in markdownObject.TextObjects)
            {
                // Cancellation throws OperationCanceledException between children, leaving _html
                // holding whatever was already appended.
                _token.ThrowIfCancellationRequested();
                o.Accept(this);
            }
            // Closes whatever paragraph the last child left open, including the one a table
            // reopens after itself.
            if (_paragraphIsOpen)
            {
                _paragraphIsOpen = false;
                _html.Append("</p>");
            }
            _html.Append("</body>");
            _html.Append("</html>");
        }

        public void Visit(ParagraphTextObject markdownObject)
        {
            // A continuing paragraph writes no tags, so its children join the open <p>; otherwise
            // the open one is closed first so paragraphs never nest.
            if (!markdownObject.ContinuePreviousParagraph)
            {
                if (_paragraphIsOpen)
                {
                    _html.Append("</p>");
                }
                _html.Append("<p>");

                _paragraphIsOpen = true;
            }

            foreach (TextObjectBase o in markdownObject.TextObjects)
            {
                _token.ThrowIfCancellationRequested();
                o.Accept(this);
            }
        }

        public virtual void Visit(SpecialTableTextObject markdownObject)
        {
            // Writes a bar before the children; with each ColumnTextObject writing a bar after its
            // content, columns A and B come out as |A|B|.
            _html.Append("|");
            foreach (TextObjectBase textObject in markdownObject.TextObjects)
            {
                textObject.Accept(this);
            }
        }

        public void Visit(WordTextObject markdownObject)
        { 
            string value = markdownObject.Value;
            value = value.Replace("<", "&lt;");
            value = value.Replace(">", "&gt;");
            _html.Append(value);
        }

        public void Visit(ToleranceTextObject markdownObject)
        {
            _html.Append(string.Format("<img src=\"data:image/png;base64,{0}\" height=\"{1}\"/>", markdownObject.Value, _imageSize));
        }

        public void Visit(ImageTextObject markdownObject)
        {
            // Only the extension is HTML-encoded; it becomes the MIME subtype, so an extension of
            // jpeg gives data:image/jpeg.
            _html.Append(String.Format("<img src=\"data:image/{0};base64,{1}\" height=\"{2}\"/>", WebUtility.HtmlEncode(markdownObject.Extension), markdownObject.Value, _imageSize));
        }

        public void Visit(TableTextObject markdownObject)
        {
            // The open paragraph is closed before the table's ready-made HTML in Value is
            // appended, and a new one is opened after it for the text that follows.
            if (_paragraphIsOpen)
            {
                _html.Append("</p>");
                _paragraphIsOpen = false;
            }

            _html.Append(markdownObject.Value);

            _html.Append("<p>");
            _paragraphIsOpen = true;
        }

        public void Visit(CadSymbolObject markdownObject)
        {

        }

        public void Visit(HyperLinkTextObject hyperLink)
        {
            _html.Append(hyperLink.FullText);
        }

        public void Visit(FormulaObject markdownObject)
        {
            _html.Append(String.Format("<img src=\"data:image/png;base64,{0}\" height=\"{1}\"/>", markdownObject.Value, _imageSize));
        }

        public void Visit(ParameterTextObject markdownObject)
        {
            _html.Append("<span title = \"Parameter " + WebUtility.HtmlEncode(markdownObject.Name) + "\">");

            foreach (TextObjectBase o in markdownObject.TextObjects)
            {
                o.Accept(this);
            }

            _html.Append("</span>");
        }

        public virtual void Visit(SymbolTextObject markdownObject)
        {
            _html.Append(String.Format("<img src=\"data:image/png;base64,{0}\" height=\"{1}\"/>", markdownObject.Value, _imageSize));
        }

        public void Visit(OptionalTextObject markdownObject)
        {
            // Breadth-first walk over this object and every descendant, so parameters nested at
            // any depth are gathered, not just direct children.
            Queue<TextObjectBase> options = new Queue<TextObjectBase>();
            options.Enqueue(markdownObject);

            StringBuilder openOptionName = new StringBuilder();
            string openOptionStyle = "display: inline;";

            while (options.Count > 0)
            {
                TextObjectBase current = options.Dequeue();
                ParameterTextObject parameterObject = current as ParameterTextObject;

                if (parameterObject != null)
                {
                    openOptionName.Append("OptionalText " + parameterObject.Name + ", ");
                    // One parameter with an empty Value hides the whole block; the style never
                    // returns to inline.
                    if (parameterObject.Value.Equals(string.Empty))
                    {
                        openOptionStyle = "display: none;";
                    }
                }

                foreach (TextObjectBase obj in current.TextObjects)
                {
                    options.Enqueue(obj);
                }
            }

            // The children are still rendered inside the span, so a hidden block keeps its HTML
            // and is only not displayed.
            _html.Append("<span style=\"" + openOptionStyle + "\" title = \"" + WebUtility.HtmlEncode(openOptionName.ToString().TrimEnd(',')) + "\">");

            foreach (TextObjectBase o in markdownObject.TextObjects)
            {
                o.Accept(this);
            }

            _html.Append("</span>");
        }

        public void Visit(ColumnTextObject markdownObject)
        {
            foreach (TextObjectBase textObj in markdownObject.TextObjects)
            {
                textObj.Accept(this);
            }

            _html.Append("|");
        }
    }
}
