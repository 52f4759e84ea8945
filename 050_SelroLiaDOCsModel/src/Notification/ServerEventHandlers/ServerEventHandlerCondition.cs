using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

using DataPrimitive = SelroLia.DOCs.Data.ServerEventHandlerCondition;

namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
	/// <summary>
	/// One condition of a server event handler. It keeps ids and the value in serialized form and
	/// resolves the parameter, group and value lazily through the owner's reference.
	/// </summary>
	public class ServerEventHandlerCondition
	{
		#region Поля

		/// <summary>
		/// Идентификатор параметра (0 - параметра нет).
		/// </summary>
		private int _parameterId;
		
		/// <summary>
		/// Идентификатор группы (0 - группы нет).
		/// </summary>
		private int _linkGroupId;

		/// <summary>
		/// Значение в сериализованном виде.
		/// </summary>
		private string _serializedValue;

		/// <summary>
		/// Ссылка на обработчик, которому принадлежит условие.
		/// </summary>
		private readonly ServerEventHandler _owner;

		/// <summary>
		/// Кешируемое значение параметра. Обновляется при чтении свойства "Параметр".
		/// </summary>
		private ParameterInfo _parameterInfo;
		
		/// <summary>
		/// Кешируемое значение группы. Обновляется при чтении свойства "Группа".
		/// </summary>
		private ParameterGroup _linkGroup;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ServerEventHandlerCondition"/>.
		/// </summary>
		/// <param name="owner"></param>
		public ServerEventHandlerCondition( ServerEventHandler owner )
		{
			_owner = owner;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ServerEventHandlerCondition"/>.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="data"></param>
		internal ServerEventHandlerCondition( ServerEventHandler owner, DataPrimitive data )
			: this( owner )
		{
			_linkGroupId = data.LinkGroupId;
			_parameterId = data.ParameterId;
			_serializedValue = data.Value;
			Condition = data.Condition;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ServerEventHandlerCondition"/>.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="source"></param>
		internal ServerEventHandlerCondition( ServerEventHandler owner, ServerEventHandlerCondition source )
			: this( owner )
		{
			_linkGroupId = source._linkGroupId;
			_parameterId = source._parameterId;
			_serializedValue = source._serializedValue;
			Condition = source.Condition;
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Параметр. null - параметр не выбран, не видно и было удалено.
		/// </summary>
		public ParameterInfo Parameter
		{
			get
			{
				// Nothing is resolved until the owner has a reference. A zero id means no
				// parameter. A failed lookup leaves the cache null, so the next read tries again.
				if ( _parameterInfo == null && _owner.Reference != null && _parameterId != 0 )
				{
					// Системные параметры хранятся с отрицательными идентификаторами
					if ( _parameterId > 0 )
						_parameterInfo = _owner.Reference.Description.OneToOneParameters.Find( _parameterId );
					else
						_parameterInfo = _owner.Reference.Description.OneToOneParameters.Find( (SystemParameterType)( -_parameterId ) );
				}
				return _parameterInfo;
			}
			// The id is kept in step with the object: 0 for none, minus the system type for system
			// parameters, the plain id otherwise.
			set
			{
				// Если параметры равны, то и обновлять мы ничего не будем
				if ( _parameterInfo == value && value != null )
					return;

				_parameterInfo = value;
				if ( _parameterInfo == null )
				{
					_parameterId = 0;
				}
				else if ( _parameterInfo.IsSystem )
				{
					// Системные параметры имеют отрицательные идентификаторы
					_parameterId = -(int)_parameterInfo.SystemType;
				}
				else
				{
					_parameterId = _parameterInfo.Id;
				}
			}
		}

		/// <summary>
		/// Группа, связями которой пользоваться.
		/// </summary>
		public ParameterGroup LinkGroup
		{
			get
			{
				// Only positive ids are looked up; 0 means no group.
				if ( _linkGroup == null && _owner.Reference != null && _linkGroupId > 0 )
				{
					_linkGroup = _owner.Reference.Description.GetLinks().Find( _linkGroupId );
				}
				return _linkGroup;
			}
			set
			{
				// Если элементы равны, то и обновлять мы ничего не будем
				if ( _linkGroup == value && value != null )
					return;

				_linkGroup = value;
				// Clearing the group stores 0, which GetData writes out as "no group".
				_linkGroupId = _linkGroup == null ? 0 : _linkGroup.Id;
			}
		}

		/// <summary>
		/// Условие.
		/// </summary>
		public int Condition { get; set; }

		private object _Value;

		/// <summary>
		/// Значение.
		/// </summary>
		public object Value
		{
			get
			{
				// The value is parsed on first read and only once a parameter resolves, because
				// parsing depends on the parameter type.
				if ( _Value == null && !string.IsNullOrEmpty(_serializedValue) && Parameter != null )
				{
					_Value = ParseValue( _serializedValue );
				}

				return _Value;
			}
			set
			{
				if ( _Value == value && ( value != null || string.IsNullOrEmpty( _serializedValue ) ) )
				{
					return;
				}

				// The serialized form is rebuilt on every change, so GetData always carries the
				// current value. A null value is stored as null, as the parameter serializer gives.
				_Value = value;
				_serializedValue = value == null ? null : SerializeValue( value );
			}
		}

		#endregion

		/// <summary>
		/// Conditions 2 and 3 hold lists, stored as XML. For date parameters, 100 and 101 hold an
		/// offset, stored through its own ToString. Everything else uses the parameter's
		/// serializer.
		/// </summary>
		private string SerializeValue( object value )
		{
			switch ( Condition )
			{
				case 2:
				case 3:
					{
						// The value must be enumerable here, otherwise the cast throws.
						return SerializeCollection( (IEnumerable)value );
					}
				case 100:
				case 101:
					{
						if ( Parameter.Type.IsDateTime )
						{
							return value.ToString();
						}
						break;
					}
			}

			return this.Parameter.SerializeValue( value, ObjectSerializationMode.Guid );
		}

		private string SerializeCollection( IEnumerable value )
		{
			StringBuilder stringBuilder = new StringBuilder();

			// Output has the form <Values><Value>…</Value></Values>, with one element per item in
			// order; an empty sequence gives an empty Values element.
			using ( XmlWriter xmlWriter = XmlWriter.Create( stringBuilder ) )
			{
				xmlWriter.WriteStartElement( "Values" );

				foreach ( object item in value )
				{
					xmlWriter.WriteElementString( "Value", Parameter.SerializeValue( item, ObjectSerializationMode.Guid ) );
				}

				xmlWriter.WriteEndElement();
				xmlWriter.Flush();

				return stringBuilder.ToString();
			}
		}

		private object ParseValue( string serializedValue )
		{
			switch ( Condition )
			{
				case 2:
				case 3:
					return DeserializeCollection( serializedValue );
				case 100:
				case 101:
					{
						if ( Parameter.Type.IsDateTime )
						{
							// Text that cannot be parsed turns into a zero offset instead of an
							// exception, so the condition still loads.
							return DateTimeParameterOffset.TryParse( serializedValue, out DateTimeParameterOffset result ) ? result : DateTimeParameterOffset.Zero;
						}
						break;
					}
			}

			// Condition codes that are not special reach this point, as do 100 and 101 on non-date
			// parameters.
			return Parameter.ParseValue( serializedValue );
		}

		private object DeserializeCollection( string serializedValue )
		{
			List<object> result = new List<object>();

			using ( StringReader stringReader = new StringReader( serializedValue ) )
			using ( XmlReader reader = XmlReader.Create( stringReader ) )
			{
				// This is read before ReadStartElement because that call moves past the element,
				// and a self-closing <Values/> has no end tag to read.
				reader.MoveToContent();
				bool isEmptyElement = reader.IsEmptyElement;

				reader.ReadStartElement( "Values" );

				if ( !isEmptyElement )
				{
					// Reading stops at the first node that is not a Value element. Each item is
					// parsed with the current parameter type.
					while ( reader.IsStartElement( "Value" ) )
					{
						result.Add( Parameter.ParseValue( reader.ReadElementContentAsString() ) );
					}

					reader.ReadEndElement();
				}

				return result;
			}
		}

		/// <summary>
		/// Получить часть данных, которые нужно сохранить в базе данных
		/// </summary>
		/// <returns></returns>
		internal DataPrimitive GetData()
		{
			// The stored value is the serialized string, so a value that was never read is saved
			// unchanged.
			return new DataPrimitive() { ParameterId = _parameterId, LinkGroupId = _linkGroupId, Condition = Condition, Value = _serializedValue };
		}
	}
}
