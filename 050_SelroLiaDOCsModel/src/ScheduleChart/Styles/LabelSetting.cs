/*
 * Label style that adds an integer Figure to the base colour, visibility and size. Its XML form
 * omits Size when it is 1 and Figure when it is 0. When those attributes are absent, reading gives
 * Size 1 and leaves Figure unchanged.
 */
using System;
using System.Globalization;
using System.Xml;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles
{
    public class LabelSetting : BaseVisualSetting, IEquatable<LabelSetting>
    {
        public LabelSetting()
        {
        }

        /// <summary>
        /// Figure defaults to 0 when it is not given.
        /// </summary>
        public LabelSetting(bool isVisible, int color, double size)
            : this(isVisible, color, size, default)
        {
        }

        public LabelSetting(bool isVisible, int color, double size, int figure)
            : base(isVisible, color, size)
        {
            Figure = figure;
        }

        public int Figure { get; set; }

        protected override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            var sizeText = reader.GetAttribute("Size");
            // Size read from XML is stored as written, without the percentage scaling the
            // constructor applies; a missing attribute means 1.
            Size = sizeText != null
                ? Convert.ToDouble(sizeText, CultureInfo.InvariantCulture)
                : 1d;

            var figureText = reader.GetAttribute("Figure");
            // An absent or non-integer Figure leaves the current value untouched instead of
            // throwing.
            if (figureText != null && int.TryParse(figureText, out int figure))
                Figure = figure;
        }

        protected override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            // Omitting the default values keeps the output short, and ReadXml restores 1 for a
            // missing Size.
            if (Size != 1d)
            {
                writer.WriteAttributeString(
                    "Size", Convert.ToString(Size, CultureInfo.InvariantCulture));
            }

            if (Figure != default)
            {
                writer.WriteAttributeString(
                    "Figure", Figure.ToString());
            }
        }

        public LabelSetting Clone()
        {
            return (LabelSetting)MemberwiseClone();
        }

        #region Equals

        public bool Equals(LabelSetting other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // base.Equals compares the six shared properties, and Figure is the only extra one.
            return base.Equals(other) && Figure == other.Figure;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return Equals((LabelSetting)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                // Extends the base hash with Figure using the same 397 mixing step.
                hashCode = (hashCode * 397) ^ Figure.GetHashCode();
                return hashCode;
            }
        }

        #endregion
    }
}
