using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter
{
	/// <summary>
	/// Decides whether a change at the given path is passed to a handler.
	/// </summary>
	public interface IPropertyPathFilter
	{
		bool IsMatch(PropertyPath path);
	}
}
