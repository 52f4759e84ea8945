/*
 * Returns the current object, hierarchy link or user from a MacroProvider, reading the
 * English-named property when AccessorManager.Culture is EN and the non-English counterpart
 * otherwise, so callers need not pick the property by culture.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class MacroProviderAccessorExtensions
    {
        public static ObjectAccessor GetCurrentObject(this MacroProvider macroProvider)
        {
            return AccessorManager.Culture == Language.EN ? macroProvider.CurrentObject : macroProvider.ТекущийОбъект;
        }

        public static HierarchyLinkAccessor GetCurrentHierarchyLink(this MacroProvider macroProvider)
        {
            return AccessorManager.Culture == Language.EN ? macroProvider.CurrentHierarchyLink : macroProvider.ТекущееПодключение;
        }

        public static ObjectAccessor GetCurrentUser(this MacroProvider macroProvider)
        {
            return AccessorManager.Culture == Language.EN ? macroProvider.CurrentUser : macroProvider.ТекущийПользователь;
        }
    }
}
