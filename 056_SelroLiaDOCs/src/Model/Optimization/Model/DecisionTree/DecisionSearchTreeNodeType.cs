namespace SelroLia.DOCs.Model.Optimization.Model.DecisionTree
{
    /// <summary>
    /// Тип узла для дерева поиска решений.
    /// </summary>
    internal enum DecisionSearchTreeNodeType : byte
    {
        /// <summary>
        /// Тип не определен.
        /// </summary>
        None = 0,

        /// <summary>
        /// Тип для узлов условной (не полной) и не исследованной модели.
        /// </summary>
        NotFull = 1,

        /// <summary>
        /// Тип для полной не исследованной модели.
        /// Такая модель требует дополнительного исследования.
        /// </summary>
        NotCompleted = 2,

        /// <summary>
        /// Тип для полной не исследованной модели.
        /// Решением данной модели будет вывод о том, что решений нет.
        /// </summary>
        Failed = 3,

        /// <summary>
        /// Тип для полной не исследованной модели.
        /// Такая модель является решением и не требует дополнительного исследования.
        /// </summary>
        Completed = 4,

        /// <summary>
        /// Объект полностью исследован и имеет статус типа NotCompleted, Failed или Completed.
        /// </summary>
        Explored = 5,
    }
}
