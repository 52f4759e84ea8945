using System.Windows.Media;
using System.Xml.Serialization;

namespace SelroLia.DOCs.References.Styles
{
    /// <summary>
    /// Визуальная настройка.
    /// </summary>
    public class VisualSetting
    {
        /// <summary>
        /// Новый экземпляр класса <see cref="VisualSetting"/>.
        /// </summary>
        public VisualSetting()
        {
        }

        /// <summary>
        /// Новый экземпляр класса <see cref="VisualSetting"/>.
        /// </summary>
        /// <param name="isVisible">Флаг видимости элемента.</param>
        /// <param name="color">Цвет элемента.</param>
        /// <param name="size">Размер элемента (от 0 до 1).</param>
        public VisualSetting(bool isVisible, Color color, double size)
        {
            Color = color;
            IsVisible = isVisible;
            // Values above 1 are read as percentages and scaled down, so 50 becomes 0.5. Exactly 1
            // stays 1, and a value such as 150 becomes 1.5, outside the 0..1 range. The property
            // setter does not apply this scaling.
            Size = size > 1 ? size / 100.0 : size;
        }

        /// <summary>
        /// Цвет элемента.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Флаг видимости элемента.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Размер элемента (от 0 до 1).
        /// </summary>
        public double Size { get; set; }
    }
}
