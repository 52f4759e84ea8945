using System;
using System.Globalization;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Computable parameter of a machined size or surface: its value is computed by a macro formula
	/// from its expression (<see cref="MacroComputableParameter{TReference}"/>), and it has a tolerance grade (квалитет) and a roughness, stated in the
	/// parameter itself or else taken from its parent parameter or from the owner's defaults.
	/// </summary>
	public abstract class BaseMechanicalParameter<TReference> : MacroComputableParameter<TReference>, IMechanicalParameter
		where TReference : Reference
	{
		/// <summary>
		/// A grade stated in the value after the nominal and its letters, e.g. "25H7" gives 7.
		/// </summary>
		private static readonly Regex _valueKvalitetParser = new Regex(@"^\d+([\.,]\d+)?(?<tolerance>[a-zA-Z]+(?<qualitet>\d+))", RegexOptions.Compiled);
		/// <summary>
		/// Deviations written in the value as &lt;&lt;upper^lower&gt;&gt;, e.g. "25&lt;&lt;+0.1^-0.2&gt;&gt;".
		/// </summary>
		private static readonly Regex _deviationParser = new Regex(@"\<\<(?<upper>([+-]\d+([\.,]\d+)?)?)\^(?<lower>([+-]\d+([\.,]\d+)?)?)\>\>", RegexOptions.Compiled);
		private static readonly Regex _numberParser = new Regex(@"\d+", RegexOptions.Compiled);

		protected BaseMechanicalParameter(TReference reference)
			: base(reference)
		{
		}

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

		/// <summary>
		/// The tolerance zone stated in the value after the nominal ("25H7" gives "H7") or in the
		/// expression's tolerance term; empty when neither states one.
		/// </summary>
		public string Tolerance
		{
			get
			{
				Match match = _valueKvalitetParser.Match(Value.Value ?? string.Empty);
				return match.Success ? match.Groups["tolerance"].Value : ParameterExpressionParser.GetToleranceFromExpression(Expression.Value);
			}
		}

		/// <summary> The upper deviation the value states; 0 when it states none. </summary>
		public double DeviationUp => GetDeviation("upper");

		/// <summary> The lower deviation the value states; 0 when it states none. </summary>
		public double DeviationDown => GetDeviation("lower");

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

		private double GetDeviation(string side)
		{
			Match match = _deviationParser.Match(Value.Value ?? string.Empty);
			double deviation;
			if (match.Success && (double.TryParse(match.Groups[side].Value, out deviation)
				|| double.TryParse(match.Groups[side].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out deviation)))
			{
				return deviation;
			}

			return 0d;
		}

		private static int ParseNumber(string text)
		{
			Match match = _numberParser.Match(text ?? string.Empty);
			return match.Success ? int.Parse(match.Value) : -1;
		}
	}
}
