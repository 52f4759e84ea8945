namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using SelroLia.DOCs.DatabaseObjects.Cache;
	using System;
	using System.Collections.Generic;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.ServerResources.Strings;

	/// <summary>
	/// Класс с механизмом заполнения объекта с необходимыми данными
	/// для поиска <see cref="SearchFieldResult"/>, используя
	/// <see cref="SearchFieldParameterContext"/>.
	/// </summary>
	internal static class ReferenceFillContext
	{
		/// <summary>
		/// Order matters. TryConvert may replace context.Field with a clone before the later steps
		/// read it. PreparePathItemsInfo and CheckIsRecursiveSearchField depend on the field after
		/// conversion, and the hash is computed last, on the final path, because
		/// CheckIsRecursiveSearchField can trim that path.
		/// </summary>
		private static readonly List<SearchFieldAction> _filterCheckers = new List<SearchFieldAction>(9)
		{
			// Первый шаг при создании поискового словаря для SearchField
			CheckGroupsActivityStatus,
			TryConvertRecursiveSearchField,
			PreparePathItemsInfo,
			ExtractParentObjects,
			CheckIsRecursiveSearchField,
			CheckLinkedObjectsFilter,
			CheckIsExtendedParameter,
			CheckIsSelfLink,
			CalcFullPathHash
		};

		/// <summary>
		/// A step fill only recomputes the path hash and relies on the other context values already
		/// set by FillContext.
		/// </summary>
		private static readonly List<SearchFieldAction> _filterStepCheckers = new List<SearchFieldAction>(1)
		{
			// Для продолжения заполнения шагового фильтра
			CalcFullPathHash
		};

		/// <summary>
		/// Позволяет выполнить заполнения объекта
		/// <see cref="SearchFieldResult"/> с необходимыми параметрами для поиска.
		/// </summary>
		/// <param name="context">Контекст параметров поиска.</param>
		/// <param name="result">Объект предназначенный для заполнения.</param>
		public static void FillContext(SearchFieldParameterContext context, SearchFieldResult result)
		{
			// Steps run in list order. The first exception stops the fill and leaves the context
			// partly filled.
			_filterCheckers.ForEach(action => action(context, result));
		}

		/// <summary>
		/// Позволяет выполнить заполнения объекта
		/// <see cref="SearchFieldResult"/> с необходимыми параметрами для
		/// фильтрации шага результата.
		/// </summary>
		/// <param name="context">Контекст параметров поиска.</param>
		/// <param name="result">Объект предназначенный для заполнения.</param>
		public static void FillContextStep(SearchFieldParameterContext context, SearchFieldResult result)
		{
			_filterStepCheckers.ForEach(action => action(context, result));
		}

		#region Static Actions

		// Подготавливает информацию об элементах пути к параметру.
		private static void PreparePathItemsInfo(SearchFieldParameterContext context, SearchFieldResult result)
		{
			context.PathItemsInfo = PathItemsConverter.ExtractPathItemsInfo(
				context.Owner.GroupsGateway, context.Field.PathToParameter, true);
		}

		// Выполняет поиск ID родительского объекта, если указан фильтр родителя.
		private static void ExtractParentObjects(SearchFieldParameterContext context, SearchFieldResult result)
		{
			// The Parent context item is used only when it is an IList<int>; any other type, or a
			// missing MainQuery, produces null.
			IList<int> parents = context.Args.MainQuery?.GetContextItem(SystemFields.Parent.EnumToString()) as IList<int>;
			// Only the first parent counts. With no parents the ID is 0.
			context.ParentObjectID = !parents.IsNullOrEmpty()
				? parents[0]
				: 0;
		}

		// Выполняет проверку поискового параметра на то, что нужно рекурсивно его выполнить.
		private static void CheckIsRecursiveSearchField(SearchFieldParameterContext context,
			SearchFieldResult result)
		{
			// Path entries may be negative, so they are compared by absolute value. For example,
			// for the path [5, -5, 9] index 0 is found and the group ID becomes 5.
			int recursiveGroupIndex = -1;
			if (context.Field is RecursiveSearchField recursiveSearchField
				&& recursiveSearchField.IsAnyOfRecursiveTypes(RecursiveSearchType.AllParents))
			{
				var pathToParameter = context.Field.PathToParameter;
				// Bits are OR-ed in, so a type that was set earlier on the result is kept.
				result.RecursiveSearchType |= recursiveSearchField.RecursiveSearchType;

				// +1 так как последний элемент не может
				// быть рекурсивным, так как это уже тип.
				for (int i = 0; i < pathToParameter.Count - 1; i++)
				{
					if (Math.Abs(pathToParameter[i]) == Math.Abs(pathToParameter[i + 1]))
					{
						recursiveGroupIndex = i;
						break;
					}
				}

				context.RecursiveGroupId = recursiveGroupIndex >= 0
					? Math.Abs(pathToParameter[recursiveGroupIndex])
					: 0;
				context.RecursiveGroup = recursiveGroupIndex >= 0
					? context.Owner.GroupsGateway.GetParameterGroup(context.RecursiveGroupId, true)
					: null;

				SearchTargets searchTarget = context.Field.SearchTarget;
				if (searchTarget != SearchTargets.LinkObject && searchTarget != SearchTargets.BackLinkObject)
				{
					// Trims repeated trailing group IDs, except for link targets, where they are
					// kept. For example, [3, 7, 7, 7] becomes [3, 7]. The trimming changes the
					// field's own list, so later steps and the hash see the shortened path.
					while (pathToParameter.Count > 1 &&
						pathToParameter[pathToParameter.Count - 1] == pathToParameter[pathToParameter.Count - 2])
					{
						pathToParameter.RemoveAt(pathToParameter.Count - 1);
					}
				}

				// The search for the last existing group only runs when the path still has more
				// than two items after trimming.
				if (pathToParameter.Count > 2)
				{
					int i;
					int groupId = int.MinValue;

					// Ищем последнюю существующую группу в пути
					for (i = pathToParameter.Count - 1; i >= 0; i--)
					{
						// If no group resolves, the loop ends with index 0 and LastGroup null, so
						// the users check below is skipped.
						recursiveGroupIndex = i;
						groupId = Math.Abs(pathToParameter[i]);
						context.LastGroup = context.Owner.GroupsGateway.GetParameterGroup(groupId, true);
						if (context.LastGroup != null)
						{
							break;
						}
					}

					// Последней найдена группа пользователей
					if (context.LastGroup?.Key.Guid == SystemParameterGroups.Users && recursiveGroupIndex > 1)
					{
						// Смотрим, что перед пользователем одна из иерархий
						ParameterGroup userGroup = context.Owner.GroupsGateway.GetParameterGroup(
							pathToParameter[recursiveGroupIndex - 1], true);

						// Set to true only when the group before Users exists and Users is not its
						// master group.
						context.UseFirstGroup = userGroup != null && userGroup.MasterGroupId != context.LastGroup.Key.Id;
					}
				}
			}
		}

		// Выполняет проверку используются ли объекты для связанных объектов
		private static void CheckLinkedObjectsFilter(SearchFieldParameterContext context, SearchFieldResult result)
		{
			// Once the flag is set it is never cleared, even if the field changes.
			if (context.FilterByHierarchyTable)
			{
				return;
			}

			if (context.Field is { } field)
			{
				context.FilterByHierarchyTable = HasFilterByHierarchyTable(context.Owner.GroupsGateway, field.PathToParameter);
			}
		}

		internal static bool HasFilterByHierarchyTable(ParameterGroupsGateway gateway, List<int> pathToParameter)
		{
			int pathLength = pathToParameter?.Count ?? 0;
			if (pathLength < 2)
			{
				return false;
			}

			int firstGroupId = pathToParameter[0];

			// The first group must be an object hierarchy. Then either the second group is a
			// citation of that hierarchy, or the second group is the same hierarchy and the third
			// is its citation, which requires at least three items.
			return CheckGroup(gateway, pathToParameter, 0, x => x.GroupType == ParameterGroupType.HierarchyTable && x.HierarchyType == ParameterGroupHierarchyType.Complex)
				// Можно фильтровать по иерархии
				&& (CheckGroup(gateway, pathToParameter, 1, x => x.GroupType == ParameterGroupType.HierarchyTable && x.MasterGroupId == firstGroupId)
				// Можно фильтровать по дочерним объектам
				|| pathLength > 2 && CheckGroup(gateway, pathToParameter, 1, x => x.GroupType == ParameterGroupType.HierarchyTable && x.Key.Id == firstGroupId)
				&& CheckGroup(gateway, pathToParameter, 2, x => x.GroupType == ParameterGroupType.HierarchyTable && x.MasterGroupId == firstGroupId));

			static bool CheckGroup(ParameterGroupsGateway gateway, List<int> items, int index, Func<ParameterGroup, bool> predicate)
			{
				return predicate(gateway.GetParameterGroup(Math.Abs(items[index]), true));
			}
		}

		// Выполняет проверку на то, что текущий параметр
		// является дополнительным, если расширенный, то такой запрос
		// нужно выполнить с особенностями расширенных интерфейсов
		private static void CheckIsExtendedParameter(SearchFieldParameterContext context, SearchFieldResult result)
		{
			if (context.Field is { } field)
			{
				result.IsExtendedParameter = ParameterInfoCache.IsExtendedOrAliasedParameter(field.ParameterId);
			}
		}

		// Проверка на то, что поисковый запрос является запросом
		// по самой собственной ссылке
		private static void CheckIsSelfLink(SearchFieldParameterContext context, SearchFieldResult result)
		{
			// Once true, this flag is never recomputed for the context.
			if (context.IsSelfLinkSearchQuery)
			{
				return;
			}
			if (context.Field is { } field && field.PathToParameter.Count > 2)
			{
				var items = field.PathToParameter;
				var groups = context.Owner.GroupsGateway;
				// This finds the first link group in the path, not the last. Items whose group
				// cannot be found are treated as non-links.
				int indexOfLastHierarchy = items.FindIndex(groupId =>
				{
					int index = Math.Abs(groupId);
					return groups.GetParameterGroup(index, true)?.IsLink ?? false;
				});
				// A link at the first or last position has no neighbour on one side, so no
				// self-link can be detected.
				if (indexOfLastHierarchy <= 0 || indexOfLastHierarchy == items.Count - 1)
				{
					return;
				}

				int parentGroupId = items[indexOfLastHierarchy - 1];
				int childGroupId = items[indexOfLastHierarchy + 1];

				// This compares signed IDs, so the same group with opposite signs does not count
				// as a self-link.
				if (parentGroupId == childGroupId)
				{
					context.IsSelfLinkSearchQuery = true;
					return;
				}

				if (groups.GetParameterGroup(Math.Abs(childGroupId), true).HierarchyType == ParameterGroupHierarchyType.Complex)
				{
					var childParentGroup = groups.GetHierarchyGroup(Math.Abs(childGroupId), false);
					if (parentGroupId == childParentGroup.Key.Id)
					{
						context.IsSelfLinkSearchQuery = true;
					}
				}
			}
		}

		// Выполняет подсчёт полного хеша всего пути, который будет
		// использоваться для обработки выражения
		private static void CalcFullPathHash(SearchFieldParameterContext context, SearchFieldResult result)
		{
			context.FullPathHash = context.Field.GetHashOfPathToParameter();
		}

		// Если запрос рекурсивный, переключаем запрос на классический поисковый запрос
		// по текущим условиям без выполнения рекурсии, если идет сравнение значения или выражения
		private static void TryConvertRecursiveSearchField(SearchFieldParameterContext context, SearchFieldResult result)
		{
			// A null field is an error here. Because this step runs second, the null path ID is
			// never reached, since CheckGroupsActivityStatus dereferences the field first.
			if (!((context.Field
				?? throw new InvalidOperationException(nameof(SearchFieldParameterContext.Field))) is
				RecursiveSearchField recursiveSearchField)
			)
			{
				// Выходим так как не рекурсивный запрос
				return;
			}

			var term = context.Term;
			var path = recursiveSearchField.PathToParameter;
			int lastGroupIndex = path.Count - 1;

			// Рекурсия отключена, либо идёт сравнение идентификатора
			// последней рекурсивной группы с пустым значением
			if (context.Args.AvoidFilterRecursion ||
				path[lastGroupIndex] > 0 &&
				Math.Abs(path[lastGroupIndex]) == Math.Abs(path[lastGroupIndex - 1]) &&
				recursiveSearchField.ParameterId == -2 &&
				term.Operation is OperationType.Equal or OperationType.NotEqual &&
				term.Second is ValueOperand { Value: null })
			{
				// The field is replaced with a plain SearchField clone, so later `is
				// RecursiveSearchField` checks see a non-recursive field.
				context.Field = (SearchField)recursiveSearchField.Clone();
			}
		}

		// Позволяет проверить, что элемент пути может быть не активным
		private static void CheckGroupsActivityStatus(SearchFieldParameterContext context, SearchFieldResult result)
		{
			var pathItems = context.Field.PathToParameter;
			for (int i = 0; i < pathItems.Count; i++)
			{
				int groupId = Math.Abs(pathItems[i]);
				// A group that cannot be found is an error. An inactive group is reported as a
				// fault through its caption.
				var group = context.Owner.GroupsGateway.GetParameterGroup(groupId, true) ??
					throw new InvalidOperationException(string.Format(Texts.GroupNotFoundFormat, groupId));

				CheckGroupActivityStatus(group);
			}
		}

		internal static void CheckGroupActivityStatus(ParameterGroup group)
		{
			// A null group is ignored here; the caller is expected to reject it beforehand.
			if (group != null && group.ActivityStatus != GroupActivityStatus.Normal)
			{
				throw Fault.Build(FaultType.ReferenceIsNotActiveError, group.Caption);
			}
		}

		#endregion
	}
}
