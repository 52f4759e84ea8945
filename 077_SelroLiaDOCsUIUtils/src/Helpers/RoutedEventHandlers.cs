namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// Handler of a routed event carrying a number (IntRoutedEventArgs).
	/// </summary>
	public delegate void IntRoutedEventHandler(object sender, IntRoutedEventArgs e);

	/// <summary>
	/// Handler of a routed event telling of a change of a collection (CollectionChangedRoutedEventArgs).
	/// </summary>
	public delegate void CollectionChangedRoutedEventHandler(object sender, CollectionChangedRoutedEventArgs e);
}
