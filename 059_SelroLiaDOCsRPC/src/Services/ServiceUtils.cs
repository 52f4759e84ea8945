/*
 * Holds one compiled, shared regex that matches whole runs of word characters.
 */
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.RPC.Services
{
    internal static class ServiceUtils
    {
        public static readonly Regex NamedPipeRegex = new Regex(@"\b\w+\b", RegexOptions.Compiled);
    }
}
