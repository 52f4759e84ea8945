/*
 * Sorts execution places into server side (Server, WebService) and client side (the WPF, WinForms
 * and Avalonia clients), and maps each place to an upper-case define symbol.
 */
namespace SelroLia.DOCs.Model.Macros
{
	public static class ExecutionPlaceExtensions
	{
		public static bool IsOnServerSide(this ExecutionPlace executionPlace)
		{
			return executionPlace == ExecutionPlace.Server || executionPlace == ExecutionPlace.WebService;
		}

		public static bool IsOnClientSide(this ExecutionPlace executionPlace)
		{
			return executionPlace == ExecutionPlace.WpfClient ||
				executionPlace == ExecutionPlace.WinFormsClient ||
				executionPlace == ExecutionPlace.AvaloniaClient;
		}

		/// <summary>
		/// Any value not named in the switch returns null instead of a symbol, so callers must
		/// handle a missing define.
		/// </summary>
		public static string GetDefineOption(this ExecutionPlace executionPlace)
		{
			switch (executionPlace)
			{
				case ExecutionPlace.Server:
					return "SERVER";
				case ExecutionPlace.WinFormsClient:
					return "WINFORMSCLIENT";
				case ExecutionPlace.WpfClient:
					return "WPFCLIENT";
				case ExecutionPlace.WebService:
					return "WEBSERVICE";
				case ExecutionPlace.AvaloniaClient:
					return "AVALONIACLIENT";
				default:
					return null;
			}
		}
	}
}
