using System.Globalization;
using System.Threading;
using SelroLia.DOCs.Model.Macros.Analyzers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class FormulaParserTests
    {
        // A call with brackets followed by an operator without a space parses as it does with
        // the space.
        [Fact]
        public void ACallDirectlyFollowedByAnOperatorParsesAsWithASpace()
        {
            var joined = FormulaParser.Parse("Parameter[\"Name\"].ToString()+\"!\"");
            var spaced = FormulaParser.Parse("Parameter[\"Name\"].ToString() + \"!\"");

            Assert.NotNull(joined);
            Assert.Equal(spaced.ToString(), joined.ToString());
        }

        // A decimal literal written with a dot is read as that number, also on a system whose
        // culture uses a comma as the decimal separator.
        [Fact]
        public void ADecimalLiteralWithADotIsReadOnACommaCultureSystem()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");

                var codeBlock = FormulaParser.Parse("1.5");

                Assert.NotNull(codeBlock);
                Assert.Equal(1.5, codeBlock.Calculate(null, null));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
