/*
 * Abstract base for an object's parameter, which keeps its value through abstract accessors with
 * two forms: a client form (GetValue/SetValue) and a server form (GetServerValue/SetServerValue)
 * used for undo, cloning and export. Setting Value runs checks through the owning collection, lets
 * change handlers cancel, writes the value, then records an undo action built from the server form
 * before and after. Reading goes through typed getters, explicit casts and IConvertible, all of
 * which end in the framework Convert applied to Value. Formatting hides encrypted values while
 * their certificate is closed. The internal UpdateValue overloads write the server form straight
 * from data columns or other parameters, with no checks, events or undo.
 */
using System;
using System.Drawing;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.Resources.Strings;

using ServerParameter = SelroLia.DOCs.Data.Parameter;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using Strings = SelroLia.DOCs.Resources.Strings;

// ReSharper disable InconsistentNaming

namespace SelroLia.DOCs.Model.Parameters
{
	/// <summary>
	/// Параметр объекта.
    /// </summary>
    public abstract class Parameter : IConvertible, IFormattable
	{
		#region Поля

		/// <summary>
		/// The collection checks every change, raises the changing and changed events, decides
		/// read-only state and supplies the reference object used for undo.
		/// </summary>
		private readonly ParameterCollection owner;
		private readonly ParameterInfo info;

		/// <summary>
		/// Only SetModified(bool) assigns this flag; the Value setter in this class does not, but
		/// it copies the current flag into each undo action.
		/// </summary>
		private bool isModified;

		#endregion Поля
		#region Методы

		/// <summary>
		/// The client form, read and written by Value; the server form below is what undo, Clone
		/// and ToServerParameter use.
		/// </summary>
		protected abstract object GetValue();
		protected abstract void SetValue( object value );
		protected abstract object GetServerValue();
		protected abstract void SetServerValue( object value );
		protected abstract object GetEmptyValue();

		public abstract bool IsNull { get; }
		public abstract TypeCode GetTypeCode();

		#endregion Методы

		protected Parameter( ParameterCollection owner, ParameterInfo info )
		{
			// info is checked before owner, so when both are null the exception names info.
			this.info = info ?? throw new ArgumentNullException( nameof( info ) );
			this.owner = owner ?? throw new ArgumentNullException( nameof( owner ) );
		}

		#region Свойства

		/// <summary>
		/// Возвращает или задает значение параметра.
		/// </summary>
		public object Value
		{
			get
			{
				return GetValue();
			}
			set
			{
				// DBNull becomes null, so the nullability check and the event handlers only ever
				// see one empty form.
				if( value is DBNull )
					value = null;
				// Every check runs before anything is written: collection state, read-only,
				// nullability, then handlers that can cancel by returning false, in which case the
				// value stays as it was.
				owner.ValidateChanging();

				if( IsReadOnly )
					throw new InvalidOperationException( Strings.Messages.ParameterIsReadOnly );

				if( value == null && !info.Nullable )
					throw new InvalidOperationException( string.Format( Strings.Messages.CannotUseEmptyValue, info.Name ) );

				if( !owner.RaiseParameterChanging( this, value ) )
					return;

				// The old value is taken in server form before SetValue, so undo can restore the
				// exact stored value.
				var oldValue = GetServerValue();

				SetValue( value );

				var referenceObject = Owner.GetReferenceObject();

				// Undo is recorded only when the object has an undo manager that is not saving and
				// the object is not newly added; IsModified is read after SetValue.
				if( referenceObject != null && referenceObject.HasUndoManager && !referenceObject.UndoManager.Saving && !referenceObject.IsAdded )
					referenceObject.AddUndoAction( new ParameterUndoAction( referenceObject, info.Id, oldValue, GetServerValue(), IsModified ) );
			}
		}

		/// <summary>
		/// Очищает значение параметра (устанавливает <see cref="Value"/> в <see langword="null" />).
		/// </summary>
		public void SetNull()
		{
			Value = null;
		}

		/// <summary>
		/// Устанавливает свойство <see cref="IsModified"/> в <see langword="true" /> и генерирует событие <see cref="ParameterCollection.ParameterChanged"/>.
		/// </summary>
		public void SetModified()
		{
			if( IsReadOnly )
				throw new InvalidOperationException(Strings.Messages.ParameterIsReadOnly);
			// The current Value is passed as the old value, so handlers receive the same value as
			// both old and current.
			SetModified( Value );
		}

