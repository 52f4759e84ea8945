/*
 * Single entry point that runs RegisterKnownTypes().Register on each call.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FileServer.Contract
{
	public static class RegisterData
	{
		public static void Register()
		{
			new RegisterKnownTypes().Register();
		}
	}
}
