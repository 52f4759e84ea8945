/*
 * Maps a SignatureActionType to one value read from a SignatureAccessor: its type, user, date,
 * resolution, or the IsSet and IsActual flags. Other values throw NotSupportedException.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;

using System;

using Classes;

using ObjectModel;
using ObjectModel.Types.Extensions;

internal static class SignaturePropertyManager
{
	/// <summary>
	/// Получить значение свойства.
	/// </summary>
	/// <param name="actionType">Действие.</param>
	/// <param name="signature">Объект куда вносим данные</param>
	/// <returns>Полученное значение</returns>
	/// <exception cref="NotSupportedException"></exception>
	public static object? GetPropertyValue(SignatureActionType actionType, SignatureAccessor signature)
	{
		object? result;

		switch (actionType)
		{
			case SignatureActionType.SignatureType:
				result = signature.SignatureType;
				break;
			case SignatureActionType.User:
				// User is the only case that calls GetUser; the other cases read accessor
				// properties directly.
				result = signature.GetUser();
				break;
			case SignatureActionType.SignatureDate:
				result = signature.SignatureDate;
				break;
			case SignatureActionType.Resolution:
				result = signature.Resolution;
				break;
			case SignatureActionType.IsSet:
				result = signature.IsSet;
				break;
			case SignatureActionType.IsActual:
				result = signature.IsActual;
				break;
			default:
				// The exception message is the enum value's name, or its number when that value
				// has no name.
				throw new NotSupportedException(actionType.ToString());
		}

		return result;
	}
}
