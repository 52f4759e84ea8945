using System.Reflection;
using Xunit;

namespace SelroLia.DOCs.Tests.Part077
{
    // 077's dispatcher profiler writes each method of a traced stack as text; its classes are
    // internal and touch no WPF type, so they are called through reflection.
    public class MethodStringConverterTests
    {
        public static void Named((int a, int b) pair, int count) { }

        private static string MethodToString(MethodBase method) =>
            (string)Assembly.Load("SelroLia.DOCs.UI.Utils")
                .GetType("SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection.MethodStringConverter")
                .GetMethod("MethodToString", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(MethodBase) }, null)
                .Invoke(null, new object[] { method });

        [Fact]
        public void TupleParameterIsWrittenWithItsElementNames()
        {
            Assert.EndsWith(".Named(this (int a,int b) pair, int count)", MethodToString(typeof(MethodStringConverterTests).GetMethod(nameof(Named))));
        }
    }
}
