using System;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
	/// <summary>
	/// Adds handlers (with the filter of the paths they watch) and adapters; each call returns the
	/// builder, so calls chain.
	/// </summary>
	public interface ISubscriptionHelperBuilderBase<TRootVm, out TSubscriptionBuilder>
		where TSubscriptionBuilder : ISubscriptionHelperBuilderBase<TRootVm, TSubscriptionBuilder>
	{
		TSubscriptionBuilder AddPropertyHandler(Action<PropertyChangeInfo<object>> action, EventFilter filter);

		TSubscriptionBuilder AddPropertyHandler<TProperty>(Action<PropertyChangeInfo<TProperty>> action, EventFilter filter);

		TSubscriptionBuilder AddCollectionHandler(Action<CollectionChangeInfo<object>> action, EventFilter filter);

		TSubscriptionBuilder AddCollectionHandler<TItem>(Action<CollectionChangeInfo<TItem>> action, EventFilter filter);

		TSubscriptionBuilder AddCollectionAdapter<TCollection>(ICollectionChangedAdapter<TCollection> adapter);

		TSubscriptionBuilder AddPropertyAdapter(IPropertyChangeAdapter adapter);
	}

	/// <summary>
	/// Builds a helper that the caller subscribes to its roots.
	/// </summary>
	public interface ISubscriptionHelperBuilder<TRootVm> : ISubscriptionHelperBuilderBase<TRootVm, ISubscriptionHelperBuilder<TRootVm>>
	{
		IViewModelSubscriptionHelper<TRootVm> Build();
	}

	/// <summary>
	/// Builds the subscription of one root, switched on by On.
	/// </summary>
	public interface ISimpleSubscriptionHelperBuilder<TRootVm> : ISubscriptionHelperBuilderBase<TRootVm, ISimpleSubscriptionHelperBuilder<TRootVm>>
	{
		ISwitchableSubscription On();
	}

	/// <summary>
	/// A subscription that can be switched off and on again.
	/// </summary>
	public interface ISwitchableSubscription
	{
		bool IsActive { get; }

		void On();

		void Off();
	}
}
