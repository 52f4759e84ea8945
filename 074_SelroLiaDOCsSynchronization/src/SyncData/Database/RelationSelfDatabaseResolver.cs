using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System.Collections.Generic;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	/// <summary>
	/// Resolves a relation only for its side effects on the linked records; the field itself always
	/// gets null.
	/// </summary>
	internal sealed class RelationSelfDatabaseResolver : SyncRelationResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		public RelationSelfDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo, SyncDataRelationInfo dataRelation)
			: base(resolver, group, propertyInfo, dataRelation)
		{
		}

		/// <summary>
		/// Возвращает значение указанной сущности.
		/// </summary>
		/// <param name="entity">Сущность, значение которой нужно получить.</param>
		/// <param name="associatedHierarchies">Данные по приписанной к списку иерархии, элементами которой являются указанные сущности, или значение <see langword="null"/>, если таких данных нет.</param>
		/// <param name="dataMasterReferenceInfo">Информация не об связанной ссылке на основную структуру данных являющаяся родительской или значение <see langword="null"/>, если связанная ссылка на основную структуру данных не является родительской.</param>
		/// <param name="parentPath">Путь к свойству в пределах основной структуры данных или связанной структуры данных, члены которого представлены в значении, без учёта последнего именованного сегмента пути, или значение <see langword="null"/>, если этот путь не существует.</param>
		/// <returns>Возвращённое значение.</returns>
		public sealed override object GetValue(Entity entity, object associatedHierarchies = null, SyncDataReferenceInfo dataMasterReferenceInfo = null, string parentPath = null, object postData = null)
		{
			// The returned values are discarded on purpose; only the work done while collecting
			// them is wanted.
			this.GetValues(entity, associatedHierarchies, dataMasterReferenceInfo);

			return null;
		}

		/// <summary>
		/// Возвращает значение указанной иерархии.
		/// </summary>
		/// <param name="hierarchyEntity">Иерархия, значение которой нужно получить.</param>
		/// <returns>Возвращённое значение.</returns>
		public sealed override object GetValue(HierarchyEntity hierarchyEntity)
		{
			// Same as the entity overload: it runs the relation and writes no value.
			this.GetValues(hierarchyEntity);

			return null;
		}
	}
}
