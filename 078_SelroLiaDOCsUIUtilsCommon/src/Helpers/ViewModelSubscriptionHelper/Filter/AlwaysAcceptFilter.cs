/*
 * Path filter that accepts every path, whatever its nodes or liveness.
 */
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter
{
	internal class AlwaysAcceptFilter : IPropertyPathFilter
	{
		public bool IsMatch(PropertyPath path)
		{
			return true;
		}
	}
}
