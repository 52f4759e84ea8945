using System;
using SelroLia.DOCs.Common.Serialization;

namespace SelroLia.DOCs.References.MessageTemplates
{
	/// <summary>
	/// Представляет как текст, шаблон сообщения, представлен, дополнительно.
	/// </summary>
	[Serializable]
	public enum FormatType
	{
		/// <summary>
		/// Tags 0 to 2 identify each stored format; keep them unchanged.
		/// </summary>
		[SerializationTag(0)]
		Text,

		[SerializationTag(1)]
		Html,

		[SerializationTag(2)]
		Rtf
	}
}
