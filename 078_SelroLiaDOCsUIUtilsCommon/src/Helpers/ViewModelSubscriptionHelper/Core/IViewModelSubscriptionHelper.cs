namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core
{
	/// <summary>
	/// Watches the changes of a root view model and of the objects reachable from it.
	/// </summary>
	public interface IViewModelSubscriptionHelper<in TRootVm>
	{
		void Subscribe(TRootVm viewModel);

		void UnSubscribe(TRootVm viewModel);
	}
}
