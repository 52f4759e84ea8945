/*
 * Picks the domain authentication implementation for the running OS: SSPI contexts on Windows and
 * GSS contexts on other systems. Callers get only the interfaces, so the rest of the code stays
 * platform-neutral.
 */
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication;
internal static class AuthContexelreRio
{
    public static IAuthClientContext CreateAuthClientContext(string? servicePrincipalName)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new SspiClientContext(servicePrincipalName!);
        }
        else
        {
            // GSS needs a service principal name on non-Windows systems, so a null or empty name
            // fails here; on Windows the name is passed on unchecked.
            if (string.IsNullOrEmpty(servicePrincipalName))
            {
                throw new InvalidOperationException("Для Linux необходимо указать имя субъекта-службы (SPN)");
            }

            return new GssClientContext(servicePrincipalName);
        }
    }

    public static IAuthServerContext CreateAuthServerContext(string? ldapUrl = null)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new SspiServerContext();
        }
        else
        {
            // An empty LDAP URL is treated like none and goes to the parameterless constructor.
            if (!string.IsNullOrEmpty(ldapUrl))
            {
                return new GssServerContext(ldapUrl);
            }

            return new GssServerContext();
        }
    }
}
