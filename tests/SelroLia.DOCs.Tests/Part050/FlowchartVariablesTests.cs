using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class FlowchartVariablesTests
    {
        // Clearing the shared registry of returnable flowchart variables restores every preset
        // one, the report's current signature included, not only the context variables (and
        // drops those that plug-ins, such as the technology part's, added).
        [Fact]
        public void ClearingTheSharedVariableRegistryRestoresItsPresetVariables()
        {
            var manager = EmbedVariableManager.Instance;
            var preset = ContextVariables.Variables
                .Concat(Model.References.Reporting.ReportMacro.Flowchart.Classes.ContextVariables.Variables)
                .Select(v => v.Value).ToList();

            manager.Clear();

            Assert.Equal(preset, manager.Variables.Select(v => v.Value).ToList());
        }
    }
}
