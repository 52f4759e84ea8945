/*
 * Describes restoring an object from the recycle bin in the data log. It adds no data of its own,
 * sets Action to RESTORE_FROM_RECYCLEBIN in Init, and dumps its type name followed by the base
 * dump.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел восстановления объекта из корзины.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectRestoreFromRecycleBinXMLDescription : DataLogBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "RESTORE_FROM_RECYCLEBIN";
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			return "Type: " + this.GetType().Name + ";" +
				Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
