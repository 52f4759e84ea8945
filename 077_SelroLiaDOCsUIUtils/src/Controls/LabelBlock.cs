/*
 * Vertically centered TextBlock that builds its Text from a string Content, an optional format
 * string and a colon flag. Each of the three property callbacks passes its new value, together
 * with the other two current values, to SetText. Whichever property changes last, the text
 * reflects all three.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class LabelBlock : TextBlock
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register
        (
            nameof(Content),
            typeof(string),
            typeof(LabelBlock),
            new FrameworkPropertyMetadata((d, e) => ((LabelBlock)d).OnContentChanged(e.NewValue as string))
        );
 
        public static readonly DependencyProperty ContentStringFormatProperty = DependencyProperty.Register
        (
            nameof(ContentStringFormat),
            typeof(string),
            typeof(LabelBlock),
            new FrameworkPropertyMetadata((d, e) => ((LabelBlock)d).OnContentStringFormatChanged(e.NewValue as string))
        );

        public static readonly DependencyProperty IsColonFormatProperty = DependencyProperty.Register
        (
            nameof(IsColonFormat),
            typeof(bool),
            typeof(LabelBlock),
            new FrameworkPropertyMetadata((d, e) => ((LabelBlock)d).OnIsColonFormatChanged((bool)e.NewValue))
        );
 
        public LabelBlock() {
            VerticalAlignment = VerticalAlignment.Center;
        }
 
        public string Content
        {
            get => (string)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
 
        public string ContentStringFormat
        {
            get => (string)GetValue(ContentStringFormatProperty);
            set => SetValue(ContentStringFormatProperty, value);
        }

        public bool IsColonFormat
        {
            get => (bool)GetValue(IsColonFormatProperty);
            set => SetValue(IsColonFormatProperty, value);
        }

        private void OnContentChanged(string content)
        {
            SetText(content, ContentStringFormat, IsColonFormat);
        }

        private void OnContentStringFormatChanged(string contentStringFormat)
        {
            SetText(Content, contentStringFormat, IsColonFormat);
        }

        private void OnIsColonFormatChanged(bool isColonFormat)
        {
            SetText(Content, ContentStringFormat, isColonFormat);
        }

        /// <summary>
        /// Null content gives null text. A format string wins over the colon flag: Content "Name"
        /// with format "{0} *" gives "Name *" even when IsColonFormat is true. With no format and
        /// the flag set, the result is "Name:". An invalid format makes string.Format throw
        /// FormatException.
        /// </summary>
        private void SetText(string content, string contentStringFormat, bool isColonFormat)
        {
            string text;

            if (content == null)
                text = null;
            else if (contentStringFormat != null)
                text = string.Format(contentStringFormat, content);
            else if (isColonFormat)
                text = $"{content}:";
            else
                text = content;

            // Text is only assigned when the result differs, so callbacks that produce the same
            // string leave Text as it is.
            if (Text != text)
                Text = text;
        }
    }
}
