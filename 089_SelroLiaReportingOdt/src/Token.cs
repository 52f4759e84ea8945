/*
 * One lexical unit: its type, the placeholder text for Path tokens, and the document node it was
 * read from.
 */
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt
{
    internal class Token
    {
        private readonly TokenType _tokenType;

        public Token(TokenType tokenType)
        {
            _tokenType = tokenType;
        }

        public string Value { get; set; }
        public TokenType Type => _tokenType;
        public IDocumentNode DocumentNode { get; set; }
    }
}
