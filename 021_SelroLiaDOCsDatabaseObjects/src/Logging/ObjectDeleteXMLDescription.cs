/*
 * Describes deleting an object in the data log. It has no fields of its own, sets Action to
 * DELETE_OBJECT in Init, and dumps its type name followed by the base dump.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел удаления объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectDeleteXMLDescription : DataLogBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "DELETE_OBJECT";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			return "Type: " + this.GetType().Name + ";" +
				Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
