namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// Handler of a change of a bool property.
	/// </summary>
	public delegate void BooleanPropertyEventHandler(object sender, BooleanPropertyEventArgs e);
}
