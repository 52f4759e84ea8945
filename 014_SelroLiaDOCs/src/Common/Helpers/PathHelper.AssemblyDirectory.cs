using System.IO;
using System.Reflection;

namespace SelroLia.DOCs.Common.Helpers
{
    public static partial class PathHelper
    {
        /// <summary>
        /// The folder the product's assemblies are in (the program's folder).
        /// </summary>
        public static string AssemblyDirectory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }
}
