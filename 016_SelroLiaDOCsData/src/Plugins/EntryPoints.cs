/*
 * Plugin contracts: the server side registers, handles connection openings with a callback for
 * notifying the client side, and returns client assembly bytes. The client side registers and
 * answers string requests.
 */
using System.Threading.Tasks;

namespace SelroLia.DOCs.Data.Plugins
{
	public interface IAppServerPlugin
	{
		void Register();

		Task<PluginResult> OnOpeningConnection(ConnectionParameters connectionParameters, IClientPluginCallback callback);

		byte[] GetClientSideAssembly();
	}

	public interface IClientSidePlugin
	{
		void Register();

		string ProcessRequest(string data);
	}
	public interface IClientPluginCallback
	{
		Task<string> NotifyClientPlugin(string data);
	}
}
