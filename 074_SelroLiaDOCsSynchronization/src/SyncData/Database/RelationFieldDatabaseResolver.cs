using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	/// <summary>
	/// Представляет резолвер для получения значения поля связанной структуры данных.
	/// </summary>
	internal sealed class RelationFieldDatabaseResolver : SyncRelationResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		private readonly string _slaveIdColumnName;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="RelationFieldDatabaseResolver"/>.
		/// </summary>
		/// <param name="group">Группа резолверов.</param>
		/// <param name="propertyInfo">Информация о свойстве.</param>
		/// <param name="dataRelation">Информация об связанной структуре данных.</param>
		/// <exception cref="InvalidOperationException"><paramref name="propertyInfo"/> не доступен в <paramref name="group"/>. -или- <paramref name="dataRelation"/> не доступен в <paramref name="group"/>. -или- Идентификатор ключа для свойства называется так же, как и идентификатор ключа для элементов добавляемого в связанную структуру данных набора данных.</exception>
		public RelationFieldDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo, SyncDataRelationInfo dataRelation)
			: base(resolver, group, propertyInfo, dataRelation)
		{
			// Column of the linked record that holds its identifier; construction fails with
			// InvalidOperationException when the link has no Id key or its receiver key is not a
			// string, so a bad mapping shows up before any row is processed.
			this._slaveIdColumnName = (this._bypassResolver.LinkDataReferenceInfo.GetSpecialParameter(SyncDataParameterType.Id) as SyncDataKeyObject)?.ReceiverKey as string ?? throw new InvalidOperationException($"{dataRelation.GetName()} -> {propertyInfo}");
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
			// Collecting the related values may create the linked records as a side effect; only
			// the identifier of the first one is returned.
			var values = this.GetValues(entity, associatedHierarchies, dataMasterReferenceInfo);

			return this.WriteValue(values);
		}

		/// <summary>
		/// Возвращает значение указанной иерархии.
		/// </summary>
		/// <param name="hierarchyEntity">Иерархия, значение которой нужно получить.</param>
		/// <returns>Возвращённое значение.</returns>
		public sealed override object GetValue(HierarchyEntity hierarchyEntity)
		{
			var values = this.GetValues(hierarchyEntity);

			return this.WriteValue(values);
		}

		/// <summary>
		/// The method is small and runs for every value, so inlining is requested.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private object WriteValue(List<object> values)
		{
			// Non-database values are skipped; with none left the result is null, and with several
			// only the first identifier is used, so the field holds a single reference.
			return values.OfType<DatabaseObject>().FirstOrDefault()?.GetValue(this._slaveIdColumnName);
		}
	}
}
