using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Документы (класс).  Справочник <c>Documents</c> в Стандарт-Технологе.
    /// </summary>
    public static class DocumentParameters
    {
        /// <summary>
        /// Код.  Параметр <c>КОД_ДОКУМ</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Code = new Guid("7D2181B8-7883-40EE-92F1-1CC00AAA07CD");
    }
}
