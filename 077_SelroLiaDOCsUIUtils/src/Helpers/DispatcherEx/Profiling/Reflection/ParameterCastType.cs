using System;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    /// <summary>
    /// Тип встроенного приведения парметра
    /// </summary>
    internal enum ParameterCastType
    {
        /// <summary>
        /// The trailing comments describe how a value is wrapped at run time; the analyzer here
        /// only ever uses None.
        /// </summary>
        None, // Просто значение в рантайм
        InstantProject, // Равноценное значение интересующей схемы
        QueryWrapper, // Завернуто в QueryWrapper в рантаймах. Имеет значение DBValue
        QuerySource, // Завернуто в QuerySource в рантаймах
        Func, // Функция
        QueryWrapperQuerySource, // Завернуто в QueryWrapper в рантаймах. Имеет значение QuerySource
    }
}
