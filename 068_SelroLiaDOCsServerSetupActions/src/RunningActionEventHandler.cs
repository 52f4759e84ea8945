namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Handler signature invoked with the data of a running action.
	/// </summary>
	public delegate void RunningActionEventHandler(ActionEventArgs args);
}
