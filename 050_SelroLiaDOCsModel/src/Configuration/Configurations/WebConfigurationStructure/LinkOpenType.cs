namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Задает способ открытия ссылки.
    /// </summary>
    public enum LinkOpenType
    {
        /// <summary>
        /// Открытие в текущем окне.
        /// </summary>
        CurrentWindow,

        /// <summary>
        /// Открытие в новом окне.
        /// </summary>
        NewWindow
    }
}
