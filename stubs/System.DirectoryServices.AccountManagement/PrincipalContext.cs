// Stand-in for the Windows account directory (System.DirectoryServices.AccountManagement): the
// store that principals are looked up in. The machine store is this machine's accounts and groups
// (/etc/passwd, /etc/group). There is no domain here: binding a domain store fails, as the real
// library does when no domain controller answers. No password can be checked here, so no
// credentials pass.
using System.Collections.Generic;
using System.IO;

namespace System.DirectoryServices.AccountManagement
{
	public class PrincipalContext : IDisposable
	{
		public PrincipalContext(ContextType contextType) : this(contextType, null)
		{
		}

		public PrincipalContext(ContextType contextType, string name)
		{
			if (contextType == ContextType.Domain)
			{
				throw new InvalidOperationException(
					$"The domain '{name ?? "(of this machine)"}' could not be contacted: this machine belongs to no domain.");
			}

			if (!string.IsNullOrEmpty(name) && !IsThisMachine(name))
			{
				throw new InvalidOperationException($"The machine '{name}' could not be contacted.");
			}

			ContextType = contextType;
		}

		public ContextType ContextType { get; }

		public string ConnectedServer => Environment.MachineName;

		/// <summary>No password store can be read here: no account passes.</summary>
		public bool ValidateCredentials(string userName, string password) => false;

		public void Dispose()
		{
		}

		internal static bool IsThisMachine(string name) =>
			string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
			string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase) || name == ".";

		internal const string PasswdPath = "/etc/passwd";
		internal const string GroupPath = "/etc/group";

		/// <summary>The fields of each entry of a colon-separated account file (comments skipped).</summary>
		internal static IEnumerable<string[]> ReadEntries(string path)
		{
			if (!File.Exists(path))
			{
				yield break;
			}

			foreach (var line in File.ReadAllLines(path))
			{
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}

				yield return line.Split(':');
			}
		}
	}
}
