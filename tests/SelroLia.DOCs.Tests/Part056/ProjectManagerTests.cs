using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.CriticalPath;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using DependencyType = SelroLia.DOCs.Model.Types.DependencyType;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // The project manager's references in the system session, as the setup's packages make them
    // (ProjectManagement.xml, Dependencies.xml): the session's catalogue finds them by 056's ids
    // and gives 056's references, whose required parameters and kinds of element are there, and
    // the session holds the project-management licence. A project with its works and their link is
    // saved on the server and its critical path computed; the project manager's Reload stops on the
    // server (README, 056).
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

        [Fact]
        public void AProjectSavedOnTheServerHasTheCriticalPathOfItsLinkedWorks()
        {
            new AssemblyLoader("SelroLia.DOCs.ProjectManagement.dll").LoadAssembly();
            var reference = (ProjectManagementReference)_connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId).CreateReference();

            var project = (Project)reference.CreateReferenceObject(reference.Classes.Project);
            project.Name.Value = "Plan";
            project.EndChanges();
            // Works are added to an executing project (ProjectManagementReference.ValidateNewReferenceObject).
            project.ChangeState(ProjectElementState.Executing);
            ProjectElement Work(string name, int hours)
            {
                var work = (ProjectElement)reference.CreateReferenceObject(project, reference.Classes.Task);
                work.Name.Value = name;
                work.Duration.Value = TimeSpan.FromHours(hours).Ticks;
                work.EndChanges();
                return work;
            }
            ProjectElement design = Work("Design", 16), build = Work("Build", 8), review = Work("Review", 1);
            project.ProjectManager.DependencyService.CreateDependency(design, build, DependencyType.FinishToStart, true, true);

            // The project's works are read back from the server; Review, linked to nothing, is no part of the path.
            var (works, dependencies) = CriticalPathCalculator.CalcCriticalPath(project).Value;
            Assert.Equal(new[] { "Build", "Design" }, works.Select(w => w.Name.Value).OrderBy(n => n));
            var link = Assert.Single(dependencies);
            Assert.Equal((design.SystemFields.Guid, build.SystemFields.Guid), (link.MasterTask, link.SlaveTask));
        }
    }
}
