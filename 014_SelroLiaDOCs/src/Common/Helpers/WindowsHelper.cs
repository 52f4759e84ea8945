/*
 * Answers questions about the current Windows user and machine. The identity methods return an
 * empty string or false on other platforms instead of calling Windows-only APIs.
 * IsComputerNameLocal does not check the platform; it compares a name against the local machine
 * aliases.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelroLia.DOCs.Common.Helpers
{
    public static class WindowsHelper
    {
        /// <summary>
        /// Returns the SID string of the account the process runs under.
        /// </summary>
        public static string GetSid()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return string.Empty;
            
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.User.Value;
            }
        }

        /// <summary>
        /// Returns the account name of the process identity.
        /// </summary>
        public static string GetIdentityName()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return string.Empty;
            
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.Name;
            }
        }

        public static bool IsUserAdministrator()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return false;
            
            // Any failure while checking the role is reported as not administrator.
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    var principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsComputerNameLocal(string computerName)
        {
            if (string.IsNullOrWhiteSpace(computerName))
                return false;

            // The part before the first slash or backslash is kept, e.g. "localhost/instance"
            // becomes "localhost".
            string computerNameWithoutPrefixes = computerName.Replace("/", "\\").Split('\\').First();

            return
                string.Equals(computerNameWithoutPrefixes, "localhost", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(computerNameWithoutPrefixes, "127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(computerNameWithoutPrefixes, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
