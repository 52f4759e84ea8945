using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model.Technology.CadExpressions.Builders;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.Macros;
using SelroLia.Model.Technology.TechnologyDependencies;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.SetOfDocuments;
using Xunit;

namespace SelroLia.DOCs.Tests.Part082
{
    // 082's technology library as 050 takes it in, with no session: the parts of its plug-in entry
    // point (PluginLibrary.RegisterPlugin, which first asks a session's catalog for its references;
    // ComputationStarterTests loads it in the system session) that need none.
    public class TechnologyComputationsTests
    {
        // The copies the session's plug-in loader uses (a second copy of the library in the process
        // would give the system session's macros types of the other copy).
        static Assembly Technology => typeof(SelroLia.Model.Technology.PluginLibrary).Assembly;

        // The flowchart's context variables of the library (RegisterPlugin adds them to 050's
        // variable manager after registering the references, which needs a session): the manager
        // takes them as the entry point hands them over, and finds the current process by its value,
        // typed as the process's macro accessor that the technology accessor manager registers.
        [Fact]
        public void TheContextVariables_BecomeKnownToTheFlowchart()
        {
            var model = typeof(SelroLia.DOCs.Model.ServerConnection).Assembly;
            var variables = Technology.GetType("SelroLia.Model.Technology.Macros.Flowchart.Classes.ContextVariables", true)
                .GetProperty("Variables").GetValue(null);
            var manager = model.GetType("SelroLia.DOCs.Model.Macros.Flowchart.Managers.EmbedVariableManager", true)
                .GetProperty("Instance").GetValue(null);

            manager.GetType().GetMethod("AddVariables").Invoke(manager, new[] { variables });

            var process = manager.GetType().GetMethod("GetVariable").Invoke(manager, new object[] { "CurrentTechnologicalProcess" });
            Assert.NotNull(process);
            Assert.Same(Technology.GetType("SelroLia.Model.Technology.Macros.ObjectModel.ТехнологическийПроцесс", true),
                process.GetType().GetProperty("Type").GetValue(process));
        }

        // The names of a technology element's tables are kept unique by raising the trailing
        // number of the name among those of the same root.
        [Theory]
        [InlineData("Table-1", '-', "Table-4")]
        [InlineData("Table", '\0', "Table6")]
        [InlineData("Other-1", '-', "Other-1")]
        public void UniqueNames_RaiseTheTrailingNumberOfTheSameRoot(string name, char separator, string expected)
        {
            var service = Activator.CreateInstance(Technology.GetType("SelroLia.Model.Technology.Common.Services.UniqueNameService", true));
            var names = new List<string> { "Table-1", "Table-3", "Table", "Table5", "Tab-9" };

            var next = service.GetType().GetMethod("GetNext").Invoke(service, new object[] { names, name, separator });

            Assert.Equal(expected, next);
        }

        // The critical path time of a technology's steps is the latest finish of them all: with A
        // (10 min) followed by B (5 min) and by C (30 min), the path runs through C.
        [Fact]
        public void CriticalPathTime_IsTheLatestFinishOverAllBranches()
        {
            var a = new Step(1, 10);
            var b = new Step(2, 5);
            var c = new Step(3, 30);
            a.Then(b);
            a.Then(c);

            var time = new GraphService().GetCriticalPathTime(new ISupportDependencies[] { a, b, c });

            Assert.Equal(40, time);
        }

        // Rounding up in a formula (ОкрБ) leaves a value that already has the asked precision as it
        // is and raises any other to the next step of that precision.
        [Theory]
        [InlineData(3.0, 0, 3.0)]
        [InlineData(2.31, 1, 2.4)]
        [InlineData(1.1, 2, 1.1)]
        public void RoundingUp_KeepsExactValuesAndRaisesTheOthers(double value, int precision, double expected)
        {
            var functions = (ParameterMacroProvider<SelroLia.DOCs.Model.References.Reference>)FormatterServices.GetUninitializedObject(
                typeof(ParameterMacroProvider<SelroLia.DOCs.Model.References.Reference>));

            Assert.Equal(expected, (double)functions.ОкрБ(value, precision));
        }

        // A model object's path that already holds a doubled backslash keeps it in the CAD expression.
        [Fact]
        public void CadExpression_KeepsADoubledBackslashOfTheObjectPath()
        {
            var measures = new List<CadMeasure> { new CadMeasure { Name = "L" } };

            var expression = new SelroLiaCadExpressionBuilder().BuildExpression(measures, new[] { @"Body\\Face" }, "S");

            Assert.EndsWith(@"[""Body\\Face"",""S""].L", expression);
        }

        // A step of the graph: its order number, duration and finish-to-start links to the next steps.
        sealed class Step : ISupportDependencies
        {
            readonly List<ITechnologyElementDependency> _dependencies = new List<ITechnologyElementDependency>();
            readonly double _minutes;

            public Step(int orderNumber, double minutes)
            {
                OrderNumber = orderNumber;
                _minutes = minutes;
            }

            public void Then(Step next) => _dependencies.Add(new Link { FromObject = this, ToObject = next });

