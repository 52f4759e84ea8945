/*
 * Adapts a path filter to change events: an event matches when its Path does, and GetFilter
 * exposes the wrapped filter inside the assembly.
 */
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter
{
	public class EventFilter
	{
		private readonly IPropertyPathFilter _mainFilter;

		public EventFilter(IPropertyPathFilter filter)
		{
			_mainFilter = filter;
		}

		public bool IsMatch(ChangeInfoBase eventInfo)
		{
			return _mainFilter.IsMatch(eventInfo.Path);
		}

		internal IPropertyPathFilter GetFilter()
		{
			return _mainFilter;
		}
	}
}
