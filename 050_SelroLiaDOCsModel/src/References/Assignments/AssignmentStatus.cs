namespace SelroLia.DOCs.Model.References.Assignments
{
    /// <summary>
    /// Значения параметра «Состояние» поручения.
    /// </summary>
    public enum AssignmentStatus : int
    {
        /// <summary>
        /// Новое
        /// </summary>
        New = 0,

        /// <summary>
        /// В процессе выполнения
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// Выполнено
        /// </summary>
        Completed = 2,

        /// <summary>
        /// Закрыто
        /// </summary>
        Closed = 3,

        /// <summary>
        /// Отменено
        /// </summary>
        Cancelled = 4,

        /// <summary>
        /// Приостановлено
        /// </summary>
        Suspended = 5,
               
        /// <summary>
        /// Требуется уточнение
        /// </summary>
        NeedElaboration = 6,

        /// <summary>
        /// Предварительное
        /// </summary>
        Draft = 7,

        /// <summary>
        /// Отклонено
        /// </summary>
        Rejected = 8,
    }
}
