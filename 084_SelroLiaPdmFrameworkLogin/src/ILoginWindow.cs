using System;
using SelroLia.DOCs.Common.Connection;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// What the login view model asks of its window: the saved connections, the loading mode, error
	/// display, progress and closing with a result.
	/// </summary>
	internal interface ILoginWindow : ILoginProgress
	{
		ConnectionParameterManager Connections { get; }

		/// <summary>
		/// True while the window only shows progress (auto-connect or a connect under way).
		/// </summary>
		bool IsLoadingMode { get; set; }

		void OnError( string error, string caption, Exception exception );

		/// <summary>
		/// Closes the window with the result; a given callback is disconnected first.
		/// </summary>
		void Close( bool dialogResult, IConnectCallback connectCallback );
	}
}
