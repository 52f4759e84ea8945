/*
 * Builds C# source for a technology formula by wrapping the formula body in a generated Macro
 * class that derives from TechnologyMacroProvider, then runs it through the base FormulaMacro
 * machinery. The generated Calculate method takes a ComputationRunner, stores it on the provider,
 * and registers it with the context before the formula's own code runs. Flowchart formulas skip
 * this and go to FlowchartMacro instead.
 */
using System.Text;
using SelroLia.DOCs.Model.Macros;
using SelroLia.Model.Technology.Macros.Computations;

namespace SelroLia.Model.Technology.Macros
{
    public class TechnologyFormulaMacro : FormulaMacro
    {
        /// <summary>
        /// Ends with an open "public " so that the return type appended next completes the method
        /// signature.
        /// </summary>
        private const string CodeHeader =
            "using System;\r\n" +
            "using System.Collections;\r\n" +
            "using System.Collections.Generic;\r\n" +
            "using System.IO;\r\n" +
            "using System.Linq;\r\n" +
            "using SelroLia.DOCs.Model.Macros;\r\n" +
            "using SelroLia.DOCs.Model.Macros.ObjectModel;\r\n" +
            "using SelroLia.Model.Technology.Macros;\r\n" +
            "using SelroLia.Model.Technology.Macros.ObjectModel;\r\n" +
            "using SelroLia.Model.Technology.Macros.Computations;\r\n" +
            "\r\n" +
            "public class Macro : TechnologyMacroProvider\r\n" +
            "{\r\n" +
            "    public Macro(MacroContext context) : base(context) { }\r\n" +
            "\r\n" +
            "    public ";

        /// <summary>
        /// Begins with a space because it follows the return type directly.
        /// </summary>
        private const string CalculateHeader =
            " Calculate(ComputationRunner computationRunner)\r\n" +
            "    {\r\n" +
            "        ComputationRunner = computationRunner;\r\n" +
            "\r\n" +
            "        if (ComputationRunner is not null)\r\n" +
            "            Context.Register(ComputationRunner);\r\n" +
            "\r\n";

        private const string CodeFooter =
            "\r\n" +
            "    }\r\n" +
            "}";

        public TechnologyFormulaMacro()
        {
        }

        public TechnologyFormulaMacro(TechnologyFormulaMacro source)
            : base(source)
        {
        }

        public TechnologyFormulaMacro(string formula)
            : base(formula)
        {
        }

        /// <summary>
        /// CodeHeader holds 15 line breaks and CalculateHeader holds 7, which total this fixed 22.
        /// Editing either header changes that count.
        /// </summary>
        public override int CodeOffset
        {
            get { return 22; }
        }

        public override object Calculate(MacroContext context)
        {
            if (IsFlowchart)
                return FlowchartMacro.Calculate(context);

            // Each call creates a fresh ComputationRunner for the context and passes it as the
            // only argument to the generated Calculate method.
            return Run(context, "Calculate", new object[] { new ComputationRunner(context) });
        }

        /// <summary>
        /// The append order builds one class: header, return type, Calculate header, formatted
        /// body, then closing braces.
        /// </summary>
        protected override void BuildCompileCode(StringBuilder builder)
        {
            builder.Append(CodeHeader)
                .Append(GetReturnClassCode())
                .Append(CalculateHeader)
                .Append(FormatMethodCore(GetInnerCode()))
                .Append(CodeFooter);
        }

        public override void Clear()
        {
            base.Clear();
            // The technology assembly reference is added after base.Clear, so it is present again
            // after every clear. The generated code needs types from that assembly, such as
            // TechnologyMacroProvider.
            AddReference("SelroLia.Model.Technology.dll");
        }

        /// <summary>
        /// Copies through the copy constructor, so the clone keeps this runtime type.
        /// </summary>
        public override DynamicMacro Clone()
        {
            return new TechnologyFormulaMacro(this);
        }
    }
}
