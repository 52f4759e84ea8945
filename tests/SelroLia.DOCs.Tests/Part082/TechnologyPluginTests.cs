using System.Linq;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.Tests.Part050;
using SelroLia.Model.Technology.References.Materials;
using SelroLia.Model.Technology.References.TechnologyElements.Tables;
using Xunit;

namespace SelroLia.DOCs.Tests.Part082
{
    // 082's plug-in loaded inside the system session as a session loads its system applications
    // (ApplicationsManager.LoadApplication: the model's AssemblyLoader on the application's file):
    // RegisterPlugin asks the session's catalog for the process, equipment, computations and elements
    // references and registers the factories of those it finds, then the references it keys by
    // their fixed ids.
    public class TechnologyPluginTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        [Fact]
        public void TechnologyApplication_LoadedInTheSystemSession_RegistersItsReferences()
        {
            var application = ApplicationsManager.GetSystemApplicationsModels()
                .Single(a => a.AssemblyPath == "SelroLia.Model.Technology.dll");

            new AssemblyLoader(application.AssemblyPath).LoadAssembly();

            Assert.Equal(typeof(TechProcessMaterialsReference), ReferenceManager.GetReferenceType(TechProcessMaterialsReference.ReferenceId));
            Assert.Equal(typeof(TablesReference), ReferenceManager.GetReferenceType(TablesReference.ReferenceId));
        }
    }
}
