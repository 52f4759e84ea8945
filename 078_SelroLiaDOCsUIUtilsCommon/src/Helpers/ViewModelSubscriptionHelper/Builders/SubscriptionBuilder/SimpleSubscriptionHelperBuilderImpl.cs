/*
 * Builds a subscription helper tied to one view model and returns it as a switch that can be
 * turned on and off. The builder holds the view model only through a WeakReference. On builds the
 * helper, wraps it with that same weak reference, hands the switch to the registration callback
 * and then switches it on. The switch keeps an active flag under a lock, so repeated On or Off
 * calls subscribe or unsubscribe at most once per change of state.
 */
using System;
using SelroLia.DOCs.Common.WeakEvents;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Registrators;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
    internal class SimpleSubscriptionHelperBuilderImpl<TRootVm> : SubscriptionHelperBuilderImplBase<TRootVm, ISimpleSubscriptionHelperBuilder<TRootVm>>,
        ISimpleSubscriptionHelperBuilder<TRootVm> where TRootVm : class
    {
        private readonly WeakReference<TRootVm> _vm;
        private readonly Action<TRootVm, ISwitchableSubscription> _addToDictAction;

        /// <summary>
        /// Passes true as useWeak to the base, while the plain builder passes false; only a weak
        /// reference to vm is kept here.
        /// </summary>
        public SimpleSubscriptionHelperBuilderImpl(TRootVm vm, Action<TRootVm, ISwitchableSubscription> addToDictAction) : base(true)
        {
            _vm = new WeakReference<TRootVm>(vm);
            _addToDictAction = addToDictAction;
        }

        public ISwitchableSubscription On()
        {
            var helper = BuildBase();

            var switchable = new SwitchableSubscription(_vm, helper);

            _vm.TryGetTarget(out var vm);
            // Registration happens before switching on, so the returned subscription is already
            // recorded and active.
            _addToDictAction(vm, switchable);

            switchable.On();
            return switchable;
        }

        private class SwitchableSubscription : ISwitchableSubscription
        {
            private readonly WeakReference<TRootVm> _vm;
            private readonly IViewModelSubscriptionHelper<TRootVm> _helper;
            private bool _isActive;

            private readonly object _locker = new object();

            public SwitchableSubscription(WeakReference<TRootVm> vm, IViewModelSubscriptionHelper<TRootVm> helper)
            {
                _vm = vm;
                _helper = helper;
            }

            public bool IsActive
            {
                get
                {
                    lock (_locker)
                        return _isActive;
                }
            }

            /// <summary>
            /// Only the flag change is locked; Subscribe runs outside the lock. Example: On, On,
            /// Off gives one Subscribe and one UnSubscribe. If the view model was collected, the
            /// flag still turns true but nothing subscribes.
            /// </summary>
            public void On()
            {
                lock (_locker)
                {
                    if (_isActive)
                        return;
                    _isActive = true;
                }

                if(_vm.TryGetTarget(out var vm))
                    _helper.Subscribe(vm);
            }

            public void Off()
            {
                lock (_locker)
                {
                    if (!_isActive)
                        return;
                    _isActive = false;
                }

                if (_vm.TryGetTarget(out var vm))
                    _helper.UnSubscribe(vm);
            }
        }

        protected override ISimpleSubscriptionHelperBuilder<TRootVm> GetBuilder() => this;
    }
}
