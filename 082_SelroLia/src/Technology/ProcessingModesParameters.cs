using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Processing mode catalog parameters. Name, caption, type and index each map to their
    /// Standard-Technolog parameter.
    /// </summary>
    public static class ProcessingModesParameters
    {
        /// <summary>
        /// Название режима обработки. Параметр <c> CLS_NAME_REGIM_OBR</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ParName = new Guid("5ED05239-A463-4D83-8D94-10C76DB13316");

        /// <summary>
        /// Подпись режима обработки. Параметр <c> CLS_POD_REGIM_OBR </c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ParCaption = new Guid("FD9674C6-956A-4035-BFD0-7D1413A355C2");

        /// <summary>
        /// Тип режима обработки. Параметр <c> CLS_TYPE_REGIM_OBR </c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ParType = new Guid("1B29C2D8-DAF6-46EE-85E6-AB86F11B242A");

        /// <summary>
        /// Индекс режима обработки. Параметр <c> CLS_INDEX_REGIMA_OBR </c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ParNumber = new Guid("09539F73-B75D-476C-A663-DBE14AD6B4B3");
    }
}
