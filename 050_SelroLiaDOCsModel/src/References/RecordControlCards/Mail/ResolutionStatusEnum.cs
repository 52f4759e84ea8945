namespace SelroLia.DOCs.Model.References.RecordControlCards.Mail
{
    /// <summary>
    /// Compeleted is spelled as it stands. Renaming it breaks any code that uses the name.
    /// </summary>
    public enum ResolutionStatusEnum
    {
        /// <summary>
        /// Исполнение не на контроле
        /// </summary>
        NoControl = 0,

        /// <summary>
        /// Исполнение на контроле
        /// </summary>
        OnControl = 1,

        /// <summary>
        /// Исполнение завершено
        /// </summary>
        Compeleted = 2,
    }
}
