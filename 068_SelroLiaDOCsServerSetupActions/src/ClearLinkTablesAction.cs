/*
 * Deletes rows from link tables whose master or slave id points to an object row that does not
 * exist. Run loads the link groups and the reference and link groups they may point at, then
 * resolves both ends of each link. It calls ClearLinkTable only when the link table and both end
 * tables exist.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Класс очищает таблицы связей от записей, ссылающихся на несуществующие объекты.
	/// </summary>
	public sealed class ClearLinkTablesAction : SetupAction
	{
		#region Поля
        /// <summary>
        /// Set by Run before any ClearLinkTable call. ClearLinkTable builds its queries against it.
        /// </summary>
        private DatabaseGateway _database;
		#endregion

		#region Свойства
		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.ClearLinkTablesAction; }
		}
		#endregion

		#region Методы

		/// <summary>
		/// Метод выполняет действие на сервере.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(session.Database, this.DefaultSession);
            _database = session.Database;

			ParameterGroupCollection linkParameterGroups = gateway.GetParameterGroups(ParameterGroupType.Link, 0, false, true);

			List<ParameterGroupType> otherGroupTypes = new List<ParameterGroupType>() { ParameterGroupType.Reference, ParameterGroupType.Link };
			// The end of a link may be a reference or another link, so both group types are loaded
			// as lookup candidates.
			ParameterGroupCollection otherRelationGroups = gateway.GetParameterGroups(otherGroupTypes, 0);

			foreach (var link in linkParameterGroups)
			{
				ParameterGroup masterGroup = otherRelationGroups.Find(g => link.MasterGroupId == g.Key.Id);
				ParameterGroup slaveGroup = otherRelationGroups.Find(g => link.SlaveGroupId == g.Key.Id);

				// A link whose master or slave group id matches no loaded group is skipped.
				if (masterGroup == null || slaveGroup == null)
					continue;
                if (TableExistCache.Instance.CheckTableExists(Database, link.TableName) &&
                    TableExistCache.Instance.CheckTableExists(Database, masterGroup.TableName) &&
				    TableExistCache.Instance.CheckTableExists(Database, slaveGroup.TableName))
					ClearLinkTable(link, masterGroup, slaveGroup);
			}
		}

		private void ClearLinkTable(ParameterGroup link, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			DeleteQueryBuilder delete = DeleteQueryBuilder.Create(link, this._database);

			var termBlock = delete.Where.AddBlock(SelroLia.DOCs.Database.Terms.LogicalOperatorType.And);

            // The subquery selects a constant 1 from the master table where its ObjectId equals
            // the link row's MasterID. A NOT EXISTS on it flags link rows whose master is missing.
            var masterQuery = SelectQueryBuilder.Create(masterGroup, this._database).AddField("1");
			masterQuery.Where.AddTermEquals(masterGroup.TableName, SystemFields.ObjectId, link.TableName, LinkSystemFields.MasterID);
			termBlock.AddOneOfNotExistsTerm(masterQuery);

			// The same check for the slave side, matched on SlaveID.
			var slaveQuery = SelectQueryBuilder.Create(slaveGroup, this._database).AddField("1");
			slaveQuery.Where.AddTermEquals(slaveGroup.TableName, SystemFields.ObjectId, link.TableName, LinkSystemFields.SlaveID);
			termBlock.AddOneOfNotExistsTerm(slaveQuery);

			// A single DELETE runs over the whole link table. When neither NOT EXISTS term holds
			// for any row, nothing is deleted.
			delete.ExecuteNonQuery();
		}
		#endregion
	}
}
