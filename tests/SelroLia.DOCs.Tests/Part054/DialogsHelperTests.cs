using SelroLia.DOCs.Model.Processes.Dialogs;
using Xunit;

namespace SelroLia.DOCs.Tests.Part054
{
    // 054's dialog layouts name their variables in two-bracket control references; GetVariables
    // lists them in order, joined with "; ".
    public class DialogsHelperTests
    {
        // A layout line with two references of the grid form gives both variables, each from its
        // own reference.
        [Fact]
        public void GetVariablesListsEveryReferenceOfALine()
        {
            var layout = "<Item Name=\"UserColumnLayoutControl[Grid1].[Amount]\" /><Item Name=\"UserColumnLayoutControl[Grid2].[Price]\" />";

            Assert.Equal("Amount; Price", DialogsHelper.GetVariables(layout));
        }
    }
}
