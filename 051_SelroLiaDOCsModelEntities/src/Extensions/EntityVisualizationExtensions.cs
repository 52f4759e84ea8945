/*
 * Renders an entity, or a sequence of entities, and the link entities already loaded on them as a
 * text tree. A set of keys shared across one rendering means an entity is expanded only the first
 * time it appears, which also stops cycles. Node labels are truncated and, for Entity nodes,
 * tagged with their parameter group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Entities.Extensions
{
	public static class EntityVisualizationExtensions
	{
		/// <summary>
		/// Longer labels are cut to this many characters and "..." is appended.
		/// </summary>
		private const int _maxNameLength = 125;

		public static string GetLoadedLinksVisualization(this Entity entity)
		{
			var expandedObjects = new HashSet<string>();
			return TreeToTextConversionHelper<object>.TreeToText(entity, obj => LoadedLinksNextLevelGetter(obj, expandedObjects), LoadedLinksNameGetter, true);
		}

		public static string GetLoadedLinksVisualization(this IEnumerable<Entity> entities)
		{
			var expandedObjects = new HashSet<string>();
			return TreeToTextConversionHelper<object>.TreeToText(entities, obj => LoadedLinksNextLevelGetter(obj, expandedObjects), LoadedLinksNameGetter, true);
		}

		private static IEnumerable<object> LoadedLinksNextLevelGetter(object obj, HashSet<string> expandedObjects)
		{
			switch (obj)
			{
				case Entity entity:
				{
					// The key joins parameter group id and entity id, e.g. "12^345"; a failed Add
					// means the entity was already expanded, so it gets no children.
					if (!expandedObjects.Add($"{entity.ParameterGroup.Id}^{entity.Id}"))
						return Array.Empty<object>();

					IEnumerable<object> links = GetEntityLinks(entity);
					// Only complex hierarchies with loaded parents add the parent hierarchy, and
					// Union drops entities already among the links.
					if (entity.ParameterGroup.HierarchyType == Structure.ReferenceHierarchyType.Complex && entity.IsLinkLoaded(LinkEntityKeys.Parents))
						links = links.Union(entity.Parents.Hierarchy);
					return links;
				}
				case HierarchyEntity resultEntity:
				{
					if (!expandedObjects.Add($"{resultEntity.ParameterGroup.Id}^{resultEntity.Id}"))
						return Array.Empty<object>();
					return GetEntityLinks(resultEntity);
				}
				default:
					return Array.Empty<object>();
			}
		}

		private static List<BaseEntity> GetEntityLinks(BaseEntity baseEntity)
		{
			var entities = new List<BaseEntity>();
			var keys = baseEntity.GetLoadedLinks();
			// A null key list gives an empty list; keys for which TryGetLinkBaseEntities fails are
			// skipped.
			if (keys == null)
				return entities;

			foreach (var key in keys)
			{
				if (baseEntity.TryGetLinkBaseEntities(key, out var linkEntities))
					entities.AddRange(linkEntities);
			}
			return entities;
		}

		private static string LoadedLinksNameGetter(object obj)
		{
			var s = obj.ToString();
			if (s != null && s.Length > _maxNameLength)
				s = s.Substring(0, _maxNameLength) + "...";

			// Only Entity nodes get their parameter group in brackets; others show just the
			// trimmed text.
			return obj is Entity entity ? $"{s} [{entity.ParameterGroup}]" : s;
		}
	}
}
