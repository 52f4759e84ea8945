/*
 * Lets callers describe the watched path with a lambda instead of a ready EventFilter. Each
 * overload starts from a fresh root filter builder for the view model type and lets the lambda
 * walk it to a path. It then converts the result to an EventFilter and forwards the handler and
 * filter to the builder's own method of the same name, returning that builder for chaining. The
 * overloads come in the same three shapes for the plain builder and for the simple,
 * view-model-bound one.
 */
using System;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.FilterBuilder;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder
{
    public static class SubscriptionHelperBuilderExtensions
    {
        /// <summary>
        /// Untyped form: the path lambda ends on any ended builder and the handler sees property
        /// values as object.
        /// </summary>
        public static ISubscriptionHelperBuilder<TVm> AddPropertyHandler<TVm>(this ISubscriptionHelperBuilder<TVm> builder,
            Action<PropertyChangeInfo<object>> action, Func<IPropertyFilterBuilderWithAny<TVm>, IEndedFilterBuilder> pathGetter)
        {
            var filterOwner = SubscriptionFilterBuilder.Root<TVm>();
            var filter = SubscriptionFilterBuilder.GetEventFilter(pathGetter.Invoke(filterOwner));

            return builder.AddPropertyHandler(action, filter);
        }

        /// <summary>
        /// Here the lambda must end on a typed property builder, which fixes TProperty, so the
        /// handler receives PropertyChangeInfo&lt;TProperty&gt; rather than object values.
        /// </summary>
        public static ISubscriptionHelperBuilder<TVm> AddPropertyHandler<TVm, TProperty>(this ISubscriptionHelperBuilder<TVm> builder,
            Action<PropertyChangeInfo<TProperty>> action, Func<IPropertyFilterBuilderWithAny<TVm>, IPropertyFilterBuilderWithAny<TProperty>> pathGetter)
        {
            var filterOwner = SubscriptionFilterBuilder.Root<TVm>();
            var filter = SubscriptionFilterBuilder.GetEventFilter(pathGetter.Invoke(filterOwner));

            return builder.AddPropertyHandler(action, filter);
        }

        /// <summary>
        /// The path lambda must finish with an ended builder, such as one of the two FilterBuilder
        /// classes, and collection changes arrive as CollectionChangeInfo&lt;object&gt;.
        /// </summary>
        public static ISubscriptionHelperBuilder<TVm> AddCollectionHandler<TVm>(this ISubscriptionHelperBuilder<TVm> builder,
            Action<CollectionChangeInfo<object>> action, Func<IPropertyFilterBuilderWithAny<TVm>, IEndedFilterBuilder> pathGetter)
        {
            var filterOwner = SubscriptionFilterBuilder.Root<TVm>();
            var filter = SubscriptionFilterBuilder.GetEventFilter(pathGetter.Invoke(filterOwner));

            return builder.AddCollectionHandler(action, filter);
        }


        #region Simple

        /// <summary>
        /// Same steps as the plain overloads above, but the simple builder's instance methods are
        /// called, so the chain keeps its ISimpleSubscriptionHelperBuilder type.
        /// </summary>
        public static ISimpleSubscriptionHelperBuilder<TVm> AddPropertyHandler<TVm>(this ISimpleSubscriptionHelperBuilder<TVm> builder,
            Action<PropertyChangeInfo<object>> action, Func<IPropertyFilterBuilderWithAny<TVm>, IEndedFilterBuilder> pathGetter)
        {
            var filterOwner = SubscriptionFilterBuilder.Root<TVm>();
            var filter = SubscriptionFilterBuilder.GetEventFilter(pathGetter.Invoke(filterOwner));

            return builder.AddPropertyHandler(action, filter);
        }

        public static ISimpleSubscriptionHelperBuilder<TVm> AddPropertyHandler<TVm, TProperty>(this ISimpleSubscriptionHelperBuilder<TVm> builder,
            Action<PropertyChangeInfo<TProperty>> action, Func<IPropertyFilterBuilderWithAny<TVm>, IPropertyFilterBuilderWithAny<TProperty>> pathGetter)
        {
            var filterOwner = SubscriptionFilterBuilder.Root<TVm>();
            var filter = SubscriptionFilterBuilder.GetEventFilter(pathGetter.Invoke(filterOwner));

            return builder.AddPropertyHandler(action, filter);
        }

        public static ISimpleSubscriptionHelperBuilder<TVm> AddCollectionHandler<TVm>(this ISimpleSubscriptionHelperBuilder<TVm> builder,
            Action<CollectionChangeInfo<object>> action, Func<IPropertyFilterBuilderWithAny<TVm>, IEndedFilterBuilder> pathGetter)
        {
            var filterOwner = SubscriptionFilterBuilder.Root<TVm>();
            var filter = SubscriptionFilterBuilder.GetEventFilter(pathGetter.Invoke(filterOwner));

            return builder.AddCollectionHandler(action, filter);
        }

        #endregion
    }
}
