namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// Stage of the login window: entering the parameters, connecting to the server, loading the
	/// client after the server accepted the user.
	/// </summary>
	public enum LoginState
	{
		Input = 0,
		Connecting = 1,
		Loading = 2
	}
}
