/*
 * Holds a read-only snapshot of one parameter for the log: its id, guid, type, caption, value as
 * text, default value, table and field. The first constructor gathers these from the parameter
 * description, its group and the live parameter, then passes them to the second constructor, which
 * only stores them.
 */
using System;
using System.Diagnostics;

using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database
{
	[DebuggerDisplay("Name= {Name}; Id={ParameterId}; Value= {Value}")]
	public sealed class ParameterValue
	{
		/// <summary>
		/// The live value is turned into a string here, so any later use of Value works with text
		/// rather than the typed value.
		/// </summary>
		public ParameterValue(ParameterGroup parameterGroup, ParameterInfo parameterInfo, Parameter parameter) :
			this(parameterInfo.Key.Id, parameterInfo.Key.Guid, parameterInfo.ParameterType, parameterInfo.Caption,
			     ObjectToStringConverter.Convert(parameter.Value, null), parameterInfo.DefaultValue, parameterGroup.TableName, parameterInfo.FieldName)
		{
		}

		public ParameterValue(int parameterId, Guid guid, ParameterTypeId parameterType, string name, string value, string defaultValue, string tableName, string fieldName)
		{
			ParameterId = parameterId;
			Guid = guid;
			ParameterType = parameterType;
			Name = name;
			Value = value;
			DefaultValue = defaultValue;
			TableName = tableName;
			FieldName = fieldName;
		}

		public int ParameterId { get; }
		public Guid Guid { get; }
		public ParameterTypeId ParameterType { get; }
		public string Name { get; }
		public string Value { get; }
		public string DefaultValue { get; }
		public string TableName { get; }
		public string FieldName { get; }
	}
}
