namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Private is 0, so an unset view type means a private view.
    /// </summary>
    public enum SettingsViewType
    {
        /// <summary>
        /// Представление доступно только его создателю.
        /// </summary>
        Private,

        /// <summary>
        /// Представление доступно всем пользователям.
        /// </summary>
        Shared,

        /// <summary>
        /// Представление используется по умолчанию.
        /// </summary>
        Default
    }
}
