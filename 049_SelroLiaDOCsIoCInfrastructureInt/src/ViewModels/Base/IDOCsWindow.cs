/*
 * Window that exposes its data context and can be activated or closed.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IDOCsWindow
	{
		object DataContext { get; }

		void Activate();
		void Close();
	}
}
