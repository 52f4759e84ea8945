using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.References.MessageTemplates;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // A message template's formula value: each braced code is compiled by the model's macro
    // compiler, without a session.
    public class MessageTemplateValueTests
    {
        private static readonly MacroContext Context = new MacroContext((ServerConnection)null);

        // Text that starts with one code and ends with another gives the value of each code.
        [Fact]
        public void TwoCodesGiveOneValueEach()
        {
            var value = MessageTemplate.GetValue("{1 + 2} and {2 * 3}", Context);

            Assert.Equal(new object[] { 3, 6 }, Assert.IsType<object[]>(value));
        }
    }
}
