/*
 * Represents one parameter of a technological step and parses structured text out of its name,
 * formula and value. The name is split into a sort key and an optional group suffix. A formula of
 * the form ТЭ["surface"] is used to find a surface parameter of the same name on the master step,
 * and that parameter's Kvalitet and RoughnessClass take precedence over the base lookup. The
 * interface members read and rewrite parts of the Value string: a leading nominal number, the
 * digits after a letter code as the qualitet, and a <<upper^lower>> allowance block. Saving a new
 * object raises ObjectAdded on the owning reference before the base save runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
	public class TechnologicalStepParameter : BaseMechanicalParameter<TechnologicalStepParameterReference>, ITechnologicalParameterParametersProvider, ITechnologicalObjectParametersProvider
    {
        public static class ParametersData
        {
            public static readonly Guid ParName = new Guid("6DE1EB54-93D5-4587-911C-82595F3AB687");
            public static readonly Guid ParValue = new Guid("C2039E6B-E9F4-4AAB-B6AE-5A106A28F6A2");

            public static readonly Guid Formula = new Guid("49DBCDB1-C6AB-4E6C-A651-B8AC91C9D163");
            public static readonly Guid CADVariable = new Guid("20A52784-4FD0-42CA-8D36-EB028B2289EA");
            public static readonly Guid CADObject = new Guid("A7EFF3AC-29EF-44D9-B68A-5882A272CB21");
        }

		
		protected override Guid ExpressionGuid
        {
            get { return ParametersData.Formula; }
        }

        protected override Guid NameGuid
        {
            get { return ParametersData.ParName; }
        }

        protected override Guid ValueGuid
        {
            get { return ParametersData.ParValue; }
        }

        internal TechnologicalStepParameter(TechnologicalStepParameterReference reference) : base(reference) { }

        public StringParameter CADVariable
        {
            get { return (StringParameter)ParameterValues[ParametersData.CADVariable]; }
        }

        public StringParameter CADObject
        {
            get { return (StringParameter)ParameterValues[ParametersData.CADObject]; }
        }

        /// <summary>
        /// Matches a word token captured as sortKey, optionally followed by '*' and a run of
        /// letters or underscores captured as gp, with start or whitespace on both sides. For
        /// example, "Diameter*B" gives sortKey "Diameter" and gp "B", and "Length" gives sortKey
        /// "Length" with an empty gp. ExplicitCapture keeps the unnamed groups from capturing.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex groupRegex =
            new System.Text.RegularExpressions.Regex(
                @"(^|\s)(?<sortKey>\w+)(\*(?<gp>[^\W\d\s]+))?(\s|$)",
                System.Text.RegularExpressions.RegexOptions.ExplicitCapture);

        public string SortKey
        {
            get
            {
                // When the name does not match, the named group's Value is empty, so the property
                // returns an empty string.
                System.Text.RegularExpressions.Match matched = groupRegex.Match(Name.GetString());
                if (matched == null)
                {
                    return string.Empty;
                }
                System.Text.RegularExpressions.Group group = matched.Groups["sortKey"];
                if (group == null)
                {
                    return string.Empty;
                }
                return group.Value;
            }
        }

        public string Group
        {
            get
            {
                // Uses the same pattern as SortKey. The result is empty when the name has no '*'
                // suffix.
                System.Text.RegularExpressions.Match matched = groupRegex.Match(Name.GetString());
                if (matched == null)
                {
                    return string.Empty;
                }
                System.Text.RegularExpressions.Group group = matched.Groups["gp"];
                if (group == null)
                {
                    return string.Empty;
                }
                return group.Value;
            }
        }

        protected override IParameterMacro CreateParameterMacro(string expression, string defaultValue)
        {
            // The context is given this parameter and its master object cast to TechnologicalStep,
            // so a master of any other type makes this cast throw.
            return new StepParameterMacro(new StepParameterMacroContext(this, (TechnologicalStep)MasterObject), expression, defaultValue);
        }

        protected override int GetParentKvalitet()
        {
            // A matching surface parameter's Kvalitet takes precedence over the value the base
            // class would compute.
            TechnologicalStepSurfaceParameter parameter = FindSurfaceParameter();
            if (parameter != null)
            {
                return parameter.Kvalitet;
            }
            return base.GetParentKvalitet();
        }

        protected override int GetParentRoughnessClass()
        {
	        // Uses the same precedence as GetParentKvalitet: the surface parameter's roughness
	        // class first, then the base result.
	        TechnologicalStepSurfaceParameter parameter = FindSurfaceParameter();
	        return parameter != null ? 
		        parameter.RoughnessClass : 
		        base.GetParentRoughnessClass();
        }

	    private TechnologicalStepSurfaceParameter FindSurfaceParameter()
	    {
		    // For example, the expression ТЭ["Bore"].Diameter yields the surface name "Bore". An
		    // expression without the ТЭ[" "] form returns null right away.
		    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(Expression, surfaceNameSearchString);
		    if (!match.Success)
			    return null;

		    string surfaceName = match.Groups["TEName"].Value;
		    TechnologicalStep technologicalStep = (TechnologicalStep)MasterObject;
		    // Both collections are reloaded on every call, so the lookup sees current data, and
		    // each Kvalitet or roughness lookup costs two reloads.
		    technologicalStep.TPStepSurfaces.Objects.Reload();
		    // Surface and parameter names are compared with exact string equality, and the first
		    // match wins.
		    TechnologicalStepSurface stepSurface = technologicalStep.TPStepSurfaces.Objects.OfType<TechnologicalStepSurface>().FirstOrDefault(o => o.SrfcTxt.GetString() == surfaceName);
		    if (stepSurface == null)
			    return null;
		    stepSurface.SurfaceParameters.Objects.Reload();
		    return stepSurface.SurfaceParameters.Objects.OfType<TechnologicalStepSurfaceParameter>().FirstOrDefault(o => o.Name.GetString() == Name.GetString());
		    
	    }

	    /// <summary>
	    /// The surface name may not contain a dot. Because \s* can be empty, the pattern matches
	    /// anywhere in the expression.
	    /// </summary>
	    private const string surfaceNameSearchString = @"(^|\s*)ТЭ\[\""(?<TEName>[^\.]+)\""\]($|\s*)";


		protected override string GetDefaultKvalitetString()
		{
			// The default comes from the operation two levels up. The cast throws if the
			// grandparent object is not a TechnologicalOperation.
			return ((TechnologicalOperation)MasterObject.MasterObject).Kvalitet;
		}

		protected override string GetDefaultRoughnessClassString()
		{
			return ((TechnologicalOperation)MasterObject.MasterObject).Roughless;
		}

		protected override void OnSave(bool isAdded)
		{
			// Only newly added objects notify ObjectAdded subscribers, and they do so before the
			// base save logic runs.
			if (isAdded)
			{
				Reference.RaiseObjectAdded(this);
			}
			base.OnSave(isAdded);
		}

		#region ITechnologicalParameterParametersProvider Members

		string ITechnologicalParameterParametersProvider.Name
		{
			// The getter relies on the Name parameter's conversion to string, while the setter
			// writes through to the stored parameter value.
			get { return Name; }
			set { Name.Value = value; }
		}

		string ITechnologicalParameterParametersProvider.Value
		{
			get { return Value; }
			set { Value.Value = value; }
		}

		protected override IEnumerable<ReferenceObject> GetSameTypeObjects()
		{
			// Returns the objects in the same reference whose class inherits from this object's
			// class.
			return Reference.Objects.OfType<ReferenceObject>().Where(o => o.Class.IsInherit(Class.Guid));
		}

		double ITechnologicalParameterParametersProvider.Nominal
		{
			get
			{
				// The nominal is the leading number of Value, with a '.' or ',' fraction, so
				// "25h7" gives 25. double.TryParse uses the current culture, so which separator
				// parses depends on that culture. A value with no leading number gives 0.
				System.Text.RegularExpressions.Match matched = _nominalParser.Match(Value);
				double nominal;
				if (matched.Success && double.TryParse(matched.Value, out nominal))
					return nominal;
				else
					return 0;
			}
			set
			{
				string strVal = value.ToString();
				// An existing leading number is replaced, so "20h7" set to 25 becomes "25h7".
				// Otherwise the number is prepended, so "h7" becomes "25h7".
				if (_nominalParser.IsMatch(Value))
				{
					Value.Value = _nominalParser.Replace(Value, strVal);
				}
				else
				{
					Value.Value = strVal + Value.Value;
				}
			}
		}
		int ITechnologicalParameterParametersProvider.Qualitet
		{
			get
			{
				// For "25h7" the captured qualitet is 7. When no explicit qualitet is present, the
				// parent Kvalitet is used, and a parent result of -1 falls through to
				// GetDefaultKvalitet.
				System.Text.RegularExpressions.Match matched = _qualitetParser.Match(Value);
				int qualitet;
				if (matched.Success && int.TryParse(matched.Groups["qualitet"].Value, out qualitet))
					return qualitet;
				else
				{
					qualitet = GetParentKvalitet();
					return qualitet == -1 ? GetDefaultKvalitet() : qualitet;
				}
			}
			set
			{
				string strVal = value.ToString();
				// Only the digits are replaced, and the $-substitutions keep the prefix and the
				// tail, so "25h7" set to 9 becomes "25h9". A value with no explicit qualitet
				// cannot be rewritten and throws instead.
				if (_qualitetParser.IsMatch(Value))
				{
					Value.Value = _qualitetParser.Replace(Value, String.Format("{0}{1}{2}", "${beginningGroup}", strVal, "${endingGroup}"));
				}
				else
				{
					throw new InvalidOperationException(string.Format("Невозможно задать квалитет параметра {0}, т.к. он не задан явно.", Name));
				}
			}
		}

		int ITechnologicalParameterParametersProvider.RoughnessClass
		{
			// Roughness is read-only through this interface and both setters below throw. The
			// getter returns the class computed by the base parameter.
			get
			{
				return this.RoughnessClass;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		string ITechnologicalParameterParametersProvider.RoughnessDescription
		{
			get
			{
				return this.RoughnessText;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		double ITechnologicalParameterParametersProvider.UpperAllowance
		{
			get
			{
				// The allowance block can appear anywhere in Value, for example
				// "25h7<<+0.1^-0.2>>" gives an upper allowance of 0.1. An empty side or a missing
				// block gives 0.
				System.Text.RegularExpressions.Match matched = _allowanceParser.Match(Value);
				double val;
				if (matched.Success && double.TryParse(matched.Groups["upper"].Value, out val))
					return val;
				else
					return 0;
			}
			set
			{
				// Non-negative values get an explicit '+' and ${lower} keeps the other side, so
				// setting 0.3 on "<<+0.1^-0.2>>" gives "<<+0.3^-0.2>>". If Value has no block,
				// nothing is written.
				string strVal = value >= 0 ? "+" + value.ToString() : value.ToString();
				strVal = String.Format("{0}{1}{2}", "<<", strVal, "^${lower}>>");
				if (_allowanceParser.IsMatch(Value))
				{
					Value.Value = _allowanceParser.Replace(Value, strVal);
				}
			}
		}

		double ITechnologicalParameterParametersProvider.LowerAllowance
		{
			get
			{
				System.Text.RegularExpressions.Match matched = _allowanceParser.Match(Value);
				double val;
				if (matched.Success && double.TryParse(matched.Groups["lower"].Value, out val))
					return val;
				else
					return 0;
			}
			set
			{
				// Mirrors UpperAllowance: ${upper} is kept and only the lower side is rewritten.
				string strVal = value >= 0 ? "+" + value.ToString() : value.ToString();
				strVal = String.Format("{0}{1}{2}", "<<${upper}^", strVal, ">>");
				if (_allowanceParser.IsMatch(Value))
				{
					Value.Value = _allowanceParser.Replace(Value, strVal);
				}
			}
		}
		/// <summary>
		/// Litera is an auto-property held only in memory and is not stored in any parameter value.
		/// </summary>
		string ITechnologicalParameterParametersProvider.Litera { get; set; }
		
		private static System.Text.RegularExpressions.Regex _nominalParser = new System.Text.RegularExpressions.Regex(@"^\d+([\.,]\d+)?", System.Text.RegularExpressions.RegexOptions.Compiled);
		private static System.Text.RegularExpressions.Regex _qualitetParser = new System.Text.RegularExpressions.Regex(@"^(?<beginningGroup>\d+([\.,]\d+)?[a-zA-Z]+)(?<qualitet>\d+)(?<endingGroup>.*)", System.Text.RegularExpressions.RegexOptions.Compiled);
		/// <summary>
		/// Each side of the allowance block is an optional signed number with a '.' or ','
		/// fraction, and the sides are separated by '^'.
		/// </summary>
		private static System.Text.RegularExpressions.Regex _allowanceParser = new System.Text.RegularExpressions.Regex(@"\<\<(?<upper>([+-]\d+([\.,]\d+)?)?)\^(?<lower>([+-]\d+([\.,]\d+)?)?)\>\>", System.Text.RegularExpressions.RegexOptions.Compiled);
		#endregion  
	}
}
