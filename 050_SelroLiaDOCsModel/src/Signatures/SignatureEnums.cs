using System;
using SelroLia.DOCs.Common.Serialization;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ClientSession;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Signatures
{
	/// <summary>
	/// Signature fields. Each XmlName is the external name of a field, so renaming one breaks
	/// anything that reads or writes it by that name. USERID and ISACTUAL are the same names that
	/// ObjectStageParameter uses.
	/// </summary>
	[Serializable]
	public enum SignatureParameter
	{
		[XmlName("LASTNAME")]
		LastName,

		[XmlName("SHORTNAME")]
		ShortName,

		[XmlName("SIGNATUREDATE")]
		Date,

		[XmlName("RESOLUTION")]
		Resolution,

		[XmlName("SIGNATUREIMAGE")]
		SignatureImage,

		[XmlName("SIGNATURETYPE")]
		Type,

		[XmlName("ISSET")]
		IsSet,

		[XmlName("USERID")]
		User,

		[XmlName("ISACTUAL")]
		IsActual,
	}

	/// <summary>
	/// Определяет состояния подписей
	/// </summary>
	public enum SignatureState
	{
		/// <summary>
		/// Подпись добавлена без последующей блокировки объекта
		/// </summary>
		[SerializationTag(0)]
		AddedOnly,

		/// <summary>
		/// Подпись добавлена с последующей блокировкой объекта
		/// </summary>
		[SerializationTag(1)]
		UserLocked
	}

	/// <summary>
	/// Представляет тип операции с подписью
	/// </summary>
	public enum SignatureOperationType
	{
		/// <summary>
		/// Tags 0 to 4 follow declaration order, so each numeric value matches its tag; append new
		/// operations at the end.
		/// </summary>
		[SerializationTag(0)]
		Add,

		[SerializationTag(1)]
		Delete,

		[SerializationTag(2)]
		Edit,

		[SerializationTag(3)]
		UpdateDate,

		[SerializationTag(4)]
		Update,
	}
}
