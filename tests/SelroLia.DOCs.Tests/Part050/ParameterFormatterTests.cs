using System;
using SelroLia.DOCs.Model.Internal.Structure;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The client model's number formatting of parameter values, built directly (no session).
    public class ParameterFormatterTests
    {
        // The exponential option keeps the whole exponent: zero trimming, on by default, must not
        // strip the exponent's zeros ("1.000e+000" must not become "1.000e+").
        [Fact]
        public void ExponentialViewKeepsTheZerosOfTheExponent()
        {
            ICustomFormatter formatter = new FloatPointParameterFormatter();

            Assert.Equal("1.000e+000", formatter.Format("E3|S.", 1.0, null));
            Assert.Equal("1.500e+010", formatter.Format("E3|S.", 1.5e10, null));
        }
    }
}
