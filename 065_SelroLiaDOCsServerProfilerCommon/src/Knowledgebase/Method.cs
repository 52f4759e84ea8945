namespace SelroLia.DOCs.ServerProfiler.Common.Knowledgebase
{
    /// <summary>
    /// Описание метода
    /// </summary>
    public sealed class Method
    {
        /// <summary>
        /// Имя метода
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Краткое описание метода
        /// </summary>
        public string Description { get; set; }
    }
}
