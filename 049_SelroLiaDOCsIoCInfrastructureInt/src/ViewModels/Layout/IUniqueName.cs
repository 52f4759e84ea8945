/*
 * Supplies a name string meant to be unique.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Layout
{
	public interface IUniqueName
	{
		string GetUniqueName();
	}
}