            public int OrderNumber { get; }
            public Guid Guid { get; } = Guid.NewGuid();
            public IEnumerable<ITechnologyElementDependency> GetDependencies() => _dependencies;
            public bool HasDependencies => _dependencies.Count > 0;
            public double GetDurationInMinutes() => _minutes;

            public ITechnologyElementDependency CreateDependency(DependencyType dependencyType, ISupportDependencies toObject, double delay, SelroLia.DOCs.Model.References.ReferenceObject unit) => throw new NotSupportedException();
            public SelroLia.DOCs.Model.References.Units.Unit GetUnit() => throw new NotSupportedException();
            public double GetProductionUnitTime() => throw new NotSupportedException();
            public IReferenceObject Parent => throw new NotSupportedException();
            public IClassObject Class => throw new NotSupportedException();
            public int Id => OrderNumber;
            public string Name => OrderNumber.ToString();
            public IParameter this[Guid parameterGuid] => throw new NotSupportedException();
            public void AddObject(IReferenceObject referenceObject, Guid relationGuid) => throw new NotSupportedException();
            public void SetObject(IParameterGroup pg, IReferenceObject referenceObject) => throw new NotSupportedException();
            public IReferenceObject GetObject(IParameterGroup pg) => throw new NotSupportedException();
            public IEnumerable<IReferenceObject> GetObjects(IParameterGroup pg) => throw new NotSupportedException();
            public void SetParent(IReferenceObject parent) => throw new NotSupportedException();
            public SelroLia.DOCs.Model.References.ReferenceObject GetCoreObject() => throw new NotSupportedException();
        }

        sealed class Link : ITechnologyElementDependency
        {
            public int Id => 0;
            public Guid Guid { get; } = Guid.NewGuid();
            public DependencyType Type { get; set; } = DependencyType.FinishToStart;
            public ISupportDependencies FromObject { get; set; }
            public ISupportDependencies ToObject { get; set; }
            public double Delay { get; set; }
            public SelroLia.DOCs.Model.References.Units.Unit Unit { get; set; }
            public double GetDelayInMinutes() => Delay;
            public void Save() => throw new NotSupportedException();
            public void Delete() => throw new NotSupportedException();
            public System.Threading.Tasks.ValueTask DeleteAsync() => throw new NotSupportedException();
        }
        // A ']' in ordinary top-level text is kept as a word, and the text after it is parsed too.
        [Fact]
        public void StepText_KeepsTheTextAfterATopLevelClosingBracket()
        {
            var tree = SelroLia.Model.Technology.TextEditor.SyntaxTreeFactory.CreateTree("a] b");

            Assert.Equal("a] b", Leaves(tree));
        }

        static string Leaves(SelroLia.Model.Technology.TextEditor.TextObjectBase node) =>
            node.TextObjects.Count == 0 ? node.Value : string.Concat(node.TextObjects.Select(Leaves));

        // A template parameter with a Cyrillic name and an option is named by that name, so its
        // repeats are renamed like any other (the name parsed as null and renaming threw).
        [Fact]
        public void StepTextTemplate_RenamesTheRepeatOfACyrillicParameterWithAnOption()
        {
            var type = Technology.GetType("SelroLia.Model.Technology.TextTokenizer.StepTextEvaluator", true);
            var evaluator = Activator.CreateInstance(type, new EmptyStep().GetTransparentProxy());
            type.GetProperty("Template").SetValue(evaluator, "{Диаметр} {Диаметр.Номинал}");
            type.GetMethod("RefreshParameters").Invoke(evaluator, null);

            Assert.Equal("{Диаметр} {Диаметр_1.Номинал}", type.GetMethod("GetTemplateWithoutDuplicates").Invoke(evaluator, null));
        }

        // A step with no parameters.
        class EmptyStep : RealProxy
        {
            public EmptyStep() : base(typeof(ITechnologicalStepParametersProvider)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var result = call.MethodName == "get_Parameters" ? new ITechnologicalParameterParametersProvider[0] : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // A report flag of a set of documents is cleared by setting it to null.
        [Fact]
        public void ReportKit_ClearsAReportFlagSetToNull()
        {
            var report = new KitReport();
            using (var editor = new ReportKitEditor(new[] { report }))
            {
                var row = editor.AddEditorSupportReportsObject(new KitObject());
                editor.SetValue(row, report, true);

                editor.SetValue(row, report, null);

                Assert.Null(editor.GetValue(row, report));
            }
        }

        class KitReport : IReport
        {
            public int Id => 1;
            public bool CanGenerateForClass(IClassObject classObject) => true;
            public string GetName() => "Route card";
            public string GetFormNumber() => string.Empty;
            public SelroLia.DOCs.Model.References.Reporting.Report GetCoreObject() => null;
        }

        class KitObject : ISupportReports
        {
            public IClassObject Class => null;
            public Guid Guid { get; } = Guid.NewGuid();
            public IEnumerable<ISupportReports> GetChildren() => new ISupportReports[0];
            public string Name => "Shaft";
            public string GetDesignation() => string.Empty;
            public SelroLia.DOCs.Model.References.ReferenceObject GetCoreObject() => null;
        }
    }
}
