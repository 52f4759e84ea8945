using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // The project manager's references in the system session, as the setup's packages make them
    // (ProjectManagement.xml, Dependencies.xml): the session's catalogue finds them by 056's ids
    // and gives 056's references, whose required parameters and kinds of element are there, and
    // the session holds the project-management licence. Creating the project stops on the server
    // (README, 056).
    public class ProjectManagerTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public ProjectManagerTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        [Fact]
        public void TheSetupsProjectManagementReferencesServeTheProjectManager()
        {
            new AssemblyLoader("SelroLia.DOCs.ProjectManagement.dll").LoadAssembly();

            var reference = Assert.IsType<ProjectManagementReference>(_connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId).CreateReference());
            Assert.True(reference.Classes.Project.IsProject && reference.Classes.Project.IsProjectElement);
            Assert.True(reference.Classes.Task.IsTask && !reference.Classes.Task.IsProject);
            Assert.IsType<DependenciesReference>(_connection.ReferenceCatalog.Find(DependenciesReference.ReferenceId).CreateReference());
            Assert.True(_connection.HasLicense(LicenseFunction.EditProjects));
        }
    }
}
