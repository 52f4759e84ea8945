/*
 * Wizard contract with one call that checks an untyped active page.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.Wizard
{
    public interface IWizardViewModelWpf
    {
        void CheckActivePage(object o, object activePage);
    }
}
