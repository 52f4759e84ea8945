using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Fixed unit of measure items. Only the millimetre is defined here.
    /// </summary>
    public static class UnitParameters
    {
        /// <summary>
        /// Миллиметр (мм). Элемент справочника <c> ЕИ </c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid UnitMM = new Guid("663E3A38-665C-4ED9-8291-1C4A78255666");
    }
}
