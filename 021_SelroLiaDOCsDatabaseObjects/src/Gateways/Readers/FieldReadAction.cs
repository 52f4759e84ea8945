/*
 * Builds the reader object for a single result column and records it on the data table. Each
 * public factory resolves a field name and type from its input: an enum member's attribute, an
 * explicit CLR type, a system field or a parameter description. One of the two CreateCore
 * overloads then switches on that type and the nullable flag to pick a concrete FieldReadAction
 * subclass. Every factory passes the result through MapReadAction. That method appends the action
 * to the FieldMapping stored in the table's Tags under "FieldMapping", if the table carries one,
 * so FieldMapping.RestoreDefaultSettings can later reach every action made for that table.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {

	/// <summary>
	/// Base for readers bound to one named column at a fixed reader index; subclasses do the
	/// reading.
	/// </summary>
	internal abstract class FieldReadAction : ReadAction {

		/// <summary>
		/// Used only to label errors; the column is located by the index passed to the base class.
		/// </summary>
		protected readonly string _fieldName;

		protected FieldReadAction( int index, String fieldName ) : base( index ) {
			_fieldName = fieldName;
		}

		public static FieldReadAction Create<TEnum>( TEnum field, int index, DynamicDataTable dataTable, DatabaseServerType databaseServer ) where TEnum : Enum {
			// A member without a data type attribute cannot be mapped, so it fails at once with
			// the member's name as the message. The attribute's Type goes to the ParameterTypeId
			// overload together with the server type, which DateTimeWithOffset readers need.
			var dataTypeAttr = field.GetFieldDataTypeAttr() ?? throw new ArgumentException( field.EnumToString() );
			return MapReadAction( CreateCore( index, field.EnumToString(), dataTypeAttr.Type, dataTypeAttr.Nullable, null, dataTable, databaseServer ), dataTable );
		}

		/// <summary>
		/// Callers that already know the CLR type use this; it takes the Type-based overload, which
		/// never receives a server type.
		/// </summary>
		public static FieldReadAction Create( string fieldName, Type type, int index, DynamicDataTable dataTable, bool nullable = false, object defaultValue = null ) {
			return MapReadAction( CreateCore( index, fieldName, type, nullable, defaultValue, dataTable ), dataTable );
		}

		/// <summary>
		/// Hook for FieldMapping.RestoreDefaultSettings; it does nothing here, and subclasses may
		/// override it to reset per-read state.
		/// </summary>
		public virtual void RestoreDefaultSettings() {
		}

		/// <summary>
		/// For example, field "Name" at index 3 yields "Name (3)".
		/// </summary>
		protected override string BuildColumnReadErrorString() {
			return String.Format( "{0} ({1})", _fieldName, _index );
		}

		/// <summary>
		/// Registration happens only when the action is non-null and the Tags value under
		/// "FieldMapping" is really a FieldMapping. In every other case the action is returned
		/// unchanged and is not tracked. A null action, as returned for an untyped system field,
		/// passes straight through.
		/// </summary>
		private static FieldReadAction MapReadAction( FieldReadAction readAction, DynamicDataTable dataTable ) {

			if( readAction != null && dataTable.Tags.TryGetValue( "FieldMapping", out var tag ) == true ) {

				if( tag is FieldMapping mapping ) {
					mapping.Actions.Add( readAction );
				}

			}

			return readAction;
		}

		private static FieldReadAction CreateCore( int index, string fieldName, Type type, bool nullable, object defaultValue, DynamicDataTable dataTable ) {

			// Type.GetTypeCode reports an enum type by its underlying type, so an int-backed enum
			// gets an Int32 reader. Nullable<T>, Guid and byte[] all report TypeCode.Object, so
			// nullability must come from the flag and not from the type.
			var typeCode = Type.GetTypeCode( type );

			if( nullable == true ) {

				switch( typeCode ) {
				case TypeCode.Boolean:
					return new NullableBooleanFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Byte:
					return new NullableByteFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Int16:
					return new NullableInt16FieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Int32:
					return new NullableInt32FieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Int64:
					return new NullableInt64FieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Single:
					return new NullableSingleFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Double:
					return new NullableDoubleFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Decimal:
					return new NullableDecimalFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.DateTime:
					return new NullableDateTimeFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.String:
					return new NullableStringFieldReadAction( index, fieldName, defaultValue, dataTable );
				}

				// Guid has no TypeCode of its own, so it is tested after the switch finds no
				// match.
				if( type == typeof( Guid ) == true ) {
					return new NullableGuidFieldReadAction( index, fieldName, defaultValue, dataTable );
				}

			} else {

				switch( typeCode ) {
				case TypeCode.Boolean:
					return new BooleanFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Byte:
					return new ByteFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Int16:
					return new Int16FieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Int32:
					return new Int32FieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Int64:
					return new Int64FieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Single:
					return new SingleFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Double:
					return new DoubleFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.Decimal:
					return new DecimalFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.DateTime:
					return new DateTimeFieldReadAction( index, fieldName, defaultValue, dataTable );
				case TypeCode.String:
					return new StringFieldReadAction( index, fieldName, defaultValue, dataTable );
				}

				// Same Guid check as in the nullable branch, for non-nullable columns.
				if( type == typeof( Guid ) == true ) {
					return new GuidFieldReadAction( index, fieldName, defaultValue, dataTable );
				}

			}

			// Byte arrays are handled after both branches, so they get the same reader whether or
			// not the column is nullable. They also never receive a default value.
			if( type == typeof( byte[] ) == true ) {
				return new ByteArrayFieldReadAction( index, fieldName, dataTable );
			}

			// Any other type, for example DateTimeOffset or a Nullable<T> type passed as the type
			// itself, ends here.
			throw new NotSupportedException( type.FullName );
		}

		/// <summary>
		/// Same choice, keyed by the parameter type ID. Several IDs share one storage type:
		/// Money and Number are read as decimal, Date and Time as DateTime, and every text kind as string.
		/// </summary>
		private static FieldReadAction CreateCore( int index, string fieldName, ParameterTypeId type, bool nullable, object defaultValue, DynamicDataTable dataTable, DatabaseServerType databaseServer ) {

			// Each ID maps to the same reader family as in the Type overload. The exception is
			// DateTimeWithOffset, whose readers also take the database server type.
			if( nullable == true ) {

				switch( type ) {

				case ParameterTypeId.Boolean:
					return new NullableBooleanFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.TinyInt:
					return new NullableByteFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.SmallInt:
					return new NullableInt16FieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Int:
					return new NullableInt32FieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.BigInt:
					return new NullableInt64FieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Real:
					return new NullableSingleFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Double:
					return new NullableDoubleFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Decimal:
				case ParameterTypeId.Money:
				case ParameterTypeId.Number:
					return new NullableDecimalFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Date:
				case ParameterTypeId.Time:
				case ParameterTypeId.DateTime:
					return new NullableDateTimeFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.DateTimeWithOffset:
					return new NullableDateTimeWithOffsetFieldReadAction( index, fieldName, defaultValue, dataTable, databaseServer );

				case ParameterTypeId.VarChar:
				case ParameterTypeId.NVarChar:
				case ParameterTypeId.Char:
				case ParameterTypeId.NChar:
				case ParameterTypeId.Text:
				case ParameterTypeId.NText:
				case ParameterTypeId.Html:
				case ParameterTypeId.Rtf:
				case ParameterTypeId.XML:
					return new NullableStringFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.UniqueIdentifier:
				case ParameterTypeId.Guid:
					return new NullableGuidFieldReadAction( index, fieldName, defaultValue, dataTable );
				}

			} else {

				switch( type ) {

				case ParameterTypeId.Boolean:
					return new BooleanFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.TinyInt:
					return new ByteFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.SmallInt:
					return new Int16FieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Int:
					return new Int32FieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.BigInt:
					return new Int64FieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Real:
					return new SingleFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Double:
					return new DoubleFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Decimal:
				case ParameterTypeId.Money:
				case ParameterTypeId.Number:
					return new DecimalFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.Date:
				case ParameterTypeId.Time:
				case ParameterTypeId.DateTime:
					return new DateTimeFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.DateTimeWithOffset:
					return new DateTimeWithOffsetFieldReadAction( index, fieldName, defaultValue, dataTable, databaseServer );

				case ParameterTypeId.VarChar:
				case ParameterTypeId.NVarChar:
				case ParameterTypeId.Char:
				case ParameterTypeId.NChar:
				case ParameterTypeId.Text:
				case ParameterTypeId.NText:
				case ParameterTypeId.Html:
				case ParameterTypeId.Rtf:
				case ParameterTypeId.XML:
					return new StringFieldReadAction( index, fieldName, defaultValue, dataTable );

				case ParameterTypeId.UniqueIdentifier:
				case ParameterTypeId.Guid:
					return new GuidFieldReadAction( index, fieldName, defaultValue, dataTable );
				}

			}

			// Binary kinds are matched outside the nullable split, so a nullable Image column and
			// a non-nullable one get the same byte-array reader.
			switch( type ) {
			case ParameterTypeId.Binary:
			case ParameterTypeId.Image:
			case ParameterTypeId.VarBinary:
			case ParameterTypeId.Icon:
				return new ByteArrayFieldReadAction( index, fieldName, dataTable );
			}

			// Reached by any ID that none of the switches lists.
			throw new NotSupportedException( type.EnumToString() );
		}

		/// <summary>
		/// Can return null when the system field has no parameter type; see CreateSystemFieldCore.
		/// </summary>
		public static FieldReadAction CreateSystemField( SystemFields field, int index, DynamicDataTable dataTable ) {
			return MapReadAction( CreateSystemFieldCore( field, index, dataTable ), dataTable );
		}

		/// <summary>
		/// The primary key is always read from the Id system field as a non-nullable Int32 with
		/// default 0, whatever type its attribute would give.
		/// </summary>
		public static FieldReadAction CreatePK( int index, DynamicDataTable dataTable ) {
			var fieldName = RootReadAction.GetSystemFieldName( SystemFields.Id );
			return MapReadAction( new Int32FieldReadAction( index, fieldName, 0, dataTable ), dataTable );
		}

		/// <summary>
		/// Flag-like system fields are read as integers and turned into booleans. These fields
		/// never consult a type attribute, and neither a default value nor nullability applies to
		/// them.
		/// </summary>
		private static FieldReadAction CreateSystemFieldCore( SystemFields field, int index, DynamicDataTable dataTable ) {

			var fieldName = RootReadAction.GetSystemFieldName( field );

			switch( field ) {
			case SystemFields.Edit:
			case SystemFields.Visible:
			case SystemFields.Bool2:
			case SystemFields.Flag:
			case SystemFields.IsFolder:
			case SystemFields.IsProtected:
			case SystemFields.IsArchive:
			case SystemFields.IsPlannedChange:
			case SystemFields.IsActualVersion:
			case SystemFields.IsDeleted:
				return new Int32AsBooleanFieldReadAction( index, fieldName, dataTable );
			}

			// A client's s_ field without a type of its own has its plain member's.
			var type = field.GetFieldParameterType( out var nullable ) ?? SearchField.ToPlainField( field ).GetFieldParameterType( out nullable );
			// With no type on the field or its plain counterpart, no reader is built. Callers of
			// CreateSystemField must therefore handle null.
			if( type == null ) {
				return null;
			}
			// The resolved type goes to the six-argument overload with no default value.
			return CreateCore( index, fieldName, type, nullable, null, dataTable );
		}

		public static FieldReadAction Create( ParameterInfo parameter, int index, DynamicDataTable dataTable ) {

			// The parameter's default is stored as text and is parsed into the parameter's type
			// here. The success flag is ignored, so the reader receives whatever value the out
			// argument holds.
			ParameterTypeInfo.TryParseString( parameter.ParameterType, parameter.DefaultValue, out var defaultValue );

			// The column name is the parameter key's Id as a string. This must match the name
			// ParameterExists checks for.
			return MapReadAction( CreateCore( index, parameter.Key.Id.ToString(), parameter.ParameterType.GetLanguageType(), parameter.Nullable, defaultValue, dataTable ), dataTable );
		}

		/// <summary>
		/// Lets callers skip parameters whose column the result set lacks, using the same name rule
		/// as Create(ParameterInfo).
		/// </summary>
		public static bool ParameterExists( ParameterInfo parameter, DynamicDataTable dataTable ) {
			var name = parameter.Key.Id.ToString();
			return dataTable.ContainsColumn( name );
		}
	}

	/// <summary>
	/// Holds the actions MapReadAction registers for one table, in the order they were created. A
	/// table receives them only when an instance is placed in its Tags under "FieldMapping" before
	/// its readers are built.
	/// </summary>
	internal sealed class FieldMapping {
		public readonly List<FieldReadAction> Actions;
		public FieldMapping( int capacity ) {
			Actions = new List<FieldReadAction>( capacity );
		}

		/// <summary>
		/// Resets each registered action through its virtual hook, for example between reads that
		/// reuse the same actions.
		/// </summary>
		public void RestoreDefaultSettings() {
			Actions.ForEach( a => a.RestoreDefaultSettings() );
		}
	}

}
