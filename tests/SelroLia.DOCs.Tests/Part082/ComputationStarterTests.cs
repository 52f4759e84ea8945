using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Tests.Part050;
using SelroLia.Model.Technology.References.Computations;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Technology;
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

        // Run on a step, the macro model casts the current object to a step (the cast, called on the
        // proxy from the macro's domain, crashed Mono) and reaches its operation and process.
        [Fact]
        public void AComputationRunsOnAStepOfAProcess()
        {
            var process = Run("Rename from a step", "ТекущийТехпроцесс.Изменить(); ТекущийТехпроцесс.Наименование = \"Turned\"; ТекущийТехпроцесс.Сохранить();", true);
            Assert.Equal("Turned", process.Name.Value);
        }

        // A macro writes a global parameter through its accessor (the macro's value, a proxy, read as
        // the parameter accessor reads one).
        [Fact]
        public void AComputationWritesAGlobalParameter()
        {
            Run("Global", "ГлобальныйПараметр[\"Global calendar\"] = \"none\";");
            Assert.Equal("none", new GlobalParameterReference(_connection).Find("Global calendar").Value.Value);
        }

        // An operation's new step made from a prototype step is a copy of the prototype.
        [Fact]
        public void AnOperationCopiesAPrototypeStep()
        {
            new AssemblyLoader("SelroLia.Model.Technology.dll").LoadAssembly();
            var processes = new TechnologicalProcessReference(_connection);
            var process = (TechnologicalProcess)processes.CreateReferenceObject(processes.Classes.TechnologyProcess);
            process.Name.Value = "Turning";
            var operation = (TechnologicalOperation)process.CreateListObject(TechnologicalProcess.OneToManyGroups.TPOperations, TechnologyClasses.OperationBaseType);
            var step = (TechnologicalStep)operation.CreateListObject(TechnologicalOperation.OneToManyGroups.TPSteps, TechnologyClasses.TechnologyStepType);
            step.BaseTime.Value = 2.5;
            step.EndChanges();

            var copy = ((ITechnologicalOperationParametersProvider)operation).CreateStep(step);

            Assert.Equal(2.5, copy.BaseTime);
        }

        // Saves a process (with an operation and its step when onStep) and a computation of the given
        // code, runs the computation on the process (or the step) through the starter's entry point and
        // reads the process back.
        TechnologicalProcess Run(string name, string code, bool onStep = false)
        {
            new AssemblyLoader("SelroLia.Model.Technology.dll").LoadAssembly();
            var processes = new TechnologicalProcessReference(_connection);
            var process = (TechnologicalProcess)processes.CreateReferenceObject(processes.Classes.TechnologyProcess);
            process.Name.Value = "Turning";
            ReferenceObject target = process;
            if (onStep)
            {
                var operation = process.CreateListObject(TechnologicalProcess.OneToManyGroups.TPOperations, TechnologyClasses.OperationBaseType);
                target = operation.CreateListObject(TechnologicalOperation.OneToManyGroups.TPSteps, TechnologyClasses.TechnologyStepType);
                target.EndChanges();
                operation.EndChanges();
            }
            process.EndChanges();

            var computations = (ComputationsReference)_connection.ReferenceCatalog.Find(ComputationsReference.ReferenceGuid).CreateReference();
            var computation = (ComputationObject)computations.CreateReferenceObject(computations.Classes.Computation);
            computation.Name.Value = name;
            computation.Code.Value = code;
            computation.EndChanges();

            var starter = ReferenceCatalog.GetSystemEventHandlers(processes.ParameterGroup.Guid).Single(h => h.Guid == new Guid("cce1d133-116a-4098-acff-4f76804f10b9"));
            var entryPoint = ((IEntryPointWithConnectionProvider)starter).GetEntryPoints(_connection).Single(e => e.Title == name);
            starter.Run(new MacroContext(target), entryPoint.Name);

            return (TechnologicalProcess)new TechnologicalProcessReference(_connection).Find(process.Id);
        }
    }
}
