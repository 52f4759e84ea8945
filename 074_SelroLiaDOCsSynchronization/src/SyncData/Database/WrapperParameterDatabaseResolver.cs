using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	/// <summary>
	/// Представляет резолвер для получения значения свойства через обрёртку параметра.
	/// </summary>
	internal sealed class WrapperParameterDatabaseResolver : PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		/// <summary>
		/// Reads a property through a parameter wrapper by its name and converts it to the field's
		/// language type.
		/// </summary>
		private readonly string _name;
		private readonly Type   _languageType;
		
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="WrapperParameterDatabaseResolver"/>.
		/// </summary>
		/// <param name="group">Группа резолверов.</param>
		/// <param name="propertyInfo">Информация о свойстве.</param>
		/// <exception cref="InvalidOperationException"><paramref name="propertyInfo"/> не доступен в <paramref name="group"/>.</exception>
		public WrapperParameterDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo)
			: base(resolver, group, propertyInfo)
		{
			this._name = propertyInfo.Name;
			this._languageType = propertyInfo.Type.GetLanguageType();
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
			var info = this.Group.ReferenceResolver.DataReferenceInfo;
			// parentPath is prefixed without a separator, so it must already end with one when
			// set; a null parentPath leaves only the name.
			var path = parentPath + this._name;

			// Path lookups resolve against the reference info of the group.
			return DatabaseParameterResolverHelper.Get(entity, info, this._languageType, path, associatedHierarchies);
		}

		/// <summary>
		/// Возвращает значение указанной иерархии.
		/// </summary>
		/// <param name="hierarchyEntity">Иерархия, значение которой нужно получить.</param>
		/// <returns>Возвращённое значение.</returns>
		public sealed override object GetValue(HierarchyEntity hierarchyEntity)
		{
			// Hierarchy values use the hierarchy info of the group and the bare name, since
			// hierarchies have no parent path.
			var info = this.Group.HierarchyResolver.DataHierarchyInfo;

			return DatabaseParameterResolverHelper.Get(hierarchyEntity, info, this._languageType, this._name);
		}
	}
}
