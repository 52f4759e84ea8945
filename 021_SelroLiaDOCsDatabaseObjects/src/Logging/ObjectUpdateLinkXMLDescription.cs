/*
 * Describes updating a link to a child object in the data log. Init sets Action to UPDATE_LINK,
 * and each changed child parameter is stored as a LogParameterUpdatedValueXML, so the XML carries
 * both the old and the new value. GetDump lists those parameters and the base dump but not
 * ChildObject.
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
	/// Класс описывает XML-узел обновления связи дочернего объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectUpdateLinkXMLDescription : DataLogLinkBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "UPDATE_LINK";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			string parametersDump = string.Join(Environment.NewLine, this.Parameters.Select(p => p.GetDump()));

			return "Type: " + this.GetType().Name + "; " +
				"Parameters: " + parametersDump +
				Environment.NewLine + "Base dump: " + baseDump;
		}

		/// <summary>
		/// Параметры дочернего объекта
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterUpdatedValueXML> Parameters
		{
			get;
			set;
		} = new List<LogParameterUpdatedValueXML>();
	}
}
