/*
 * Reads and writes stage schemes, the stages they hold and the transitions between those stages,
 * using query builders over the schemes, scheme-stage, stage-graph and stages tables. Reads open a
 * DatabaseSession and map reader columns by position, so the order in which fields are added fixes
 * the column indexes used. Writes first resolve a key by id or guid lookup to choose between
 * insert and update. They then queue their statements in a Batch and execute them together; for a
 * new scheme, the child rows are attached to the scheme insert so they receive its generated id.
 * Deleting a stage or scheme also resets the default-stage references on classes and parameter
 * groups, and the group caches are cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Gateway for schemes and stages; the Database and Session it uses come from the base Gateway,
	/// either passed in directly or taken from another gateway.
	/// </summary>
	public class SchemeStageGateway : Gateway
	{
		public SchemeStageGateway( DatabaseGateway database, ClientSessionData session ) : base( database, session )
		{

		}

		public SchemeStageGateway( Gateway gateway ) : base( gateway )
		{

		}

		/// <summary>
		/// Builds a SchemeData in up to four queries: the schemes, their stage memberships, then
		/// (only if some membership matched) their transitions and the stage rows themselves.
		/// Membership and transition rows are attached only to schemes loaded by the first query,
		/// so a row whose scheme id is not in the result is skipped.
		/// </summary>
		public SchemeData GetSchemes( IReadOnlyCollection<int> ids )
		{
			using( new DatabaseSession( Database ) )
			{
				var select = SelectQueryBuilder.Create( SystemTables.Schemes, Database );

				// Adds the scheme fields from PK through Comment in enum order; the reader below
				// reads them as id, guid, name, comment at indexes 0 to 3.
				for( var field = Fields.Schemes.PK; field <= Fields.Schemes.Comment; field++ )
					select.AddField( field );

				// Filtering depends only on the first id: for null ids, or for ids such as {0, 5},
				// every scheme is loaded; for {5, 0} only scheme 5 is.
				if( ids != null && ids.FirstOrDefault() > 0 )
					select.Where.AddOneOfTerm( Fields.Schemes.PK, ids );

				// Keyed by scheme id, so the Schemes list comes out in ascending id order, and the
				// later queries can look up the owning scheme in constant time.
				var result = new SortedDictionary<int, Scheme>();

				using( var reader = select.ExecuteReader() )
				{
					while( reader.Read() )
					{
						var scheme = new Scheme
						{
							Key = new GuidKey( reader.GetInt32( 0 ), reader.GetGuid( 1 ) ),
							Name = reader.GetString( 2 ),
							Comment = reader.GetString( 3 ),
						};

						result[ scheme.Key.Id ] = scheme;
					}
				}

				var response = new SchemeData
				{
					Schemes = result.Values.ToList(),
				};

				select = SelectQueryBuilder.Create( SystemTables.SchemeStages, Database );
				select.AddField( Fields.SchemeStages.SchemeID );
				select.AddField( Fields.SchemeStages.StageID );
				// Uses the same first-id test as the scheme query, so both queries cover the same
				// set of schemes.
				if( ids != null && ids.FirstOrDefault() > 0 )
					select.Where.AddOneOfTerm( Fields.SchemeStages.SchemeID, ids );

				// Stays false when no membership row belongs to a loaded scheme; then the graph
				// and stage queries are skipped and Stages is returned as an empty list rather
				// than null.
				var anyStage = false;

				using( var reader = select.ExecuteReader() )
				{
					while( reader.Read() )
					{
						if( result.TryGetValue( reader.GetInt32( 0 ), out var scheme ) )
						{
							scheme.Stages.Add( new SchemeStage
							{
								StageId = reader.GetInt32( 1 ),
							} );

							anyStage = true;
						}
					}
				}

				if( anyStage )
				{
					select = SelectQueryBuilder.Create( SystemTables.SchemeStagesGraph, Database );

					// Reads SchemeID, FromStageID, ToStageID, IsAutomatic and IsManual at indexes
					// 0 to 4; the two flags are stored as integers and any positive value means
					// true.
					for( var field = Fields.SchemeStagesGraph.SchemeID; field <= Fields.SchemeStagesGraph.IsManual; field++ )
						select.AddField( field );

					if( ids != null && ids.FirstOrDefault() > 0 )
						select.Where.AddOneOfTerm( Fields.SchemeStagesGraph.SchemeID, ids );

					using( var reader = select.ExecuteReader() )
					{
						while( reader.Read() )
						{
							if( result.TryGetValue( reader.GetInt32( 0 ), out var scheme ) )
							{
								scheme.Transitions.Add( new Transition
								{
									FromStageId = reader.GetInt32( 1 ),
									ToStageId = reader.GetInt32( 2 ),
									Automatic = reader.GetInt32( 3 ) > 0,
									Manual = reader.GetInt32( 4 ) > 0,
								} );
							}
						}
					}

					// Subquery of stage ids from the memberships; the stage query below keeps only
					// stages whose PK is in it. This filter is applied when any id is positive,
					// not only when the first one is.
					select = SelectQueryBuilder.Create( SystemTables.SchemeStages, Database );
					select.AddField( Fields.SchemeStages.StageID );
					if( ids != null && ids.Any( id => id > 0 ) )
						select.Where.AddOneOfTerm( Fields.SchemeStages.SchemeID, ids );

					var stagesQueryBuilder = BuildGetStagesQuery();
					stagesQueryBuilder.Where.AddOneOfTerm( Fields.Stages.PK, select );

					response.Stages = ReadStages( stagesQueryBuilder );
				}
				else
				{
					response.Stages = new List<Stage>();
				}

				return response;
			}
		}

		public List<Stage> GetStages()
		{
			return GetStages( 0 );
		}

		/// <summary>
		/// With groupId 0 or below, returns every stage. Otherwise it returns the stages that
		/// belong to either the scheme of parameter group groupId or the scheme of any class in
		/// that group.
		/// </summary>
		public List<Stage> GetStages( int groupId )
		{
			var query = BuildGetStagesQuery();

			if( groupId > 0 )
			{
				{
					var whereSelect = SelectQueryBuilder.Create( SystemTables.SchemeStages, Database );
					whereSelect.AddField( Fields.SchemeStages.StageID );
					// The two IN-subquery terms added below are joined with OR, so a stage
					// qualifies if its scheme comes from either source.
					whereSelect.Where.LogicalOperator = LogicalOperatorType.Or;

					{
						var schemeSelect = SelectQueryBuilder.Create( SystemTables.ParameterGroups, Database );
						schemeSelect.AddField( Fields.ParameterGroups.SchemeID );
						schemeSelect.Where.AddTerm( Fields.ParameterGroups.PK, "=", groupId );
						// The SchemeID > 0 term leaves out groups and classes that have no scheme
						// assigned; DeleteScheme writes 0 to that field.
						schemeSelect.Where.AddTerm( Fields.ParameterGroups.SchemeID, ">", 0 );
						whereSelect.Where.AddOneOfTerm( Fields.SchemeStages.SchemeID, schemeSelect );
					}

					{
						var schemeSelect = SelectQueryBuilder.Create( SystemTables.Classes, Database );
						schemeSelect.AddField( Fields.Classes.SchemeID );
						schemeSelect.Where.AddTerm( Fields.Classes.GroupID, "=", groupId );
						schemeSelect.Where.AddTerm( Fields.Classes.SchemeID, ">", 0 );
						whereSelect.Where.AddOneOfTerm( Fields.SchemeStages.SchemeID, schemeSelect );
					}

					query.Where.AddOneOfTerm( Fields.Stages.PK, whereSelect );
				}
			}

			return ReadStages( query );
		}

		/// <summary>
		/// Loads the stages whose guid is in the given set; SaveStagesWithCheck uses it to match
		/// incoming stages to existing rows.
		/// </summary>
		private List<Stage> GetStages( IEnumerable<Guid> guids )
		{
			var query = BuildGetStagesQuery();

			query.Where.AddOneOfTerm( Fields.Stages.Guid, guids );

			return ReadStages( query );
		}

		public Stage GetStage( int stageId )
		{
			return GetStage( new GuidKey( stageId ) );
		}

		public Stage GetStage( Guid stageGuid )
		{
			return GetStage( new GuidKey( stageGuid ) );
		}

		/// <summary>
		/// The key is turned into a PK or guid term by AddKeyTerm; Top 1 limits the read to one
		/// row, and null is returned when none matches.
		/// </summary>
		public Stage GetStage( GuidKey key )
		{
			var query = BuildGetStagesQuery();

			query.Top = 1;

			query.AddKeyTerm( key, Fields.Stages.PK, Fields.Stages.Guid );

			return ReadStages( query ).FirstOrDefault();
		}

		/// <summary>
		/// Matches by guid or by name, because the terms are joined with OR; the name is escaped to
		/// 255 characters and compared with LIKE, so pattern characters in the input act as
		/// wildcards. With Top 1, only the first matching row is returned.
		/// </summary>
		public Stage FindStage( string stage )
		{
			var query = BuildGetStagesQuery();

			query.Top = 1;
			query.Where.LogicalOperator = LogicalOperatorType.Or;

			var nameValue = query.Escape( stage, 255 );

			Guid guidValue;
			Guid.TryParse( stage, out guidValue );

			query.Where.AddTerm( Fields.Stages.Guid, "=", query.Escape( guidValue ) );
			query.Where.AddTerm( Fields.Stages.Name, "LIKE", nameValue );

			return ReadStages( query ).FirstOrDefault();
		}

		/// <summary>
		/// Runs a query built by BuildGetStagesQuery, plus any terms added by the caller, inside
		/// its own DatabaseSession, and maps each row to a Stage. Column indexes 0 to 3 rely on the
		/// PK-to-Comment field order added there.
		/// </summary>
		private List<Stage> ReadStages( SelectQueryBuilder query )
		{
			var stagesKeys = new List<Stage>();

			using( new DatabaseSession( Database ) )
			{
				using( var reader = query.ExecuteReader() )
				{
					while( reader.Read() )
						stagesKeys.Add( new Stage
						{
							Key = new GuidKey( reader.GetInt32( 0 ), reader.GetGuid( 1 ) ),
							Name = reader.GetString( 2 ),
							Comment = reader.GetString( 3 ),
						} );
				}
			}

			return stagesKeys;
		}

		/// <summary>
		/// Shared base for every stage read: the fields PK through Comment of the stages table,
		/// with no filter. Callers add Top and Where terms before passing it to ReadStages.
		/// </summary>
		private SelectQueryBuilder BuildGetStagesQuery()
		{
			var select = SelectQueryBuilder.Create( SystemTables.Stages, Database );

			for( var field = Fields.Stages.PK; field <= Fields.Stages.Comment; field++ )
				select.AddField( field );

			return select;
		}

		public int GetSchemeId( Guid guid )
		{
			var select = SelectQueryBuilder.Create( SystemTables.Schemes, Database );
			select.Top = 1;
			select.AddField( Fields.Schemes.PK );

			select.Where.AddTerm( Fields.Schemes.Guid, "=", select.Escape( guid ) );

			using( new DatabaseSession( Database ) )
			{
				return select.ExecuteInt();
			}
		}

		public string GetSchemeName( int schemeId )
		{
			using( new DatabaseSession( Database ) )
			{
				return SelectQueryBuilder.Create( SystemTables.Schemes, Database )
					.SetTop( 1 )
					.AddField( Fields.Schemes.Name )
					.WithTerm( Fields.Schemes.PK, "=", schemeId )
					.ExecuteScalar<string>();
			}
		}

		/// <summary>
		/// Inserts or updates a scheme and applies the Add and Delete actions of its stages and
		/// transitions in one batch. It then writes log events and clears the group caches if
		/// stages were removed. It returns the scheme key, which the caller's Scheme object also
		/// holds.
		/// </summary>
		public GuidKey SaveScheme( Scheme scheme, IImportContext importContext = null )
		{
			bool schemeAdded;
			if( scheme.Key is null )
				scheme.Key = new GuidKey();

			// A key that is not empty is checked against the table. If the lookup yields an id of
			// 0 or less, the scheme is inserted, so a guid that is not yet stored creates a new
			// scheme that keeps that guid.
			schemeAdded = scheme.Key.IsEmpty;
			if( !schemeAdded )
			{
				var select = SelectQueryBuilder.Create( SystemTables.Schemes, Database );
				select.Top = 1;
				select.AddField( Fields.Schemes.PK );

				select.AddKeyTerm( scheme.Key, Fields.Schemes.PK, Fields.Schemes.Guid );

				using( new DatabaseSession( Database ) )
				{
					scheme.Key.Id = select.ExecuteInt();
				}

				schemeAdded = scheme.Key.Id <= 0;
			}

			FieldValuesQueryBuilder query;
			if( schemeAdded )
			{
				// ReturnIdentity makes the insert report the new id; the dependent child inserts
				// queued on schemeQuery use it as their SchemeID.
				query = InsertQueryBuilder.Create( SystemTables.Schemes, Database );
				((InsertQueryBuilder)query).ReturnIdentity = true;

				if( scheme.Key.Guid == Guid.Empty )
					scheme.Key.Guid = Guid.NewGuid();

				query.SetFieldValue( Fields.Schemes.Guid, query.Escape( scheme.Key.Guid ) );
			}
			else
			{
				query = UpdateQueryBuilder
					.Create( SystemTables.Schemes, Database )
					.UpdateWithRowLock();

				query.Where.AddTerm( Fields.Schemes.PK, "=", scheme.Key.Id );
			}

			query.SetFieldValue( Fields.Schemes.Name, query.Escape( scheme.Name ?? string.Empty, 255 ) );
			query.SetFieldValue( Fields.Schemes.Comment, query.Escape( scheme.Comment ?? string.Empty ) );

			var batch = new Batch( Database );
			BatchQuery schemeQuery = null;

			if( schemeAdded )
			{
				schemeQuery = batch.AddQuery( query );
				// Ties the batch query to the scheme's key object, so the child queries registered
				// through AddIdentityDependentQuery are linked to this insert.
				schemeQuery.Key = scheme.Key;
			}
			else
			{
				batch.AddQuery( query );
			}

			var graphChanged = false;

			var addedStages = new List<SchemeStage>();
			var removedStages = new List<SchemeStage>();

			if( scheme.Stages != null )
			{
				// Sorting by the Delete flag in descending order puts deletions first. If the same
				// stage is both removed and added in one call, the delete runs before the insert,
				// and the stage ends up present.
				foreach( var schemeStage in scheme.Stages.OrderByDescending( s => s.Action == EditAction.Delete ) )
				{
					switch( schemeStage.Action )
					{
						case EditAction.Add:
						{
							addedStages.Add( schemeStage );

							query = InsertQueryBuilder.Create( SystemTables.SchemeStages, Database );
							query.SetFieldValue( Fields.SchemeStages.StageID, schemeStage.StageId );

							if( schemeAdded )
							{
								schemeQuery.AddIdentityDependentQuery( query, Fields.SchemeStages.SchemeID );
							}
							else
							{
								// For an existing scheme, the insert is guarded by a not-exists
								// check on (scheme, stage), so re-adding a stage that is already
								// present adds no duplicate row.
								query.CheckNotExistsSelect = SelectQueryBuilder.Create( SystemTables.SchemeStages, Database );
								query.CheckNotExistsSelect.AddField( Fields.SchemeStages.SchemeID );
								query.CheckNotExistsSelect.Where.AddTerm( Fields.SchemeStages.SchemeID, "=", scheme.Key.Id );
								query.CheckNotExistsSelect.Where.AddTerm( Fields.SchemeStages.StageID, "=", schemeStage.StageId );

								query.SetFieldValue( Fields.SchemeStages.SchemeID, scheme.Key.Id );
								batch.AddQuery( query );
							}
						}
						break;

						case EditAction.Delete:
						{
							if( schemeAdded ) // Для новой схемы обрабатывать удаление этапа не требуется - в ней нет ни этапов, ни связей этапов
								continue;

							// Only stage removal marks the graph as changed; adding stages or
							// editing transitions does not clear the group caches.
							graphChanged = true;
							removedStages.Add( schemeStage );

							query = DeleteQueryBuilder
								.Create( SystemTables.SchemeStages, Database )
								.DeleteWithRowLock();

							query.Where.AddTerm( Fields.SchemeStages.SchemeID, "=", scheme.Key.Id );
							query.Where.AddTerm( Fields.SchemeStages.StageID, "=", schemeStage.StageId );
							batch.AddQuery( query );

							// Removing a stage also drops every transition of this scheme that
							// starts or ends at it; the OR block keeps the scheme condition as a
							// separate AND term.
							query = DeleteQueryBuilder
								.Create( SystemTables.SchemeStagesGraph, Database )
								.DeleteWithRowLock();

							query.Where.AddTerm( Fields.SchemeStagesGraph.SchemeID, "=", scheme.Key.Id );

							var or = query.Where.AddBlock( LogicalOperatorType.Or );
							or.AddTerm( Fields.SchemeStagesGraph.FromStageID, "=", schemeStage.StageId );
							or.AddTerm( Fields.SchemeStagesGraph.ToStageID, "=", schemeStage.StageId );
							batch.AddQuery( query );

							// Parameter groups and classes of this scheme whose default stage was
							// the removed one have that default set to 0.
							query = UpdateQueryBuilder
								.Create( SystemTables.ParameterGroups, Database )
								.UpdateWithRowLock();

							query.SetFieldValue( Fields.ParameterGroups.DefaultStageID, 0 );

							query.Where.AddTerm( Fields.ParameterGroups.SchemeID, "=", scheme.Key.Id );
							query.Where.AddTerm( Fields.ParameterGroups.DefaultStageID, "=", schemeStage.StageId );
							batch.AddQuery( query );

							query = UpdateQueryBuilder
								.Create( SystemTables.Classes, Database )
								.UpdateWithRowLock();

							query.SetFieldValue( Fields.Classes.DefaultStageID, 0 );

							query.Where.AddTerm( Fields.Classes.SchemeID, "=", scheme.Key.Id );
							query.Where.AddTerm( Fields.Classes.DefaultStageID, "=", schemeStage.StageId );
							batch.AddQuery( query );
						}
						break;
					}
				}
			}

			if( scheme.Transitions != null )
			{
				foreach( var transition in scheme.Transitions
					.OrderByDescending( t => t.Action == EditAction.Delete ) )
				{
					switch( transition.Action )
					{
						case EditAction.Add:
						case EditAction.Update:
						{
							// Add queues a guarded insert. Without an import context, processing
							// stops there; with one, it falls through to the update below. That
							// way an edge skipped by the not-exists check still gets its Automatic
							// and Manual flags overwritten.
							if( transition.Action == EditAction.Add )
							{
								query = InsertQueryBuilder.Create( SystemTables.SchemeStagesGraph, Database );
								query.SetFieldValue( Fields.SchemeStagesGraph.FromStageID, transition.FromStageId );
								query.SetFieldValue( Fields.SchemeStagesGraph.ToStageID, transition.ToStageId );
								query.SetFieldValue( Fields.SchemeStagesGraph.IsAutomatic, transition.Automatic ? 1 : 0 );
								query.SetFieldValue( Fields.SchemeStagesGraph.IsManual, transition.Manual ? 1 : 0 );

								if( schemeAdded )
								{
									schemeQuery.AddIdentityDependentQuery( query, Fields.SchemeStagesGraph.SchemeID );
								}
								else
								{
									query.CheckNotExistsSelect = SelectQueryBuilder.Create( SystemTables.SchemeStagesGraph, Database );
									query.CheckNotExistsSelect.AddField( Fields.SchemeStagesGraph.SchemeID );
									query.CheckNotExistsSelect.Where.AddTerm( Fields.SchemeStagesGraph.SchemeID, "=", scheme.Key.Id );
									query.CheckNotExistsSelect.Where.AddTerm( Fields.SchemeStagesGraph.FromStageID, "=", transition.FromStageId );
									query.CheckNotExistsSelect.Where.AddTerm( Fields.SchemeStagesGraph.ToStageID, "=", transition.ToStageId );

									query.SetFieldValue( Fields.SchemeStagesGraph.SchemeID, scheme.Key.Id );
									batch.AddQuery( query );
								}

								if( importContext == null )
									break;
							}

							// A new scheme has no stored edges yet, so an Update action, or a
							// fall-through from Add, queues nothing.
							if( schemeAdded )
								break;

							query = UpdateQueryBuilder
								.Create( SystemTables.SchemeStagesGraph, Database )
								.UpdateWithRowLock();

							query.SetFieldValue( Fields.SchemeStagesGraph.IsAutomatic, transition.Automatic ? 1 : 0 );
							query.SetFieldValue( Fields.SchemeStagesGraph.IsManual, transition.Manual ? 1 : 0 );

							query.Where.AddTerm( Fields.SchemeStagesGraph.SchemeID, "=", scheme.Key.Id );
							query.Where.AddTerm( Fields.SchemeStagesGraph.FromStageID, "=", transition.FromStageId );
							query.Where.AddTerm( Fields.SchemeStagesGraph.ToStageID, "=", transition.ToStageId );
							batch.AddQuery( query );
						}
						break;

						case EditAction.Delete:
						{
							if( schemeAdded ) // Для новой схемы обрабатывать удаление связи этапов не требуется - в ней нет связей этапов
								break;

							query = DeleteQueryBuilder
								.Create( SystemTables.SchemeStagesGraph, Database )
								.DeleteWithRowLock();

							query.Where.AddTerm( Fields.SchemeStagesGraph.SchemeID, "=", scheme.Key.Id );
							query.Where.AddTerm( Fields.SchemeStagesGraph.FromStageID, "=", transition.FromStageId );
							query.Where.AddTerm( Fields.SchemeStagesGraph.ToStageID, "=", transition.ToStageId );
							batch.AddQuery( query );
						}
						break;
					}
				}
			}

			// All queued statements run here. The log events and the GetStage name lookups below
			// run only after the batch, so they see the saved state.
			batch.Execute( nameof( SaveScheme ), IsolationLevel.Unspecified );

			var logger = new StagesLogger();

			// StageSchemeUpdate is logged only when no stage was added or removed. Otherwise the
			// per-stage events below stand in for it.
			if( schemeAdded )
				logger.LogEvent( StagesLogEventType.StageSchemeCreate, Session.UserId, Session.HostId, null, scheme.Key.Id, string.Empty, scheme.Name );
			else if( addedStages.Count == 0 && removedStages.Count == 0 )
				logger.LogEvent( StagesLogEventType.StageSchemeUpdate, Session.UserId, Session.HostId, null, scheme.Key.Id, string.Empty, scheme.Name );

			// For each added or removed stage, GetStage issues one query to read its name for the
			// log entry. Example: an existing scheme with one stage added and none removed writes
			// no update event and one AddStageToStageScheme event.
			foreach( var addedStage in addedStages )
				logger.LogEvent( StagesLogEventType.AddStageToStageScheme, Session.UserId, Session.HostId, addedStage.StageId, scheme.Key.Id, GetStage( addedStage.StageId ).Name, scheme.Name );
			foreach( var removedStage in removedStages )
				logger.LogEvent( StagesLogEventType.RemoveStageFromStageScheme, Session.UserId, Session.HostId, removedStage.StageId, scheme.Key.Id, GetStage( removedStage.StageId ).Name, scheme.Name );

			if( graphChanged )
			{
				ClearGroupCaches();
			}

			return scheme.Key;
		}

		/// <summary>
		/// Returns false for ids of 0 or below without touching the database. Otherwise it deletes
		/// the scheme row and detaches classes and parameter groups from it by setting their
		/// SchemeID and DefaultStageID to 0. It then returns true whether or not a row matched.
		/// </summary>
		public bool DeleteScheme( int schemeId )
		{
			if( schemeId <= 0 )
				return false;

			var batch = new Batch( Database );

			FieldValuesQueryBuilder query = DeleteQueryBuilder
				.Create( SystemTables.Schemes, Database )
				.DeleteWithRowLock();

			query.Where.AddTerm( Fields.Schemes.PK, "=", schemeId );

			batch.AddQuery( query );

			query = UpdateQueryBuilder
				.Create( SystemTables.Classes, Database )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.Classes.SchemeID, 0 );
			query.SetFieldValue( Fields.Classes.DefaultStageID, 0 );

			query.Where.AddTerm( Fields.Classes.SchemeID, "=", schemeId );

			batch.AddQuery( query );

			query = UpdateQueryBuilder
				.Create( SystemTables.ParameterGroups, Database )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.ParameterGroups.SchemeID, 0 );
			query.SetFieldValue( Fields.ParameterGroups.DefaultStageID, 0 );

			query.Where.AddTerm( Fields.ParameterGroups.SchemeID, "=", schemeId );

			batch.AddQuery( query );

			batch.Execute( nameof( DeleteScheme ), IsolationLevel.Unspecified );

			// Group caches are cleared because classes and parameter groups may have lost their
			// scheme.
			ClearGroupCaches();

			return true;
		}

		public int GetStageId( Guid guid )
		{
			return
				SelectQueryBuilder.Create( SystemTables.Stages, Database )
					.SetTop( 1 )
					.AddField( Fields.Stages.PK )
					.WithTerm( Fields.Stages.Guid, "=", Database.Escape( guid ) )
					.ExecuteInt();
		}

		/// <summary>
		/// Returns the ids of stages whose guid is in the set; guids with no stored stage add
		/// nothing, so the list can be shorter than the input.
		/// </summary>
		public IReadOnlyList<int> GetStagesIds( IEnumerable<Guid> guids )
		{
			return
				SelectQueryBuilder.Create( SystemTables.Stages, Database )
					.AddField( Fields.Stages.PK )
					.WithOneOfTerm( Fields.Stages.Guid, guids )
					.Get<List<int>>();
		}

		public GuidKey SaveStage( Stage stage )
		{
			return SaveStage( stage, out _ );
		}

		/// <summary>
		/// Resolves the key the same way SaveScheme does, then inserts or updates one stage;
		/// isAdded tells the caller which case applied.
		/// </summary>
		public GuidKey SaveStage( Stage stage, out bool isAdded )
		{
			if( stage.Key is null )
				stage.Key = new GuidKey();

			isAdded = stage.Key.IsEmpty;
			if( !isAdded )
			{
				var stageSelect = SelectQueryBuilder.Create( SystemTables.Stages, Database )
					.SetTop( 1 )
					.AddField( Fields.Stages.PK );

				stageSelect.AddKeyTerm( stage.Key, Fields.Stages.PK, Fields.Stages.Guid );

				using( new DatabaseSession( Database ) )
					stage.Key.Id = stageSelect.ExecuteInt();

				isAdded = stage.Key.Id <= 0;
			}

			FieldValuesQueryBuilder query;

			if( isAdded )
			{
				query = InsertQueryBuilder.Create( SystemTables.Stages, Database );

				// When sequenced keys are available, the id is assigned before execution. The Id <
				// 1 test below then uses ExecuteNonQuery; without sequenced keys, ExecuteInt
				// returns the identity.
				if( PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey( Database, SystemTables.Stages ) )
				{
					stage.Key.Id = QueryFieldValuesManager.CreatePrimaryKeyValue( query, SystemTables.Stages, Fields.Stages.PK );
				}

				((InsertQueryBuilder)query).ReturnIdentity = true;

				if( stage.Key.Guid == Guid.Empty )
					stage.Key.Guid = Guid.NewGuid();

				query.SetFieldValue( Fields.Stages.Guid, query.Escape( stage.Key.Guid ) );
			}
			else
			{
				query = UpdateQueryBuilder
					.Create( SystemTables.Stages, Database )
					.UpdateWithRowLock();

				query.Where.AddTerm( Fields.Stages.PK, "=", stage.Key.Id );
			}

			query.SetFieldValue( Fields.Stages.Name, query.Escape( stage.Name ?? string.Empty, 255 ) );
			query.SetFieldValue( Fields.Stages.Comment, query.Escape( stage.Comment ?? string.Empty ) );

			using( new DatabaseSession( Database ) )
			{
				// On update, Id is the positive id found by the lookup, so this branch also uses
				// ExecuteNonQuery.
				if( stage.Key.Id < 1 )
					stage.Key.Id = query.ExecuteInt();
				else
					query.ExecuteNonQuery();
			}
			// Only new stages are registered in the access rights cache; updates change only name
			// and comment.
			if( isAdded )
				AccessRightsCacheGateway.RefreshStage( Database, AccessCommandId.ObjectRead, stage.Key.Id );

			return stage.Key;
		}

		/// <summary>
		/// Saves many stages with at most one multi-row insert and one multi-row update. Stages
		/// without a guid are inserted. Stages with a guid are looked up by guid: matches receive
		/// the stored id and are updated only if the name or comment differs, and the others are
		/// inserted under their own guid.
		/// </summary>
		public void SaveStagesWithCheck( List<Stage> stages )
		{
			if( stages.IsNullOrEmpty() )
				return;

			var toInsert = new List<Stage>( stages.Count );
			var toUpdate = new List<Stage>( stages.Count );
			var toSelect = new Dictionary<Guid, Stage>( stages.Count );

			foreach( var stage in stages )
			{
				if( stage.Key is null )
					stage.Key = new GuidKey();

				if( stage.Key.Guid == default( Guid ) )
				{
					toInsert.Add( stage );
					continue;
				}

				// A dictionary keyed by guid means that, if two stages share a guid, only the last
				// one is kept; the earlier one is neither inserted nor updated and its Id is left
				// as it was.
				toSelect[ stage.Key.Guid ] = stage;
			}

			if( toSelect.Count > 0 )
			{
				foreach( var stage in GetStages( toSelect.Keys ) )
				{
					var guid = stage.Key.Guid;
					if( toSelect.TryGetValue( guid, out var localStage ) )
					{
						localStage.Key.Id = stage.Key.Id;

						// Removing each matched guid leaves in toSelect exactly the guids with no
						// stored row, and these are inserted next.
						toSelect.Remove( guid );

						if( localStage.Name != stage.Name || localStage.Comment != stage.Comment )
							toUpdate.Add( localStage );
					}
				}

				if( toSelect.Count > 0 )
					toInsert.AddRange( toSelect.Values );
			}

			if( toInsert.Count > 0 )
			{
				var query = InsertQueryBuilder.Create( SystemTables.Stages, Database );
				query.UseMultipleOptions( toInsert.Count );
				var multipleOptions = query.MultipleOptions;
				multipleOptions.DataTableAlias = "u";

				// Guid and PK are added in this order because the reader below reads the returned
				// guid at index 0 and the id at index 1.
				multipleOptions.AddField( Fields.Stages.Guid );

				multipleOptions.AddField( Fields.Stages.PK );
				var canGenerateKeys =
				PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey( Database, SystemTables.Stages );
				if( canGenerateKeys )
				{
					// With a key generator, every new stage receives its id before execution and
					// no rows need to be read back; otherwise the inserted rows return their
					// identities.
					foreach( var stage in toInsert )
						stage.Key.Id = QueryFieldValuesManager.CreatePrimaryKeyValue( query, SystemTables.Stages, Fields.Stages.PK );
				}
				else
					query.ReturnIdentity = true;

				// Guids are assigned before the field values are set, because both the inserted
				// values and the matching of returned rows use Key.Guid.
				foreach( var stage in toInsert )
				{
					if( stage.Key.Guid == Guid.Empty )
						stage.Key.Guid = Guid.NewGuid();
				}

				query.SetFieldValues( Fields.Stages.Guid, toInsert.Select( stage =>
					query.Escape( stage.Key.Guid ) ) );

				query.SetFieldValues( Fields.Stages.Name, toInsert.Select( stage =>
						query.Escape( stage.Name ?? string.Empty, 255 )
				)
				);

				query.SetFieldValues( Fields.Stages.Comment, toInsert.Select( stage =>
					query.Escape( stage.Comment ?? string.Empty ) ) );

				using( new DatabaseSession( Database ) )
				{
					if( canGenerateKeys )
						query.ExecuteNonQuery();
					else
					{
						using( var reader = query.ExecuteReader() )
						{
							while( reader.Read() )
							{
								var guid = reader.GetGuid( 0 );
								var id = reader.GetInt32( 1 );
								// Returned rows are matched to stages by guid, not by position, so
								// the order in which the database returns them does not matter.
								var stage = toInsert.FirstOrDefault( s => s.Key.Guid == guid );
								if( stage != null )
									stage.Key.Id = id;
							}
						}
					}

					foreach( var stage in toInsert )
						AccessRightsCacheGateway.RefreshStage( Database, AccessCommandId.ObjectRead, stage.Key.Id );
				}
			}

			if( toUpdate.Count > 0 )
			{
				var query = UpdateQueryBuilder
					.Create( SystemTables.Stages, Database )
					.UpdateWithRowLock();
				// The multi-row update joins the stages table (alias from the naming of "s") to
				// the data rows (alias "u") on PK, so each row updates the stage whose id it
				// carries.
				query.TableAlias = Database.Naming.GetAlias("s");
				query.UseMultipleOptions( toUpdate.Count );
				query.MultipleOptions.DataTableAlias = "u";
				query.MultipleOptions.AddUpdateOnField( Fields.Stages.PK );

				query.SetFieldValues( Fields.Stages.PK, toUpdate.Select( stage =>
					query.Escape( stage.Key.Id )
				)
				);

				query.SetFieldValues( Fields.Stages.Name, toUpdate.Select( stage =>
						query.Escape( stage.Name ?? string.Empty, 255 )
				)
				);

				query.SetFieldValues( Fields.Stages.Comment, toUpdate.Select( stage =>
					query.Escape( stage.Comment ?? string.Empty ) ) );

				query.ExecuteNonQuery( true );
			}
		}

		/// <summary>
		/// Returns false for ids of 0 or below. For stage 7, the batch deletes stage row 7, every
		/// SchemeStages row with StageID 7 and every graph row with FromStageID 7 or ToStageID 7.
		/// It resets DefaultStageID 7 to 0 on classes and parameter groups, and sets State back to
		/// 0 in reference tables whose State is 7.
		/// </summary>
		public bool DeleteStage( int stageId )
		{
			if( stageId <= 0 )
				return false;

			var batch = new Batch( Database );

			FieldValuesQueryBuilder query = DeleteQueryBuilder
				.Create( SystemTables.Stages, Database )
				.DeleteWithRowLock();

			query.Where.AddTerm( Fields.Stages.PK, "=", stageId );

			batch.AddQuery( query );

			query = DeleteQueryBuilder
				.Create( SystemTables.SchemeStages, Database )
				.DeleteWithRowLock();

			query.Where.AddTerm( Fields.SchemeStages.StageID, "=", stageId );

			batch.AddQuery( query );

			query = DeleteQueryBuilder
				.Create( SystemTables.SchemeStagesGraph, Database )
				.DeleteWithRowLock();

			query.Where.AddTerm( Fields.SchemeStagesGraph.FromStageID, "=", stageId );
			query.Where.AddTerm( Fields.SchemeStagesGraph.ToStageID, "=", stageId );
			// Setting the operator to OR after both terms makes the edge delete match either
			// endpoint, not only self-loops.
			query.Where.LogicalOperator = LogicalOperatorType.Or;

			batch.AddQuery( query );

			query = UpdateQueryBuilder
				.Create( SystemTables.Classes, Database )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.Classes.DefaultStageID, 0 );

			query.Where.AddTerm( Fields.Classes.DefaultStageID, "=", stageId );

			batch.AddQuery( query );

			query = UpdateQueryBuilder
				.Create( SystemTables.ParameterGroups, Database )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.ParameterGroups.DefaultStageID, 0 );

			query.Where.AddTerm( Fields.ParameterGroups.DefaultStageID, "=", stageId );

			batch.AddQuery( query );

			// Selects the table names of reference parameter groups that support stages; each of
			// those tables gets its own State reset below.
			var select = SelectQueryBuilder.Create( SystemTables.ParameterGroups, Database );
			select.AddField( Fields.ParameterGroups.TableName );
			select.Where.AddTerm( Fields.ParameterGroups.SupportsStages, "<>", 0 );
			select.Where.AddTerm( Fields.ParameterGroups.Type, "=", ( int )ParameterGroupType.Reference );

			// This prepared query and the access rights cache deletion run immediately, before the
			// batch is executed.
			var historyErrorbatch = LinkInheritedAccessHelper.xPrepareDeleteStageQuery( Database, stageId );
			if( historyErrorbatch != null )
			{
				historyErrorbatch.ExecuteNonQuery();
			}

			AccessRightsCacheGateway.DeleteStage( Database, stageId ); // к объектам прав просмотра, завязанным на этап привязан данный этап. если этап удалить, то и объекты прав удаляем.

			using( new DatabaseSession( Database ) )
			{
				using( var reader = select.ExecuteReader() )
				{
					while( reader.Read() )
					{
						var stateUpdate = UpdateQueryBuilder
							.Create( reader.GetString( 0 ), Database )
							.UpdateWithRowLock();

						// CheckFieldExistence names the State field, so that the update is
						// conditioned on the table having that column.
						stateUpdate.CheckFieldExistence = SystemFields.State.EnumToString();
						stateUpdate.SetFieldValue( SystemFields.State, 0 );
						stateUpdate.SetFieldValue( SystemFields.Modified, SysFunc.Now() );

						stateUpdate.Where.AddTerm( SystemFields.State, "=", stageId );

						// The reader only collects tables; their updates are queued in the same
						// batch and run with the deletions at Execute.
						batch.AddQuery( stateUpdate );
					}
				}
			}

			batch.Execute( nameof( DeleteStage ), IsolationLevel.Unspecified );

			ClearGroupCaches();

			return true;
		}

		/// <summary>
		/// Loads every stage as a SimpleStage keyed by PK, opening its own session on the given
		/// database. A null database yields an empty dictionary.
		/// </summary>
		public static Dictionary<int, SimpleStage> LoadSimpleStages( DatabaseGateway database )
		{
			var result = new Dictionary<int, SimpleStage>();
			if( database == null )
				return result;

			// The session label combines the current UTC time and the managed thread id.
			using( new DatabaseSession( database, $"LoadSimpleStages ({DateTime.UtcNow}, {Environment.CurrentManagedThreadId}", true, IsolationLevel.Unspecified ) )
			{
				var select = SelectQueryBuilder.Create( SystemTables.Stages, database );
				select.AddField( Fields.Stages.PK );
				select.AddField( Fields.Stages.Name );
				select.AddField( Fields.Stages.Comment );

				using( var reader = select.ExecuteReader() )
				{
					while( reader.Read() )
					{
						var simpleStage = new SimpleStage
						{
							PK      = reader.GetInt32( 0 ),
							Name    = reader.GetString( 1 ),
							Comment = reader.GetString( 2 ),
						};
						result[ simpleStage.PK ] = simpleStage;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Clears both group caches; called after a stage or scheme is deleted, since either can
		/// change the scheme or default stage recorded for classes and parameter groups.
		/// </summary>
		private static void ClearGroupCaches()
		{
			ParameterGroupCache.Clear();
			GroupClassesCache.Clear();
		} 
	}
}
