/*
 * Shape style that extends the base colour, visibility and size with a corner radius, a border
 * colour and thickness, and an optional underlayment colour, plus two more CanChange flags.
 * WriteXml always writes every value attribute, while ReadXml tolerates missing ones. When an
 * attribute is absent, Size falls back to 1 and Radius and BorderThickness keep their current
 * values. Equality and hashing extend the base ones with all the added properties and flags.
 */
using System;
using System.Globalization;
using System.Xml;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles
{
    public class VisualSetting : BaseVisualSetting, IEquatable<VisualSetting>
    {
        /// <summary>
        /// Like the base CanChange flags, these default to true, are not serialized, and are
        /// compared in Equals.
        /// </summary>
        public bool CanChangeBorderParams { get; set; } = true;

        public bool CanChangeRadius { get; set; } = true;

        public VisualSetting()
        {
        }

        /// <summary>
        /// Leaving out underlaymentColor keeps UnderlaymentColor null, which Equals treats as
        /// different from any set colour.
        /// </summary>
        public VisualSetting(
            bool isVisible,
            int color,
            double size,
            double radius,
            int borderColor,
            double borderThickness,
            int? underlaymentColor = null)
            : base(isVisible, color, size)
        {
            Radius = radius;
            BorderColor = borderColor;
            BorderThickness = borderThickness;
            UnderlaymentColor = underlaymentColor;
        }

        public double Radius { get; set; }

        public int BorderColor { get; set; }

        public double BorderThickness { get; set; }

        public int? UnderlaymentColor { get; set; }

        /// <summary>
        /// Attributes are read in the order they are written, and both colour attributes go through
        /// TextToColorConverter callbacks. The UnderlaymentColor callback assigns an int, so this
        /// read can set that colour but never clears it back to null.
        /// </summary>
        protected override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            // Size
            var sizeText = reader.GetAttribute("Size");
            // Size from XML is stored as written, without the constructor's percentage scaling; a
            // missing attribute gives 1.
            Size = sizeText is object
                ? Convert.ToDouble(sizeText, CultureInfo.InvariantCulture)
                : 1d;

            // Radius
            var radiusText = reader.GetAttribute("Radius");
            // A missing Radius leaves the current value, which is 0 on a freshly constructed
            // instance, rather than resetting it.
            if (radiusText != null)
                Radius = Convert.ToDouble(radiusText, CultureInfo.InvariantCulture);

            // BorderColor
            TextToColorConverter.TrySetColor(
                reader.GetAttribute("BorderColor"), x => BorderColor = x);

            // BorderThickness
            var borderThicknessText = reader.GetAttribute("BorderThickness");
            if (borderThicknessText != null)
            {
                BorderThickness = Convert.ToDouble(
                    borderThicknessText, CultureInfo.InvariantCulture);
            }

            // UnderlaymentColor
            TextToColorConverter.TrySetColor(
                reader.GetAttribute("UnderlaymentColor"), x => UnderlaymentColor = x);
        }

        protected override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            // Size is always written here, even when it is 1, whereas LabelSetting omits it in
            // that case.
            writer.WriteAttributeString(
                "Size",
                Convert.ToString(Size, CultureInfo.InvariantCulture));

            writer.WriteAttributeString(
                "Radius",
                Convert.ToString(Radius, CultureInfo.InvariantCulture));

            writer.WriteAttributeString(
                "BorderColor", Styles.TextToColorConverter.GetText(BorderColor));

            writer.WriteAttributeString(
                "BorderThickness",
                Convert.ToString(BorderThickness, CultureInfo.InvariantCulture));

            // UnderlaymentColor is passed as an int?, so for a null value the written text is
            // whatever GetText produces for null.
            writer.WriteAttributeString(
                "UnderlaymentColor",
                Styles.TextToColorConverter.GetText(UnderlaymentColor));
        }

        public VisualSetting Clone()
        {
            // All property values, including the nullable colour and the CanChange flags, are
            // copied into the new instance.
            return (VisualSetting)MemberwiseClone();
        }

        #region Equals

        public bool Equals(VisualSetting other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Nullable == is true when both colours are null or both hold the same value, so null
            // and any set colour differ.
            return base.Equals(other)
                 && Radius == other.Radius
                 && BorderColor == other.BorderColor
                 && BorderThickness == other.BorderThickness
                 && CanChangeBorderParams == other.CanChangeBorderParams
                 && CanChangeRadius == other.CanChangeRadius
                 && UnderlaymentColor == other.UnderlaymentColor;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return Equals((VisualSetting)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Radius.GetHashCode();
                hashCode = (hashCode * 397) ^ BorderColor.GetHashCode();
                hashCode = (hashCode * 397) ^ BorderThickness.GetHashCode();
                hashCode = (hashCode * 397) ^ CanChangeBorderParams.GetHashCode();
                hashCode = (hashCode * 397) ^ CanChangeRadius.GetHashCode();
                // A null UnderlaymentColor hashes to 0, because Nullable<T>.GetHashCode returns 0
                // when there is no value.
                hashCode = (hashCode * 397) ^ UnderlaymentColor.GetHashCode();
                return hashCode;
            }
        }

        #endregion
    }
}
