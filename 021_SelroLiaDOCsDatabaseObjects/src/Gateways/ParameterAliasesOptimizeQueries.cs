namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System.Collections.Generic;
	using System.Linq;
	using Database;
	using Data;

	/// <summary>
	/// Запросы DDL для оптимизации добавления или удаления алиаса параметра.
	/// </summary>
	internal static class ParameterAliasesOptimizeQueries
	{
		/// <summary>
		/// Возвращает список батчей для оптимизации таблиц групп, в которых находится параметр и групп, с которыми параметр синхронизирован.
		/// </summary>
		/// <param name="gateway">Шлюз для работы с запрашиваемыми базами данных.</param>
		/// <param name="parameterInfo">Информация о параметре удаляемого алиаса.</param>
		/// <returns>Список батчей для перестроения вью групп, затронутых добавлением или удалением алиасов в параметре.</returns>
		internal static List<Batch> BuildOptimizeViewsBatches(Gateway gateway, ExtendedParameterInfo parameterInfo)
		{
			if (gateway == null)
			{
				throw new System.ArgumentNullException(nameof(gateway));
			}

			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			// A parameter with no group and no group links has no views to rebuild.
			if (parameterInfo.GroupId == 0 && !parameterInfo.IsLinkedToAnyGroup)
			{
				return new List<Batch>();
			}

			List<int> groupIds;
			if (parameterInfo.IsLinkedToAnyGroup)
			{
				// Group ids come from the aliases, deduplicated so each view is rebuilt once; when
				// the parameter is linked to groups, its own GroupId is not added.
				groupIds = parameterInfo.Aliases.Select(linkedReference => linkedReference.GroupKey.Id).Distinct().ToList();
			}
			else
			{
				groupIds = new List<int> {parameterInfo.GroupId};
			}

			var batches = BuildGroupsViewsBatches(gateway, groupIds, parameterInfo);
			return batches;
		}
		
		/// <summary>
		/// Создает список батчей для перестроения вью групп.
		/// </summary>
		/// <param name="gateway">Шлюз к БД.</param>
		/// <param name="groupIds">Идентификаторы групп, для которых нужно перестроить вью.</param>
		/// <param name="parameterInfo">Параметр для получения таблиц.</param>
		/// <param name="deletedParameterId">Идентификатор удаляемого параметра</param>
		/// <returns>Список батчей для перестроения вью.</returns>
		internal static List<Batch> BuildGroupsViewsBatches(Gateway gateway,
			IReadOnlyCollection<int> groupIds,
			ExtendedParameterInfo parameterInfo,
			int? deletedParameterId = null)
		{
			if (gateway == null)
			{
				throw new System.ArgumentNullException(nameof(gateway));
			}

            ArgumentsValidator.ThrowIfCollectionIsNull(groupIds, nameof(groupIds));

			var batches = new List<Batch>();
			// An empty group list gives an empty batch list without creating a groups gateway.
			if (groupIds.Count == 0)
			{
				return batches;
			}

			var parameterGroupsGateway = new ParameterGroupsGateway (gateway);
			foreach (var groupId in groupIds)
			{
				// Groups that no longer exist are skipped silently.
				var group = parameterGroupsGateway.GetParameterGroup(groupId, true);
				if (group != null)
				{
					parameterGroupsGateway.BuildRecreateAutoViewsBatches(group, batches, parameterInfo, deletedParameterId);
				}
			}

			return batches;
		}

		/// <summary>
		/// Возвращает список батчей для удаления Auto-, Real- и Unique- версии групп.
		/// </summary>
		/// <param name="gateway">Шлюз для работы с нужными базами данных.</param>
		/// <param name="groupIds">Список уникальных групп для удаления автоматических версий.</param>
		/// <param name="parameterInfo">Информация об удаляемом параметре.</param>
		/// <returns>Список батчей для удаления Auto-, Real- и Unique- версии групп.</returns>
		internal static List<Batch> BuildDropGroupsViewBatches(Gateway gateway, IReadOnlyCollection<int> groupIds, ExtendedParameterInfo parameterInfo)
		{
			if(gateway == null)
			{
				throw new System.ArgumentNullException(nameof(gateway));
			}
            ArgumentsValidator.ThrowIfCollectionIsNull(groupIds, nameof(groupIds));
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			
			var batches = new List<Batch>();
			if (!groupIds.Any())
			{
				return batches;
			}

			var parameterGroupsGateway = new ParameterGroupsGateway(gateway);
			foreach (var groupId in groupIds)
			{
				// Unlike the rebuild path, a missing group is not skipped; a null group is passed
				// on to the drop builder.
				var parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);
				var batch = DropAutoViewsQueryBuilder.CreateDropView(gateway.Database, parameterGroup, parameterInfo.Table);
				batches.Add(batch);
			}
			return batches;
		}
	}
}
