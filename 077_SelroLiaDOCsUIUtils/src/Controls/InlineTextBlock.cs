/*
 * TextBlock whose inline content can be bound: InlinesText takes a sequence of inlines, and
 * InlinesContent takes a string, a single inline or a sequence. Either change clears the current
 * inlines and adds copies made by the Copy extension, so the source elements stay in their own
 * collections. Null entries are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelroLia.DOCs.UI.Utils.Controls;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class InlineTextBlock : TextBlock
    {
        public static readonly DependencyProperty InlinesTextProperty = DependencyProperty.Register
        (
            nameof(InlinesText),
            typeof(IEnumerable<Inline>),
            typeof(InlineTextBlock),
            new FrameworkPropertyMetadata((d, e) => ((InlineTextBlock)d).OnInlinesTextChanged(e.NewValue as IEnumerable<Inline>))
        );

        public static readonly DependencyProperty InlinesContentProperty = DependencyProperty.Register
        (
            nameof(InlinesContent),
            typeof(object),
            typeof(InlineTextBlock),
            new FrameworkPropertyMetadata((d, e) => ((InlineTextBlock)d).OnInlinesContentChanged(e.NewValue))
        );

        /// <summary>
        /// The getter returns the live Inlines collection rather than the stored property value, so
        /// a read gives what is shown, including content set through the other property.
        /// </summary>
        public IEnumerable<Inline> InlinesText
        {
            get => Inlines;
            set => SetValue(InlinesTextProperty, value);
        }

        public object InlinesContent
        {
            get => Inlines;
            set => SetValue(InlinesContentProperty, value);
        }

        private void OnInlinesTextChanged(IEnumerable<Inline> inlines)
        {
            Inlines.Clear();

            if (inlines == null)
                return;

            Inlines.AddRange(inlines.Where(l => l != null).Select(l => l.Copy()));
        }

        private void OnInlinesContentChanged(object value)
        {
            Inlines.Clear();

            if (value == null)
                return;

            if (value is string stringValue)
            {
                Inlines.Add(new Run(stringValue));
                return;
            }

            if (value is Inline inlineValue)
            {
                Inlines.Add(inlineValue.Copy());
                return;
            }

            // Values of any other type leave the block empty after the clear.
            if (value is IEnumerable<Inline> enumerableValue)
                Inlines.AddRange(enumerableValue.Where(l => l != null).Select(l => l.Copy()));
        }
    }
}
