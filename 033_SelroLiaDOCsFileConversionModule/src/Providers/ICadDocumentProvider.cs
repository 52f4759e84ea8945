namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers
{
    /// <summary>
    /// Предоставляет объект документа.
    /// </summary>
    public interface ICadDocumentProvider
    {
        /// <summary>
        /// Открыть документ.
        /// </summary>
        /// <param name="fileName">Полный путь к файлу.</param>
        /// <param name="readOnly">Открыть только для чтения?</param>
        SelroLia.Model.Document GetDocument(string fileName, bool visible, bool readOnly);

        /// <summary>
        /// Закрыть документ.
        /// </summary>
        void DocumentClose(SelroLia.Model.Document document);

    }
}
