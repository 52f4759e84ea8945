/*
 * Synchronous reload with no arguments and no result.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties
{
    public interface ISupportReload
    {
        void Reload();
    }
}
