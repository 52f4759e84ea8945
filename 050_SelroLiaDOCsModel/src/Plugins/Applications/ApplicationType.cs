namespace SelroLia.DOCs.Model.Plugins.Applications
{
    /// <summary>
    /// Тип приложения, связанного со справочником.
    /// Используется при указании запускаемого приложения во вкладке «Файлы» в настройках классов.
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// Value 0, undocumented here. Local and Common follow as 1 and 2.
        /// </summary>
        System = 0,

        /// <summary>
        /// Приложение, доступное только на одном компьютере.
        /// </summary>
        Local = 1,

        /// <summary>
        /// Приложение, доступное с рабочих станций для текущей конфигурации.
        /// </summary>
        Common = 2,
    }
}
