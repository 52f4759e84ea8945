using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел создания рабочей копии объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectCheckoutXMLDescription : DataLogBaseXMLDescription
	{
		/// <summary>
		/// Sets the action code for creating a working copy.
		/// </summary>
		protected override void Init()
		{
			this.Action = "CHECKOUT_OBJECT";
		}

		/// <summary>
		/// Аннулировать рабочую копию объекта
		/// </summary>
		[XmlElement("MarkAsDeleted")]
		public bool MarkAsDeleted
		{
			get;
			set;
		}

		/// <summary>
		/// Может снять подпись с объекта
		/// </summary>
		[XmlElement("CanSetSignaturesNotActual")]
		public bool CanSetSignaturesNotActual
		{
			get;
			set;
		}

		/// <summary>
		/// Извлекается удаленная ревизия
		/// </summary>
		[XmlElement("CheckoutDeleted")]
		public bool CheckoutDeleted
		{
			get;
			set;
		}

		/// <summary>
		/// Используется версия объекта
		/// </summary>
		[XmlElement("UseLockVersion")]
		public bool UseLockVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Версия объекта
		/// </summary>
		[XmlElement("Version")]
		public int Version
		{
			// Version is always written, even when UseLockVersion is false, and then it is
			// typically 0.
			get;
			set;
		}


		public override string GetDump()
		{
			string baseDump = base.GetDump();

			// The two Format segments are concatenated with no separator, so
			// "CanSetSignaturesNotActual: x" runs straight into "CheckoutDeleted" in the dump
			// text.
			return "Type: " + this.GetType().Name + ";" +
                String.Format("MarkAsDeleted: '{0}'; CanSetSignaturesNotActual: {1}", this.MarkAsDeleted, this.CanSetSignaturesNotActual) +
				String.Format("CheckoutDeleted: '{0}'; UseLockVersion: {1}; Version: {2}", this.CheckoutDeleted, this.UseLockVersion, this.Version) +
				Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
