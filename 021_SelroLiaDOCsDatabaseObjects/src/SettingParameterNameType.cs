namespace SelroLia.DOCs.DatabaseObjects
{
    /// <summary>
    /// Values are implicit and run 0, 1, 2, so inserting a member ahead of Context shifts every
    /// later value.
    /// </summary>
    public enum SettingParameterNameType
    {
        /// <summary>
        /// Параметры собственно осиcтемы: вкладки в свойствах, параметры видов, режим предупреждения, пути и пр.
        /// </summary>
        Application,

        /// <summary>
        /// Параметры настройки пользовательского интерфейса.
        /// </summary>
        Interface,

        /// <summary>
        /// Параметры настройки окна приложения "Контекст данных"
        /// </summary>
        Context,
    }
}
