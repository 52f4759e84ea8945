/*
 * Maps each ConfigurationParameter value to its localized display text from the Texts resources;
 * ConfigurationParameterPathItem uses it for its Name.
 */
namespace SelroLia.DOCs.Model.Search.Path.Configuration
{
    using System;

    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Содержит методы-расширения типа <see cref="ConfigurationParameter" />
    /// </summary>
    public static class ConfigurationParameterExtensions
    {
        #region Методы

        /// <summary>
        /// Возвращает наименование параметра конфигурации
        /// </summary>
        /// <returns>Наименование параметра конфигурации</returns>
        public static string GetName(this ConfigurationParameter configurationItemType)
        {
            switch (configurationItemType)
            {
                case ConfigurationParameter.Product:
                    return Texts.ProductText;

                case ConfigurationParameter.Date:
                    return Texts.ToDateString;

                case ConfigurationParameter.DesignContext:
                    return Texts.ContextText;

                case ConfigurationParameter.Structures:
                    return Texts.Structure;

                case ConfigurationParameter.Terms:
                    return Texts.TermsText;

                case ConfigurationParameter.Categories:
                    return Texts.CategoriesMenuCaption;

                // Any value outside the six cases, such as an integer cast to the enum, throws
                // NotSupportedException with the value's text from EnumToString, so each new
                // parameter needs its own case here and in the path item's switches.
                default:
                    throw new NotSupportedException(configurationItemType.EnumToString());
            }
        }

        #endregion
    }
}
