namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Делегат метода для передачи в операцию в качестве Callback метода.
	/// </summary>
	public delegate void DelegateActionCallBack();
}
