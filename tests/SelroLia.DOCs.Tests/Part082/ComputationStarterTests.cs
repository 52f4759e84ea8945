using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Tests.Part050;
using SelroLia.Model.Technology.References.Computations;
using SelroLia.Technology.References;
using Xunit;

namespace SelroLia.DOCs.Tests.Part082
{
    // 082's computations starter in the system session on the setup's Technology.xml: a computation
    // saved in the computations reference is offered as the starter's entry point and, run as a
    // system event handler runs its entry point, works on the technological process it is run for.
    public class ComputationStarterTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public ComputationStarterTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        [Fact]
        public void AComputationRunsThroughTheStarterOnATechnologicalProcess()
        {
            var process = Run("Rename", "ТекущийТехпроцесс.Изменить(); ТекущийТехпроцесс.Наименование = \"Turned\"; ТекущийТехпроцесс.Сохранить();");
            Assert.Equal("Turned", process.Name.Value);
        }

        // A parameter written by its name through the generic accessor takes the macro's value
        // (a proxy from the macro's domain).
        [Fact]
        public void AComputationWritesAParameterOfTheProcessByItsName()
        {
            var process = Run("Rename by name", "ТекущийТехпроцесс.Изменить(); ТекущийТехпроцесс[\"Name\"] = \"Turned\"; ТекущийТехпроцесс.Сохранить();");
            Assert.Equal("Turned", process.Name.Value);
        }

        // A list row added to the saved process is saved with it: the server tells new rows from
        // stored ones by the rows' Guids.
        [Fact]
        public void AComputationAddsAListRowToTheSavedProcess()
        {
            var process = Run("Add material", "ТекущийТехпроцесс.СоздатьОбъектСписка(\"Materials\").Сохранить(); ТекущийТехпроцесс.Сохранить();");
            Assert.Single(process.MaterialGroup.Objects);
        }

        // Saves a process and a computation of the given code, runs the computation on the process
        // through the starter's entry point and reads the process back.
        TechnologicalProcess Run(string name, string code)
        {
            new AssemblyLoader("SelroLia.Model.Technology.dll").LoadAssembly();
            var processes = new TechnologicalProcessReference(_connection);
            var process = (TechnologicalProcess)processes.CreateReferenceObject(processes.Classes.TechnologyProcess);
            process.Name.Value = "Turning";
            process.EndChanges();

            var computations = (ComputationsReference)_connection.ReferenceCatalog.Find(ComputationsReference.ReferenceGuid).CreateReference();
            var computation = (ComputationObject)computations.CreateReferenceObject(computations.Classes.Computation);
            computation.Name.Value = name;
            computation.Code.Value = code;
            computation.EndChanges();

            var starter = ReferenceCatalog.GetSystemEventHandlers(processes.ParameterGroup.Guid).Single(h => h.Guid == new Guid("cce1d133-116a-4098-acff-4f76804f10b9"));
            var entryPoint = ((IEntryPointWithConnectionProvider)starter).GetEntryPoints(_connection).Single(e => e.Title == name);
            starter.Run(new MacroContext(process), entryPoint.Name);

            return (TechnologicalProcess)new TechnologicalProcessReference(_connection).Find(process.Id);
        }
    }
}
