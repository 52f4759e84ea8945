using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// IconCaption is first and so has the value 0. That makes it the value of an unset field.
    /// </summary>
    public enum CommandDisplayMode
    {
        /// <summary>
        /// Выводит и текст и изображение.
        /// </summary>
        IconCaption,

        /// <summary>
        /// Выводит изображение.
        /// </summary>
        Icon,

        /// <summary>
        /// Выводит текст.
        /// </summary>
        Caption
    }
}
