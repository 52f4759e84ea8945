using System;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Computable parameter of a machined size or surface: its value is computed by a macro formula
	/// from its expression, and it has a tolerance grade (квалитет) and a roughness, stated in the
	/// parameter itself or else taken from its parent parameter or from the owner's defaults.
	/// </summary>
	public abstract class BaseMechanicalParameter<TReference> : BaseComputableParameter<TReference>, IMechanicalParameter, IMacroComputableParameter
		where TReference : Reference
	{
		/// <summary>
		/// A grade stated in the value after the nominal and its letters, e.g. "25H7" gives 7.
		/// </summary>
		private static readonly Regex _valueKvalitetParser = new Regex(@"^\d+([\.,]\d+)?[a-zA-Z]+(?<qualitet>\d+)", RegexOptions.Compiled);
		private static readonly Regex _numberParser = new Regex(@"\d+", RegexOptions.Compiled);

		private IParameterMacro _formula;

		protected BaseMechanicalParameter(TReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Creates the formula that computes the value from <paramref name="expression"/>;
		/// <paramref name="defaultValue"/> is the value of an empty expression.
		/// </summary>
		protected abstract IParameterMacro CreateParameterMacro(string expression, string defaultValue);

		/// <summary> The owner's default tolerance grade, as its text field holds it. </summary>
		protected abstract string GetDefaultKvalitetString();

		/// <summary> The owner's default roughness class, as its text field holds it. </summary>
		protected abstract string GetDefaultRoughnessClassString();

		/// <summary> The grade of the parameter this one refines; -1 when there is none. </summary>
		protected virtual int GetParentKvalitet()
		{
			return -1;
		}

		/// <summary> The roughness class of the parameter this one refines; -1 when there is none. </summary>
		protected virtual int GetParentRoughnessClass()
		{
			return -1;
		}

		/// <summary> The owner's default grade; -1 when it states none. </summary>
		protected int GetDefaultKvalitet()
		{
			return ParseNumber(GetDefaultKvalitetString());
		}

		/// <summary> The owner's default roughness class; -1 when it states none. </summary>
		protected int GetDefaultRoughnessClass()
		{
			return ParseNumber(GetDefaultRoughnessClassString());
		}

		/// <summary>
		/// The grade stated in the value or in the expression's tolerance term, else the parent's,
		/// else the owner's default.
		/// </summary>
		public int Kvalitet
		{
			get
			{
				Match match = _valueKvalitetParser.Match(Value.Value ?? string.Empty);
				if (match.Success)
				{
					return int.Parse(match.Groups["qualitet"].Value);
				}

				int kvalitet = ParameterExpressionParser.GetKvalitetFromExpression(Expression.Value);
				if (kvalitet > 0)
				{
					return kvalitet;
				}

				kvalitet = GetParentKvalitet();
				return kvalitet == -1 ? GetDefaultKvalitet() : kvalitet;
			}
		}

		/// <summary> The parent's roughness class, else the owner's default. </summary>
		public int RoughnessClass
		{
			get
			{
				int roughnessClass = GetParentRoughnessClass();
				return roughnessClass == -1 ? GetDefaultRoughnessClass() : roughnessClass;
			}
		}

		/// <summary> The roughness the expression states (Шер["..."]); empty when it states none. </summary>
		public string RoughnessText => ParameterExpressionParser.GetRoughnessTextFromExpression(Expression.Value);

		public bool HasRoughness => RoughnessClass > 0 || !string.IsNullOrEmpty(RoughnessText);

		/// <summary> The roughness may be set only while the expression states none. </summary>
		public bool AllowChangeRoughness => string.IsNullOrEmpty(RoughnessText);

		/// <summary>
		/// Computes the value by the formula of the current expression; the formula is built once
		/// and given the new expression when it changes.
		/// </summary>
		public override string CalculateValue()
		{
			string expression = Expression.Value ?? string.Empty;
			string defaultValue = Value.Value ?? string.Empty;
			if (_formula == null)
			{
				_formula = CreateParameterMacro(expression, defaultValue);
			}
			else
			{
				_formula.ReplaceExpression(expression, defaultValue);
			}

			return _formula.Calculate();
		}

		/// <summary> Releases the compiled formula; the next calculation builds it again. </summary>
		public void DisposeFormula()
		{
			_formula?.Dispose();
			_formula = null;
		}

		private static int ParseNumber(string text)
		{
			Match match = _numberParser.Match(text ?? string.Empty);
			return match.Success ? int.Parse(match.Value) : -1;
		}
	}
}
