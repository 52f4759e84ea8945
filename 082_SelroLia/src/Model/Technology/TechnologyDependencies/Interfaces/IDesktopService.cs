/*
 * Internal contract that clears the recycle bin for a given scheme item.
 */
using SelroLia.DOCs.Model.Schemes.Scheme;

namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	internal interface IDesktopService
	{
        void ClearRecycleBin(ISchemeItem schemeItem);
    }
}
