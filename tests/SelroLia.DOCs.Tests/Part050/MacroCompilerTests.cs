using System.Linq;
using SelroLia.DOCs.Model.Macros;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class MacroCompilerTests
    {
        // A macro whose code does not compile gives no assembly: its result names the error with
        // the compiler's number and the line of the main source.
        [Fact]
        public void AMacroWithAnErrorReportsItsLineAndNumber()
        {
            using (var macro = new DynamicMacro())
            {
                macro.SourceCodes.Add(new SourceCode("public class Macro\n{\n    int x = \"text\";\n}\n"));
                var result = macro.Compile();

                Assert.True(result.HasErrors);
                var error = result.First(e => e.IsError);
                Assert.Equal("CS0029", error.Number);
                Assert.Equal(3, error.Line);
                Assert.True(error.IsMainSourceCode);
            }
        }
    }
}