		protected void SetModified( object oldValue )
		{
			var owner = Owner;
			owner.ValidateChanging();

			// The flag is set before the event is raised, so handlers already see IsModified as
			// true.
			SetModified( true );

			owner.RaiseParameterChanged( this, oldValue );
		}

		/// <summary>
		/// Assigns the flag directly, without the collection check or any event.
		/// </summary>
		internal void SetModified( bool value )
		{
			isModified = value;
		}

		/// <summary>
		/// Возвращает значение параметра, когда для параметра не задано реальное значение.
		/// </summary>
		public object EmptyValue
		{
			get
			{
				return GetEmptyValue();
			}
		}

		public virtual bool IsEmpty
		{
			get
			{
				return IsNull;
			}
		}

		/// <summary>
		/// Определяет, изменено ли значение параметра.
		/// </summary>
		public bool IsModified
		{
			get
			{
				return isModified;
			}
		}

        internal virtual bool ForceSaveValue
        {
			get
			{
                // Returns false here; subclasses may override it.
                return false;
			}
		}

        /// <summary>
        /// Определяет, только ли на чтение параметр
        /// </summary>
        public virtual bool IsReadOnly
        {
			get
			{
                // Read-only state is decided by the owning collection for this parameter's info,
                // not by the parameter itself.
                return Owner.IsReadOnly(ParameterInfo);
			}
		}

		/// <summary>
		/// Информация о параметре в группе параметров.
		/// </summary>
		public ParameterInfo ParameterInfo
		{
			get
			{
                return info;
			}
		}

		/// <summary>
		/// Коллекция параметров, которой принадлежит параметр.
		/// </summary>
		public ParameterCollection Owner
		{
			get
			{
                return owner;
			}
		}

		public bool HasNullValueFromValueList
		{
			get
			{
				// True only when the parameter is nullable, is currently null and its value list
				// has an explicit null entry.
				if( !ParameterInfo.Nullable || !IsNull )
					return false;

				var list = ParameterInfo.ValueList;
				return list != null && list.Any( vl => vl.Value == null );
			}
		}

		public bool HasValueOutsideUneditableValueList
		{
			get
			{
				var list = ParameterInfo.ValueList;
				// object.Equals compares boxed values by content: Value 5 with a non-editable list
				// of 1 and 2 gives true, and so does a null Value when the list has no null entry.
				return list != null && !list.IsEditable && !list.Any( vl => Equals( vl.Value, Value ) );
			}
		}

		#endregion Свойства
		#region Методы для получения значений

		public override string ToString()
		{
			return ToString( null, null );
		}

		/// <summary>
		/// Возвращает текст значения в заданном формате.
		/// </summary>
		public string ToString( string format )
		{
			return ToString( format, null );
		}

		internal virtual Parameter Clone( ParameterCollection owner )
		{
			// The copy is created in the target collection with that collection's current info for
			// this parameter and seeded with the server form.
			return owner.CreateParameter( owner.AvailableParameters.GetActualParameterInfo( ParameterInfo ), GetServerValue(), true );
		}

		public virtual bool GetBoolean()
		{
			// Passing this sends Convert back through this class's IConvertible members, which
			// convert Value itself.
			return Convert.ToBoolean( this );
		}

		public virtual byte GetByte()
		{
			return Convert.ToByte( this );
		}

		public virtual short GetInt16()
		{
			return Convert.ToInt16( this );
		}

		public virtual int GetInt32()
		{
			return Convert.ToInt32( this );
		}

		public virtual long GetInt64()
		{
			return Convert.ToInt64( this );
		}

		public virtual string GetString()
		{
			return ToString();
		}

		public virtual float GetSingle()
		{
			return Convert.ToSingle( this );
		}

		public virtual double GetDouble()
		{
			return Convert.ToDouble( this );
		}

		public virtual decimal GetDecimal()
		{
			return Convert.ToDecimal( this );
		}

		public virtual Guid GetGuid()
		{
			var value = Value;
			// Only a value that already is a Guid is accepted; a Guid held as a string throws.
			if( value is Guid )
				return (Guid)value;
			throw new InvalidCastException();
		}

