/*
 * Removes obsolete nomenclature links in a single batch. For the nomenclature parameter group it
 * queues the drop of its access-rights cache view and the deletion of two linked-object system
 * fields. Next it reads every distinct GUID stored in the linked-reference column of the
 * synchronization reference group. For each GUID that resolves to an existing group, it queues the
 * deletion of that group's nomenclature-object system field. Nothing runs until the batch executes
 * at the end, so all queued queries go to the database together.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	class DeleteObsoleteNomenclatureDataAction : SetupAction
	{
		private static class Guids
		{
			public static readonly Guid NomParametersSynchroReference = new Guid( "0cc624ae-b443-43f7-a8c2-89570af75530" );
			public static readonly Guid LinkedReference = new Guid( "a54c8fdd-143f-4b9c-af10-5cdc805a3962" );
		}

		public override string ActionComment => Texts.DeleteObsoleteNomenclatureDataAction;

		protected override void Run( DatabaseSession session )
		{
			DatabaseGateway database = Database;
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway( database, DefaultSession );

			// The batch collects the queries from both sections below, so that they are executed
			// in one call at the end.
			Batch batch = new Batch( database );

			var nomGroup = groupsGateway.GetParameterGroup( SystemParameterGroups.Nomenclature );
			if ( nomGroup is not null )
			{
				int groupId = nomGroup.Key.Id;
				// The view name is derived from the group id; for example, group id 42 gives the
				// field name AccessRightsCacheRef42, which is then passed through Field and
				// stripped of parentheses.
				string view = Field( $"AccessRightsCacheRef{groupId}" ).RemoveParentheses();
				batch.AddQuery( new SelroLia.DOCs.Database.Structure.DropViewQueryBuilder( Database, view ) );

				// Удаляем из группы параметров номенклатуры
				// коллекцию параметров с s_LinkedObjectClassID
				groupsGateway.AppendDeleteSystemFieldQueriesToBatch( "s_LinkedObjectClassID", nomGroup, batch );
				// коллекцию параметров с s_LinkedObjectID
				groupsGateway.AppendDeleteSystemFieldQueriesToBatch( "s_LinkedObjectID", nomGroup, batch );
			}

			// The group is loaded with all four optional flags set, so that its Parameters
			// collection is available for the Find call below.
			var nomParametersSynchroReference = groupsGateway.GetParameterGroup( Guids.NomParametersSynchroReference, true, true, true, true );
			if ( nomParametersSynchroReference is not null )
			{
				// Находим поле "Ссылочный", которое содержит идентификаторы объектов номенклатуры для удаления
				var parameter = nomParametersSynchroReference.Parameters.Find( Guids.LinkedReference );

				// Перебирая id объектов номенклатуры, находим группу параметров с таблицей для удаления.
				var query = SelectQueryBuilder
					.Create( nomParametersSynchroReference, database )
					.AddField( parameter );
				query.Distinct = true;
				// Distinct means each referenced group appears only once, so its system-field
				// deletion is queued only once even when many rows point to it.
				var guids = query.Get<List<Guid>>( false );

				foreach ( var guid in guids )
				{
					// GUIDs that no longer resolve to a group are skipped.
					var group = groupsGateway.GetParameterGroup( guid );
					if ( group is not null )
					{
						// Добавляем в Batch запросы на удаление системного поля s_NomenclatureObjectID
						groupsGateway.AppendDeleteSystemFieldQueriesToBatch( "s_NomenclatureObjectID", group, batch );
					}
				}
			}

			// The class name is passed as the batch label.
			batch.Execute(nameof(DeleteObsoleteNomenclatureDataAction));
		}
	}
}
