/*
 * Gives the untyped ViewModelTreeSubscriptionHelper the typed
 * IViewModelSubscriptionHelper<TRootVm> face by forwarding Subscribe and UnSubscribe unchanged. It
 * adds no state or checks of its own, so ordering and repeat-call rules are those of the wrapped
 * helper.
 */
using System;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
    internal class SubscriptionHelperDecorator<TRootVm> : IViewModelSubscriptionHelper<TRootVm>
    {
        private readonly ViewModelTreeSubscriptionHelper _helper;

        public SubscriptionHelperDecorator(ViewModelTreeSubscriptionHelper helper)
        {
            _helper = helper;
        }

        public void Subscribe(TRootVm viewModel)
        {
            _helper.Subscribe(viewModel);
        }

        public void UnSubscribe(TRootVm viewModel)
        {
            _helper.UnSubscribe(viewModel);
        }
    }
}
