using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
	// <summary>
	// Тип вложения
	// </summary>
	[DataContract]
	public enum AttachmentType
	{
		// <summary>
		// Вложение является файлом
		// </summary>
		[EnumMember]
		File = 0,
		// <summary>
		// Вложение является объектом
		// </summary>
		[EnumMember]
		Object = 1,
		// <summary>
		// Вложение является письмом
		// </summary>
		[EnumMember]
		MailItem = 2
	}
}
