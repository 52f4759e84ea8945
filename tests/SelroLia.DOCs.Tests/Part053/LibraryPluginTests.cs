using System;
using System.IO;
using System.Reflection;
using SelroLia.DOCs.Common.Plugins;
using Xunit;

namespace SelroLia.DOCs.Tests.Part053
{
    // 053's plug-in library loaded as 050's plug-in loader (Internal/Plugins/ModelAssemblyCache,
    // left out of 050's build) does it: the loader finds the assembly's IPluginLibrary type, creates
    // it and calls RegisterPlugin; the libraries' references are then known to 050's reference
    // manager, with no session.
    public class LibraryPluginTests
    {
        static string BinDir => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        static string PartBin => Path.Combine(Path.GetFullPath(Path.Combine(BinDir, "..", "..", "..", "..")),
            "053_SelroLiaDOCsModelReferencesLibra", "bin", Path.GetFileName(BinDir));

        [Fact]
        public void RegisterPlugin_MakesTheLibraryReferencesKnownToTheModel()
        {
            var model = Assembly.LoadFrom(Path.Combine(PartBin, "SelroLia.DOCs.Model.dll"));
            var pluginInterface = model.GetType("SelroLia.DOCs.Model.Plugins.IPluginLibrary", true);

            var loader = new AssemblyLoader(Path.Combine(PartBin, "SelroLia.DOCs.Model.Libraries.dll"));
            var pluginType = loader.GetInterfaceInAssembly(pluginInterface, true);
            var plugin = pluginType.Assembly.CreateInstance(pluginType.FullName);
            pluginInterface.GetMethod("RegisterPlugin").Invoke(plugin, null);

            var getReferenceType = model.GetType("SelroLia.DOCs.Model.Internal.ReferenceManager", true)
                .GetMethod("GetReferenceType", BindingFlags.Public | BindingFlags.Static);
            foreach (var name in new[] { "LibraryReference", "RestrictiveListsReference", "LibraryElementsUsageRulesReference" })
            {
                var referenceType = pluginType.Assembly.GetType("SelroLia.DOCs.Model.References.Libraries." + name, true);
                var referenceId = (Guid)referenceType.GetField("ReferenceId").GetValue(null);
                Assert.Same(referenceType, getReferenceType.Invoke(null, new object[] { referenceId }));
            }
        }
    }
}
