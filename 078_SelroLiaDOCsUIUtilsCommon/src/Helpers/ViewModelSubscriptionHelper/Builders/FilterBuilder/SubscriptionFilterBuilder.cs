/*
 * Builds filters for view-model change events as a fluent chain. Root starts a path at the root
 * type. Each Property or Item call returns a new builder typed at the value it reaches, over the
 * path that Path.AddNode returns with one more node. Any and AnyWithChildren end the path with a
 * wildcard node. Any builder along the chain can hand its path filter to GetEventFilter, or be
 * combined with others through Or and And.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.FilterBuilder
{
	/// <summary>
	/// A filter whose path is complete.
	/// </summary>
	public interface IEndedFilterBuilder
	{
		/// <summary>
		/// Gives the filter for the path built so far.
		/// </summary>
		IPropertyPathFilter GetPathFilter();
	}

	/// <summary>
	/// A filter path ending at a value of type T, which may go on to its properties or items, or
	/// end with any of them.
	/// </summary>
	public interface IPropertyFilterBuilderWithAny<T> : IEndedFilterBuilder
	{
		/// <summary>
		/// Steps to a property of T, read from an expression such as x =&gt; x.Name.
		/// </summary>
		IPropertyFilterBuilderWithAny<TProperty> Property<TProperty>(Expression<Func<T, TProperty>> property);

		/// <summary>
		/// Steps to an item of the collection T, typed as TItem.
		/// </summary>
		IPropertyFilterBuilderWithAny<TItem> Item<TItem>();

		IEndedFilterBuilder Any();

		IEndedFilterBuilder AnyWithChildren();
	}

	/// <summary>
	/// Starts filter paths at a root type and turns them into event filters.
	/// </summary>
	public static class SubscriptionFilterBuilder
	{
		/// <summary>
		/// The root node has no property name and is typed as TVm.
		/// </summary>
		public static IPropertyFilterBuilderWithAny<TVm> Root<TVm>() =>
			new PropertyFilterBuilder<TVm>(new FilterPropertyPath(new FilterPathNode(PathNodeType.Root, null, typeof(TVm), null)));

		public static EventFilter GetEventFilter(IEndedFilterBuilder builder) => new EventFilter(builder.GetPathFilter());

		/// <summary>
		/// Each builder's filter is taken at once and joined with Or; And does the same with And.
		/// </summary>
		public static IEndedFilterBuilder Or(params IEndedFilterBuilder[] builders) =>
			new CompositeEndedFilterBuilder(new PropertyPathCompositeFilter(false, PropertyPathCompositeFilter.OpType.Or, builders.Select(x => x.GetPathFilter()).ToArray()));

		public static IEndedFilterBuilder And(params IEndedFilterBuilder[] builders) =>
			new CompositeEndedFilterBuilder(new PropertyPathCompositeFilter(false, PropertyPathCompositeFilter.OpType.And, builders.Select(x => x.GetPathFilter()).ToArray()));

		/// <summary>
		/// The base, EndedPathFilterBuilder, holds the path as Path and gives its filter.
		/// </summary>
		private sealed class PropertyFilterBuilder<T> : EndedPathFilterBuilder, IPropertyFilterBuilderWithAny<T>
		{
			public PropertyFilterBuilder(FilterPropertyPath path) : base(path)
			{
			}

			public IPropertyFilterBuilderWithAny<TProperty> Property<TProperty>(Expression<Func<T, TProperty>> property)
			{
				// Only a member access is accepted: x => x.Name passes, while x => (object)x.Count
				// is a conversion and throws. For x => x.Name.Length only the last member, Length,
				// is used.
				if (!(property.Body is MemberExpression member))
					throw new ArgumentException("The expression must read a property", nameof(property));

				// The node takes the member's name and the type TProperty, so the chain goes on
				// typed at the property's value.
				return new PropertyFilterBuilder<TProperty>(Path.AddNode(new FilterPathNode(PathNodeType.Property, member.Member.Name, typeof(TProperty), null)));
			}

			/// <summary>
			/// TItem is not checked against T; the caller names the item type.
			/// </summary>
			public IPropertyFilterBuilderWithAny<TItem> Item<TItem>() =>
				new PropertyFilterBuilder<TItem>(Path.AddNode(new FilterPathNode(PathNodeType.CollectionItem, null, typeof(TItem), null)));

			/// <summary>
			/// The wildcard nodes are typed as object and end the chain, since no further step is
			/// offered.
			/// </summary>
			public IEndedFilterBuilder Any() =>
				new EndedPathFilterBuilder(Path.AddNode(new FilterPathNode(PathNodeType.Any, null, typeof(object), null)));

			public IEndedFilterBuilder AnyWithChildren() =>
				new EndedPathFilterBuilder(Path.AddNode(new FilterPathNode(PathNodeType.AnyWithChildren, null, typeof(object), null)));
		}
	}
}
