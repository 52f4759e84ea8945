/*
 * Returns a validation error message produced by the implementing object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportValidation
    {
        string GetErrorMessage();
    }
}