		public virtual byte[] GetByteArray()
		{
			var value = Value as byte[];
			if( value == null )
				throw new InvalidCastException();
			return value;
		}

		public virtual DateTime GetDateTime()
		{
			return Convert.ToDateTime( this );
		}

		public virtual IconImage GetIcon()
		{
			var value = Value as IconImage;
			if( value == null )
				throw new InvalidCastException();
			return value;
		}

		public virtual Image GetImage()
		{
			var value = Value as Image;
			if( value == null )
				throw new InvalidCastException();
			return value;
		}

		public T GetValue<T>()
		{
			// Only the types listed in GetValue(Type) work, and the cast needs an exact match, so
			// GetValue<int?>() throws InvalidCastException.
			return (T)GetValue( typeof( T ) );
		}

		public object GetValue( Type type )
		{
			// Types are compared exactly, so a derived type such as Bitmap does not match Image
			// and ends in InvalidCastException.
			if( type == typeof( bool ) )
				return GetBoolean();
			if( type == typeof( byte ) )
				return GetByte();
			if( type == typeof( short ) )
				return GetInt16();
			if( type == typeof( int ) )
				return GetInt32();
			if( type == typeof( long ) )
				return GetInt64();
			if( type == typeof( string ) )
				return GetString();
			if( type == typeof( float ) )
				return GetSingle();
			if( type == typeof( double ) )
				return GetDouble();
			if( type == typeof( decimal ) )
				return GetDecimal();
			if( type == typeof( Guid ) )
				return GetGuid();
			if( type == typeof( byte[] ) )
				return GetByteArray();
			if( type == typeof( DateTime ) )
				return GetDateTime();
			if( type == typeof( IconImage ) )
				return GetIcon();
			if( type == typeof( Image ) )
				return GetImage();
			throw new InvalidCastException();
		}

		#endregion Методы для получения значений
		#region Converion

		public static explicit operator bool( Parameter p )
		{
			// Every cast calls a virtual getter, so subclass overrides apply; casting a null
			// parameter throws NullReferenceException.
			return p.GetBoolean();
		}

		public static explicit operator byte( Parameter p )
		{
			return p.GetByte();
		}

		public static explicit operator short( Parameter p )
		{
			return p.GetInt16();
		}

		public static explicit operator int( Parameter p )
		{
			return p.GetInt32();
		}

		public static explicit operator long( Parameter p )
		{
			return p.GetInt64();
		}

		public static explicit operator string( Parameter p )
		{
			return p.GetString();
		}

		public static explicit operator float( Parameter p )
		{
			return p.GetSingle();
		}

		public static explicit operator double( Parameter p )
		{
			return p.GetDouble();
		}

		public static explicit operator decimal( Parameter p )
		{
			return p.GetDecimal();
		}

		public static explicit operator Guid( Parameter p )
		{
			return p.GetGuid();
		}

		public static explicit operator byte[]( Parameter p )
		{
			return p.GetByteArray();
		}

		public static explicit operator DateTime( Parameter p )
		{
			return p.GetDateTime();
		}

		public static explicit operator IconImage( Parameter p )
		{
			return p.GetIcon();
		}

		public static explicit operator Image( Parameter p )
		{
			return p.GetImage();
		}

		TypeCode IConvertible.GetTypeCode()
		{
			return GetTypeCode();
		}

		public bool ToBoolean( IFormatProvider provider )
		{
			// The ToX methods convert Value with the framework Convert, so a null Value gives that
			// type's default, such as false or 0.
			return Convert.ToBoolean( Value, provider );
		}

		public byte ToByte( IFormatProvider provider )
		{
			return Convert.ToByte( Value, provider );
		}

		public char ToChar( IFormatProvider provider )
		{
			return Convert.ToChar( Value, provider );
		}

		public DateTime ToDateTime( IFormatProvider provider )
		{
			return Convert.ToDateTime( Value, provider );
		}

		public decimal ToDecimal( IFormatProvider provider )
		{
			return Convert.ToDecimal( Value, provider );
		}

		public double ToDouble( IFormatProvider provider )
		{
			return Convert.ToDouble( Value, provider );
		}

		public short ToInt16( IFormatProvider provider )
		{
			return Convert.ToInt16( Value, provider );
		}

		public int ToInt32( IFormatProvider provider )
		{
			return Convert.ToInt32( Value, provider );
		}

