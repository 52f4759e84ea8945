using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Типы технологических операций (класс).  Справочник <c>OperationTypes</c> в Стандарт-Технологе.
    /// </summary>
    public static class OperationTypesParameters
    {
        /// <summary>
        /// Название. Параметр <c>CLS_OPERATION_TYPE_NAME</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Name = new Guid("F088D6FD-4385-4513-B124-54CEF791363D");

        /// <summary>
        /// Код. Параметр <c>CLS_OPERATION_TYPE_CODE</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Code = new Guid("9D9209E0-40D3-460D-9EB7-6352F793306D");
    }
}
