/*
 * Holds a Guid parameter value, reported as TypeCode.Object. String input is parsed by the Guid
 * constructor before the base conversion, and emptiness is judged against EmptyValue. An
 * Obsolete-marked TryParse accepts braced, parenthesized or hyphen-free text.
 */
using System;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
	public class GuidParameter : StructParameter<Guid>
	{
		public GuidParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		public override Guid GetGuid()
		{
			return _value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		protected override Guid ConvertNewValue(object value)
		{
			string stringValue = value as string;
			// An empty string is not parsed and reaches the base conversion unchanged; a malformed
			// string makes the constructor throw FormatException.
			if (stringValue != null && !string.IsNullOrEmpty(stringValue))
				value = new Guid(stringValue);

			return base.ConvertNewValue(value);
		}

		public override bool IsEmpty
		{
			get
			{
				return _value == EmptyValue;
			}
		}

		[Obsolete("Use Guid.TryParse")]
		public static bool TryParse(string s, out Guid result)
		{
			result = Guid.Empty;

			if (s == null || s.Length < 32)
				return false;

			// string seq 7d0d23c6-906d-44e8-b5bc-fea86057637b 
			// string one 7d0d23c6906d44e8b5bcfea86057637b 
			s = s.Trim(' ', '{', '}', '(', ')').Replace("-", string.Empty);

			if (s.Length < 32 || !Regex.IsMatch(s, @"[0-9A-Fa-f]{32}"))
				return false;

			// Constructor failures become a false result, with result still Guid.Empty.
			try
			{
				result = new Guid(s);
			}
			catch (FormatException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}

			return true;
		}
	}
}
