using System.Windows.Media;
using System.Xml.Serialization;

namespace SelroLia.DOCs.References.Styles
{
    /// <summary>
    /// Настройка метки.
    /// </summary>
    public class LabelSetting : VisualSetting
    {
        /// <summary>
        /// Новый экземпляр класса <see cref="LabelSetting"/>.
        /// </summary>
        public LabelSetting()
        {
        }

        /// <summary>
        /// Новый экземпляр класса <see cref="LabelSetting"/>.
        /// </summary>
        public LabelSetting(bool isVisible, Color color, double size)
            : this(isVisible, color, size, 0)
        {
        }

        /// <summary>
        /// Новый экземпляр класса <see cref="LabelSetting"/>.
        /// </summary>
        public LabelSetting(bool isVisible, Color color, double size, int figure)
            : base(isVisible, color, size)
        {
            // Figure defaults to 0 through the three-argument constructor. Size is still
            // normalized by the base constructor, so 25 becomes 0.25.
            Figure = figure;
        }

        /// <summary>
        /// Количество знаков после запятой.
        /// </summary>
        public int Figure { get; set; }
    }
}
