/*
 * Holds one process-wide mutable flag, IsUniversal, false until set.
 */
namespace SelroLia.DOCs.Common.Connection
{
    internal static class LoginGateSettings
    {
        public static bool IsUniversal;
    }
}
