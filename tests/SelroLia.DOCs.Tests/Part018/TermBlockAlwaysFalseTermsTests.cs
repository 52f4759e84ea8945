using System.Linq;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using Xunit;

namespace SelroLia.DOCs.Tests.Part018
{
    /// <summary>
    /// Pruning of always-false terms from a search filter: an OR block loses the terms that can
    /// never match as long as another term remains; AND blocks keep them, since there they decide
    /// the result.
    /// </summary>
    public class TermBlockAlwaysFalseTermsTests
    {
        private static TermBlock NewWhere()
        {
            DatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", "docs_terms", "postgres", "postgres");
            return SelectQueryBuilder.Create("Items", "i", database).Where;
        }

        [Fact]
        public void OrBlocksLoseAlwaysFalseTermsAndBlocksKeepThem()
        {
            TermBlock where = NewWhere();
            TermBlock or = where.AddBlock(LogicalOperatorType.Or);
            or.Add(new AlwaysFalseTerm());
            Term kept = or.AddTerm("i.Code", OperationType.Equal, "1");
            TermBlock and = or.AddBlock(LogicalOperatorType.And);
            and.Add(new AlwaysFalseTerm());
            and.AddTerm("i.Kind", OperationType.Equal, "2");

            Assert.False(where.IsAlwaysFalse);
            where.RemoveAlwaysFalseTerms();

            // The AND block is itself always false, so it goes from the OR block too.
            Assert.Equal(new TermBlockItem[] { kept }, or.Items.ToArray());
            Assert.Equal(2, and.Items.Count);
        }

        [Fact]
        public void AnOrBlockOfOnlyAlwaysFalseTermsIsLeftAsItIs()
        {
            TermBlock where = NewWhere();
            TermBlock or = where.AddBlock(LogicalOperatorType.Or);
            or.Add(new AlwaysFalseTerm());
            or.Add(new AlwaysFalseTerm());

            where.RemoveAlwaysFalseTerms();

            Assert.Equal(2, or.Items.Count);
        }
    }
}
