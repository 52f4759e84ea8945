using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Tariff catalog parameters, matching the parameters named in the Standard-Technolog catalog.
    /// </summary>
    public static class TariffParameters
    {
        /// <summary>
        /// Разряд. Параметр <c>CLS_TARIF_RANK</c> в Стандарт-Технологе. 
        /// </summary>
        public static readonly Guid Rank = new Guid("2D1CA44C-338F-4A5D-A678-BC50A9495263");

        /// <summary>
        /// Тарифная ставка. Параметр <c>CLS_TARIF_RATE</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid Rate = new Guid("38B7AA14-DE41-4C7D-B82F-BD867F644E9B");
    }
}
