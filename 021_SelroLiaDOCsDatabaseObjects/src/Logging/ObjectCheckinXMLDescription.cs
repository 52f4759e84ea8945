/*
 * Describes an object checkin in the data log. The Init override sets Action to CHECKIN_OBJECT,
 * and the checkin comment and the KeepCheckedOut flag are written as XML elements. GetDump places
 * both in front of the base dump.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел регистрации ревизии объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectCheckinXMLDescription : DataLogBaseXMLDescription
	{
		protected override void Init()
		{
			this.Action = "CHECKIN_OBJECT";
		}

		/// <summary>
		/// Комментарий создаваемой ревизии
		/// </summary>
		[XmlElement("CheckinComment")]
		public string CheckinComment
		{
			get;
			set;
		}

		[XmlElement("KeepCheckedOut")]
		public bool KeepCheckedOut
		{
			get;
			set;
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			// The comment is quoted, so a null or empty comment shows as ''.
			return "Type: " + this.GetType().Name + ";" +
				String.Format("CheckinComment: '{0}'; KeepCheckedOut: {1}", this.CheckinComment, this.KeepCheckedOut) +
				Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
