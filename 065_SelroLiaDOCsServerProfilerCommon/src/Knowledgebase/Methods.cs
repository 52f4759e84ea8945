using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerProfiler.Common.Knowledgebase.Resources;

namespace SelroLia.DOCs.ServerProfiler.Common.Knowledgebase
{
    /// <summary>
    /// Набор методов
    /// </summary>
    public static class Methods
    {
        private static readonly Dictionary<string, Method> _methods;

        static Methods()
        {
            _methods = new Dictionary<string, Method>();
            var rs = MethodsResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            foreach (DictionaryEntry resource in rs)
                Register(resource.Key.ToString(), resource.Value?.ToString());
        }

        /// <summary>
        /// Регистрация метода
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="description">Описание</param>
        public static void Register(string name, string description)
        {
            _methods[name] = new Method() {Name = name, Description = description};
        }

        /// <summary>
        /// Поиск описания метода по имени
        /// </summary>
        /// <param name="name">Строка запроса</param>
        /// <returns>Описание метода</returns>
        public static Method Find(string name)
        {
            return _methods.TryGetValue(StringsHelper.ExtractFrom(name, "", "#"), out var method) ? method : null;
        }

        /// <summary>
        /// Найти метод по полному имени
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Метод</returns>
        public static Method FindMethod(string name)
        {
            return _methods.TryGetValue(name, out var method) ? method : null;
        }
    }
}
