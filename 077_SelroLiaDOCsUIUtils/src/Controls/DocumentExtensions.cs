/*
 * Extension helpers for WPF flow content: chainable builders that append runs, bold runs and line
 * breaks to a Span, a trim that strips line breaks at both ends, plain-text extraction from
 * documents, paragraphs and nested spans, and a structural copy of inline trees. The text and copy
 * methods recurse through Span children down to the leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public static class DocumentExtensions
    {
        public static Span AddText(this Span span, string text)
        {
            if (span == null)
                throw new ArgumentNullException(nameof(span));

            span.Inlines.Add(new Run(text));

            return span;
        }

        public static Span AddBoldText(this Span span, string text)
        {
            if (span == null)
                throw new ArgumentNullException(nameof(span));

            span.Inlines.Add(new Bold(new Run(text)));

            return span;
        }

        public static Span AddLineBreak(this Span span)
        {
            if (span == null)
                throw new ArgumentNullException(nameof(span));

            span.Inlines.Add(new LineBreak());

            return span;
        }

        /// <summary>
        /// Removes only LineBreak elements that are direct children at either end; whitespace
        /// inside runs and breaks nested in inner spans stay. For example, [LineBreak, LineBreak,
        /// Run "a", LineBreak] becomes [Run "a"].
        /// </summary>
        public static Span Trim(this Span span)
        {
            if (span == null)
                throw new ArgumentNullException(nameof(span));

            TrimStart(span);
            TrimEnd(span);

            return span;
        }

        /// <summary>
        /// Recurses once per leading break. On an empty span FirstInline is null, so the type test
        /// fails and the recursion stops.
        /// </summary>
        private static void TrimStart(this Span span)
        {
            if (span.Inlines.FirstInline is LineBreak)
            {
                span.Inlines.Remove(span.Inlines.FirstInline);
                TrimStart(span);
            }
        }

        private static void TrimEnd(this Span span)
        {
            if (span.Inlines.LastInline is LineBreak)
            {
                span.Inlines.Remove(span.Inlines.LastInline);
                TrimEnd(span);
            }
        }

        public static bool IsEmpty(this Span span) => span == null || !span.Inlines.Any();

        /// <summary>
        /// Only Paragraph blocks contribute; other block kinds are skipped, and the paragraphs are
        /// joined with Environment.NewLine.
        /// </summary>
        public static string GetText(this FlowDocument document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            return string.Join(Environment.NewLine, document.Blocks.OfType<Paragraph>().Select(p => GetText(p)));
        }

        public static string GetText(this Paragraph paragraph)
        {
            if (paragraph == null)
                throw new ArgumentNullException(nameof(paragraph));

            return string.Join(string.Empty, paragraph.Inlines.Select(i => GetText(i)));
        }

        /// <summary>
        /// Bold, Italic and other Span subclasses are flattened through the Span branch. LineBreak
        /// and any other non-run inline yield an empty string, so a break inside a paragraph adds
        /// no newline.
        /// </summary>
        public static string GetText(this Inline inline)
        {
            if (inline == null)
                throw new ArgumentNullException(nameof(inline));

            if (inline is Span span)
                return string.Join(string.Empty, span.Inlines.Select(i => GetText(i)));

            if (inline is Run run)
                return run.Text;

            return string.Empty;
        }

        /// <summary>
        /// Bold and Italic are tested before Span because both derive from it; otherwise they would
        /// be copied as plain spans. Only run text is carried over, so properties set on the source
        /// elements are lost. Any other inline type, null included, throws NotSupportedException.
        /// </summary>
        public static Inline Copy(this Inline inline)
        {
            if (inline is Bold bold)
            {
                var copy = new Bold();

                foreach (var contentInline in bold.Inlines)
                    copy.Inlines.Add(Copy(contentInline));

                return copy;
            }

            if (inline is Italic italic)
            {
                var copy = new Italic();

                foreach (var contentInline in italic.Inlines)
                    copy.Inlines.Add(Copy(contentInline));

                return copy;
            }

            if (inline is Run run)
                return new Run(run.Text);

            if (inline is LineBreak lineBreak)
                return new LineBreak();

            if (inline is Span span)
            {
                var copy = new Span();

                foreach (var contentInline in span.Inlines)
                    copy.Inlines.Add(Copy(contentInline));

                return copy;
            }

            throw new NotSupportedException();
        }
    }
}
