namespace SelroLia.DOCs.Model.Licensing
{
    /// <summary>
    /// Описывает информацию о продукте и количестве доступных лицензий.
    /// </summary>
    public class AvailableProductLicense
    {
        /// <summary>
        /// Read-only view over the data object. Every property reads it on each access, and Module
        /// resolves its licence again each time instead of caching it.
        /// </summary>
        private Data.AvailableProductLicense _data;

        internal AvailableProductLicense(Data.AvailableProductLicense data)
        {
            _data = data;
        }

        /// <summary>
        /// Лицензия модуля в ключе защиты.
        /// </summary>
        public ModuleLicense Module => ModuleLicense.GetLicense(_data.LicenseId);

        /// <summary>
        /// Возвращает максимально доступное количество лицензий на программный продукт в ключе защиты.
        /// </summary>
        public int TotalCount => _data.TotalCount;

        /// <summary>
        /// Возвращает количество доступных сейчас мест для продукта в ключе защиты.
        /// </summary>
        /// <returns>Свободные места для продукта в ключе защиты.</returns>
        public int AccessibleCount => _data.AccessibleCount;
    }
}
