/*
 * Ends a builder chain on a stored FilterPropertyPath; each GetPathFilter call wraps that path in
 * a new PropertyPathFilter, so callers never share one filter instance.
 */
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.FilterBuilder
{
    internal class EndedPathFilterBuilder : IEndedFilterBuilder
    {
        protected readonly FilterPropertyPath Path;

        public EndedPathFilterBuilder(FilterPropertyPath path) => Path = path;

        public IPropertyPathFilter GetPathFilter() => new PropertyPathFilter(Path);
    }
}
