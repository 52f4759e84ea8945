using System.Linq;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // 056's plug-in loaded as a session loads its system applications (ApplicationsManager.LoadApplication:
    // the model's AssemblyLoader on the application's file): the model's assembly cache finds the
    // assembly's PluginLibrary and registers its references. No session can be opened here: the
    // registration goes as far as its references, then asks the open connection's catalogue and mail
    // (the interoperational-time reference, the mail task fields) and stops.
    public class ProjectManagementPluginTests
    {
        [Fact]
        public void ProjectManagementApplication_LoadedByTheModel_RegistersItsReferences_UntilItNeedsTheSession()
        {
            var application = ApplicationsManager.GetSystemApplicationsModels()
                .Single(a => a.AssemblyPath == "SelroLia.DOCs.ProjectManagement.dll");

            try
            {
                new AssemblyLoader(application.AssemblyPath).LoadAssembly();
            }
            catch (System.InvalidOperationException)
            {
                // Without a session: "No connection to the server is open".
            }

            Assert.Equal(typeof(ProjectManagementReference), ReferenceManager.GetReferenceType(ProjectManagementReference.ReferenceId));
            Assert.Equal(typeof(DependenciesReference), ReferenceManager.GetReferenceType(DependenciesReference.ReferenceId));
        }
    }
}
