using System;

namespace SelroLia.DOCs.Server.Common.Hosting
{
	/// <summary>
	/// A server program's service as <see cref="HostBuilderHelper"/> runs it: started once when the
	/// host starts, stopped once when it stops, then disposed.
	/// </summary>
	public interface IServiceImplementation : IDisposable
	{
		/// <summary>
		/// Starts the service; an exception stops the host.
		/// </summary>
		void Start();

		/// <summary>
		/// Stops the service.
		/// </summary>
		void Stop();

		/// <summary>
		/// The console window's title when the service runs as a console program.
		/// </summary>
		string GetConsoleTitle();
	}
}
