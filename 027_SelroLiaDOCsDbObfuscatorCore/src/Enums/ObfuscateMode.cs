using System;

namespace SelroLia.DOCs.DbObfuscatorCore.Enums
{
    /// <summary>
    /// Режимы маскирования
    /// </summary>
    [Flags]
    public enum ObfuscateMode
    {
        /// <summary>
        /// Zero, so it has no bit of its own and selects neither references nor links.
        /// </summary>
        CloneOnly = 0,
        /// <summary>
        /// Маскировать записи справочников
        /// </summary>
        References = 1 << 0,
        /// <summary>
        /// Обезличить заголовки связей
        /// </summary>
        Links = 1 << 1,
        /// <summary>
        /// Маскировать записи справочников и заголовки связей (по умолчанию)
        /// </summary>
        Default = References | Links,
        /// <summary>
        /// Не использовать
        /// </summary>
        Disabled = 1 << 2
    }
}
