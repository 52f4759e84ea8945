/*
 * Describes moving an object to the recycle bin in the data log. It adds no data, sets Action to
 * MOVE_TO_RECYCLEBIN in Init, and dumps its type name followed by the base dump.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел перемещения объекта в корзину.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectMoveToRecycleBinXMLDescription : DataLogBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "MOVE_TO_RECYCLEBIN";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			return "Type: " + this.GetType().Name + ";" +
				Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
