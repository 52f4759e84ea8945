/*
 * Evaluates a formula string against the current macro context and returns its value. The formula
 * macro object is built on first execution and kept in _formulaMacro, so later executions reuse
 * it; Dispose releases it and clears the field.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	#region Formula activity

	public sealed class FormulaActivity : CodeActivity<object>, IDisposable
	{
		public static readonly string Name = Strings.Texts.CalculateFormulaValueText;

		public FormulaActivity()
		{
			DisplayName = Name;
		}

		[DefaultValue(null)]
		public InArgument<string> Formula
		{
			get;
			set;
		}

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyArgument(Formula, Strings.Texts.Formula, true);

			base.CacheMetadata(metadata);
		}

		protected sealed override object Execute(CodeActivityContext context)
		{
			try
			{
				// A blank formula yields a null macro and so a null result, not an error.
				var formulaMacro = GetFormula(context);
				return formulaMacro?.Calculate(context.GetMacroContext());
			}
			catch (Exception error)
			{
				throw new ActivityException(this, error);
			}
		}

		private FormulaMacro GetFormula(ActivityContext context)
		{
			// The Formula argument is read only while nothing is cached; once built, later values
			// of the argument are not read again. A blank formula is not cached, so it is read
			// again on the next run.
			if (_formulaMacro == null)
			{
				var formula = Formula.Get(context);
				if (string.IsNullOrWhiteSpace(formula))
					return null;
				
				_formulaMacro = context.GetFormulaMacro();
				_formulaMacro.Formula = formula;
				_formulaMacro.UseConvertResult = false;
			}
			return _formulaMacro;
		}

		public void Dispose()
		{
			// Clearing the field makes the next GetFormula build a new macro object.
			_formulaMacro?.Dispose();
			_formulaMacro = null;
		}

		private FormulaMacro _formulaMacro;
	}

	#endregion
}
