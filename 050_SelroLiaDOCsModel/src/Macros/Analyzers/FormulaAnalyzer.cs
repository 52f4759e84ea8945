/*
 * Turns formula text into a code tree and answers value lookups for it. Parse runs FormulaParser
 * with the allowed languages and returns null when that fails. When a ParameterGroup is set, Parse
 * also resolves paths against it through the first formula context, then wraps the result in a
 * RootCodeBlock. The Calculate methods ask each formula context in array order and return the
 * first value a context reports, or null when none does. Create either returns a shared instance
 * without a group or builds one around a given group.
 */
using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel.Collections;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	public class FormulaAnalyzer
	{
		private readonly CodeLanguage[] _langs;
		internal readonly IFormulaContext[] _formulaContexts;

        internal static readonly IFormulaContext[] _contexts = new IFormulaContext[] { ReferenceContext.Instance };

		/// <summary>
		/// _contexts is declared above this field, so it is initialised first and the shared
		/// instance gets the reference context rather than null. This instance has no
		/// ParameterGroup, so Parse on it skips path resolution.
		/// </summary>
		private static readonly FormulaAnalyzer _instance = new FormulaAnalyzer(null, _contexts);

        internal FormulaAnalyzer(ParameterGroup parameterGroup, CodeLanguage[] langs, params IFormulaContext[] contexts)
			: this(langs, contexts)
		{
			// This constructor requires a group; Create(ReferenceInfo) with a null reference or
			// description uses the shared instance instead.
			ParameterGroup = parameterGroup ?? throw new ArgumentNullException(nameof(parameterGroup));
		}

		internal FormulaAnalyzer(CodeLanguage[] langs, params IFormulaContext[] contexts)
		{
			_langs = langs;
			_formulaContexts = contexts;
        }

		public static FormulaAnalyzer Create()
		{
            return _instance;
		}

		public static FormulaAnalyzer Create(ReferenceInfo referenceInfo)
		{
			// Passing null languages lets FormulaParser accept every language in
			// ModelCodeLanguage.All.
			return referenceInfo?.Description is null ? _instance : new FormulaAnalyzer(referenceInfo.Description, null, _contexts);
		}

		public static FormulaAnalyzer Create(ParameterGroup parameterGroup)
		{
			return new FormulaAnalyzer(parameterGroup, null, _contexts);
		}

		public ParameterGroup ParameterGroup
        {
			get;
        }

		internal CodeBlock Parse(string code)
		{
			CodeBlock codeBlock = FormulaParser.Parse(code, _langs);
			// Empty code yields CodeBlock.Null rather than null, so it still gets wrapped; only a
			// parse error returns null here.
			if (codeBlock is null)
				return null;

			if (ParameterGroup is not null)
				PathParser.Parse(codeBlock, ParameterGroup, GetFormulaContextForPathParser());

			return new RootCodeBlock(codeBlock);
		}

		internal IFormulaContext GetFormulaContextForPathParser()
		{
			// The context array must hold at least one element.
			return _formulaContexts[0];
		}

		internal object CalculateCurrentObject(MacroContext context)
		{
			foreach (IFormulaContext formulaContext in _formulaContexts)
            {
				// A context that succeeds ends the search even when the value it reports is null.
				if (formulaContext.TryCalculateCurrentObject(context, out object obj))
					return obj;
			}

			return null;
		}
		
		internal object CalculateCurrentObjectLinkPath(MacroContext context, StringPathCodeBlock codeBlock)
		{
			foreach (IFormulaContext formulaContext in _formulaContexts)
            {
				if (formulaContext.TryCalculateCurrentObjectLinkPath(context, codeBlock, out object value))
					return value;
			}

			return null;
		}

		internal object CalculateObjectLinkPath(object obj, StringPathCodeBlock codeBlock)
        {
			foreach (IFormulaContext formulaContext in _formulaContexts)
            {
				if (formulaContext.TryCalculateObjectLinkPath(obj, codeBlock, out object value))
					return value;
			}

			return null;
		}

		internal object CalculateCurrentObjectParameterPath(MacroContext context, StringPathCodeBlock codeBlock)
        {
			foreach (IFormulaContext formulaContext in _formulaContexts)
            {
				if (formulaContext.TryCalculateCurrentObjectParameterPath(context, codeBlock, out object value))
					return value;
			}

			return null;
		}

		internal object CalculateObjectParameterPath(object obj, StringPathCodeBlock codeBlock)
        {
			foreach (IFormulaContext formulaContext in _formulaContexts)
			{
				if (formulaContext.TryCalculateObjectParameterPath(obj, codeBlock, out object value))
					return value;
			}

			return null;
		}
	
	}
}
