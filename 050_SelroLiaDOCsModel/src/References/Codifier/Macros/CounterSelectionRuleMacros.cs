/*
 * Runs a counter selection rule as a dynamic macro that is compiled on the first Run and reused by
 * later calls on the same instance. When no source is given, the built-in rule template text is
 * compiled instead, and compile errors raise MacroCompileException. The macro is called through
 * the Run method with the dictionary of already computed element values. Its result is cast to
 * string, which throws InvalidCastException for any other non-null type.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Codifier.Macros
{
    internal class CounterSelectionRuleMacros : ICounterSelectionRule, IDisposable
    {
        public CounterSelectionRuleMacros(MacroContext context, string sourceCode)
        {
            _context = context;
            _sourceCode = sourceCode;
        }

        public string Run(IDictionary<string, string> pairs)
        {
            if (_macro != null)
            {
                var result = _macro.Run(_context, nameof(ICounterSelectionRule.Run), new object[] { pairs });
                return (string)result;
            }

            _macro = new DynamicMacro();
            _macro.DebugMode = true;
            _macro.UseCurrentDomain = true;
            if (string.IsNullOrEmpty(_sourceCode))
            {
                _sourceCode = Texts.CounterSelectionRuleTemplate;
            }

            _macro.SourceCodes.Add(new SourceCode(_sourceCode));

            CompilationResult compileResult = _macro.Compile();
            if(compileResult.HasErrors)
            {
                throw new MacroCompileException(Texts.CompilationFailedText, compileResult);
            }

            var r = _macro.Run(_context, nameof(ICounterSelectionRule.Run), new object[] { pairs });
            return (string)r;
        }

        public void Dispose()
        {
            _macro?.Dispose();
        }

        private readonly MacroContext _context;
        private string _sourceCode;
        private DynamicMacro _macro;
    }
}
