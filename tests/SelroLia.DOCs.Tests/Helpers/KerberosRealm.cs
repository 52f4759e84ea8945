using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// A Kerberos realm of the test's own: Debian's MIT KDC (krb5-kdc, krb5-admin-server) on a
    /// free port of 127.0.0.1, its database and krb5.conf in a temporary folder, a service
    /// principal with its keytab and a client principal with its keytab. Programs find it through
    /// the environment (ServerEnvironment, ClientEnvironment).
    /// </summary>
    internal sealed class KerberosRealm : IDisposable
    {
        public const string Realm = "DOCS.TEST";

        private readonly string _folder;
        private readonly Process _kdc;

        public KerberosRealm(string service, string client)
        {
            _folder = Path.Combine(Path.GetTempPath(), "docs-krb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            int port = ConsoleProgram.GetFreePort();
            ServicePrincipal = service + "@" + Realm;
            ClientPrincipal = client + "@" + Realm;

            File.WriteAllText(Path.Combine(_folder, "kdc.conf"),
                "[kdcdefaults]\n kdc_listen = 127.0.0.1:" + port + "\n kdc_tcp_listen = 127.0.0.1:" + port + "\n" +
                "[realms]\n " + Realm + " = {\n  database_name = " + Path.Combine(_folder, "principal") + "\n" +
                "  key_stash_file = " + Path.Combine(_folder, "stash") + "\n  acl_file = " + Path.Combine(_folder, "kadm5.acl") + "\n }\n");
            File.WriteAllText(Path.Combine(_folder, "krb5.conf"),
                "[libdefaults]\n default_realm = " + Realm + "\n dns_lookup_realm = false\n dns_lookup_kdc = false\n rdns = false\n" +
                "[realms]\n " + Realm + " = {\n  kdc = 127.0.0.1:" + port + "\n }\n");

            Run("/usr/sbin/kdb5_util", "create -r " + Realm + " -s -P master");
            foreach (var (principal, keytab) in new[] { (ServicePrincipal, ServiceKeytab), (ClientPrincipal, ClientKeytab) })
            {
                Run("/usr/sbin/kadmin.local", "-r " + Realm + " -q \"addprinc -randkey " + principal + "\"");
                Run("/usr/sbin/kadmin.local", "-r " + Realm + " -q \"ktadd -k " + keytab + " " + principal + "\"");
            }

            _kdc = Process.Start(StartInfo("/usr/sbin/krb5kdc", "-n -r " + Realm));
            _kdc.BeginOutputReadLine();
            _kdc.BeginErrorReadLine();
            var stopwatch = Stopwatch.StartNew();
            while (!Listening(port) && stopwatch.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(200);
        }

        public string ServicePrincipal { get; }

        public string ClientPrincipal { get; }

        private string ServiceKeytab => Path.Combine(_folder, "service.keytab");

        private string ClientKeytab => Path.Combine(_folder, "client.keytab");

        /// <summary>
        /// A server accepts with the service principal's keytab.
        /// </summary>
        public IDictionary<string, string> ServerEnvironment => new Dictionary<string, string>
        {
            ["KRB5_CONFIG"] = Path.Combine(_folder, "krb5.conf"),
            ["KRB5_KTNAME"] = ServiceKeytab,
        };

        /// <summary>
        /// A client gets its tickets with the client principal's keytab, into a cache of its own.
        /// </summary>
        public IDictionary<string, string> ClientEnvironment => new Dictionary<string, string>
        {
            ["KRB5_CONFIG"] = Path.Combine(_folder, "krb5.conf"),
            ["KRB5_CLIENT_KTNAME"] = ClientKeytab,
            ["KRB5CCNAME"] = "MEMORY:docs-tests",
        };

        public void Dispose()
        {
            if (!_kdc.HasExited)
                _kdc.Kill();
            _kdc.WaitForExit(10000);
            _kdc.Dispose();
            Directory.Delete(_folder, true);
        }

        private ProcessStartInfo StartInfo(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["KRB5_CONFIG"] = Path.Combine(_folder, "krb5.conf");
            startInfo.EnvironmentVariables["KRB5_KDC_PROFILE"] = Path.Combine(_folder, "kdc.conf");
            return startInfo;
        }

        private void Run(string program, string arguments)
        {
            using (var process = Process.Start(StartInfo(program, arguments)))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + " " + arguments + ": " + output);
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    client.Connect(System.Net.IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }
    }
}
