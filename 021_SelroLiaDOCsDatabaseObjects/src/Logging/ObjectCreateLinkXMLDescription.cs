/*
 * Describes creating a link to a child object in the data log. Init sets Action to CREATE_LINK,
 * and the child's parameters are serialized as a Parameters array of Parameter elements. GetDump
 * combines ChildObject from the link base class, each parameter's own dump and the base dump.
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
	/// Класс описывает XML-узел создания связи дочернего объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectCreateLinkXMLDescription : DataLogLinkBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "CREATE_LINK";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			// Each parameter dump goes on its own line, and an empty list gives an empty string.
			string parametersDump = string.Join(Environment.NewLine, this.Parameters.Select(p => p.GetDump()));

			return "Type: " + this.GetType().Name + ";" +
				String.Format("ChildObject: {0};", this.ChildObject) +
				"Parameters: " + parametersDump +
				Environment.NewLine + "Base dump: " + baseDump;
		}

		/// <summary>
		/// Параметры дочернего объекта (только с фиксированными значениями)
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterValueXML> Parameters
		{
			get;
			set;
		} = new List<LogParameterValueXML>();
	}
}
