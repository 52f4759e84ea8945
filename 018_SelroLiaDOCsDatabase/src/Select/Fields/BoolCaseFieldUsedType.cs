using System;

namespace SelroLia.DOCs.Database.Select.Fields
{
    /// <summary>
    /// Тип использования
    /// </summary>
    public enum BoolCaseFieldUsedType
    {
        /// <summary>
        /// Целое число (0 или 1)
        /// </summary>
        Int,

        /// <summary>
        /// Логическое значение (true или false)
        /// </summary>
        Boolean
    }
}
