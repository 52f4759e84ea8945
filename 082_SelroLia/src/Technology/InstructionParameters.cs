using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Инструкции (класс).  Справочник <c>Instructions</c> в Стандарт-Технологе.
    /// </summary>
    public static class InstructionParameters
    {
        /// <summary>
        /// Тип инструкции.  Параметр <c>КЛАССИФИКАТОР ИНСТРУКЦИИ</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid InstructionType = new Guid("D0653D5C-1CE6-4BB4-87CC-554462CF296E");

        /// <summary>
        /// Код инструкции.  Параметр <c>КОД ИНСТРУКЦИИ</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid InstructionCode = new Guid("08BD815D-659C-4948-9620-921E82BBA650");
    }
}
