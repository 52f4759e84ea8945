using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.CriticalPath;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.WorkTime;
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
    // saved on the server and its critical path computed; on a calendar with working times the
    // project manager reloads the project, finds the broken link and moves the linked work.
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

        // The global calendar gets working times (weekdays 8:00-17:00) through the model, as an
        // administrator gives them; the works' ends are then counted in working hours.
        [Fact]
        public void TheProjectManagerReloadsAProjectAndMovesAWorkAfterTheWorkItIsLinkedTo()
        {
            new AssemblyLoader("SelroLia.DOCs.ProjectManagement.dll").LoadAssembly();
            var calendar = new GlobalParameterReference(_connection).GlobalCalendar;
            var workTimes = new WorkTimeReference(_connection);
            calendar.BeginChanges();
            foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday })
            {
                var workTime = (WorkTimeReferenceObject)workTimes.CreateReferenceObject(workTimes.Classes.Weekl);
                workTime.Name.Value = day.ToString();
                workTime.DayOfWeek.Value = (int)day;
                var interval = (WorkingInterval)workTime.CreateWorkTimeInterval(WorkingIntervalTypes.Keys.WorkingInterval);
                interval.Start.Value = new DateTime(2026, 1, 1, 8, 0, 0);
                interval.End.Value = new DateTime(2026, 1, 1, 17, 0, 0);
                interval.EndChanges();
                workTime.EndChanges();
                calendar.WorkingTimesLink.AddLinkedObject(workTime);
            }
            calendar.EndChanges();

            var reference = (ProjectManagementReference)_connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId).CreateReference();
            var monday = new DateTime(2026, 3, 2, 8, 0, 0);
            var project = (Project)reference.CreateReferenceObject(reference.Classes.Project);
            project.Name.Value = "Schedule";
            project.StartDate.Value = monday;
            project.EndDate.Value = monday.AddDays(5);
            project.EndChanges();
            project.ChangeState(ProjectElementState.Executing);
            var manager = project.ProjectManager;
            ProjectElement Work(string name, int hours)
            {
                var work = (ProjectElement)reference.CreateReferenceObject(project, reference.Classes.Task);
                work.Name.Value = name;
                work.StartDate.Value = monday;
                work.Duration.Value = TimeSpan.FromHours(hours).Ticks;
                work.RecalcEndDate();
                work.EndChanges();
                manager.DependencyService.CreateHierarchyDependencyForNewObject(work, true);
                return work;
            }
            ProjectElement design = Work("Design", 16), build = Work("Build", 8);
            // 16 working hours from Monday 8:00: Monday's 9 and Tuesday's 7.
            Assert.Equal(new DateTime(2026, 3, 3, 15, 0, 0), design.EndDate.Value);
            var dependency = (DependencyObject)manager.DependencyService.CreateDependency(design, build, DependencyType.FinishToStart, true, false);
            dependency.UseDelay.Value = true;
            dependency.EndChanges();

            Assert.Equal(new[] { "Build", "Design", "Schedule" }, manager.Reload().Select(x => x.Name.Value).OrderBy(n => n));
            var collision = Assert.Single(manager.CollisionService.CheckElementAndDependents(design));
            Assert.Equal((CollisionCategories.Dependencies, design, build), (collision.CollisionCategory, collision.Master, collision.Slave));

            manager.ComplyService.ComplyDependencies(design);
            Assert.Empty(manager.CollisionService.CheckElementAndDependents(design));
            // Build starts where Design ends and takes Tuesday's last 2 hours and Wednesday's first 6; it is saved so.
            var saved = (ProjectElement)_connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId).CreateReference().Find(build.SystemFields.Guid);
            Assert.Equal((new DateTime(2026, 3, 3, 15, 0, 0), new DateTime(2026, 3, 4, 14, 0, 0)), (saved.StartDate.Value, saved.EndDate.Value));
        }

        // A computed planning category's formula (NCalc) is checked when it is saved: it must parse
        // and name only the categories linked to it as its operands.
        [Fact]
        public void APlanningCategorysFormulaNamesOnlyTheCategoriesLinkedAsItsOperands()
        {
            new AssemblyLoader("SelroLia.DOCs.ProjectManagement.dll").LoadAssembly();
            var categories = new PlanningCategoriesReference(_connection);
            PlanningCategory Category(string name, string formula)
            {
                var category = (PlanningCategory)categories.CreateReferenceObject(categories.Classes.PlanningCategory);
                category.Name.Value = name;
                category.ShowForProjectElement.Value = true;
                category.IsManual.Value = formula == null;
                if (formula != null)
                    category.Expression.Value = formula;
                return category;
            }
            var cost = Category("Cost", null);
            cost.EndChanges();
            var total = Category("Total", "[Cost] * 2");
            total.AddProjectElementResLinks(cost);
            total.EndChanges();
            Assert.False(total.IsChanged);

            var unlinked = Category("Overtime", "[Cost] + [Hours]");
            unlinked.AddProjectElementResLinks(cost);
            Assert.Contains("Hours", Assert.Throws<InvalidOperationException>(() => unlinked.EndChanges()).Message);
            var unparsed = Category("Broken", "[Cost] *");
            unparsed.AddProjectElementResLinks(cost);
            Assert.Contains(unparsed.Expression.ParameterInfo.Name, Assert.Throws<InvalidOperationException>(() => unparsed.EndChanges()).Message);
        }
    }
}
