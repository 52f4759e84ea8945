namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	/// <summary>
	/// Kind of a node of a property path.
	/// </summary>
	public enum PathNodeType
	{
		None,
		/// <summary>The object the path starts from.</summary>
		Root,
		/// <summary>A property of the previous node's object.</summary>
		Property,
		/// <summary>An item of the previous node's collection.</summary>
		CollectionItem,
		/// <summary>Any property or item of the previous node (filters only).</summary>
		Any,
		/// <summary>Any property or item of the previous node and of its children (filters only).</summary>
		AnyWithChildren,
		/// <summary>A nested path repeated any number of times (filters only).</summary>
		Repeat
	}
}
