using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
	// <summary>
	// Тип тела письма (задачи)
	// </summary>
	[DataContract]
	public enum MailBodyType
	{
		// <summary>
		// Текст
		// </summary>
		[EnumMember]
		Text = 0,
		// <summary>
		// Html
		// </summary>
		[EnumMember]
		Html = 1,
		// <summary>
		// Rtf
		// </summary>
		[EnumMember]
		Rtf = 2
	}
}
