namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Тип соединения
    /// </summary>
    public enum JoinType
    {
        /// <summary>
        /// Простое соединение
        /// </summary>
        Simple,
        /// <summary>
        /// Внутренне соединение
        /// </summary>
        Inner,
        /// <summary>
        /// Левое внешнее соединение
        /// </summary>
        LeftOuter,
        /// <summary>
        /// Правое внешнее соединение
        /// </summary>
        RightOuter,
        /// <summary>
        /// Перекрёстное применение
        /// </summary>
        CrossApply,
        /// <summary>
        /// Внешнее применение
        /// </summary>
        OuterApply,
        /// <summary>
        /// Перекрестное соединение
        /// </summary>
        CrossJoin,
        /// <summary>
        /// Полное внешнее соединение
        /// </summary>
        FullOuter,

        /// <summary>
        /// Внутренне соединение
        /// </summary>
        Default = Inner
    }
}
