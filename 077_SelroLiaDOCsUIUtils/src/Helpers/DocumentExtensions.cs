/*
 * Helpers for WPF text content. They build Span content fluently, strip line breaks from the ends
 * of a span, flatten a FlowDocument to plain text and deep-copy inline trees. Text extraction and
 * copying both recurse through nested Span inlines. Each Add method appends to the span's Inlines
 * and returns the same span.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;


namespace SelroLia.DOCs.UI.Utils.Helpers
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// Returning the span lets calls chain, as in span.AddBoldText("Name:
        /// ").AddText(value).AddLineBreak().
        /// </summary>
        public static Span AddText(this Span span, string text)
        {
            if (span == null)
            {
                throw new ArgumentNullException("span");
            }

            span.Inlines.Add(new Run(text));
            return span;
        }

        public static Span AddBoldText(this Span span, string text)
        {
            if (span == null)
            {
                throw new ArgumentNullException("span");
            }

            span.Inlines.Add(new Bold(new Run(text)));
            return span;
        }

        public static Span AddLineBreak(this Span span)
        {
            if (span == null)
            {
                throw new ArgumentNullException("span");
            }

            span.Inlines.Add(new LineBreak());
            return span;
        }

        /// <summary>
        /// Only LineBreak inlines are removed, and only at the two ends. Whitespace inside runs is
        /// kept. For example, [LineBreak, LineBreak, Run "x", LineBreak] becomes [Run "x"].
        /// </summary>
        public static Span Trim(this Span span)
        {
            if (span == null)
            {
                throw new ArgumentNullException("span");
            }

            span.TrimStart();
            span.TrimEnd();
            return span;
        }

        private static void TrimStart(this Span span)
        {
            // Each call removes one break and recurses. An empty span has no FirstInline, so the
            // `is` test fails and the recursion ends.
            if (span.Inlines.FirstInline is LineBreak)
            {
                span.Inlines.Remove(span.Inlines.FirstInline);
                span.TrimStart();
            }
        }

        private static void TrimEnd(this Span span)
        {
            if (span.Inlines.LastInline is LineBreak)
            {
                span.Inlines.Remove(span.Inlines.LastInline);
                span.TrimEnd();
            }
        }

        /// <summary>
        /// Only the number of inlines is checked, so a span holding a single Run with empty text
        /// counts as not empty.
        /// </summary>
        public static bool IsEmpty(this Span span)
        {
            if (span == null || (span.Inlines.Count == 0))
            {
                return true;
            }

            return false;
        }

        public static string GetDocumentText(this FlowDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Only Paragraph blocks contribute; lists, tables and sections are skipped. Paragraph
            // texts are joined with Environment.NewLine.
            return string.Join(Environment.NewLine, document.Blocks.OfType<Paragraph>().Select(p => p.GetDocumentText()));
        }

        public static string GetDocumentText(this Paragraph paragraph)
        {
            if (paragraph == null)
            {
                throw new ArgumentNullException("paragraph");
            }

            // Inline texts are concatenated with no separator.
            return string.Join(string.Empty, paragraph.Inlines.Select(i => i.GetDocumentText()));
        }

        public static string GetDocumentText(this Inline inline)
        {
            if (inline == null)
            {
                throw new ArgumentNullException("inline");
            }

            // Bold, Italic and other Span subclasses take this branch and are flattened
            // recursively. A LineBreak or any non-Run leaf contributes an empty string.
            var span = inline as Span;            
            if (span != null)
            {
                return string.Join(string.Empty, (inline as Span).Inlines.Select(i => i.GetDocumentText()));
            }
            var run = inline as Run;
            if (run != null)
            {
                return (inline as Run).Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Bold and Italic are tested before Span because they derive from it. Only structure and
        /// text are copied, not formatting properties. Other Span subclasses such as Underline or
        /// Hyperlink become a plain Span. A null inline or any other inline type reaches the
        /// NotSupportedException.
        /// </summary>
        public static Inline Copy(this Inline inline)
        {
            if (inline is Bold)
            {
                var source = inline as Bold;
                Bold result = new Bold();
                foreach (var i in source.Inlines)
                {
                    result.Inlines.Add(i.Copy());
                }

                return result;
            }

            if (inline is Italic)
            {
                var source = inline as Italic;
                Italic result = new Italic();
                foreach (var i in source.Inlines)
                {
                    result.Inlines.Add(i.Copy());
                }

                return result;
            }

            if (inline is Run)
            {
                var source = inline as Run;
                return new Run(source.Text);
            }

            if (inline is LineBreak)
            {
                return new LineBreak();
            }

            if (inline is Span)
            {
                var source = inline as Span;
                Span result = new Span();
                foreach (var i in source.Inlines)
                {
                    result.Inlines.Add(i.Copy());
                }

                return result;
            }

            throw new NotSupportedException();
        }
    }
}
