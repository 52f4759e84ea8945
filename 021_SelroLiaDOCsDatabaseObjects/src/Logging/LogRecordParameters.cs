/*
 * Holds one logged field value and, in the derived type, also its prior value, all as XML
 * attributes so they serialize inside a description's Parameters list. GetDump renders a text
 * form; the derived override puts its own type and old value first and the base text on the next
 * line.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[DebuggerDisplay("Name={Name}; Value={Value}; TableName={TableName}; FieldName={FieldName}")]
	public class LogParameterValue : IInternalStateDump
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances when it reads
		/// a description back.
		/// </summary>
		public LogParameterValue()
		{}

		public LogParameterValue ( string tableName, string fieldName, string name, string value )
		{
			TableName = tableName;
			FieldName = fieldName;
			Name      = name;
			Value     = value;
		}


		[XmlAttribute("TableName")]
		public string TableName { get; set; }

		[XmlAttribute("FieldName")]
		public string FieldName { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("Value")]
		public string Value { get; set; }

		public virtual string GetDump()
		{
			return $"Type: {GetType().Name}; TableName = {TableName}; FieldName = {FieldName}; Name = {Name}; Value = {Value};";
		} 
	}

	[DebuggerDisplay("Name={Name}; Value={Value}; Value old: {ValueOld} ; TableName={TableName}; FieldName={FieldName}")]
	public class LogParameterUpdatedValue : LogParameterValue
	{
		public LogParameterUpdatedValue()
		{ }

		public LogParameterUpdatedValue ( string tableName, string fieldName, string name, string value, string valueOld )
			: base ( tableName, fieldName, name, value )
		{
			ValueOld = valueOld;
		}

		[XmlAttribute("ValueOld")]
		public string ValueOld { get; set; }

		/// <summary>
		/// GetType() in the base dump returns the runtime type, so both lines of the dump name
		/// LogParameterUpdatedValue.
		/// </summary>
		public override string GetDump()
		{
			var fromBaseDump = base.GetDump();
			var fromSelf     = $"Type: {GetType().Name};" + $"ValueOld: {ValueOld}";
			return $"{fromSelf}{System.Environment.NewLine}Base dump: {fromBaseDump}";
		}
	}

}
