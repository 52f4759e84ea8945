/*
 * Describes creating an object in the data log. Init sets Action to CREATE_OBJECT, and the
 * object's parameters and links are serialized as a Parameters array of Parameter elements and a
 * Links array of Link elements. RemoveEmptyLinks lets the caller drop links flagged EmptyLink
 * before the node is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел создания объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectCreateXMLDescription : DataLogBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "CREATE_OBJECT";
		}

		/// <summary>
		/// Удалить описание создания пустых связей
		/// </summary>
		public void RemoveEmptyLinks()
		{
			// Removes, in place, every link whose EmptyLink is true, and keeps the order of the
			// remaining links.
			this.Links.RemoveAll(l => l.EmptyLink);
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			// Parameters and links are each dumped one per line, and an empty list yields empty
			// text.
			string parametersDump = string.Join(Environment.NewLine, this.Parameters.Select(p => p.GetDump()));
			string linksDump = string.Join(Environment.NewLine, this.Links.Select(p => p.GetDump()));

			return "Type: " + this.GetType().Name + ";" +
					"Parameters: " + parametersDump +
					"Links: " + linksDump +
					Environment.NewLine + "Base dump: " + baseDump;
		}

		/// <summary>
		/// Параметры объекта
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterValueXML> Parameters
		{
			// Starts as an empty list, so GetDump can enumerate it even when nothing was added.
			get;
			set;
		} = new List<LogParameterValueXML>();

		/// <summary>
		/// Связи объекта (только с фиксированными значениями)
		/// </summary>
		[XmlArray("Links")]
		[XmlArrayItem(ElementName = "Link")]
		public List<LogLinkXML> Links
		{
			get;
			set;
		} = new List<LogLinkXML>();
	}
}
