using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.DOCs.Parameters;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	/// <summary>
	/// Представляет резолвер для заполнения связанной структуры данных.
	/// </summary>
	internal sealed class RelationTableDatabaseResolver : SyncRelationResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		/// <summary>
		/// Fills a link table with one row per related record, each pairing the master identifier
		/// with the slave identifier.
		/// </summary>
		private readonly object _initSync = new object();

		/// <summary>
		/// Volatile and assigned last in Init, so a non-null value tells readers outside the lock
		/// that the other fields are already set.
		/// </summary>
		private volatile ParameterPerformer _masterPerformer;
		private string            _slaveIdColumnName;
		private DynamicDataTable  _dataTable;
		private DataColumnWriter  _masterWriter;
		private DataColumnWriter  _slaveWriter;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="RelationTableDatabaseResolver"/>.
		/// </summary>
		/// <param name="group">Группа резолверов.</param>
		public RelationTableDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo, SyncDataRelationInfo dataRelation)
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
			var values = this.GetValues(entity, associatedHierarchies, dataMasterReferenceInfo);

			// Returns before Init when there is nothing to link, so a relation that never has
			// values never looks up its link table or keys.
			if (values.IsNullOrEmptyReadOnlyCollection())
				return null;

			// Unlocked check first; Init checks again under the lock, so only one thread builds
			// the writers.
			if (this._masterPerformer == null) this.Init();

			var masterValue = this._masterPerformer.GetValue(entity);

			return this.WriteValue(masterValue, values);
		}

		/// <summary>
		/// Возвращает значение указанной иерархии.
		/// </summary>
		/// <param name="hierarchyEntity">Иерархия, значение которой нужно получить.</param>
		/// <returns>Возвращённое значение.</returns>
		public sealed override object GetValue(HierarchyEntity hierarchyEntity)
		{
			var values = this.GetValues(hierarchyEntity);

			if (values.IsNullOrEmptyReadOnlyCollection())
				return null;

			if (this._masterPerformer == null) this.Init();

			var masterValue = this._masterPerformer.GetValue(hierarchyEntity.Child, hierarchyEntity);

			return this.WriteValue(masterValue, values);
		}

		private void Init()
		{
			lock (this._initSync)
			{
				if (this._masterPerformer != null) return;

				// Master identifier parameter; without it no link row can be written, so setup
				// fails with InvalidOperationException.
				var masterInfo      = (this.DataRelation.DataReferenceInfo.GetSpecialParameter(SyncDataParameterType.Id) ?? throw new InvalidOperationException($"{this.DataRelation.GetName()} -> MasterKey Identificator"));
				var masterPerformer    = ParameterPerformer.GetPerformer(masterInfo);
				this._slaveIdColumnName = (this._bypassResolver.LinkDataReferenceInfo.GetSpecialParameter(SyncDataParameterType.Id) as SyncDataKeyObject)?.ReceiverKey as string ?? throw new InvalidOperationException($"{this.DataRelation.GetName()} -> SlaveKey Identificator");

				var db         = (DatabaseResolverWriteDataContainer) this.Resolver.DataProvider.DataContext.WriteDataContainer;
				var receiver   = (TableInfo) this.DataRelation.ReceiverObject;
				// The link table is looked up by receiver name in the shared write data set, so
				// the rows added here go out together with the rest of the written data.
				this._dataTable = db.DataSet.Find(receiver.Name);
				var master     = this._dataTable.Find(this.DataRelation.MasterKey) ?? throw new InvalidOperationException($"{this.DataRelation.GetName()} -> MasterKey");
				var slave      = this._dataTable.Find(this.DataRelation.SlaveKey) ?? throw new InvalidOperationException($"{this.DataRelation.GetName()} -> SlaveKey");

				this._masterWriter = DataColumnWriters.Create(master);
				this._slaveWriter  = DataColumnWriters.Create(slave);

				// Must stay the last assignment in the lock, or another thread could see it set
				// while the writers are still null.
				this._masterPerformer = masterPerformer;
			}
		}

		/// <summary>
		/// Each database object adds a row: masterValue goes in every row and the slave identifier
		/// in the matching one; three related records give three rows with the same master value.
		/// Always returns null, so the owning field is not written.
		/// </summary>
		private object WriteValue(object masterValue, List<object> values)
		{
			foreach (var value in values.OfType<DatabaseObject>())
			{
				var id       = value.GetValue(this._slaveIdColumnName);
				var rowIndex = this._dataTable.AddRow();

				this._masterWriter.SetValue(rowIndex, masterValue);
				this._slaveWriter.SetValue(rowIndex, id);
			}

			return null;
		}
	}
}
