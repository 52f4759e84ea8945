/*
 * Models one parameter of a data-log entry as XML attributes: table, field, id, guid, caption and
 * value. The values are passed in directly, taken from a ParameterValue, or built from a Parameter
 * whose metadata is looked up in ParameterInfoCache and ParameterGroupCache. Every assignment to
 * Value, from any constructor, goes through its setter, which crops the text and then strips
 * characters that XML does not allow. IdSpecified and GuidSpecified follow the XmlSerializer
 * Specified convention, so a zero Id or an empty Guid is left out of the written XML.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Helpers.XML;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел параметра в дополнительных атрибутах.
	/// </summary>
	[DebuggerDisplay("Name={Name}; Value={Value}; TableName={TableName}; FieldName={FieldName}")]
	public class LogParameterValueXML : IInternalStateDump
	{
		/// <summary>
		/// Length limit passed to CropWithServiceInfo by the Value setter here and by the ValueOld
		/// setter in the derived class. It has no effect while
		/// DataLogContext.WriteFullParameterValueToDataLog is true.
		/// </summary>
		protected const int MaxValueLength = 1024;

		public LogParameterValueXML(ParameterValue parameterValue)
			: this(parameterValue.TableName, parameterValue.FieldName, parameterValue.ParameterId, parameterValue.Guid, parameterValue.Name, parameterValue.Value)
		{
		}

		/// <summary>
		/// If the parameter id is not in ParameterInfoCache, the constructor returns with every
		/// property at its default. TableName, FieldName and Name stay null, Value stays empty, and
		/// Id 0 and the empty Guid are not written.
		/// </summary>
		public LogParameterValueXML(SelroLia.DOCs.Data.Parameter parameter) : this()
		{
			SelroLia.DOCs.Data.ParameterInfo parameterInfo = Cache.ParameterInfoCache.Find(parameter.ParameterId);

			if (parameterInfo == null)
				return;

			// The table name comes from the parameter's group, not from the parameter info.
			ParameterGroup group = Cache.ParameterGroupCache.Get(parameterInfo.GroupId);

			this.TableName = group.TableName;
			this.FieldName = parameterInfo.FieldName;
			this.Id = parameterInfo.Key.Id;
			this.Guid = parameterInfo.Key.Guid;
			this.Name = parameterInfo.Caption;
			// The raw value is converted to text first, and the Value setter then crops and cleans
			// it like any other input.
			this.Value = ObjectToStringConverter.Convert(parameter.Value, null);
		}

		public LogParameterValueXML(string tableName, string fieldName, int id, Guid guid, string name, string value)
			: this()
		{
			this.TableName = tableName;
			this.FieldName = fieldName;
			this.Id = id;
			this.Guid = guid;
			this.Name = name;
			this.Value = value;
		}

		public LogParameterValueXML()
		{
		}

		/// <summary>
		/// Starts as an empty string, so Value reads as empty rather than null until it is
		/// assigned.
		/// </summary>
		private string _value = string.Empty;

		/// <summary>
		/// Имя таблицы параметра
		/// </summary>
		[XmlAttribute("TableName")]
		public string TableName
		{
			get;
			set;
		}

		/// <summary>
		/// Имя поля таблицы параметра
		/// </summary>
		[XmlAttribute("FieldName")]
		public string FieldName
		{
			get;
			set;
		}

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		[XmlAttribute("Id")]
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// Глобальный идентификатор объекта
		/// </summary>
		[XmlAttribute("Guid")]
		public Guid Guid
		{
			get;
			set;
		}

		/// <summary>
		/// Имя параметра
		/// </summary>
		[XmlAttribute("Name")]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Значение параметра
		/// </summary>
		[XmlAttribute("Value")]
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				// The flag is read when the value is assigned, so whether a value is cropped
				// depends on the flag at that moment, not at serialization time.
				_value = DataLogContext.WriteFullParameterValueToDataLog ? value :
					StringsHelper.CropWithServiceInfo(value, MaxValueLength);

				// Cleaning runs on the already cropped text, so the stored value can end up
				// shorter than the crop limit.
				_value = XmlCleaner.RemoveInvalidXMLChars(_value);
			}
		}

		public virtual string GetDump()
		{
			return "Type: " + this.GetType().Name + "; " +
				"TableName = " + this.TableName + "; FieldName = " + this.FieldName +
				"; Name = " + this.Name +
				"; Value = " + this.Value + ";";
		}

		/// <summary>
		/// id указан в XML
		/// </summary>
		[XmlIgnore]
		public bool IdSpecified
		{
			get
			{
				// XmlSerializer writes the Id attribute only while this is true, so an Id of 0 is
				// omitted.
				return this.Id != 0;
			}
		}

		/// <summary>
		/// Guid указан в XML
		/// </summary>
		[XmlIgnore]
		public bool GuidSpecified
		{
			get
			{
				return this.Guid != Guid.Empty;
			}
		}
	}
}
