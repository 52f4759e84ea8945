/*
 * Server-side plugin that admits a connection only when the client reports the same access level
 * as the server. Register caches the server's level once, and each OnOpeningConnection compares
 * the client's reported level against that cached value. Until Register runs, the server level
 * stays 0. GetClientSideAssembly supplies the client plugin's bytes from the folder of this
 * assembly.
 */
using System.IO;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.GuardNT;

namespace SelroLia.DOCs.Server.GuardNT
{
    public class AppServerPlugin : IAppServerPlugin
    {
        private const string _clientSideAssembly = "SelroLia.DOCs.GuardNT.ClientSide.dll";
        private uint _currentAccessLevel;

        public void Register()
        {
            _currentAccessLevel = GuardNTApi.GetCurrentAccessLevel();
        }

		public async Task<PluginResult> OnOpeningConnection(ConnectionParameters connectionParameters, IClientPluginCallback callback)
		{
			// Sends an empty payload and treats the reply as the client's level in decimal text.
			string clientDataString = await callback.NotifyClientPlugin(string.Empty).ConfigureAwait(false);
            bool clientDataParseSuccess = uint.TryParse(clientDataString, out uint clientLevel);
            if (clientDataParseSuccess)
			{
				return BuildResult(clientLevel == _currentAccessLevel, clientLevel, _currentAccessLevel);
			}
            // An unparsable reply counts as level 0, so it passes only if the server level is also
            // 0. For example, server level 3 fails with "Client access level = 0, Server access
            // level = 3".
            return BuildResult(_currentAccessLevel == 0, 0, _currentAccessLevel);
		}

		private PluginResult BuildResult(bool success, uint client, uint server)
		{
			return new PluginResult() { Success = success, Reason = success ? string.Empty : $"Client access level = {client}, Server access level = {server}" };
		}

		public byte[] GetClientSideAssembly()
        {
            string assemblyPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), _clientSideAssembly);
            if (!File.Exists(assemblyPath))
            {
                return null;
            }
            return File.ReadAllBytes(assemblyPath);
        }
    }
}
