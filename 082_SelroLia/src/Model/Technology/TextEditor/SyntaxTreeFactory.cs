/*
 * Turns a string into a text-object tree by running a Parser over a Tokenizer of that string.
 */
namespace SelroLia.Model.Technology.TextEditor
{
    public static class SyntaxTreeFactory
    {
        public static TextObjectBase CreateTree(string text)
        {
            var parser = new Parser(new Tokenizer(text));
            return parser.Parse();
        }
    }
}
