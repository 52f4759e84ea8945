/*
 * Base for chart style settings that hold a colour, a visibility flag and a size, plus three flags
 * marking which of those may be changed. XML reading and writing go through the explicit
 * IXmlSerializable members, which forward to protected virtual ReadXml and WriteXml. Subclasses
 * call the base first and then add their own attributes, including Size, which is not serialized
 * here. Equality and hashing cover all six properties, and object equality requires the exact same
 * runtime type.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles
{
    public abstract class BaseVisualSetting : IXmlSerializable, IEquatable<BaseVisualSetting>
    {
        /// <summary>
        /// The three CanChange flags default to true and are never written to or read from XML
        /// here, yet they take part in Equals and GetHashCode.
        /// </summary>
        public bool CanChangeIsVisible { get; set; } = true;

        public bool CanChangeColor { get; set; } = true;

        public bool CanChangeSize { get; set; } = true;

        protected BaseVisualSetting()
        {
        }

        public BaseVisualSetting(bool isVisible, int color, double size)
        {
            this.Color = color;
            this.IsVisible = isVisible;
            // Values above 1 are treated as percentages: 150 becomes 1.5, while 0.8 or 1 are
            // stored unchanged.
            this.Size = size > 1 ? size / 100 : size;
        }

        public int Color { get; set; }

        public bool IsVisible { get; set; }

        public double Size { get; set; }

        protected virtual void ReadXml(XmlReader reader)
        {
            TextToColorConverter.TrySetColor(
                reader.GetAttribute("Color"), x => { Color = x; }, 0xffffff);

            // Only the exact text "True" sets the flag. A missing attribute or a lower-case "true"
            // yields false, which matches WriteXml omitting the attribute when the flag is false.
            IsVisible = reader.GetAttribute("IsVisible") == true.ToString();
        }

        protected virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Color", Styles.TextToColorConverter.GetText(Color));

            if (IsVisible)
            {
                writer.WriteAttributeString("IsVisible", IsVisible.ToString());
            }
        }

        #region IEquatable<T>

        public bool Equals(BaseVisualSetting other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Color == other.Color
                && IsVisible == other.IsVisible
                && Size == other.Size
                && CanChangeIsVisible == other.CanChangeIsVisible
                && CanChangeColor == other.CanChangeColor
                && CanChangeSize == other.CanChangeSize;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requiring the same runtime type keeps a LabelSetting from equalling a VisualSetting
            // whose base values match.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((BaseVisualSetting)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Color.GetHashCode();
                hashCode = (hashCode * 397) ^ IsVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ Size.GetHashCode();
                hashCode = (hashCode * 397) ^ CanChangeIsVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ CanChangeColor.GetHashCode();
                hashCode = (hashCode * 397) ^ CanChangeSize.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(BaseVisualSetting left, BaseVisualSetting right)
        {
            // Equals here is the static object.Equals, which handles null on either side before
            // calling the virtual Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(BaseVisualSetting left, BaseVisualSetting right)
        {
            return !Equals(left, right);
        }

        #endregion

        #region IXmlSerializable

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            ReadXml(reader);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer);
        }

        #endregion
    }
}