		public long ToInt64( IFormatProvider provider )
		{
			return Convert.ToInt64( Value, provider );
		}

		public sbyte ToSByte( IFormatProvider provider )
		{
			return Convert.ToSByte( Value, provider );
		}

		public float ToSingle( IFormatProvider provider )
		{
			return Convert.ToSingle( Value, provider );
		}

		public string ToString( IFormatProvider provider )
		{
			return ToString( null, provider );
		}

		public object ToType( Type conversionType, IFormatProvider provider )
		{
			// Strings go through ToString, so the encryption mask and formatting apply before
			// Value is read.
			if( conversionType == typeof( string ) )
				return ToString( null, provider );

			var value = Value;

			if( value == null )
				return null;

			var type = value.GetType();

			// An assignable value is returned unchanged; otherwise ChangeType converts it, for
			// example int 5 to long 5L.
			if( type == conversionType || conversionType.IsAssignableFrom( type ) )
				return value;
			return Convert.ChangeType( value, conversionType, provider );
		}

		public ushort ToUInt16( IFormatProvider provider )
		{
			return Convert.ToUInt16( Value, provider );
		}

		public uint ToUInt32( IFormatProvider provider )
		{
			return Convert.ToUInt32( Value, provider );
		}

		public ulong ToUInt64( IFormatProvider provider )
		{
			return Convert.ToUInt64( Value, provider );
		}

		public string ToString( string format, IFormatProvider formatProvider )
		{
			// While an encrypted parameter's certificate is closed, Value is never read: the
			// certificate's encrypted text is returned, or "***" when there is no certificate.
			if( ParameterInfo.Encrypted && !ParameterInfo.Group.Connection.IsCertificateOpened( ParameterInfo.CertificateGuid, false ) )
			{
				if( ParameterInfo.Certificate != null )
					return (string)ParameterInfo.Certificate.EncryptedText;
				return "***";
			}

			if( formatProvider == null )
				formatProvider = ParameterInfo;

			var formatter = (ICustomFormatter)formatProvider.GetFormat( typeof( ICustomFormatter ) );

			// The "Name" format takes the display name from the value list and comes before any
			// custom formatter.
			if( format == "Name" && ParameterInfo.ValueList != null )
				return ParameterInfo.ValueList.GetName( Value ).ToString( formatProvider );

			// With no custom formatter, an IFormattable value formats itself; otherwise null gives
			// NullValueText and anything else gives plain ToString.
			if( formatter == null )
			{
				var formattable = Value as IFormattable;
				if( formattable == null )
				{
					if( IsNull || Value == null )
						return Strings.Texts.NullValueText;
					return Value.ToString();
				}

				return formattable.ToString( format, formatProvider );
			}
			return formatter.Format( format, Value, formatProvider );
		}

		#endregion Converion
		#region Internal Methods

		internal ServerParameter ToServerParameter()
		{
			// Packs the server form with the parameter id for sending to the server.
			return new ServerParameter { ParameterId = ParameterInfo.Id, Value = GetServerValue() };
		}

		internal void UpdateValue( Parameter source )
		{
			// The UpdateValue overloads write the server form directly, skipping the read-only
			// check, events, undo and the modified flag.
			SetServerValue( source.GetServerValue() );
		}

		internal void UpdateValue( object value )
		{
			SetServerValue( value );
		}

		protected internal virtual void UpdateValue( DynamicData data )
		{
			SetServerValue( data?.GetWrappedValue() );
		}

		protected internal virtual void UpdateValue( FrozenDynamicDataColumn dataColumn, int row )
		{
			SetServerValue( dataColumn.GetWrappedValue( ref row ) );
		}

		protected internal virtual bool UpdateValueIfNotNull( FrozenDynamicDataColumn dataColumn, int row )
		{
			// Returns true and keeps the current value when the column holds null for a
			// non-nullable parameter; otherwise it assigns the value and returns false.
			var value = dataColumn.GetWrappedValue( ref row );

			if( value == null && !ParameterInfo.Nullable )
				return true;

			SetServerValue( value );
			return false;
		}

		protected internal virtual void SetTo( DynamicDataColumn dataColumn, int row )
		{
			// Writes the client form (Value) into the column, not the server form.
			dataColumn.SetWrappedValue( row, Value );
		}

		#endregion Internal Methods
	}
}
