/*
 * Link loader variant whose membership test also demands a matching version, so two versions of
 * the same object count as different items.
 */
using System.Linq;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class DesktopLinkLoader : LinkLoader
    {
        public DesktopLinkLoader(Reference.RootReferenceObject @object, LoadSettingsFilter filter)
            : base(@object, filter)
        {
        }

        /// <summary>
        /// Проверяет также версию объекта (обязательно только в офисном клиенте).
        /// </summary>
        public override bool Contains(ReferenceObject item)
        {
            var itemVersion = item.SystemFields.Version;
            // Returns false while _objects is null.
            return _objects != null && _objects.Any(obj => obj.Equals(item) && obj.SystemFields.Version == itemVersion);
        }
    }
}
