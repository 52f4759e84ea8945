/*
 * XML-serializable link entry stored alongside parameter values. Because it derives from
 * LogParameterValue, a link carries a table and a name like a parameter, plus a list of
 * LogLinkedObject entries describing the individual linked children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Описание связанных объектов.
	/// </summary>
	[Serializable]
	[XmlRoot("Link")]
	[DebuggerDisplay("Name={Name}; TableName={TableName}; Linked objects count: {LinkedObjects.Count}")]
	public class LogLink : LogParameterValue
	{
		/// <summary>
		/// Коллекция связанных объектов <see cref="LogLinkedObject"/>.
		/// </summary>
		[XmlArray("LinkedObjects"), XmlArrayItem("LinkedObject", typeof(LogLinkedObject))]
		public List<LogLinkedObject> LinkedObjects { get; set; } = new List<LogLinkedObject>();

		public LogLink()
		{
			// Only the parameterless constructor, which XmlSerializer needs, sets the value to
			// "LINK". The other constructors pass null for the field name and the value to the
			// base.
			Value = "LINK";
		}

		public LogLink(string tableName, string name) : base(tableName, null, name, null)
		{
			
		}

		public LogLink(string tableName, string name, List<LogLinkedObject> linkedObjects) : this(tableName, name)
		{
			LinkedObjects = linkedObjects;
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();
			string linkedObjectsDump = string.Join(Environment.NewLine, LinkedObjects.Select(p => p.GetDump()));
			string dump = $"Type: {GetType().Name};" +
						  $"linked Objects: {linkedObjectsDump}";
			return $"{dump}{Environment.NewLine}Base dump: {baseDump}";
		}
	}
}
