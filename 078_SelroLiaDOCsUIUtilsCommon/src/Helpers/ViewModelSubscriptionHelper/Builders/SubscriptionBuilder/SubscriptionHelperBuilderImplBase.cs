/*
 * Shared core of both builders: it collects handlers and change adapters into one
 * SubscriptionSettings object and builds helpers from it. The type registrator and the handler
 * registrator are both made over these settings; the handler registrator also gets the type
 * registrator and the useWeak flag. Every Add method records into the settings or a registrator
 * and returns GetBuilder, which lets each subclass keep its own interface type through a fluent
 * chain.
 */
using System;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Registrators;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
    internal abstract class SubscriptionHelperBuilderImplBase<TRootVm, TSubscriptionBuilder> : ISubscriptionHelperBuilderBase<TRootVm, TSubscriptionBuilder>
        where TSubscriptionBuilder : ISubscriptionHelperBuilderBase<TRootVm, TSubscriptionBuilder>
    {
        protected readonly SubscriptionSettings _settings;
        private readonly SubscriptionHelperHandlerRegistrator _handlerRegistrator;
        private readonly SubscriptionHelperTypeRegistrator _typeRegistrator;

        /// <summary>
        /// Settings must exist before both registrators, and the type registrator before the
        /// handler registrator, since each is passed to the next. Default collection and property
        /// adapters are registered before any caller adds more.
        /// </summary>
        protected SubscriptionHelperBuilderImplBase(bool useWeak)
        {
            _settings = new SubscriptionSettings();
            _typeRegistrator = new SubscriptionHelperTypeRegistrator(_settings);
            _handlerRegistrator = new SubscriptionHelperHandlerRegistrator(_settings, _typeRegistrator, useWeak);

            AddCollectionAdapter(new NotifyCollectionChangedAdapter());
            AddPropertyAdapter(new NotifyPropertyChangedAdapter());
        }

        public TSubscriptionBuilder AddPropertyHandler(Action<PropertyChangeInfo<object>> action, EventFilter filter)
        {
            _handlerRegistrator.AddPropertyHandler(action, filter);
            return GetBuilder();
        }

        public TSubscriptionBuilder AddPropertyHandler<TProperty>(Action<PropertyChangeInfo<TProperty>> action, EventFilter filter)
        {
            _handlerRegistrator.AddPropertyHandler(action, filter);
            return GetBuilder();
        }

        public TSubscriptionBuilder AddCollectionHandler(Action<CollectionChangeInfo<object>> action, EventFilter filter)
        {
            _handlerRegistrator.AddCollectionHandler(action, filter);
            return GetBuilder();
        }

        public TSubscriptionBuilder AddCollectionHandler<TItem>(Action<CollectionChangeInfo<TItem>> action, EventFilter filter)
        {
            _handlerRegistrator.AddCollectionHandler(action, filter);
            return GetBuilder();
        }

        /// <summary>
        /// Collection adapters are wrapped in a CollectionChangedAdapterWrapper and keyed by the
        /// collection type they handle; property adapters below are keyed by the adapter's own
        /// runtime type.
        /// </summary>
        public TSubscriptionBuilder AddCollectionAdapter<TCollection>(ICollectionChangedAdapter<TCollection> adapter)
        {
            var wrapper = new CollectionChangedAdapterWrapper<TCollection>(adapter);
            _settings.CollectionAdapters.Add(typeof(TCollection), wrapper);
            return GetBuilder();
        }

        public TSubscriptionBuilder AddPropertyAdapter(IPropertyChangeAdapter adapter)
        {
            _settings.PropertyAdapters.Add(adapter.GetType(), adapter);
            return GetBuilder();
        }

        /// <summary>
        /// Each call makes a new tree helper over this builder's settings, behind a decorator that
        /// gives it the typed root view model interface.
        /// </summary>
        protected IViewModelSubscriptionHelper<TRootVm> BuildBase() =>
            new SubscriptionHelperDecorator<TRootVm>(new ViewModelTreeSubscriptionHelper(_settings));


        protected abstract TSubscriptionBuilder GetBuilder();
    }
}
