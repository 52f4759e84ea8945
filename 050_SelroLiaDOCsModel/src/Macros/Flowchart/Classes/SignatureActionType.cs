/*
 * Selects which signature property a flowchart reads: type, user, signing date, resolution, and
 * the set and actual flags. The Russian labels are localized words rather than member names.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Тип действия для подписи.
	/// </summary>
	public enum SignatureActionType
	{
		#region SignatureType
		/// <summary>
		/// The English label is Type, not the member name SignatureType.
		/// </summary>
		[CodeDefaultInfoAttribute(Language.EN, @"Type", Language.RU, @"Тип")]
		SignatureType,
		#endregion

		#region User
		[CodeDefaultInfoAttribute(Language.EN, @"User", Language.RU, @"Пользователь")]
		User,
		#endregion

		#region SignatureDate
		[CodeDefaultInfoAttribute(Language.EN, @"SignatureDate", Language.RU, @"Дата подписи")]
		SignatureDate,
		#endregion

		#region Resolution
		/// <summary>
		/// The English label is Description, while the member is named Resolution, so anything
		/// matching on labels must use that text.
		/// </summary>
		[CodeDefaultInfoAttribute(Language.EN, @"Description", Language.RU, @"Резолюция")]
		Resolution,
		#endregion

		#region IsSet
		[CodeDefaultInfoAttribute(Language.EN, @"IsSet", Language.RU, @"Подписано")]
		IsSet,
		#endregion

		#region IsActual
		[CodeDefaultInfoAttribute(Language.EN, @"IsActual", Language.RU, @"Актуально")]
		IsActual,
		#endregion
	}
}
