/*
 * Typed read actions that copy one reader value per row into a column they add to the
 * DynamicDataTable. They come in a plain and a nullable pair for each of Boolean, Byte, Int16,
 * Int32, Int64 and Single. Each constructor adds its column at once. When the default value has
 * exactly the matching boxed type, the constructor stores it both as the column's FallbackValue
 * and in a private field that RestoreDefaultSettings writes back later. InternalRead reads at the
 * base ordinal and stores into the given row; the nullable classes test IsDBNull first and store
 * null. Every InternalRead here returns true.
 */
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	#region Boolean

	/// <summary>
	/// Plain bool action: reads through GetBoolean with no DBNull check.
	/// </summary>
	sealed class BooleanFieldReadAction : FieldReadAction
	{
		/// <summary>
		/// Column added by the constructor; each InternalRead call writes one row of it.
		/// </summary>
		private readonly BooleanDynamicDataColumn _column;
		/// <summary>
		/// Captured default; stays false when no bool default matched, and RestoreDefaultSettings
		/// then writes false.
		/// </summary>
		private readonly bool _fallbackValue;

		public BooleanFieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			// Adding the column here means that building the action already changes the table's
			// columns, before any row is read.
			_column = dataTable.AddBooleanColumn( name );

			// Only an exact bool matches; a string "true" or an int 1 leaves both the column
			// fallback and the field unset.
			if( defaultValue is bool defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		/// <summary>
		/// Puts back the value captured by the constructor, even if the column's fallback was
		/// changed since.
		/// </summary>
		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{
			// A NULL in this column goes straight to GetBoolean; nullable fields use the class
			// below.
			var value = reader.GetBoolean( _index );
			_column.SetValue( row, value );

			return true;
		}
	}

	/// <summary>
	/// Nullable counterpart: DBNull is stored as a null bool?.
	/// </summary>
	sealed class NullableBooleanFieldReadAction : FieldReadAction
	{
		private readonly NullableBooleanDynamicDataColumn _column;
		private readonly bool _fallbackValue;

		public NullableBooleanFieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddNullableBooleanColumn( name );

			if( defaultValue is bool defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{

			// The action stores null itself and does not substitute the fallback value.
			if( reader.IsDBNull( _index ) == true )
			{
				bool? value = null;
				_column.SetValue( row, value );
			}
			else
			{
				// The raw value goes through ValuesHelper.GetBooleanValue with false as the second
				// argument, not GetBoolean, so the conversion rules are that helper's.
				bool? value = ValuesHelper.GetBooleanValue( reader.GetValue( _index ), false );
				_column.SetValue( row, value );
			}

			return true;
		}
	}

	#endregion
	#region Byte

	sealed class ByteFieldReadAction : FieldReadAction
	{
		private readonly ByteDynamicDataColumn _column;
		private readonly byte _fallbackValue;

		public ByteFieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddByteColumn( name );

			// A default boxed as int, e.g. 5, is not a byte and is ignored; _fallbackValue then
			// stays 0.
			if( defaultValue is byte defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{
			// No IsDBNull check; the typed getter gets the value as is.
			var value = reader.GetByte( _index );
			_column.SetValue( row, value );

			return true;
		}
	}

	sealed class NullableByteFieldReadAction : FieldReadAction
	{
		private readonly NullableByteDynamicDataColumn _column;
		private readonly byte _fallbackValue;

		public NullableByteFieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddNullableByteColumn( name );

			if( defaultValue is byte defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{

			// DBNull becomes a null byte?, otherwise GetByte supplies the value.
			if( reader.IsDBNull( _index ) == true )
			{
				byte? value = null;
				_column.SetValue( row, value );
			}
			else
			{

				byte? value = reader.GetByte( _index );
				_column.SetValue( row, value );
			}

			return true;
		}
	}

	#endregion
	#region Int16

	sealed class Int16FieldReadAction : FieldReadAction
	{
		private readonly Int16DynamicDataColumn _column;
		private readonly short _fallbackValue;

		public Int16FieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddInt16Column( name );

			// Only a boxed short matches; an int default such as 3 is ignored, leaving fallback 0.
			if( defaultValue is short defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{
			var value = reader.GetInt16( _index );
			_column.SetValue( row, value );

			return true;
		}
	}

	sealed class NullableInt16FieldReadAction : FieldReadAction
	{
		private readonly NullableInt16DynamicDataColumn _column;
		private readonly short _fallbackValue;

		public NullableInt16FieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddNullableInt16Column( name );

			if( defaultValue is short defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{

			// DBNull becomes a null short?, otherwise GetInt16 supplies the value.
			if( reader.IsDBNull( _index ) == true )
			{
				short? value = null;
				_column.SetValue( row, value );
			}
			else
			{
				short? value = reader.GetInt16( _index );
				_column.SetValue( row, value );
			}

			return true;
		}
	}

	#endregion
	#region Int32

	sealed class Int32FieldReadAction : FieldReadAction
	{
		private readonly Int32DynamicDataColumn _column;
		private readonly int _fallbackValue;

		/// <summary>
		/// Constructor without a default: the column's FallbackValue is never set, and
		/// _fallbackValue stays 0 for RestoreDefaultSettings.
		/// </summary>
		public Int32FieldReadAction( int index, string name, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddInt32Column( name );
		}

		/// <summary>
		/// Chains to the constructor above, so the column exists before the default is applied to
		/// it.
		/// </summary>
		public Int32FieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : this( index, name, dataTable )
		{
			// CreatePK passes a boxed 0, which matches, so its fallback is explicitly 0.
			if( defaultValue is int defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{
			var value = reader.GetInt32( _index );
			_column.SetValue( row, value );

			return true;
		}
	}

	sealed class NullableInt32FieldReadAction : FieldReadAction
	{
		private readonly NullableInt32DynamicDataColumn _column;
		private readonly int _fallbackValue;

		public NullableInt32FieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddNullableInt32Column( name );

			if( defaultValue is int defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{

			// DBNull becomes a null int?, otherwise GetInt32 supplies the value.
			if( reader.IsDBNull( _index ) == true )
			{
				int? value = null;
				_column.SetValue( row, value );
			}
			else
			{
				int? value = reader.GetInt32( _index );
				_column.SetValue( row, value );
			}

			return true;
		}
	}

	#endregion
	#region Int64

	sealed class Int64FieldReadAction : FieldReadAction
	{
		private readonly Int64DynamicDataColumn _column;
		private readonly long _fallbackValue;

		public Int64FieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddInt64Column( name );

			// An int default such as 7 is not a long under pattern matching, so it is ignored and
			// the fallback stays 0.
			if( defaultValue is long defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{
			var value = reader.GetInt64( _index );
			_column.SetValue( row, value );

			return true;
		}
	}

	sealed class NullableInt64FieldReadAction : FieldReadAction
	{
		private readonly NullableInt64DynamicDataColumn _column;
		private readonly long _fallbackValue;

		public NullableInt64FieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddNullableInt64Column( name );

			if( defaultValue is long defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{

			// DBNull becomes a null long?, otherwise GetInt64 supplies the value.
			if( reader.IsDBNull( _index ) == true )
			{
				long? value = null;
				_column.SetValue( row, value );
			}
			else
			{
				long? value = reader.GetInt64( _index );
				_column.SetValue( row, value );
			}

			return true;
		}
	}

	#endregion
	#region Single

	sealed class SingleFieldReadAction : FieldReadAction
	{
		private readonly SingleDynamicDataColumn _column;
		private readonly float _fallbackValue;

		public SingleFieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddSingleColumn( name );

			// Only a float matches; a double default such as 1.5 is ignored.
			if( defaultValue is float defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{
			// GetFloat is the DbDataReader getter for a Single; no DBNull check is made.
			var value = reader.GetFloat( _index );
			_column.SetValue( row, value );

			return true;
		}
	}

	sealed class NullableSingleFieldReadAction : FieldReadAction
	{
		private readonly NullableSingleDynamicDataColumn _column;
		private readonly float _fallbackValue;

		public NullableSingleFieldReadAction( int index, string name, object defaultValue, DynamicDataTable dataTable ) : base( index, name )
		{
			_column = dataTable.AddNullableSingleColumn( name );

			if( defaultValue is float defValue )
				_column.FallbackValue = _fallbackValue = defValue;
		}

		public override void RestoreDefaultSettings()
		{
			_column.FallbackValue = _fallbackValue;
		}

		protected override bool InternalRead( DbDataReader reader, int row )
		{

			// DBNull becomes a null float?, otherwise GetFloat supplies the value.
			if( reader.IsDBNull( _index ) == true )
			{
				float? value = null;
				_column.SetValue( row, value );
			}
			else
			{
				float? value = reader.GetFloat( _index );
				_column.SetValue( row, value );
			}

			return true;
		}
	}

	#endregion
}
