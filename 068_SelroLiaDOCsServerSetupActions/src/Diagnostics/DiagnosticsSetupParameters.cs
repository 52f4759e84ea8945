namespace SelroLia.DOCs.ServerSetup.Actions.Diagnostics
{
    /// <summary>
    /// Switches selecting which database checks to perform; all are false by default.
    /// </summary>
    public sealed class DiagnosticsSetupParameters
    {
        #region СВОЙСТВА

        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия системных таблиц.
        /// </summary>
        public bool SystemTables { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия системных полей.
        /// </summary>
        public bool SystemColumns { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия групп параметров.
        /// </summary>
        public bool ParameterGroups { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия параметров.
        /// </summary>
        public bool Parameters { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка соответствия системных таблиц и полей / параметров и колонок.
        /// </summary>
        public bool ExistingTablesAndColumns { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия ссылки на параметрическую таблицу для колонки.
        /// </summary>
        public bool ExistingReferenceOnTable { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия связанной колонки для колонки.
        /// </summary>
        public bool ExistingReferenceOnColumn { get; set; }


        /// <summary>
        ///   Возвращает или устанавливает значение, указывающее, требуется ли
        ///   проверка наличия неиндексированных внешних ключей.
        /// </summary>
        public bool NotIndexedForeingKeys { get; set; }

        #endregion
    }
}
