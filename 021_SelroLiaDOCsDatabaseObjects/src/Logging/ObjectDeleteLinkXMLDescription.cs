/*
 * Describes removing a link to a child object in the data log. Init sets Action to DELETE_LINK,
 * and the child's parameters are serialized as a Parameters array of Parameter elements. GetDump
 * lists ChildObject from the link base class, each parameter's dump and the base dump.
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
	/// Класс описывает XML-узел удаления связи дочернего объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectDeleteLinkXMLDescription : DataLogLinkBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "DELETE_LINK";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			string parametersDump = string.Join(Environment.NewLine, this.Parameters.Select(p => p.GetDump()));

			return "Type: " + this.GetType().Name + ";" +
				String.Format("ChildObject: {0};", this.ChildObject) +
				"Parameters: " + parametersDump +
				Environment.NewLine + "Base dump: " + baseDump;
		}

		/// <summary>
		/// Параметры дочернего объекта
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterValueXML> Parameters
		{
			// Starts as an empty list, so GetDump can enumerate it even when no parameters were
			// added.
			get;
			set;
		} = new List<LogParameterValueXML>();
	}
}
