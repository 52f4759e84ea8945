using System.Text;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Option filter expressions brought to disjunctive normal form before their codes are read.
    public class OptionFilterSyntaxTreeTests
    {
        // A negation of a negated option code normalizes to the code itself.
        [Fact]
        public void ADoublyNegatedCodeNormalizesToTheCode()
        {
            var node = new NotNode(new NotNode(new LogicalVariableNode("A"))).TransferToDNF();

            var builder = new StringBuilder();
            node.Append(builder);

            Assert.Equal("A", builder.ToString());
        }
    }
}
