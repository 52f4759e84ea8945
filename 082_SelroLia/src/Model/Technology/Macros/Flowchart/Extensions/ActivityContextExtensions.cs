using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Extensions
{
    /// <summary>
    /// Определяет методы расширения, используемые новыми активностями макроса в логическом представлении алгоритма.
    /// </summary>
    public static class ActivityContextExtensions
    {
        /// <summary>
        /// Возвращает поставщик параметризованных макросов для заданного контекста.
        /// </summary>
        /// <param name="context">Контекст, для которого необходимо вернуть поставщик.</param>
        /// <returns>Поставщик параметризованных макросов для заданного контекста.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="context"/> — <see langword="null"/>.</para>
        /// </exception>
        public static TechnologyMacroProvider GetTechnologyMacroProvider(this ActivityContext context)
        {
            // The null check comes before GetMacroContext so a null context fails here with a
            // clear argument name instead of inside the extension.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The macro context is captured outside the lambda so the factory passed to
            // GetProvider builds the provider from the context read at this call.
            MacroContext macroContext = context.GetMacroContext();
            return context.GetProvider(
                () => new TechnologyMacroProvider(macroContext));
        }
    }
}
