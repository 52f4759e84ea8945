using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Профессии рабочих (класс).  Справочник <c>Professions</c> в Стандарт-Технологе.
    /// </summary>
    public static class ProfessionParameters
    {
        /// <summary>
        /// Профессия. Параметр <c>CLS_PROFESS_NAME</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ProfName = new Guid("04D2DBBF-F53F-4015-9F8A-82E849AB6E57");

        /// <summary>
        /// Код профессии. Параметр <c>CODE_PRFS</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ProfCode = new Guid("5C7001EF-9BE6-4358-A42D-72E2F463205C");

        /// <summary>
        /// Код. Параметр <c>CLS_PROFESS_CODE</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid ProfSmallCode = new Guid("BFBECF42-37E0-4CC7-86F1-E2652A32E4F5");

        /// <summary>
        /// Тарифная группа. Параметр <c>CLS_PROFESS_TARIFF_GROUP</c> в Стандарт-Технологе.
        /// </summary>
        public static readonly Guid TariffGroup = new Guid("F051FECB-02E0-49B8-82EA-F654B3D46846");
    }
}
