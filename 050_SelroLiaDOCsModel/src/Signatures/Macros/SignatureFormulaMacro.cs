/*
 * Turns a signature formula into the C# source of a class named Macro that derives from
 * SignatureMacroProvider and puts the formula in its Calculate method, so the formula can use that
 * provider's current-signature properties. The header lines written before the body determine
 * CodeOffset, and Clone copies through the copy constructor.
 */
using System.Text;

using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Signatures.Macros
{
    public class SignatureFormulaMacro : FormulaMacro
    {
        public SignatureFormulaMacro(string formula) :
            base(formula)
        {
        }

        public SignatureFormulaMacro(SignatureFormulaMacro source) :
            base(source)
        {
        }

        protected override void BuildCompileCode(StringBuilder builder)
        {
            var formula = Formula ?? string.Empty;

            // An empty or null formula compiles to a method that returns null. A formula with no
            // "return " text is treated as one expression, so "1 + 2" becomes "return 1 + 2;". Any
            // formula that contains "return " anywhere is used as written.
            if (formula.Length == 0)
            {
                formula = "return null;"; // По умолчанию формула будет возвращать null
            }
            else if (!formula.Contains("return "))
            {
                formula = "return " + formula + ";";
            }

            builder.Append("using System;\r\n");
            builder.Append("using SelroLia.DOCs.Model.Macros;\r\n");
            builder.Append("using SelroLia.DOCs.Model.Macros.ObjectModel;\r\n");
            builder.Append("using SelroLia.DOCs.Model.Signatures.Macros;\r\n");
            builder.Append("using System.Linq;\r\n");

            builder.Append("\r\n");
            builder.Append("public class Macro : SignatureMacroProvider\r\n{\r\n");
            builder.Append("    public Macro(SignatureMacroContext context) : base(context) { }\r\n");
            builder.Append("\r\n");
            builder.Append("    public object Calculate()\r\n    {\r\n");

            builder.Append(FormatMethodCore(formula));

            builder.Append("\r\n    }\r\n}");
        }

        /// <summary>
        /// Counts the header lines: five using lines, a blank line, the class line and its brace,
        /// the constructor, a blank line, and the Calculate header and its brace make 12. Adding or
        /// removing a header line in BuildCompileCode means this number has to change to match.
        /// </summary>
        public override int CodeOffset
        {
            get => 12; // Количество строк в builder до тела формулы
        }

        public override DynamicMacro Clone()
        {
            return new SignatureFormulaMacro(this);
        }
    }
}
