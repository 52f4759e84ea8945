/*
 * Holds a text style (family, bold, italic, size and colour) for the schedule chart and writes it
 * to and reads it from XML attributes. Every property is always written, with the size in
 * invariant culture, and reading parses the same attributes back. CreateDefault supplies a fixed
 * starting style, and Clone gives a separate copy. Equality and hashing compare all five
 * properties.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles
{
    public class FontSetting : IXmlSerializable, IEquatable<FontSetting>
    {
        public FontSetting()
        {
        }

        public FontSetting(
            string fontFamily, bool italic, bool bold, double fontSize, int fontColor)
        {
            FontFamily = fontFamily;
            Bold = bold;
            Italic = italic;
            FontSize = fontSize;
            FontColor = fontColor;
        }

        public string FontFamily { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public double FontSize { get; set; }

        public int FontColor { get; set; }

        public FontSetting Clone()
        {
            // MemberwiseClone copies all five property values into a new instance, and the
            // FontFamily string reference is shared between the two.
            return (FontSetting)MemberwiseClone();
        }

        public static FontSetting CreateDefault()
        {
            return new FontSetting("Segoe UI", false, false, 12, -16777216);
        }

        #region Equality

        public bool Equals(FontSetting other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // FontFamily uses ordinal string comparison, so names that differ only in case are
            // unequal.
            return FontFamily == other.FontFamily
                && Bold == other.Bold
                && Italic == other.Italic
                && FontSize == other.FontSize
                && FontColor.Equals(other.FontColor);
        }

        public override bool Equals(object obj)
        {
            // The as cast makes any non-FontSetting, including null, compare unequal, while a
            // derived instance is still compared by these five properties.
            return Equals(obj as FontSetting);
        }

        public static bool operator ==(FontSetting obj1, FontSetting obj2)
        {
            return Equals(obj1, obj2);
        }

        public static bool operator !=(FontSetting obj1, FontSetting obj2)
        {
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // A null FontFamily contributes 0, so hashing does not throw. The
                // multiply-by-397-and-xor step mixes each field in turn and wraps on overflow
                // under unchecked.
                hashCode = (hashCode * 397) ^ (FontFamily?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ Bold.GetHashCode();
                hashCode = (hashCode * 397) ^ Italic.GetHashCode();
                hashCode = (hashCode * 397) ^ FontSize.GetHashCode();
                hashCode = (hashCode * 397) ^ FontColor.GetHashCode();

                return hashCode;
            }
        }

        #endregion

        #region IXmlSerializable

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            FontFamily = reader.GetAttribute("FontFamily");
            // Only the exact text "True" sets Bold or Italic; anything else, including a missing
            // attribute, gives false.
            Bold = reader.GetAttribute("Bold") == true.ToString();
            Italic = reader.GetAttribute("Italic") == true.ToString();

            // A missing FontSize attribute converts to 0, and text that is not a number in
            // invariant form, such as "abc", throws FormatException.
            FontSize = Convert.ToDouble(
                reader.GetAttribute("FontSize"),
                CultureInfo.InvariantCulture);

            TextToColorConverter.TrySetColor(
                reader.GetAttribute("FontColor"), x => { FontColor = x; });
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("FontFamily", FontFamily);
            writer.WriteAttributeString("Bold", Bold.ToString());
            writer.WriteAttributeString("Italic", Italic.ToString());

            // Invariant culture keeps the decimal separator a dot, so 12.5 is written as "12.5"
            // whatever the machine locale.
            writer.WriteAttributeString(
                "FontSize",
                Convert.ToString(FontSize, CultureInfo.InvariantCulture));

            writer.WriteAttributeString(
                "FontColor", Styles.TextToColorConverter.GetText(FontColor));
        }

        #endregion
    }
}
