/*
 * Creates the two kinds of builders. One has no view model and yields reusable helpers via Build.
 * The other is bound to a view model, and its switchable subscriptions are registered in a static
 * table keyed by that view model.
 */
using System.Collections.Generic;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Registrators;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
    public static class SubscriptionHelperBuilder
    {
        public static ISubscriptionHelperBuilder<TRootVm> CreateBuilder<TRootVm>() where TRootVm : class
            => new SubscriptionHelperBuilderImpl<TRootVm>();

        public static ISimpleSubscriptionHelperBuilder<TRootVm> CreateBuilder<TRootVm>(TRootVm vm) where TRootVm : class
            => new SimpleSubscriptionHelperBuilderImpl<TRootVm>(vm, AddToDict);

        /// <summary>
        /// Locks the shared static table since registrations can come from any builder. The first
        /// subscription for a view model creates its list; later ones are appended, including
        /// duplicates.
        /// </summary>
        private static void AddToDict<TVm>(TVm vm, ISwitchableSubscription subscription)
        {
            lock (_subscriptions)
            {
                _subscriptions.GetOrAdd(vm, _ => new List<ISwitchableSubscription>())
                    .Add(subscription);
            }
        }

        #region Helper fields

        /// <summary>
        /// Holds a list reference to every switchable subscription made for each view model key.
        /// </summary>
        private static readonly SelroLia.DOCs.Common.WeakEvents.WeakKeyDictionary<object, List<ISwitchableSubscription>> _subscriptions =
            new SelroLia.DOCs.Common.WeakEvents.WeakKeyDictionary<object, List<ISwitchableSubscription>>();

        #endregion
    }
}
