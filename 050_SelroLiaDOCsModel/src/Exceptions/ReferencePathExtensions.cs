using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Exceptions
{
    /// <summary>
    /// Методы расширения для работы с путями поиска
    /// </summary>
    public static class ReferencePathExtensions
    {
        /// <summary>
        /// Получение строки с гуидом из узла Пути поиска
        /// </summary>
        public static string GetGuidStringToPathItem(GroupPathItem linkPathItem)
        {
            // Returns null for a null item; a null Group inside the item still throws.
            if(linkPathItem == null)
                return null;
            return linkPathItem.Group.Guid.ToString();
        }

        /// <summary>
        /// Получение строки с гуидом из узла Пути поиска
        /// </summary>
        public static string GetGuidStringToPathItem(ParameterPathItem parameterPathItem)
        {
            // Returns null for a null item; a null Parameter inside it would throw.
            if(parameterPathItem == null)
                return null;
            return parameterPathItem.Parameter.Guid.ToString();
        }
    }
}
