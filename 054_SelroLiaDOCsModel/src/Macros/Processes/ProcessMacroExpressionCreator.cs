/*
 * Builds ProcessMacroExpression objects from formula text by running ProcessFormulaAnalyzer
 * against a provider type that must derive from ProcessMacroProvider. An instance holds the
 * provider type, an optional context object and a return-value flag, and CreateFormula passes them
 * to the analyzer and onto the result. The static GetProcessMacroExpression builds through a new
 * instance without a context object and keeps results in a process-wide cache, guarded by a lock
 * that ClearExpressionsCache also takes.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Macros.Analyzers;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public class ProcessMacroExpressionCreator : IFormulaMacroCreator
    {
        private static readonly object _syncExpressionsCache = new object();
        private static readonly Type _baseType = typeof(ProcessMacroProvider);
        private static readonly Dictionary<int, ProcessMacroExpression> _expressionsCache = new Dictionary<int, ProcessMacroExpression>();
        private readonly ReferenceObject _contextObject;
        private readonly Type _providerType;
        /// <summary>
        /// Defaults to true; only the three-argument constructor overrides it, and every expression
        /// this instance builds copies it.
        /// </summary>
        private readonly bool _isReturnValue = true;

        public ProcessMacroExpressionCreator(Type providerType, ReferenceObject contextObject = null)
        {
            if (providerType == null)
            {
                throw new ArgumentNullException("providerType");
            }
            // Accepts ProcessMacroProvider itself or any subclass; other types are rejected before
            // any field is set.
            if (!_baseType.IsAssignableFrom(providerType))
            {
                throw new ArgumentOutOfRangeException("providerType");
            }
            this._providerType = providerType;
            this._contextObject = contextObject;
        }

        public ProcessMacroExpressionCreator(Type providerType, bool isReturnValue, ReferenceObject contextObject = null)
            : this(providerType, contextObject)
        {
            _isReturnValue = isReturnValue;
        }

        public static ProcessMacroExpression GetProcessMacroExpression(string formula, Type providerType, bool isReturnValue = true, bool useCurrenDomain = true)
        {   
            // Returns before providerType is used, so a blank formula yields null even when
            // providerType is null.
            if (string.IsNullOrWhiteSpace(formula))
            {
                return null;
            }

            // The key combines provider type and formula hashes and the return-value flag; distinct
            // pairs can collide, so a hit is accepted only when the stored formula text and flag match.
            var key = unchecked(((providerType.GetHashCode() * 397) ^ formula.GetHashCode()) * 2 + (isReturnValue ? 1 : 0));
            ProcessMacroExpression value;

            lock (_syncExpressionsCache)
            {
                if (_expressionsCache.TryGetValue(key, out value) && value.Formula == formula && value.IsReturnValue == isReturnValue)
                {
                    return value;
                }

                // Building happens inside the lock, so concurrent callers wait for each other; a
                // colliding key overwrites the older entry.
                value = new ProcessMacroExpressionCreator(providerType, isReturnValue).CreateFormula(formula);
                _expressionsCache[key] = value;
                // Set only on a fresh build; a later cache hit returns the expression with the
                // value from its first request.
                value.UseCurrentDomain = useCurrenDomain;

                return value;
            }
        }

        public static void ClearExpressionsCache()
        {
            lock (_syncExpressionsCache)
            {
                _expressionsCache.Clear();
            }
        }

        public ProcessMacroExpression CreateFormula(string formula)
        {
            return CreateFormula(formula, this._providerType);
        }

        protected ProcessMacroExpression CreateFormula(string formula, Type providerType)
        {
            ProcessFormulaAnalyzer analyzer = ProcessFormulaAnalyzer.Create(formula, providerType, this._contextObject);
            return new ProcessMacroExpression(formula, analyzer) { ProviderType = providerType, IsReturnValue = _isReturnValue };
        }

        /// <summary>
        /// Forwards to the public CreateFormula, so callers through IFormulaMacroCreator receive
        /// the same ProcessMacroExpression.
        /// </summary>
        FormulaMacro IFormulaMacroCreator.CreateFormula(string formula)
        {
            return CreateFormula(formula);
        }
    }
}
