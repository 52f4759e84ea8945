/*
 * Plain builder variant with no view model. It passes false as useWeak to the base, and every
 * Build call creates a new helper over this builder's settings, which callers subscribe and
 * unsubscribe themselves.
 */
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Registrators;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
    internal class SubscriptionHelperBuilderImpl<TRootVm> : SubscriptionHelperBuilderImplBase<TRootVm, ISubscriptionHelperBuilder<TRootVm>>,
        ISubscriptionHelperBuilder<TRootVm>
    {
        public SubscriptionHelperBuilderImpl() : base(false)
        {
        }

        public IViewModelSubscriptionHelper<TRootVm> Build() => BuildBase();

        /// <summary>
        /// Returning this keeps fluent calls typed as ISubscriptionHelperBuilder, so Build stays
        /// reachable after them.
        /// </summary>
        protected override ISubscriptionHelperBuilder<TRootVm> GetBuilder() => this;
    }
}
