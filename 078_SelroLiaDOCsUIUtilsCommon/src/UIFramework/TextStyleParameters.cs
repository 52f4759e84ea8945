/*
 * Bundles font family, size, style, weight, decorations, brush and culture into one value that can
 * be compared and used as a hash key. Its fields are readonly, and SetFontSize returns a new
 * instance instead of changing this one. Equality, hashing and the == and != operators all use the
 * same seven fields.
 */
using System;
using System.Globalization;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using Bounds = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Rectangle;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework
{
    public class TextStyleParameters : IEquatable<TextStyleParameters>
    {
        public readonly string FontFamily;
        public readonly FontStyles FontStyle;
        public readonly FontWeight FontWeight;
        public readonly double FontSize;
        /// <summary>
        /// The field is readonly, but the CommonBrush it points to is mutable. Instances made by
        /// SetFontSize share that brush, so changing its Color or Opacity affects both.
        /// </summary>
        public readonly CommonBrush FontBrush;
        public readonly CultureInfo CultureInfo;
        public readonly TextDecorations TextDecorations;

        public TextStyleParameters(string fontFamily,
                                    double fontSize,
                                    CommonBrush fontBrush,
                                    CultureInfo cultureInfo,
                                    FontStyles fontStyle = FontStyles.Normal,
                                    FontWeight fontWeight = FontWeight.Normal,
                                    TextDecorations textDecorations = TextDecorations.None)
        {
            FontFamily = fontFamily;
            FontStyle = fontStyle;
            FontWeight = fontWeight;
            FontSize = fontSize;
            FontBrush = fontBrush;
            CultureInfo = cultureInfo;
            TextDecorations = textDecorations;
        }

        /// <summary>
        /// Copies every other field, keeping the same FontBrush and CultureInfo references. For
        /// example, a size-12 style given 14 yields a new size-14 style, and the original stays at
        /// 12.
        /// </summary>
        public TextStyleParameters SetFontSize(double fontSize)
        {
            return new TextStyleParameters(FontFamily,
                fontSize, FontBrush, CultureInfo, FontStyle, FontWeight, TextDecorations);
        }

        public bool Equals(TextStyleParameters other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // FontBrush and CultureInfo go through the static object.Equals, which treats two
            // nulls as equal and otherwise calls their own Equals, so brushes compare by color and
            // opacity.
            return string.Equals(FontFamily, other.FontFamily) && FontStyle.Equals(other.FontStyle) && FontWeight.Equals(other.FontWeight) && FontSize.Equals(other.FontSize) && Equals(FontBrush, other.FontBrush) && Equals(CultureInfo, other.CultureInfo) && TextDecorations.Equals(other.TextDecorations);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TextStyleParameters)obj);
        }

        public override int GetHashCode()
        {
            // Null fields hash as 0, matching the null-tolerant comparisons in Equals. unchecked
            // lets the repeated * 397 wrap on overflow.
            unchecked
            {
                var hashCode = (FontFamily != null ? FontFamily.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ FontStyle.GetHashCode();
                hashCode = (hashCode * 397) ^ FontWeight.GetHashCode();
                hashCode = (hashCode * 397) ^ FontSize.GetHashCode();
                hashCode = (hashCode * 397) ^ (FontBrush != null ? FontBrush.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CultureInfo != null ? CultureInfo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ TextDecorations.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Uses the static object.Equals(object, object), which checks for null and the same
        /// reference before calling the overridden Equals, so == never calls itself.
        /// </summary>
        public static bool operator ==(TextStyleParameters left, TextStyleParameters right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TextStyleParameters left, TextStyleParameters right)
        {
            return !Equals(left, right);
        }
    }
}
