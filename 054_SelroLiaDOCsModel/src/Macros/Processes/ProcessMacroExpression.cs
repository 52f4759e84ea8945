/*
 * Wraps a formula as a compilable C# class deriving from a process macro provider, with
 * ProcessMacroProvider as the default base. The formula's inner code goes into a Calculate method
 * inside a fixed class template, and a block of usings is prefixed so the result compiles on its
 * own. The constructors and every Clear re-add the processes assembly reference. Changing the
 * provider type resets the macro and regenerates its source for the new base.
 */
using System;
using System.Text;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Processes.Macros.Analyzers;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public class ProcessMacroExpression : FormulaMacro
    {
        private static readonly Type _baseProviderType = typeof(ProcessMacroProvider);
        private Type _providerType;

        public ProcessMacroExpression()
        {
            SetDefaultReferences();
        }

        public ProcessMacroExpression(string expression, FormulaAnalyzer analyzer = null)
            : base(expression, analyzer)
        {
            SetDefaultReferences();
        }

        private ProcessMacroExpression(ProcessMacroExpression source)
            : base(source)
        {
            // Assigns through the setter, so a type differing from the default triggers Clear and
            // a source rebuild; a null source type changes nothing and the default stays.
            ProviderType = source._providerType;
        }

        public override int CodeOffset =>
            14;

        protected internal Type ProviderType
        {
            // Falls back to ProcessMacroProvider when no type has been set.
            get => 
                _providerType ?? (_providerType = _baseProviderType);
            // Clear runs before the new type is stored and discards prior state. The source is
            // then rebuilt from the base GetCompileCode, except for an empty formula. Assigning
            // the current type does nothing.
            internal set
            {
                if (_providerType != value)
                {
                    Clear();
                    _providerType = value;

                    if (!String.IsNullOrEmpty(Formula))
                    {
                        SourceCodes.Add(new SourceCode(base.GetCompileCode()));
                    }
                }
            }
        }

        public override DynamicMacro Clone() => 
            new ProcessMacroExpression(this);

        public override void Clear()
        {
            base.Clear();
            SetDefaultReferences();
        }

        private void SetDefaultReferences()
        {
            AddReference("SelroLia.DOCs.Model.Processes.dll");
        }

        protected static readonly string _macroUsings = 
@"using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References;";

        /// <summary>
        /// Placeholders are {0} a class-name suffix, {1} the provider type name, {2} the return
        /// type code and {3} the method body; the doubled braces come out of string.Format as
        /// single ones.
        /// </summary>
        private static readonly string _macroBodyFormat =
@"

public class Macro{0} : {1}
{{
    public Macro{0}(EventContext context) : base(context) {{ }}

    public {2} Calculate()
    {{
{3}
    }}
}}";

        private string GetCompileCode(string formula)
        {
            return _macroUsings + GetClassCode(formula);
        }

        private string GetClassCode(string formula, string number = null) => 
            string.Format(_macroBodyFormat, new object[] { number, ProviderType.Name, GetReturnClassCode(), FormatMethodCore(formula) });

        /// <summary>
        /// Class text without usings. Example: number 3 over the default provider gives "public
        /// class Macro3 : ProcessMacroProvider"; the unnumbered overload names the class just
        /// Macro.
        /// </summary>
        internal string GetClassCode(int number) =>
            GetClassCode(GetInnerCode(), number.ToString());

        protected sealed override void BuildCompileCode(StringBuilder builder)
        {
            builder.Append(GetCompileCode(GetInnerCode()));
        }
    }
}
