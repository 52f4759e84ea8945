/*
 * Maps a HierarchyLinkActionType to the matching value read from a HierarchyLinkAccessor: the
 * parent object, the child object, or the Changing value.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;

using System;

using Classes;

using ObjectModel;
using ObjectModel.Types.Extensions;

internal static class HierarchyLinkPropertyManager
{
	/// <summary>
	/// Получить значение свойства.
	/// </summary>
	/// <param name="actionType">Действие.</param>
	/// <param name="hierarchyLink">Объект куда вносим данные</param>
	/// <returns>Полученное значение</returns>
	/// <exception cref="NotSupportedException"></exception>
	public static object? GetPropertyValue(HierarchyLinkActionType actionType, HierarchyLinkAccessor hierarchyLink)
	{
		object? result;

		switch (actionType)
		{
			case HierarchyLinkActionType.ParentObject:
				result = hierarchyLink.GetParentObject();
				break;
			case HierarchyLinkActionType.ChildObject:
				result = hierarchyLink.GetChildObject();
				break;
			case HierarchyLinkActionType.Changing:
				result = hierarchyLink.Changing;
				break;
			default:
				// Any other action value, such as an integer cast to the enum, throws
				// NotSupportedException with its name or number as the message.
				throw new NotSupportedException(actionType.ToString());
		}

		return result;
	}
}
