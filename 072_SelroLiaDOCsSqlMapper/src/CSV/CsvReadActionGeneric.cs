/*
 * Supplies one CSV read action per column type, each turning a field's text into that type, either
 * as a return value through Read<T> or by writing it into a row of its own typed DynamicDataColumn
 * through SetValue. Read and SetValue in each class share the same conversion. Empty text yields
 * false, zero, a default value or null, except in the string action, which keeps it as an empty
 * string. Other text goes to the type's Parse method or to Base64 decoding, and their exceptions
 * propagate uncaught. Only the constructor taking a capacity creates the column.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.CSV
{
	/// <summary>
	/// Empty text is false; bool.Parse takes "true" or "false" in any letter case with surrounding
	/// whitespace, so "1" or "yes" throws FormatException.
	/// </summary>
	internal sealed class CsvReadActionBoolean : CsvReadAction
	{
		/// <summary>
		/// Null when the two-argument constructor was used, and DataColumn then returns null; this
		/// pattern repeats in every class below.
		/// </summary>
		private readonly BooleanDynamicDataColumn _dataColumn;

		/// <summary>
		/// Builds an action with no column, for which only Read works; SetValue needs the column
		/// from the capacity constructor.
		/// </summary>
		public CsvReadActionBoolean (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		/// <summary>
		/// The column is created under the same field name, with the given capacity passed straight
		/// to its constructor.
		/// </summary>
		public CsvReadActionBoolean (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new BooleanDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// Boxing and then casting means T must be bool or bool?; any other T, such as int or
		/// string, throws InvalidCastException.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (!value.IsEmpty && bool.Parse (value.ToString ()));

		/// <summary>
		/// The column receives a reference to this method's copy of row, so nothing it does to that
		/// parameter reaches the caller.
		/// </summary>
		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, !value.IsEmpty && bool.Parse (value.ToString ()));
	}

	/// <summary>
	/// Empty text stores 0; byte.Parse uses the current culture and throws OverflowException
	/// outside 0 to 255, for example on "256" or "-1".
	/// </summary>
	internal sealed class CsvReadActionByte : CsvReadAction
	{
		private readonly ByteDynamicDataColumn _dataColumn;

		public CsvReadActionByte (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionByte (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new ByteDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// The (byte) cast makes the conditional's result a byte, so Read&lt;T&gt; succeeds only
		/// for T of byte or byte?.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? (byte) 0 : byte.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? (byte) 0 : byte.Parse (value.ToString ()));
    }

	/// <summary>
	/// Behaves like the byte action with the range -32768 to 32767, so "40000" throws
	/// OverflowException; empty text stores 0.
	/// </summary>
	internal sealed class CsvReadActionInt16 : CsvReadAction
	{
		private readonly Int16DynamicDataColumn _dataColumn;

		public CsvReadActionInt16 (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionInt16 (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new Int16DynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? (short) 0 : short.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? (short) 0 : short.Parse (value.ToString ()));
    }

	/// <summary>
	/// Empty text stores 0; int.Parse uses the current culture's integer style, which allows
	/// surrounding whitespace and a leading sign but rejects "1,000" or "1.5" with FormatException.
	/// </summary>
	internal sealed class CsvReadActionInt32 : CsvReadAction
	{
		private readonly Int32DynamicDataColumn _dataColumn;

		public CsvReadActionInt32 (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionInt32 (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new Int32DynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// The plain 0 literal keeps the result an int, so Read&lt;long&gt; on this action throws
		/// InvalidCastException.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T)(object) (value.IsEmpty ? 0 : int.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? 0 : int.Parse (value.ToString ()));
	}

	/// <summary>
	/// Accepts the full long range; values beyond it throw OverflowException and empty text stores
	/// 0L.
	/// </summary>
	internal sealed class CsvReadActionInt64 : CsvReadAction
	{
		private readonly Int64DynamicDataColumn _dataColumn;

		public CsvReadActionInt64 (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionInt64 (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new Int64DynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// The 0L literal keeps both branches long, so T must be long or long?.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? 0L : long.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? 0L : long.Parse (value.ToString ()));
	}

	/// <summary>
	/// A comma in the text is replaced by a dot before parsing with the invariant culture, so "3,5"
	/// and "3.5" both give 3.5f; since every comma is replaced, commas cannot act as group
	/// separators.
	/// </summary>
	internal sealed class CsvReadActionSingle : CsvReadAction
	{
		private readonly SingleDynamicDataColumn _dataColumn;

		public CsvReadActionSingle (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionSingle (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new SingleDynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? 0f :
				float.Parse (value.Contains (',') ? value.ToString ().Replace (',', '.') : value.ToString (),
						System.Globalization.CultureInfo.InvariantCulture));

		/// <summary>
		/// SetValue repeats the same conversion, so a stored value matches what Read would return
		/// for the same text.
		/// </summary>
		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? 0f :
				float.Parse (value.Contains (',') ? value.ToString ().Replace (',', '.') : value.ToString (),
						System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Same separator handling as the float action at double precision: "-0,25" becomes "-0.25" and
	/// parses to -0.25; empty text stores 0d.
	/// </summary>
	internal sealed class CsvReadActionDouble : CsvReadAction
	{
		private readonly DoubleDynamicDataColumn _dataColumn;

		public CsvReadActionDouble (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionDouble (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new DoubleDynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? 0d :
				double.Parse (value.Contains (',') ? value.ToString ().Replace (',', '.') : value.ToString (),
						System.Globalization.CultureInfo.InvariantCulture));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? 0d :
				double.Parse (value.Contains (',') ? value.ToString ().Replace (',', '.') : value.ToString (),
						System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Same separator handling with exact decimal digits: "0,1" becomes "0.1" and is stored as
	/// exactly 0.1m, without the binary rounding of float and double.
	/// </summary>
	internal sealed class CsvReadActionDecimal : CsvReadAction
	{
		private readonly DecimalDynamicDataColumn _dataColumn;

		public CsvReadActionDecimal (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionDecimal (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new DecimalDynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? 0m :
				decimal.Parse(value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
						System.Globalization.CultureInfo.InvariantCulture));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? 0m :
				decimal.Parse (value.Contains (',') ? value.ToString ().Replace (',', '.') : value.ToString (),
						System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The only action with no empty-text branch: an empty field becomes an empty string, not null,
	/// and other text is copied unchanged, without trimming.
	/// </summary>
	internal sealed class CsvReadActionString : CsvReadAction
	{
		private readonly StringDynamicDataColumn _dataColumn;

		public CsvReadActionString (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionString (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new StringDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// Read&lt;T&gt; works here for T of string or object; asking for a value type throws
		/// InvalidCastException.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) value.ToString ();

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.ToString ());
    }

	/// <summary>
	/// Parses with the invariant culture, where an ambiguous numeric date is read month first; text
	/// with an offset or zone is converted to local time, and empty text gives the default
	/// DateTime.
	/// </summary>
	internal sealed class CsvReadActionDateTime : CsvReadAction
	{
		private readonly DateTimeDynamicDataColumn _dataColumn;

		public CsvReadActionDateTime (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionDateTime (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new DateTimeDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// new DateTime() here and default in SetValue are the same value, so both paths agree on
		/// empty text.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? new DateTime () : DateTime.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? default : DateTime.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture));
    }

	/// <summary>
	/// Parses as the DateTime action does, then .Date clears the time of day, so text ending in
	/// 13:45 is stored at midnight of that day; the column is a DateTime column.
	/// </summary>
	internal sealed class CsvReadActionDate : CsvReadAction
	{
		private readonly DateTimeDynamicDataColumn _dataColumn;

		public CsvReadActionDate (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionDate (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new DateTimeDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? new DateTime () : (DateTime.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture)).Date);

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? default : (DateTime.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture)).Date);
    }

	/// <summary>
	/// Parses exactly like the DateTime action without truncation; a time-only string such as
	/// "13:45" gets the current date from DateTime.Parse, so the stored date depends on when the
	/// file is read.
	/// </summary>
	internal sealed class CsvReadActionTime : CsvReadAction
	{
		private readonly DateTimeDynamicDataColumn _dataColumn;

		public CsvReadActionTime (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionTime (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new DateTimeDynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? new DateTime () : DateTime.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? default : DateTime.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// TimeSpan.Parse with the invariant culture reads forms such as "1.02:30:00", one day two and
	/// a half hours; a bare "5" means five days, and empty text stores zero.
	/// </summary>
	internal sealed class CsvReadActionTimeSpan : CsvReadAction
	{
		private readonly TimeSpanDynamicDataColumn _dataColumn;

		public CsvReadActionTimeSpan (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionTimeSpan (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new TimeSpanDynamicDataColumn (fieldName, capacity);

		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? new TimeSpan () : TimeSpan.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? default : TimeSpan.Parse (value.ToString (), System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Guid.Parse accepts the 32-digit form with or without hyphens, braces or parentheses; any
	/// other text throws FormatException, and empty text stores the default Guid.
	/// </summary>
	internal sealed class CsvReadActionGuid : CsvReadAction 
	{
		private readonly GuidDynamicDataColumn _dataColumn;

		public CsvReadActionGuid (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionGuid (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new GuidDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? new Guid () : Guid.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? default : Guid.Parse (value.ToString ()));
    }

	/// <summary>
	/// The field holds Base64 text: "AQI=" decodes to the two bytes 1 and 2, and malformed text
	/// throws FormatException.
	/// </summary>
	internal sealed class CsvReadActionByteArray : CsvReadAction
	{
		private readonly ByteArrayDynamicDataColumn _dataColumn;

		public CsvReadActionByteArray (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }
		
		public CsvReadActionByteArray (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors)
			=> _dataColumn = new ByteArrayDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// Empty text yields null rather than a zero-length array.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? null : Convert.FromBase64String (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) 
			=> _dataColumn.SetValue (ref row, value.IsEmpty ? null : Convert.FromBase64String (value.ToString ()));
	}

	/// <summary>
	/// Nullable actions differ from their plain counterparts only in turning empty text into null;
	/// non-empty text parses and fails the same way.
	/// </summary>
	internal sealed class CsvReadActionNullableBoolean : CsvReadAction
	{
		private readonly NullableBooleanDynamicDataColumn _dataColumn;
		 
		public CsvReadActionNullableBoolean (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionNullableBoolean (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new NullableBooleanDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// A null bool? boxes to a null reference, so for an empty field Read&lt;bool?&gt; returns
		/// null but Read&lt;bool&gt; throws NullReferenceException.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? (bool?) null : bool.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? (bool?) null : bool.Parse (value.ToString ()));
	}

	/// <summary>
	/// Empty text stores null, yet out-of-range text such as "256" still throws OverflowException
	/// instead of becoming null.
	/// </summary>
	internal sealed class CsvReadActionNullableByte : CsvReadAction
	{
		private readonly NullableByteDynamicDataColumn _dataColumn;

		public CsvReadActionNullableByte (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionNullableByte (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new NullableByteDynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? (byte?) null : byte.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? (byte?) null : byte.Parse (value.ToString ()));
	}

	/// <summary>
	/// Empty text stores null; non-empty text follows short.Parse with the current culture and the
	/// -32768 to 32767 range.
	/// </summary>
	internal sealed class CsvReadActionNullableInt16 : CsvReadAction
	{
		private readonly NullableInt16DynamicDataColumn _dataColumn;

		public CsvReadActionNullableInt16 (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionNullableInt16 (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new NullableInt16DynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? (short?) null : short.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? (short?) null : short.Parse (value.ToString ()));
	}

	internal sealed class CsvReadActionNullableInt32 : CsvReadAction
	{
		private readonly NullableInt32DynamicDataColumn _dataColumn;

		public CsvReadActionNullableInt32 (string fieldName, System.Collections.Generic.List<ReadRowError> errors) : base (fieldName, errors) { }

		public CsvReadActionNullableInt32 (string fieldName, System.Collections.Generic.List<ReadRowError> errors, int capacity) : base (fieldName, errors) 
			=> _dataColumn = new NullableInt32DynamicDataColumn (fieldName, capacity);
		
		public override DynamicDataColumn DataColumn => _dataColumn;

		/// <summary>
		/// The (int?) cast gives the conditional the type int?; a parsed value then unboxes as int
		/// or int?, while an empty field unboxes only as int?.
		/// </summary>
		protected override T Read<T> (ReadOnlySpan<char> value) => (T) (object) (value.IsEmpty ? (int?) null : int.Parse (value.ToString ()));

		protected override void SetValue (int row, ReadOnlySpan<char> value) => _dataColumn.SetValue (ref row, value.IsEmpty ? (int?) null : int.Parse (value.ToString ()));
	}
}
