/*
 * Turns an action name parsed as ObjectActionType into reads or writes on ObjectAccessor objects,
 * and checks activity arguments that use those names. GetCacheMetadata inspects an activity's
 * literal Action and Link while metadata is cached and records validation errors. The public
 * GetPropertyValue and SetPropertyValue parse the string, then hand the enum to private overloads
 * that switch on it. Reads cover relations, links and several attributes, while writes support
 * only the parent. No state is kept between calls.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;

using System;
using System.Activities;
using System.Activities.Expressions;
using System.Collections.Generic;

using Resources.Strings;

using Classes;

using Extensions;

using ObjectModel;
using ObjectModel.Types.Extensions;

public static class ObjectPropertyManager
{
	/// <summary>
	/// Adds a validation error for an empty literal Action, or for a LinkedObject or LinkedObjects
	/// action whose Link is missing or a blank literal. Non-literal or unparsable actions pass
	/// without errors.
	/// </summary>
	internal static void GetCacheMetadata<T>(ref NativeActivityMetadata metadata, T activity)
		where T : IActionActivity, ILinkActivity
	{
		if (activity.Action == null)
		{
			return;
		}

		// Only a literal Action is checked; an expression of any other type is skipped
		// here.
		var actionString = (activity.Action.Expression as Literal<string>)?.Value;
		if (actionString is null)
		{
			return;
		}

		// actionString is non-null here, so this only catches an empty literal.
		if (string.IsNullOrEmpty(actionString))
		{
			metadata.AddValidationArgumentError(Texts.ActionText);
			return;
		}



		// Enum.TryParse also accepts numeric strings, so "1" parses even though no such name is
		// written.
		if (!Enum.TryParse<ObjectActionType>(actionString, out var actionType))
		{
			return;
		}

		switch (actionType)
		{
			case ObjectActionType.LinkedObject:
			case ObjectActionType.LinkedObjects:
				// A Link given as a non-literal expression passes, since its value is unknown
				// until run time.
				if (activity.Link?.Expression is null
					|| (activity.Link.Expression is Literal<string> linkLiteral && string.IsNullOrWhiteSpace(linkLiteral.Value)))
				{
					metadata.AddValidationArgumentError(Texts.Link);
				}
				break;
		}
	}

	/// <summary>
	/// Получить значение свойства.
	/// </summary>
	/// <param name="actionString">Действие.</param>
	/// <param name="referenceObject">Объект куда вносим данные</param>
	/// <param name="result">Переменна для сохранения результата.</param>
	/// <param name="linkName">Имя связи определяет объекты получаемые через</param>
	/// <returns>Признак успеха</returns>
	public static bool GetPropertyValue(string actionString, ObjectAccessor referenceObject, out object? result, string? linkName)
	{
		if (referenceObject is null)
		{
			throw new ArgumentNullException(nameof(referenceObject));
		}

		// The out value is set before parsing so it is null whenever false is returned.
		result = null;

		if (!Enum.TryParse<ObjectActionType>(actionString, out var actionType))
		{
			return false;
		}

		// True means the action parsed, not that a value was found; result may still be null.
		result = GetPropertyValue(actionType, referenceObject, linkName);
		return true;
	}

	/// <summary>
	/// Получить значение свойства.
	/// </summary>
	/// <param name="actionType">Действие.</param>
	/// <param name="referenceObject">Объект куда вносим данные</param>
	/// <param name="linkName">Имя связи определяет объекты получаемые через</param>
	/// <returns>Полученное значение</returns>
	/// <exception cref="NotSupportedException"></exception>
	private static object? GetPropertyValue(ObjectActionType actionType, ObjectAccessor referenceObject, string? linkName)
	{
		object? result;

		// Class and Reference yield names as strings and the IsCheckedOut flags yield boxed
		// booleans. Only the linked cases use linkName.
		switch (actionType)
		{
			case ObjectActionType.MasterObject:
				result = referenceObject.GetMasterObject();
				break;
			case ObjectActionType.ParentObject:
				result = referenceObject.GetParentObject();
				break;
			case ObjectActionType.ParentObjects:
				result = referenceObject.GetParentObjects();
				break;
			case ObjectActionType.ChildObjects:
				result = referenceObject.GetChildObjects();
				break;
			case ObjectActionType.LinkedObject:
				result = referenceObject.GetLinkedObject(linkName);
				break;
			case ObjectActionType.LinkedObjects:
				result = referenceObject.GetLinkedObjects(linkName);
				break;
			case ObjectActionType.ChildHierarchyLinks:
				result = referenceObject.GetChildHierarchyLinks();
				break;
			case ObjectActionType.ParentHierarchyLinks:
				result = referenceObject.GetParentHierarchyLinks();
				break;
			case ObjectActionType.Class:
				result = referenceObject.Class.Name;
				break;
			case ObjectActionType.Changing:
				result = referenceObject.Changing;
				break;
			case ObjectActionType.Author:
				result = referenceObject.GetAuthor();
				break;
			case ObjectActionType.IsCheckedOut:
				result = referenceObject.IsCheckedOut;
				break;
			case ObjectActionType.IsCheckedOutByCurrentUser:
				result = referenceObject.IsCheckedOutByCurrentUser;
				break;
			case ObjectActionType.Reference:
				result = referenceObject.Reference.Name;
				break;
			default:
				// Reached by parsed numeric values or enum members without a read case.
				throw new NotSupportedException(actionType.ToString());
		}

		return result;
	}

	/// <summary>
	/// Задать значение свойства.
	/// </summary>
	/// <param name="actionString">Действие.</param>
	/// <param name="objects">Объекты куда вносим данные</param>
	/// <param name="value">Задаваемое значение</param>
	/// <returns>Признак успеха</returns>
	public static bool SetPropertyValue(string actionString, IEnumerable<ObjectAccessor> objects, object value)
	{
		// Every object gets OnChanging before the action is parsed, so this happens even when
		// false is returned. The sequence is enumerated twice, once here and once below.
		foreach (var referenceObject in objects)
		{
			referenceObject.OnChanging();
		}

		if (!Enum.TryParse<ObjectActionType>(actionString, out var actionType))
		{
			return false;
		}

		foreach (var referenceObject in objects)
		{
			SetPropertyValue(actionType, referenceObject, value);
		}

		return true;
	}

	/// <summary>
	/// Задать значение свойства.
	/// </summary>
	/// <param name="actionType">Действие.</param>
	/// <param name="referenceObject">Объект куда вносим данные</param>
	/// <param name="value">Задаваемое значение</param>
	/// <exception cref="NotSupportedException"></exception>
	private static void SetPropertyValue(ObjectActionType actionType, ObjectAccessor referenceObject, object value)
	{
		switch (actionType)
		{
			case ObjectActionType.ParentObject:
				// A value that is not an ObjectAccessor reaches SetParent as null.
				referenceObject.SetParent(value as ObjectAccessor);
				break;
			default:
				// ParentObject is the only writable action; every other parsed action throws here.
				throw new NotSupportedException(actionType.ToString());
		}
	}
}
