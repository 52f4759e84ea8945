using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.References.MessageTemplates;
using Xunit;

namespace SelroLia.DOCs.Tests.Part079
{
    // 079's formula replacers, loaded by 050's message templates from the extensions assembly as a
    // message is formatted; each formula is compiled by the model's macro compiler.
    public class FormulaReplacementTests
    {
        private static readonly MacroContext Context = new MacroContext((ServerConnection)null);

        // Plain text: a formula gives its value; one that does not compile is dropped, with its error.
        [Fact]
        public void TextFormulasAreCalculatedAndAFailedOneIsDropped()
        {
            var (text, errors) = MessageTemplate.FormatTextWithExceptionsFixation("A {1 + 2} B {undefinedName} C", Context, FormatType.Text);

            Assert.Equal("A 3 B  C", text);
            Assert.IsType<MacroCompileException>(Assert.Single(errors));
        }

        // HTML: braces with no macro name (a style rule) stay text, a result without markup is
        // encoded, and a failed formula keeps its braces.
        [Fact]
        public void HtmlKeepsStyleRulesEncodesResultsAndKeepsFailedFormulas()
        {
            var (html, errors) = MessageTemplate.FormatTextWithExceptionsFixation(
                "<style>p {color: red}</style><p>{\"R&D \" + nameof(ChangedParameter)}</p><p>{ChangedLink.Foo()}</p>", Context, FormatType.Html);

            Assert.Equal("<style>p {color: red}</style><p>R&amp;D ChangedParameter</p><p>{ChangedLink.Foo()}</p>", html);
            Assert.IsType<MacroCompileException>(Assert.Single(errors));
        }

        // RTF: formulas are found in the document's text and replaced there; a failed one is emptied.
        [Fact]
        public void RtfFormulasAreReplacedInTheDocument()
        {
            var (rtf, errors) = MessageTemplate.FormatTextWithExceptionsFixation(
                @"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\pard Sum \{2 * 3\} and \{bad\}\par}", Context, FormatType.Rtf);

            Assert.Contains(@"\pard Sum 6 and \par", rtf);
            Assert.IsType<MacroCompileException>(Assert.Single(errors));
        }
    }
}
