namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Тип параметра
    /// </summary>
    public enum BomSpecialParameterType
    {
        /// <summary>
        /// Обычный параметр
        /// </summary>
        NotSpecial,

        /// <summary>
        /// Фамилия автора документа
        /// </summary>
        AuthorLastName,

        /// <summary>
        /// Имя автора документа
        /// </summary>
        AuthorFirstName,

        /// <summary>
        /// Полное имя автора документа
        /// </summary>
        AuthorFullName,

        /// <summary>
        /// Отчество автора документа
        /// </summary>
        AuthorPatronymic,

        /// <summary>
        /// Инициалы автора документа
        /// </summary>
        AuthorShortName,

        /// <summary>
        /// Номер страницы
        /// </summary>
        PageNumber,

        /// <summary>
        /// Количество страниц
        /// </summary>
        PageCount,
    }
}
