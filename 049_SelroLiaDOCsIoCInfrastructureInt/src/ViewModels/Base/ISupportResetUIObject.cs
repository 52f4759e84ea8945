/*
 * Resets a single data object view model passed as the only argument. The call returns nothing, so
 * any outcome must be observed through the object itself.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.AccessControl;
using SelroLia.DOCs.Model.Link;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportResetUIObject
    {
        void ResetUIObject( IDataObjectViewModel uiObject );
    }
}
