using SelroLia.DOCs.IoC.DispatcherService;

namespace SelroLia.DOCs.UI.Utils.Common
{
	/// <summary>
	/// Services the view models of this library use, set by the program that hosts them.
	/// </summary>
	public static class Services
	{
		/// <summary>
		/// The UI thread's dispatcher; null until the program sets it.
		/// </summary>
		public static IDispatcherService DispatcherService { get; set; }
	}
}
