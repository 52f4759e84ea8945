using System;
using System.Collections.Generic;
using System.Reflection;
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
    }
}
