/*
 * Runs Shell.Execute on /bin/sh to check that variables given as NAME|value reach the program and
 * that its standard output is collected. A second test checks that a program which cannot start
 * yields false.
 */
using System.Diagnostics;
using System.Text;
using SelroLia.DOCs.ShellExtension;
using Xunit;

namespace SelroLia.DOCs.Tests.Part071
{
    public class ShellTests
    {
        // A program run with environment variables given as "NAME|value", its output collected.
        [Fact]
        public void ExecutePassesVariablesAndCollectsOutput()
        {
            // Only the first bar splits name from value, so DOCS_GREETING receives hello|world.
            bool done = Shell.Execute("/bin/sh", "-c \"echo $DOCS_GREETING; echo second\"", out StringBuilder output, true,
                ProcessWindowStyle.Normal, "DOCS_GREETING|hello|world");

            Assert.True(done);
            Assert.Equal("hello|world\nsecond\n", output.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void ExecuteAnswersFalseWhenProgramCannotStart()
        {
            Assert.False(Shell.Execute("/nonexistent/program", string.Empty, out StringBuilder output, true));
        }
    }
}
