namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;

using System;

using Classes;

using ObjectModel;

internal static class ReferencePropertyManager
{
	/// <summary>
	/// Получить значение свойства.
	/// </summary>
	/// <param name="actionType">Действие.</param>
	/// <param name="reference">Объект куда вносим данные</param>
	/// <returns>Полученное значение</returns>
	/// <exception cref="NotSupportedException"></exception>
	public static object? GetPropertyValue(ReferenceActionType actionType, ReferenceAccessor reference)
	{
		object? result;

		// Only Name and Guid are supported; other values throw.
		switch (actionType)
		{
			case ReferenceActionType.Name:
				result = reference.Name;
				break;
			case ReferenceActionType.Guid:
				result = reference.Guid;
				break;
			default:
				throw new NotSupportedException(actionType.ToString());
		}

		return result;
	}
}
