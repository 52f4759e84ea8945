/*
 * Gives visitors of the text object tree a default traversal. The three container kinds hand each
 * child's Accept back to this visitor, so overrides in a derived class are reached at any depth,
 * and every other kind is ignored. A derived visitor overrides only the kinds it handles.
 */
using SelroLia.Model.Technology.TextEditor;

namespace SelroLia.Model.Technology.Common.Interfaces
{
    /// <summary>
    /// Базовый класс посетителя MarkdownObjects
    /// </summary>
    public abstract class MarkdownObjectsVisitorBase : IMarkdownObjectsVisitor
    {
        /// <inheritdoc/>
        public virtual void Visit(TextObject markdownObject)
        {
            // Children are visited in the order of TextObjects. An override that does not call the
            // base method stops the descent below that node.
            foreach (var to in markdownObject.TextObjects)
            {
                to.Accept(this);
            }
        }

        /// <inheritdoc/>
        public virtual void Visit(ParagraphTextObject markdownObject)
        {
            foreach (var to in markdownObject.TextObjects)
            {
                to.Accept(this);
            }
        }

        /// <inheritdoc/>
        public virtual void Visit(ColumnTextObject markdownObject)
        {
            // Columns are walked the same way. Table objects have empty handlers here, so nothing
            // inside them is visited unless a derived class does it.
            foreach (var to in markdownObject.TextObjects)
            {
                to.Accept(this);
            }
        }

        /// <inheritdoc/>
        public virtual void Visit(SpecialTableTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(WordTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(ToleranceTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(ImageTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(TableTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(CadSymbolObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(HyperLinkTextObject hyperLink)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(FormulaObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(ParameterTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(SymbolTextObject markdownObject)
        {
        }

        /// <inheritdoc/>
        public virtual void Visit(OptionalTextObject markdownObject)
        {
        }
    }
}
