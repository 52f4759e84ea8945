/*
 * Builds a search term that compares a field reached from the filter's master group with a field
 * of the filter's source reference. When the source field is numeric, the term also carries a
 * coefficient and a factor. Each of these is either a literal or the name of a double variable in
 * the filter, resolved when read, and setting one form clears the other. IsValid checks paths,
 * operator and variables in a fixed order. ToServerItem turns the term into a server SearchTerm
 * whose second operand is a SourceSearchField. ReadXml and WriteXml round-trip the term as
 * attributes and leave out zero literals.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
	public class SourceReferenceObjectTerm : Term
	{
		private ReferencePath _path;
		private ReferencePath _sourcePath;
		/// <summary>
		/// _coefficient and _factor are literals, used only while the matching variable name is
		/// empty or does not resolve.
		/// </summary>
		private double _coefficient;
		private double _factor;
		private string _coefficientVariable;
		private string _factorVariable;

		public SourceReferenceObjectTerm()
		{
		}

		public SourceReferenceObjectTerm(TermGroup owner, LogicalOperator logicalOperator = LogicalOperator.And)
			: base(owner, logicalOperator)
		{
			if (owner != null && owner.Filter != null)
			{
				// The paths start at the filter's master group and at the source reference's
				// description, the same roots IsValid later requires.
				if (owner.Filter.MasterGroup != null)
					_path = new ReferencePath(owner.Filter.MasterGroup);
				if (owner.Filter.SourceReference != null)
					_sourcePath = new ReferencePath(owner.Filter.SourceReference.Description);
			}
		}

		public SourceReferenceObjectTerm(SourceReferenceObjectTerm source, TermGroup owner)
			: base(source, owner)
		{
			// Paths are cloned rather than shared between the two terms.
			_path = source._path == null ? null : source._path.Clone();
			_sourcePath = source._sourcePath == null ? null : source._sourcePath.Clone();
			_coefficient = source._coefficient;
			_factor = source._factor;
			_coefficientVariable = source._coefficientVariable;
			_factorVariable = source._factorVariable;
		}

		public ReferencePath Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public ReferencePath SourcePath
		{
			get { return _sourcePath; }
			set { _sourcePath = value; }
		}

		public double Coefficient
		{
			get
			{
				Variable<double> variable = CoefficientVariable;
				// Falls back to the literal when no variable resolves. After CoefficientVariable
				// was set that literal is 0.0, so a variable missing from the filter yields 0.0.
				return (variable == null) ? _coefficient : variable.Value;
			}
			set
			{
				// NaN and infinity throw ArgumentOutOfRangeException; a valid literal replaces any
				// variable link.
				if (double.IsInfinity(value) || double.IsNaN(value))
					throw new ArgumentOutOfRangeException();

				_coefficient = value;
				_coefficientVariable = null;
			}
		}

		public string CoefficientVariableName
		{
			get { return _coefficientVariable; }
		}

		public Variable<double> CoefficientVariable
		{
			get
			{
				if (Owner == null || Owner.Filter == null || string.IsNullOrEmpty(_coefficientVariable))
					return null;

				// The as-cast makes a variable of another type count as absent.
				return Owner.Filter.Variables.Find(_coefficientVariable) as Variable<double>;
			}
			set
			{
				_coefficientVariable = (value == null) ? null : value.Name;
				// The literal is zeroed because the variable now supplies the value.
				_coefficient = 0.0;
			}
		}

		public double Factor
		{
			get
			{
				Variable<double> variable = FactorVariable;
				return (variable == null) ? _factor : variable.Value;
			}
			set
			{
				if (double.IsInfinity(value) || double.IsNaN(value))
					throw new ArgumentOutOfRangeException();

				_factor = value;
				_factorVariable = null;
			}
		}

		public string FactorVariableName
		{
			get { return _factorVariable; }
		}

		public Variable<double> FactorVariable
		{
			get
			{
				if (Owner == null || Owner.Filter == null || string.IsNullOrEmpty(_factorVariable))
					return null;

				return Owner.Filter.Variables.Find(_factorVariable) as Variable<double>;
			}
			set
			{
				_factorVariable = (value == null) ? null : value.Name;
				_factor = 0.0;
			}
		}

		public bool IsNumberSource
		{
			// True only when the source path ends at a parameter of numeric type; coefficient and
			// factor are read, written and sent only then.
			get { return SourcePath != null && SourcePath.CurrentItem is ParameterPathItem item && item.Parameter.Type.IsNumber; }
		}

		public override void Clear()
		{
			base.Clear();

			if (_path != null)
				_path.Clear();
			if (_sourcePath != null)
				_sourcePath.Clear();

			_coefficient = 0.0;
			_factor = 0.0;
		}

		internal override SelroLia.DOCs.Data.Search.TermGroupItem ToServerItem(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
		{
			// Both paths are required, and a term read without a master group or source reference
			// has neither.
			if (_path == null || _sourcePath == null)
				throw new InvalidOperationException();

			var searchTerm = new SearchTerm();
			searchTerm.First = _path.CreateSearchField();
			searchTerm.Operation = Operator.ServerOperationType;
			searchTerm.Second = _sourcePath.CreateSearchField<SourceSearchField>();
			if (IsNumberSource)
			{
				((SourceSearchField)searchTerm.Second).Coefficient = Coefficient;
				((SourceSearchField)searchTerm.Second).Factor = Factor;
			}

			return searchTerm;
		}

		internal override void BuildLoadOptions(MacroContext formulaContext, ref Model.Search.Path.LoadOptions.LoadOptionsParameters loadOptions)
		{
		}

		internal override void BuildConfigurationSettings(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
		{
		}

		internal override SearchTerm CreateSearchTerm()
		{
			// This term builds its server item in ToServerItem instead, and this route is
			// rejected.
			throw new NotSupportedException();
		}

		protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			// Checks stop at the first failure, throwing TermGroupItemNotValidException when
			// throwOnError is set and returning false otherwise.
			if (!base.IsValid(formulaContext, throwOnError))
				return false;

			if (Path.MasterGroup != Owner.Filter.MasterGroup)
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.TermMasterGroupNotEqualFilterMasterGroupError, Path), this);

				return false;
			}

			if (Path.CurrentItem.SupportSearchType != SupportSearchTypes.Supported)
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.ItemDoesNotSupportSearchError, Path), this);

				return false;
			}

			if (Owner.Filter.SourceReference == null)
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.TermGroupItemSourceIsEmptyError, SourcePath), this);

				return false;
			}

			// The source path must be rooted at the description of the filter's current source
			// reference; a path built from another source fails here.
			if (SourcePath.MasterGroup != Owner.Filter.SourceReference.Description)
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.TermGroupItemSourceIsNotFilterSourceError, SourcePath), this);

				return false;
			}

			if (SourcePath.CurrentItem.SupportSearchType != SupportSearchTypes.Supported)
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.ItemDoesNotSupportSearchError, SourcePath), this);

				return false;
			}

			// The operator must be offered by the target field and must also pass SupportsOperator
			// for a field-to-field comparison.
			if (!Path.CurrentItem.Operators.Contains(Operator))
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.OperatorCannotBeAppliedToParameter, Operator, Path), this);

				return false;
			}

			if (!SupportsOperator(Operator))
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.OperatorNotSupportedIsSourceSearchError, Operator), this);

				return false;
			}

			// Only named variables are looked up; literals need no check.
			if (!string.IsNullOrEmpty(_coefficientVariable) && !Owner.Filter.Variables.Contains(_coefficientVariable))
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.VariableIsNotContainedInFiltersVariablesList, _coefficientVariable), this);

				return false;
			}

			if (!string.IsNullOrEmpty(_factorVariable) && !Owner.Filter.Variables.Contains(_factorVariable))
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(Messages.VariableIsNotContainedInFiltersVariablesList, _factorVariable), this);

				return false;
			}

			return true;
		}

		public static bool SupportsOperator(ComparisonOperator @operator)
		{
			// Requires a non-null operator that takes a second operand and needs no value list,
			// since the other side is a single source field.
			return @operator is object && @operator.SupportsSecondOperand && !@operator.RequireValueList;
		}

		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);

			// All fields are reset first, so earlier state does not survive missing or unparsable
			// attributes.
			_path = null;
			_sourcePath = null;
			_coefficient = 0.0;
			_factor = 0.0;
			_coefficientVariable = null;
			_factorVariable = null;

			try
			{
				// Without a master group or source reference no path can be parsed, so both stay
				// null; the finally block still moves the reader past the element.
				if (Owner.Filter.MasterGroup == null || Owner.Filter.SourceReference == null)
					return;

				if (!ReferencePath.TryParse(reader.GetAttribute("Path"), Owner.Filter.MasterGroup, out _path))
				{
					// An unparsable target path also clears Operator.
					Operator = null;
					return;
				}

				if (ReferencePath.TryParse(reader.GetAttribute("SourcePath"), Owner.Filter.SourceReference.Description, out _sourcePath))
				{
					if (IsNumberSource)
					{
						// A parsable literal wins. Otherwise TryParse leaves 0.0 and the variable
						// attribute, which may be absent, is read instead.
						if (!double.TryParse(reader.GetAttribute("Coefficient"), NumberStyles.Number, CultureInfo.InvariantCulture, out _coefficient))
							_coefficientVariable = reader.GetAttribute("CoefficientVariable");

						if (!double.TryParse(reader.GetAttribute("Factor"), NumberStyles.Number, CultureInfo.InvariantCulture, out _factor))
							_factorVariable = reader.GetAttribute("FactorVariable");
					}
				}
			}
			finally
			{
				reader.ReadStartElement();
			}
		}

		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);

			writer.WriteAttributeString("Path", Path.Serialize(Owner.Filter.SerializationMode, false));
			writer.WriteAttributeString("SourcePath", SourcePath.Serialize(Owner.Filter.SerializationMode, false));
			if (IsNumberSource)
			{
				if (!string.IsNullOrEmpty(_coefficientVariable))
				{
					writer.WriteAttributeString("CoefficientVariable", _coefficientVariable);
				}
				else if (Math.Abs(_coefficient) > double.Epsilon)
				{
					writer.WriteAttributeString("Coefficient", _coefficient.ToString(CultureInfo.InvariantCulture));
				}

				if (!string.IsNullOrEmpty(_factorVariable))
				{
					writer.WriteAttributeString("FactorVariable", _factorVariable);
				}
				else if (Math.Abs(_factor) > double.Epsilon)
				{
					writer.WriteAttributeString("Factor", _factor.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		public override string ParameterName
		{
			get
			{
				return _path != null ? _path.ToString() : null;
			}
		}

		protected override bool ValidateParameter()
		{
			return _path != null;
		}

		protected override object GetValue()
		{
			// The term's value is the source path; SetValue casts to ReferencePath and throws
			// InvalidCastException for any other type.
			return _sourcePath;
		}

		protected override void SetValue(object value)
		{
			_sourcePath = (ReferencePath)value;
		}

		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			// No in-memory match: every object is reported as not matching.
			return false;
		}

		public override TermGroupItem Clone(TermGroup owner)
		{
			return new SourceReferenceObjectTerm(this, owner);
		}

		public override void ReplaceVariablesByValues()
		{
			// Each resolved variable is written back through the literal setter, which clears its
			// name. An unresolved name is left in place, and a NaN or infinite variable value
			// throws.
			Variable<double> variable = FactorVariable;
			if (variable != null)
				Factor = variable.Value;

			variable = CoefficientVariable;
			if (variable != null)
				Coefficient = variable.Value;
		}
	}
}
