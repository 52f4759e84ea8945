/*
 * Base view model: a server connection, a settable owner link, and FindParent for looking up a
 * related object by type.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IViewModel
    {
        ServerConnection Connection { get; }

        IViewModel Owner { get; set; }


        TParent FindParent<TParent>()
            where TParent : class;
    }
}
