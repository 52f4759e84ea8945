/*
 * Reads selected parameters from a linked source object, compares them with a reference object's
 * own parameters, and copies them over. IsDifference finds the associated-parameter set through
 * the inclusion rules storage, falling back to class defaults. It then converts each source value
 * to the target's type before comparing. CopyParameters first takes out the four scheduling
 * parameters (start, end, duration, duration in days) when the target is a ProjectElement and
 * applies them in an order that depends on which of them the source supplies. It then copies the
 * remaining parameters one by one through CopyParameter. GetParameter turns a ReferencePath on the
 * source into a Parameter, either on the object itself or on a linked object or hierarchy link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.ApplicationSettings;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.InclusionRules;


namespace SelroLia.DOCs.References.ProjectManagement
{
	public static class AssociatedParametersCopier
	{
		/// <summary>
		/// Определяет, имеются ли различия у параметров проектного элемента с источником
		/// </summary>
		/// <param name="element">Проектный элемент</param>
		/// <param name="rulesetId">Id набора правил</param>
		/// <returns>Истина, если у проектного элемента есть параметры, отличные от объекта-источника</returns>
		public static bool IsDifference(ProjectElement element, Guid rulesetId)
		{
			DesktopObject linkedObject = element.LinkedObject;

			// With no source object the element is reported as different, so no parameter
			// comparison takes place.
			if (linkedObject == null)
			{
				return true;
			}

			// Получаем основные прикреплённые параметры
			var inclusionRuleReference = element.Reference.FindStorageInReference()?.Get(InclusionRulesReference.ReferenceId, true) as InclusionRulesReference;
			// A null at any step of this chain (no storage, no rules reference, no matching rule)
			// leaves the collection null and leads to the default set below; only the first
			// matching rule is used.
			AssociatedParametersCollection associatedParameters = inclusionRuleReference?.FindProjectElementRules(element.Class, rulesetId)?.FirstOrDefault()?.GetAssociatedParameters();
			if (associatedParameters == null)
			{
				// Если правило включения почему-то не найдено, берём параметры по умолчанию
				associatedParameters = ProjectManagementTypes.GetDefaultAssociatedParameters(element.Class);
			}
			// Если разница найдена хотя бы по одному прикреплённому параметру, считаем, что есть разница
			return associatedParameters.Any(p => IsDifference(element, linkedObject, p));
		}

		/// <summary>
		/// Определяет, имеет ли заданный прикреплённый параметр разницу с объектом-источником
		/// </summary>
		/// <param name="target">Проектный элемент</param>
		/// <param name="linked">Параметр объекта-источника</param>
		/// <param name="parameter">Прикреплённый параметр проектного элемента</param>
		/// <returns>Истина, если обнаружена разница</returns>
		public static bool IsDifference(ReferenceObject target, DesktopObject linked, AssociatedParameterInfo parameter)
		{
			// A source parameter the path cannot resolve yields null here, and
			// linkedParameterValue is then null.
			Parameter linkedParameter = GetParameter(linked, parameter.LinkedObjectParameter);
			Parameter targetParameter = target[parameter.SourceObjectParameter];

			// The source value is converted to the target parameter's language type so that
			// Comparer.Default compares values of the same type.
			object linkedParameterValue = linkedParameter?.ToType(targetParameter.ParameterInfo.Type.LanguageType, targetParameter.ParameterInfo);
			// Comparer.Default treats two nulls as equal and sorts null below any value, so a
			// missing source value against a non-null target counts as a difference.
			return Comparer.Default.Compare(linkedParameterValue, targetParameter.Value) != 0;
		}

		/// <summary>
		/// Копирует прикреплённые параметры из объекта-источника в проектный элемент
		/// </summary>
		/// <param name="task">Проектный элемент</param>
		/// <param name="linkedObject">Объект-источник</param>
		public static void CopyParameters(ProjectElement task, DesktopObject linkedObject)
		{
			AssociatedParameterInfo[] parameters = task.Class.GetAssociatedParameters(task).ToArray();
			CopyParameters(task, linkedObject, parameters);
		}

		/// <summary>
		/// Копирует параметры из объекта-источника в задачу
		/// </summary>
		/// <param name="target">Проектный элемент</param>
		/// <param name="linked">Объект-источник</param>
		/// <param name="parameters">Прикреплённые параметры</param>
		public static void CopyParameters(ReferenceObject target, DesktopObject linked, AssociatedParameterInfo[] parameters)
		{
			var projectElement = target as ProjectElement;
			if (projectElement != null)
			{
				// The time parameters are applied inside CopyTimeParameters, and only the
				// parameters it returns go on to CopyAllParameters, so dates and durations are set
				// before every other parameter.
				parameters = CopyTimeParameters(parameters, projectElement, linked).ToArray();
			}
			CopyAllParameters(parameters, target, linked);
		}

		/// <summary>
		/// Копирует временные параметры задачи.
		/// </summary>
		/// <param name="parameters">Прикреплённые параметры.</param>
		/// <param name="task">Проектный элемент.</param>
		/// <param name="linkedObject">Объект-источник.</param>
		private static List<AssociatedParameterInfo> CopyTimeParameters(AssociatedParameterInfo[] parameters, ProjectElement task, DesktopObject linkedObject)
		{
			// Collects every parameter that is not one of the four scheduling parameters, in their
			// original order.
			var result = new List<AssociatedParameterInfo>();

			DateTime? startDate = null;
			DateTime? endDate = null;
			TimeSpan? duration = null;
			int? durationInDays = null;
			foreach (AssociatedParameterInfo info in parameters)
			{
				Parameter linkedObjectParameter = GetParameter(linkedObject, info.LinkedObjectParameter);
				Parameter infoParameter = task[info.SourceObjectParameter];

				// The roles are recognised by comparing against the task's own parameter objects,
				// so each associated parameter is matched to at most one role.
				if (infoParameter == task.StartDate)
				{
					// A missing, null or empty source value leaves the variable null, which the
					// branches below read as "not supplied".
					startDate = linkedObjectParameter?.IsNull == false && !linkedObjectParameter.IsEmpty ? linkedObjectParameter.GetDateTime() : (DateTime?)null;
				}
				else if (infoParameter == task.EndDate)
				{
					endDate = linkedObjectParameter?.IsNull == false && !linkedObjectParameter.IsEmpty ? linkedObjectParameter.GetDateTime() : (DateTime?)null;
				}
				else if (infoParameter == task.Duration)
				{
					// Duration is held as ticks, e.g. 8 hours is 288,000,000,000 ticks.
					duration = linkedObjectParameter?.IsNull == false && !linkedObjectParameter.IsEmpty ? TimeSpan.FromTicks(linkedObjectParameter.GetInt64()) : (TimeSpan?)null;
				}
				else if (infoParameter == task.DurationInDays)
				{
					durationInDays = linkedObjectParameter?.IsNull == false && !linkedObjectParameter.IsEmpty ? linkedObjectParameter.GetInt32() : (int?)null;
				}
				else
				{
					result.Add(info);
				}
			}

			// A control point that receives a start date from the source gets its start fixed.
			if (task is ControlPointReferenceObject && startDate.HasValue)
			{
				task.StartFixed.Value = true;
			}

			bool hasDuration = duration.HasValue || durationInDays.HasValue;
			// When the source gives no dates, the task starts at its parent's start date, or at
			// the current time if it has no parent.
			DateTime taskStartDate = task.Parent?.StartDate.Value ?? DateTime.Now;
			BooleanParameter planInDays = task.Project.PlanInDays;
			// Taken from the full parameter list, so both duration parameters are copied through
			// CopyParameter with its null and empty rules.
			AssociatedParameterInfo[] durationParameters = parameters.Where(x => x.SourceObjectParameter == task.Duration.ParameterInfo.Guid || x.SourceObjectParameter == task.DurationInDays.ParameterInfo.Guid).ToArray();
			TimeSpan defaultDuration = TimeSpan.FromHours(8);

			// Example: start on the 10th and end on the 5th, so the end is dropped and the
			// start-plus-duration or start-only branch applies.
			if (startDate.HasValue && endDate.HasValue && startDate.Value > endDate.Value)
			{
				endDate = null;
			}

			if (startDate.HasValue && endDate.HasValue)
			{
				task.SetDatesIfAllowed(startDate.Value, endDate.Value);
				// The duration values are copied inside the callback given to ChangeDate, after
				// both dates are set.
				task.ChangeDate(() =>
				{
					CopyAllParameters(durationParameters, task, linkedObject);
				});
			}
			else if (startDate.HasValue && hasDuration)
			{
				// Both dates are set to the start date before the duration values are copied.
				task.SetDatesIfAllowed(startDate.Value, startDate.Value);
				CopyAllParameters(durationParameters, task, linkedObject);
			}
			else if (endDate.HasValue && hasDuration)
			{
				task.SetDatesIfAllowed(endDate.Value, endDate.Value);
				// EndFixed is forced to true only while the duration is copied and is then
				// restored to its earlier value.
				bool endFixed = task.EndFixed.Value;
				task.EndFixed.Value = true;
				CopyAllParameters(durationParameters, task, linkedObject);
				task.EndFixed.Value = endFixed;
			}
			else if (startDate.HasValue && !hasDuration)
			{
				task.SetDatesIfAllowed(startDate.Value, startDate.Value);
				SetDefaultDuration(task, planInDays, defaultDuration);
			}
			else if (endDate.HasValue && !hasDuration)
			{
				task.SetDatesIfAllowed(endDate.Value, endDate.Value);
				// The same save, force and restore of EndFixed as above, here around the default
				// duration.
				bool endFixed = task.EndFixed.Value;
				task.EndFixed.Value = true;
				SetDefaultDuration(task, planInDays, defaultDuration);
				task.EndFixed.Value = endFixed;
			}
			else if (hasDuration)
			{
				// No source dates: the task is set at the fallback start before its duration is
				// copied.
				task.SetDatesIfAllowed(taskStartDate, taskStartDate);
				CopyAllParameters(durationParameters, task, linkedObject);
			}
			else
			{
				task.SetDatesIfAllowed(taskStartDate, taskStartDate);
				SetDefaultDuration(task, planInDays, defaultDuration);
			}

			return result;
		}

		/// <summary>
		/// Устанавливает параметры длительности по умолчанию.
		/// </summary>
		/// <param name="task">Проектный элемент.</param>
		/// <param name="planInDays"><see langword="true"/>, если план проекта вычисляется в днях, иначе, <see langword="false"/>.</param>
		/// <param name="defaultDuration">Длительность по умолчанию.</param>
		private static void SetDefaultDuration(ProjectElement task, BooleanParameter planInDays, TimeSpan defaultDuration)
		{
			// In-days plans get a default of 1 day; otherwise the 8-hour TimeSpan is stored as
			// ticks.
			if (planInDays)
			{
				task.DurationInDays.Value = 1;
			}
			else
			{
				task.Duration.Value = defaultDuration.Ticks;
			}
		}

		/// <summary>
		/// Копирует все параметры.
		/// </summary>
		/// <param name="parameters">Параметры.</param>
		/// <param name="task">Проектный элемент.</param>
		/// <param name="linkedObject">Объект-источник.</param>
		private static void CopyAllParameters(AssociatedParameterInfo[] parameters, ReferenceObject task, DesktopObject linkedObject)
		{
			foreach (AssociatedParameterInfo info in parameters)
			{
				CopyParameter(task, linkedObject, info);
			}
		}

		/// <summary>
		/// Копирует параметр.
		/// </summary>
		/// <param name="task">Проектный элемент.</param>
		/// <param name="linkedObject">Объект-источник.</param>
		/// <param name="paramInfo">Прикреплённые параметры.</param>
		private static void CopyParameter(ReferenceObject task, DesktopObject linkedObject, AssociatedParameterInfo paramInfo)
		{
			Parameter linkedParameter = GetParameter(linkedObject, paramInfo.LinkedObjectParameter);
			Parameter targetParameter = task[paramInfo.SourceObjectParameter];

			// A missing or null source sets a nullable target to null; a non-nullable target falls
			// through to the empty-value branch.
			if (linkedParameter == null || linkedParameter.IsNull)
			{
				if (targetParameter.ParameterInfo.Nullable)
				{
					targetParameter.Value = null;
					return;
				}
			}

			// Example: a source path that resolves to nothing on a non-nullable target sets the
			// target's EmptyValue rather than null.
			if (linkedParameter == null || linkedParameter.IsEmpty)
			{
				targetParameter.Value = targetParameter.EmptyValue;
			}
			else
			{
				targetParameter.Value = linkedParameter.ToType(targetParameter.ParameterInfo.Type.LanguageType, targetParameter.ParameterInfo);
			}
		}

		/// <summary>
		/// Получает параметр объекта.
		/// </summary>
		/// <param name="desktopObject">Объект.</param>
		/// <param name="path">Путь к параметру.</param>
		/// <returns>Параметр объекта.</returns>
		private static Parameter GetParameter(DesktopObject desktopObject, ReferencePath path)
		{
			// A usable path has at least two items and ends in a parameter item; anything else
			// yields null.
			if (path.Count < 2 || !(path.CurrentItem is ParameterPathItem parameterPath))
			{
				return null;
			}

			// A two-item path names a parameter on the object itself.
			if (path.Count == 2)
			{
				return desktopObject[parameterPath.Parameter];
			}

			// The path is cloned so that removing the parameter item leaves the caller's path
			// unchanged; what remains is the path to the owning object.
			ReferencePath objectPath = path.Clone();
			objectPath.RemoveLast();

			if (objectPath.IsEmptyPath(true))
			{
				return desktopObject[parameterPath.Parameter];
			}

			// Only a referenced object or a complex hierarchy link can supply the parameter; any
			// other value kind, or none, gives null.
			ObjectValue value = desktopObject.GetObjectValue(objectPath, false);

			if (value is ReferenceObjectValue referenceObjectValue)
			{
				return referenceObjectValue.Object[parameterPath.Parameter];
			}

			if (value is ComplexHierarchyLinkValue complexHierarchyLinkValue)
			{
				return complexHierarchyLinkValue.Link[parameterPath.Parameter];
			}

			return null;
		}
	}
}
