/*
 * Describes a stroke as a CommonBrush for color and opacity, plus a thickness and a LineStyle. It
 * serializes as flat "color", "opacity", "thickness" and "lineStyle" XML attributes. XmlColor and
 * XmlOpacity forward into the brush, while Brush itself is not serialized. Equality and hashing
 * cover the brush, thickness and line style, and Clone gives the copy its own cloned brush.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework
{
    public class CommonPen : IEquatable<CommonPen>, ICloneable
    {
        #region Constructors

        public CommonPen(CommonBrush brush, double thickness)
        {
            Brush = brush;
            Thickness = thickness;
        }

        /// <summary>
        /// Chaining to this() first installs a default brush, so the XmlColor assignment below
        /// recolors that brush instead of creating one.
        /// </summary>
        public CommonPen(string color, double thickness) : this()
        {
            XmlColor = color;
            Thickness = thickness;
        }

        /// <summary>
        /// The default brush has to exist before XmlOpacity is set, because that setter drops the
        /// value when Brush is null.
        /// </summary>
        public CommonPen(string color, double opacity, double thickness) : this()
        {
            XmlColor = color;
            XmlOpacity = opacity;
            Thickness = thickness;
        }

        public CommonPen(CommonBrush brush)
            : this(brush, 1.0) { }

        public CommonPen()
            : this(new CommonBrush(), 1.0) { }

        public CommonPen(ArgbColor color)
            : this(new CommonBrush(color), 1.0) { }

        public CommonPen(ArgbColor color, double thickness)
            : this(new CommonBrush(color), thickness) { }

        public CommonPen(int color, double thickness) :
            this(new CommonBrush(color, 1.0), thickness) { }

        public CommonPen(int color):this(color, 1.0){}
        /// <summary>
        /// Matches lineStyle against LineStyle names without regard to case; null or unrecognized
        /// text leaves default(LineStyle).
        /// </summary>
        public CommonPen(int color, string lineStyle):this(color)
        {
            LineStyle outLineStyle;
            LineStyle = Enum.TryParse(lineStyle, true, out outLineStyle) ? outLineStyle : default(LineStyle);
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public CommonBrush Brush { get; set; }

        [XmlAttribute("color")]
        public string XmlColor
        {

            // Returns null when there is no brush, and XmlSerializer then writes no color
            // attribute.
            get { return Brush?.Color.ToString(); }
            set 
            {
                var color = ArgbColor.ParseHexColor(value ?? "#000000");
                // A missing brush is created with opacity 1 by CommonBrush(ArgbColor). An existing
                // brush keeps its opacity and only its color changes.
                if (Brush == null)
                {
                    Brush = new CommonBrush(color); 
                    return;
                }
                Brush.Color = color;
            }
        }
        [XmlAttribute("opacity")]
        public double XmlOpacity
        {
            get { return Brush?.Opacity ?? 1.0; }
            set
            {
                if (Brush != null)
                    Brush.Opacity = value;
            }
        }

        [XmlAttribute("thickness")]
        public double Thickness { get; set; }

        [XmlAttribute("lineStyle")]
        public LineStyle LineStyle { get; set; }

        #endregion

        public bool Equals(CommonPen other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Brush.Equals(other.Brush)
                && Thickness == other.Thickness
                && LineStyle == other.LineStyle;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return Equals((CommonPen)obj);
        }

        public override int GetHashCode()
        {
                // Folds the same three fields Equals compares as hash * 397 ^ next, with a null
                // brush counting as 0.
                var hashCode = (Brush != null ? Brush.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Thickness.GetHashCode();
                hashCode = (hashCode * 397) ^ LineStyle.GetHashCode();
                return hashCode;
        }

        public object Clone()
        {
            // The cloned brush means later color or opacity changes on the copy leave this pen
            // alone. LineStyle is set separately because no constructor takes it together with a
            // brush.
            return new CommonPen((CommonBrush)Brush?.Clone(), Thickness) { LineStyle = LineStyle };
        }
    }
}
