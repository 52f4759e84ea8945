/*
 * Holds an already built property path filter and hands back that same instance from
 * GetPathFilter, so a finished filter can end a builder chain.
 */
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.FilterBuilder
{
    internal class CompositeEndedFilterBuilder : IEndedFilterBuilder
    {
        private readonly IPropertyPathFilter _filter;

        public CompositeEndedFilterBuilder(IPropertyPathFilter filter) => _filter = filter;

        public IPropertyPathFilter GetPathFilter() => _filter;
    }
}
