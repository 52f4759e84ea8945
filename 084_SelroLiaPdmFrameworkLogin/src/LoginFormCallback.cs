using SelroLia.DOCs.Common.Connection;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// Told the outcome of each connect the login window makes (with the parameters it connected
	/// with), before the window saves them and goes on loading or shows the error.
	/// </summary>
	internal delegate void LoginFormCallback( ConnectionResultInternal result, ConnectionParameters parameters );
}
