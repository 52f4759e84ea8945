/*
 * Holds a reference object's file server as a FileServerObject, while storage and data columns
 * carry only its integer Id, with 0 meaning no server. Incoming ints are resolved through the
 * owning object's reference's FileServers.Find, and outgoing values write the Id. Assignment
 * through SetValue validates and tracks changes, whereas SetServerValue and the UpdateValue
 * overloads set the field directly.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Model.Structure;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.References.Files
{
	public class FileServerParameter : Parameters.Parameter<FileServerObject>
	{
		internal FileServerParameter( ParameterCollection owner, ParameterInfo info )
				: base( owner, info )
		{
		}

		/// <summary>
		/// The owning object, reached through the parameter collection; its reference supplies the
		/// server list.
		/// </summary>
		private FileReferenceObject ReferenceObject => (FileReferenceObject)( (ReferenceObjectParameters)Owner ).Object;

		/// <summary>
		/// Null clears a set server and does nothing when already empty. Any other value must be a
		/// FileServerObject that is not newly added, else ArgumentException; assigning the current
		/// server changes nothing, otherwise SetModified receives the previous value.
		/// </summary>
		protected override void SetValue( object value )
		{
			var old = _value;

			if( value == null )
			{
				if( _value == null )
					return;

				_value = null;
				SetModified( old );
				return;
			}

			if( !( value is FileServerObject fileServer ) )
				throw new ArgumentException( nameof( value ) );

			if( fileServer.IsAdded )
				throw new ArgumentException( nameof( value ) );

			if( ( ReferenceObject)_value == fileServer )
				return;

			_value = fileServer;
			SetModified( old );
		}

		protected override object GetServerValue()
		{
			return GetInt32();
		}

		/// <summary>
		/// Accepts an Id, resolved through the server list, or a FileServerObject taken as is; null
		/// and other types throw.
		/// </summary>
		protected override void SetServerValue( object value )
		{
			switch( value )
			{
			case int intValue:
				SetServerValue( intValue );
				break;
			case FileServerObject fileServer:
				_value = fileServer;
				break;
			case null:
				throw new ArgumentNullException( nameof( value ) );
			default:
				throw new ArgumentException( "value.Type = " + value.GetType().FullName );
			}
		}

		private void SetServerValue( int value )
		{
			_value = ReferenceObject.Reference.FileServers.Find( value );
		}

		protected internal override void UpdateValue( DynamicData data )
		{
			if( data is Int32DynamicData dataValue )
				SetServerValue( dataValue.Value );
			else
				base.UpdateValue( data );
		}

		protected internal override void UpdateValue( FrozenDynamicDataColumn dataColumn, int row )
		{
			if( dataColumn is FrozenDynamicDataColumn<int> dataValue )
				SetServerValue( dataValue.GetValue( ref row ) );
			else
				base.UpdateValue( dataColumn, row );
		}

		/// <summary>
		/// For int columns the Id is applied and false is returned; other columns use the base
		/// behaviour.
		/// </summary>
		protected internal override bool UpdateValueIfNotNull( FrozenDynamicDataColumn dataColumn, int row )
		{
			if( dataColumn is FrozenDynamicDataColumn<int> dataValue )
			{
				SetServerValue( dataValue.GetValue( ref row ) );
				return false;
			}
			else
			{
				return base.UpdateValueIfNotNull( dataColumn, row );
			}
		}

		protected internal override void SetTo( DynamicDataColumn dataColumn, int row )
		{
			// Int columns get the Id, or 0 with no server; other columns receive the object itself
			// as a wrapped value.
			if( dataColumn is Int32DynamicDataColumn intDataColumn )
				intDataColumn.SetValue( row, _value?.Id ?? 0 );
			else
				dataColumn.SetWrappedValue( row, _value );
		}

		public override int GetInt32()
		{
			return _value?.Id ?? 0;
		}

		public override long GetInt64()
		{
			return _value?.Id ?? 0;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}
}
