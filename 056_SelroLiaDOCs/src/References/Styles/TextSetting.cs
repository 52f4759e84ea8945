using System.Drawing;
namespace SelroLia.DOCs.References.Styles
{
    /// <summary>
    /// Настройка текста.
    /// </summary>
    public class TextSetting
    {
        /// <summary>
        /// Новый экземпляр класса <see cref="TextSetting"/>.
        /// </summary>
        public TextSetting()
        {
        }

        /// <summary>
        /// Новый экземпляр класса <see cref="TextSetting"/>.
        /// </summary>
        public TextSetting(string parameter, bool isVisible, double indent)
        {
            // Only this constructor sets Format to an empty string. The parameterless one leaves
            // it null, so readers must handle both.
            Parameter = parameter;
            IsVisible = isVisible;
            Indent = indent;
            // An empty Format means no custom date and time format is set.
            Format = string.Empty;
        }

        /// <summary>
        /// Отступ текста по высоте.
        /// </summary>
        public double Indent { get; set; }

        /// <summary>
        /// Флаг видимости текста.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Параметр вывода.
        /// </summary>
        public string Parameter { get; set; }
        /// <summary>
        /// Собственный формат для даты и времени.
        /// </summary>
        public string Format { get; set; }
    }

    /// <summary>
    /// Настройка текста.
    /// </summary>
    public class FontSetting
    {
        /// <summary>
        /// Новый экземпляр класса <see cref="FontSetting"/>.
        /// </summary>
        public FontSetting()
        {
        }

        /// <summary>
        /// Новый экземпляр класса <see cref="FontSetting"/>.
        /// </summary>
        public FontSetting(string fontFamily, bool italic, bool bold, double fontSize)
        {
            // The argument order is italic before bold, which differs from the property order.
            // Check positional calls when editing.
            FontFamily = fontFamily;
            Bold = bold;
            Italic = italic;
            FontSize = fontSize;
        }

        /// <summary>
        /// Имя шрифта.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Жирный ли.
        /// </summary>
        public bool Bold { get; set; }

        /// <summary>
        /// Курсив ли.
        /// </summary>
        public bool Italic { get; set; }

        /// <summary>
        /// Размер шрифта.
        /// </summary>
        public double FontSize { get; set; }
    } 
}
