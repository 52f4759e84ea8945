using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Справочник шероховатостей обработки (класс).  Класс <c>Roughness</c> в Стандарт-Технологе.
    /// </summary>
    public static class RoughnessParameters
    {
        /// <summary>
        /// Обозначение.  Параметр <c>OBOZN_SHER</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Denotation = new Guid("48FE9B40-EBEC-4381-999A-823E6FFA5BCD");
        
        /// <summary>
        /// Класс шерох.  Параметр <c>CL_SHER</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Class = new Guid("6ABEA5BA-307A-4425-8541-543A24F7B32C");

        /// <summary>
        /// Обозначение на чертеже.  Параметр <c>OBOZN_NA_CHERT</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Reference = new Guid("4C6D35C9-82A3-4198-9DE6-A389D5486991");
    }
}
