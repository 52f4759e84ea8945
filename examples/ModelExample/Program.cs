using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.Model.Example
{
    // Runs a client program's connection calls against the application server given as
    // "host:port" (127.0.0.1:21321 by default): the configurations, the administrator's login
    // and a wrong password, an access token, an empty server name and the servers' search.
    // No protection key is present here: the administrator's login stays refused with the
    // licence error.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string server = args.Length > 0 ? args[0] : "127.0.0.1:21321";
            DataFormatterSettings.InitializeClientAppSettings(typeof(Program).Assembly);
            Guid? configuration = null;
            Run("GetConfigurations", () =>
            {
                var configurations = ServerConnection.GetConfigurations("Administrator", string.Empty, server);
                configuration = configurations.FirstOrDefault().Key;
                return string.Join(", ", configurations.Select(c => c.Key + " " + c.Value));
            });
            Run("Open Administrator", () => ServerConnection.Open("Administrator", string.Empty, server, configuration).ToString());
            Run("Open wrong password", () => ServerConnection.Open("Administrator", "wrong", server, configuration).ToString());
            Run("Open empty server", () => ServerConnection.Open("Administrator", string.Empty, string.Empty, configuration).ToString());
            string token = null;
            Run("GenerateToken", () => token = ServerConnection.GenerateToken("Administrator", string.Empty, server, "example", configuration).AccessToken);
            Run("OpenWithToken issued", () => ServerConnection.OpenWithToken(server, token, configuration).ToString());
            Run("OpenWithToken not issued", () => ServerConnection.OpenWithToken(server, token + "x", configuration).ToString());
            Run("FindServers", () =>
            {
                using (var searcher = new ServerSearcher())
                    return string.Join(", ", searcher.FindServers().Select(s => s.ToString()));
            });
            return 0;
        }

        private static void Run(string job, Func<string> call)
        {
            try
            {
                Console.WriteLine(job + ": " + call());
            }
            catch (Exception e)
            {
                Console.WriteLine(job + ": " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
