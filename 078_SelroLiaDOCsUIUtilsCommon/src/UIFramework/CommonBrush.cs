/*
 * Holds a color plus an opacity. XmlColor maps the color to and from a hex string in a "color" XML
 * attribute, while XmlSerializer skips Color itself. Equality, hashing and Clone all use only
 * Color and Opacity.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework
{
    public class CommonBrush : IEquatable<CommonBrush>, ICloneable
    {
        public CommonBrush(ArgbColor color, double opacity = 1)
        {
            Color = color;
            Opacity = opacity;
        }

        public CommonBrush(int color, double opacity) 
        :this(new ArgbColor(color), opacity)
        { }

        public CommonBrush(ArgbColor color)
            : this(color, 1.0) { }

        /// <summary>
        /// Assigns through the XmlColor setter instead of setting Color directly, so the string is
        /// parsed exactly as it is during XML deserialization.
        /// </summary>
        public CommonBrush(string xmlColor, double opacity = 1)
        {
            XmlColor = xmlColor;
            Opacity = opacity;
        }

        public CommonBrush()
            : this(ArgbColor.Black) { }

        [XmlAttribute("color")]
        public string XmlColor
        {
            get { return Color.ToString(); }
            set
            {
                Color = ArgbColor.ParseHexColor(value ?? "#000000");
            }
        }

        [XmlIgnore]
        public ArgbColor Color { get; set; }

        [XmlAttribute("opacity")]
        public double Opacity { get; set; }

        public bool Equals(CommonBrush other)
        { 
            if (other == null) 
                return false; 
            if (ReferenceEquals(this, other)) 
                return true;
            // Opacity uses exact double equality, so 0.3 and 0.1 + 0.2 make the brushes unequal.
            return Color.Equals(other.Color) && Opacity == other.Opacity;
        }

        public override bool Equals(object obj) 
        {
            if (obj == null) 
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType()) 
                return false;
            return Equals((CommonBrush)obj);
        }

        /// <summary>
        /// Folds the two fields Equals compares as colorHash * 397 ^ opacityHash. Both are
        /// settable, so changing one alters the hash of a brush already used as a key.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                var hashCode = Color.GetHashCode();
                hashCode = (hashCode * 397) ^ Opacity.GetHashCode();
                return hashCode;
            }
        }

        public object Clone()
        {
            return new CommonBrush(Color, Opacity);
        }
    }
}
