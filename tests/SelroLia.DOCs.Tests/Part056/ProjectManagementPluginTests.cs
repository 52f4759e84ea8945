using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // 056's plug-in loaded inside the system session as a session loads its system applications
    // (ApplicationsManager.LoadApplication: the model's AssemblyLoader on the application's file):
    // the model's assembly cache finds the assembly's PluginLibrary and registers its references,
    // then asks the session's catalogue for the interoperational-time reference and registers the
    // mail task fields with the session's mail, its last step.
    public class ProjectManagementPluginTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public ProjectManagementPluginTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        [Fact]
        public void ProjectManagementApplication_LoadedInTheSystemSession_RegistersItsReferencesAndMailFields()
        {
            var application = ApplicationsManager.GetSystemApplicationsModels()
                .Single(a => a.AssemblyPath == "SelroLia.DOCs.ProjectManagement.dll");

            new AssemblyLoader(application.AssemblyPath).LoadAssembly();

            Assert.Equal(typeof(ProjectManagementReference), ReferenceManager.GetReferenceType(ProjectManagementReference.ReferenceId));
            Assert.Equal(typeof(DependenciesReference), ReferenceManager.GetReferenceType(DependenciesReference.ReferenceId));
            Assert.Same(ProjectManagementMailTaskFields.CopyTo, _connection.Mail.GetMailField(ProjectManagementMailTaskFields.CopyTo.Name));
        }
    }
}
