/*
 * Exposes the desktop's static recycle-bin clearing through IDesktopService; the given item must
 * be a DesktopObject, or the cast throws InvalidCastException.
 */
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Schemes.Scheme;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
    internal class DesktopService : IDesktopService
    {
        public void ClearRecycleBin(ISchemeItem schemeItem)
        {
            SelroLia.DOCs.Model.Desktop.Desktop.ClearRecycleBin((DesktopObject)schemeItem);
        }
    }
}
