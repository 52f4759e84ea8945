using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Номенклатура материалов (класс).  Справочник <c>MaterialNomenclature</c> в Стандарт-Технологе.
    /// </summary>
    public static class MaterialNomenclatureParameters
    {
        /// <summary>
        /// Вспомогательное.  Параметр <c>ВСПОМОГ</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid IsAuxiliary = new Guid("20BD5C65-AC0A-4260-A8E7-F6D5D578342A");

        /// <summary>
        /// Масса.  Параметр <c>МАССА</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Mass = new Guid("EE3CBB2B-3C92-4FEF-85E9-D5BC3C9CE206");
    }
}
