/*
 * Defines the four concrete integer parameter types, one per CLR integer width: byte, Int16, Int32
 * and Int64. Each pairs a data-layer type id with a display name, a size, a value range, a
 * conversion list, string parsing and a matching Parameter subclass. The classes follow one
 * pattern and differ only in their width and in the types they may convert to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	/// <summary>
	/// One-byte type mapped to System.Byte, so its range is 0 to 255 even though the base class
	/// reports it as signed.
	/// </summary>
	internal class TinyIntParameterType : IntegerParameterType
	{
        public TinyIntParameterType()
            : base(SelroLia.DOCs.Data.ParameterTypeId.TinyInt)
        {
        }

        public override string Name
		{
			get { return Resources.Strings.Texts.TinyIntParameterTypeText; }
		}

		/// <summary>
		/// The size matches the byte width of LanguageType: 1 here, then 2, 4 and 8 in the wider
		/// types.
		/// </summary>
		public override int MaxSize
		{
			get { return 1; }
		}

		public override Type LanguageType
		{
			get { return typeof(Byte); }
		}

		public override object MinValue
		{
			get { return Byte.MinValue; }
		}

		public override object MaxValue
		{
			get { return Byte.MaxValue; }
		}

		/// <summary>
		/// Lists the wider integer and money types as conversion targets, then appends the string
		/// types through ParameterType.AddStringTypes. A fresh list is built on each call.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> result = new List<ParameterType>()
            {
                ParameterType.SmallInt, ParameterType.Int, ParameterType.BigInt, ParameterType.Money, ParameterType.SmallMoney
            };
			ParameterType.AddStringTypes(result);
			return result;
		}

		/// <summary>
		/// Uses the default integer number style, and the comparison operator is not used.
		/// Out-of-range text such as "256" throws OverflowException, and non-numeric text throws
		/// FormatException.
		/// </summary>
		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			return Byte.Parse(s, provider);
		}

		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			Byte value;

			// NumberStyles.Any accepts more than ParseString does, such as group separators,
			// currency symbols or parentheses. A value outside 0 to 255 still fails. On failure,
			// result is set to null and false is returned.
			if (Byte.TryParse(s, NumberStyles.Any, provider, out value))
			{
				result = value;
				return true;
			}

			result = null;
			return false;
		}

		/// <summary>
		/// The Parameter instance must match the type returned by GetObjectParameterType, and both
		/// use ByteParameter.
		/// </summary>
		internal override Parameters.Parameter CreateParameter(Parameters.ParameterCollection owner, ParameterInfo info)
		{
			return new Parameters.ByteParameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.ByteParameter);
		}
	}

	/// <summary>
	/// Two-byte type backed by Int16, with a range of -32768 to 32767.
	/// </summary>
	internal class SmallIntParameterType : IntegerParameterType
	{
        public SmallIntParameterType()
            : base(SelroLia.DOCs.Data.ParameterTypeId.SmallInt)
        {
        }

        public override string Name
		{
			get { return Resources.Strings.Texts.SmallIntParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 2; }
		}

		public override Type LanguageType
		{
			get { return typeof(Int16); }
		}

		public override object MinValue
		{
			get { return Int16.MinValue; }
		}

		public override object MaxValue
		{
			get { return Int16.MaxValue; }
		}

		/// <summary>
		/// Unlike TinyInt, it omits its own width and starts at Int.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> result = new List<ParameterType>()
            {
                ParameterType.Int, ParameterType.BigInt, ParameterType.Money, ParameterType.SmallMoney
            };
			ParameterType.AddStringTypes(result);
			return result;
		}

		/// <summary>
		/// Parses with Int16.Parse's default style and throws for text outside the Int16 range. The
		/// comparison operator is not used.
		/// </summary>
		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			return Int16.Parse(s, provider);
		}

		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			Int16 value;

			if (Int16.TryParse(s, NumberStyles.Any, provider, out value))
			{
				result = value;
				return true;
			}

			result = null;
			return false;
		}

		internal override Parameters.Parameter CreateParameter(Parameters.ParameterCollection owner, ParameterInfo info)
		{
			return new Parameters.Int16Parameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.Int16Parameter);
		}
	}

	/// <summary>
	/// Four-byte type backed by Int32.
	/// </summary>
	internal class IntParameterType : IntegerParameterType
	{
        public IntParameterType()
            : base(SelroLia.DOCs.Data.ParameterTypeId.Int)
        {
        }

        public override string Name
		{
			get { return Resources.Strings.Texts.IntParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 4; }
		}

		public override Type LanguageType
		{
			get { return typeof(Int32); }
		}

		public override object MinValue
		{
			get { return Int32.MinValue; }
		}

		public override object MaxValue
		{
			get { return Int32.MaxValue; }
		}

		/// <summary>
		/// This is the only integer type whose targets include the floating, decimal and percent
		/// types.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> result = new List<ParameterType>()
            {
                ParameterType.BigInt, ParameterType.Money, ParameterType.Real, ParameterType.Float, ParameterType.Decimal, ParameterType.Percent
            };
			ParameterType.AddStringTypes(result);
			return result;
		}

		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			// Throws for text outside the Int32 range, e.g. "2147483648".
			return Int32.Parse(s, provider);
		}

		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			Int32 value;

			if (Int32.TryParse(s, NumberStyles.Any, provider, out value))
			{
				result = value;
				return true;
			}

			result = null;
			return false;
		}

		internal override Parameters.Parameter CreateParameter(Parameters.ParameterCollection owner, ParameterInfo info)
		{
			return new Parameters.Int32Parameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.Int32Parameter);
		}
	}

	/// <summary>
	/// Eight-byte type backed by Int64, with the full long range as MinValue and MaxValue.
	/// </summary>
	internal class BigIntParameterType : IntegerParameterType
	{
        public BigIntParameterType()
            : base(SelroLia.DOCs.Data.ParameterTypeId.BigInt)
        {
        }

        public override string Name
		{
			get { return Resources.Strings.Texts.BigIntParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 8; }
		}

		public override Type LanguageType
		{
			get { return typeof(Int64); }
		}

		public override object MinValue
		{
			get { return Int64.MinValue; }
		}

		public override object MaxValue
		{
			get { return Int64.MaxValue; }
		}

		/// <summary>
		/// Lists the narrower Int and Money as conversion targets, plus the string types.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> result = new List<ParameterType>()
            {
                ParameterType.Int, ParameterType.Money
            };
			ParameterType.AddStringTypes(result);
			return result;
		}

		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			return Int64.Parse(s, provider);
		}

		/// <summary>
		/// Like the other integer types, this returns a boxed long only when the whole text fits in
		/// Int64.
		/// </summary>
		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			Int64 value;

			if (Int64.TryParse(s, NumberStyles.Any, provider, out value))
			{
				result = value;
				return true;
			}

			result = null;
			return false;
		}

		internal override Parameters.Parameter CreateParameter(Parameters.ParameterCollection owner, ParameterInfo info)
		{
			return new Parameters.Int64Parameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.Int64Parameter);
		}
	}
}
