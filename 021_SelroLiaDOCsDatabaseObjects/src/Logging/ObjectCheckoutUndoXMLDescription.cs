using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел отказа от рабочей копии.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectCheckoutUndoXMLDescription : DataLogBaseXMLDescription
	{
		/// <summary>
		/// Sets the action code for discarding a working copy. No extra fields are written beyond
		/// the base entry.
		/// </summary>
		protected override void Init()
		{
			this.Action = "CHECKOUT_UNDO";
		}
	}
}
