namespace SelroLia.DOCs.Data
{
    // Server-side (SelroLia.DOCs.Data) twin of the client enum in Classes/PropertiesDisplayType.cs; members match so both ends exchange it by name.
    /// <summary>
    /// Where an object's properties open. Window and NewWindow are separate members, and NewWindow
    /// is the command form.
    /// </summary>
    public enum PropertiesDisplayType
    {
        /// <summary>
        /// Модальное окно.
        /// </summary>
        ModalDialog,
        /// <summary>
        /// Новое окно.
        /// </summary>
        Window,
        /// <summary>
        /// Новое окно (команда).
        /// </summary>
        NewWindow,
        /// <summary>
        /// Свойства в простом новом окне (без ленты и страниц).
        /// </summary>
        NewSimpleWindow
    }
}
