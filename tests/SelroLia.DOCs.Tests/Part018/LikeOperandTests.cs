using SelroLia.DOCs.Database;
using Xunit;

namespace SelroLia.DOCs.Tests.Part018
{
    /// <summary>
    /// LIKE operands: a literal's own wildcards are escaped unless the caller turns escaping off
    /// (the reference readers do so for "ends with" / "does not contain" / LIKE patterns, whose
    /// wildcards are meant); the masks are added at the ends asked for; an empty operand gives null.
    /// </summary>
    public class LikeOperandTests
    {
        [Fact]
        public void WildcardsAreEscapedUnlessEscapingIsOff()
        {
            DatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", "docs", "postgres", "postgres");
            SystemFunctions functions = database.SystemFunctions;

            Assert.Equal("%5!%!_a", functions.PrepareOperandForLike("5%_a", addStart: true, addEnd: false));

            Assert.Equal("%5%_a", functions.PrepareOperandForLike("5%_a", addStart: true, addEnd: false, allowEscaping: false));
            Assert.Equal("%5%_a%", functions.PrepareOperandForLike("5%_a", allowEscaping: false));
            Assert.Equal("5%_a", functions.PrepareOperandForLike("5%_a", addStart: false, addEnd: false, allowEscaping: false));
            Assert.Null(functions.PrepareOperandForLike("", allowEscaping: false));
        }
    }
}
