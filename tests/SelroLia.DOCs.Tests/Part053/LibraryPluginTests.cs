using System;
using System.Linq;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.Model.References.Libraries;
using Xunit;

namespace SelroLia.DOCs.Tests.Part053
{
    // 053's plug-in loaded as a session loads its system applications (ApplicationsManager.LoadApplication:
    // the model's AssemblyLoader on the application's file): the model's assembly cache finds the
    // assembly's PluginLibrary and registers it; no session is needed for that.
    public class LibraryPluginTests
    {
        [Fact]
        public void LibrariesApplication_LoadedByTheModel_RegistersItsReferences()
        {
            var application = ApplicationsManager.GetSystemApplicationsModels()
                .Single(a => a.AssemblyPath == "SelroLia.DOCs.Model.Libraries.dll");

            new AssemblyLoader(application.AssemblyPath).LoadAssembly();

            Assert.Equal(typeof(LibraryReference), ReferenceManager.GetReferenceType(LibraryReference.ReferenceId));
            Assert.Equal(typeof(RestrictiveListsReference), ReferenceManager.GetReferenceType(RestrictiveListsReference.ReferenceId));
            Assert.Equal(typeof(LibraryElementsUsageRulesReference), ReferenceManager.GetReferenceType(LibraryElementsUsageRulesReference.ReferenceId));
        }

        [Fact]
        public void PluginLibrary_IsKeptOncePerType_AndAssembliesWithoutOneAreSkipped()
        {
            new AssemblyLoader("SelroLia.DOCs.Model.Libraries.dll").LoadAssembly();
            new AssemblyLoader("SelroLia.DOCs.Model.Libraries.dll").LoadAssembly();
            new AssemblyLoader("SelroLia.DOCs.Common.dll").LoadAssembly();

            Assert.Single(AssemblyLoader.Cache.Plugins.OfType<PluginLibrary>());
        }
    }
}
