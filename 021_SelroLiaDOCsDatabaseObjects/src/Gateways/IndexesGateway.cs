/*
 * Reads, saves and deletes the index records of parameter groups, together with their parameter
 * rows, by building queries over the Indexes and IndexParameters system tables. GetGroupIndexes
 * loads all matching indexes first. It then loads their parameters in a second query and attaches
 * them in memory by index id. SaveIndex picks insert or update for the index row and reconciles
 * its parameter rows against those already stored. It gathers normalize or denormalize work into
 * one batch that runs inside the SaveIndex session before the commit. DeleteIndex runs a
 * restriction query before deleting, and both writers clear ParameterGroupCache for the group once
 * a change is made outside an import.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Import;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class IndexesGateway : Gateway
	{
		public IndexesGateway( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		public IndexesGateway( Gateway gateway )
			: base( gateway )
		{
		}

		/// <summary>
		/// Single-group wrapper over the batch overload; a group with no indexes gives a new empty
		/// list, not null.
		/// </summary>
		public List< Index > GetGroupIndexes( int groupId )
		{
			List< Index > result;
			if ( GetGroupIndexes( new[] { groupId } ).TryGetValue( groupId, out result ) )
				return result;

			return new List< Index >();
		}

		/// <summary>
		/// A null sequence loads indexes for every group; otherwise only the listed groups appear
		/// as keys, and groups without indexes get no entry.
		/// </summary>
		public Dictionary< int, List< Index > > GetGroupIndexes( IEnumerable< int > groups )
		{
			var result = new Dictionary< int, List< Index > >();

			// Only the first element is tested, so an empty sequence (FirstOrDefault gives 0) or
			// one like {0, 7} returns an empty dictionary without querying.
			if ( groups != null && groups.FirstOrDefault() == 0 )
				return result;

			using ( new DatabaseSession( Database ) )
			{
				//
				// Составим запрос, который вернет список индексов сразу для нескольких групп
				//

				var indexesById = new Dictionary< int, Index >();

				var queryBuilder = SelectQueryBuilder.Create( SystemTables.Indexes, Database );
				// The reader below reads columns 0–4 by position, so the first five enum members
				// must map to Id, Guid, GroupId, Name and UniqueKey in that order.
				for ( int i = 0; i < 5; i++ )
				{
					queryBuilder.AddField( ( Fields.Indexes )i );
				}
				if ( groups != null )
					queryBuilder.Where.AddOneOfTerm( Fields.Indexes.GroupID, groups );

				using ( var dataReader = queryBuilder.ExecuteReader() )
				{
					while ( dataReader.Read() )
					{
						var index = new Index();
						index.Key.Id = dataReader.GetInt32( 0 );
						index.Key.Guid = dataReader.GetGuid( 1 );
						index.GroupId = dataReader.GetInt32( 2 );
						index.Name = dataReader.GetString( 3 );
						index.UniqueKey = dataReader.GetBoolean( 4 );

						// Dictionary.Add throws if the same index id comes back twice; this map
						// lets the second query find each index.
						indexesById.Add( index.Key.Id, index );

						List< Index > indexes;
						if ( !result.TryGetValue( index.GroupId, out indexes ) )
							result.Add( index.GroupId, indexes = new List< Index >() );

						indexes.Add( index );
					}
				}

				// The join to Indexes lets the same group filter apply to parameters, since
				// IndexParameters only holds the index id.
				queryBuilder = SelectQueryBuilder.Create( SystemTables.IndexParameters, "ip", Database );
				for ( int i = 0; i < 3; i++ )
				{
					// Positions 0–2 are read as IndexID, ParameterID and CheckDefaultValue.
					queryBuilder.AddField( "ip", ( Fields.IndexParameters )i );
				}

				queryBuilder
					.AddJoin( SystemTables.Indexes, "i", JoinType.Inner, false )
					.On.AddTerm( "i", Fields.Indexes.PK, "=", "ip", Fields.IndexParameters.IndexID );

				if ( groups != null )
					queryBuilder.Where.AddOneOfTerm( "i", Fields.Indexes.GroupID, groups );

				using ( var dataReader = queryBuilder.ExecuteReader() )
				{
					while ( dataReader.Read() )
					{
						var indexId = dataReader.GetInt32( 0 );

						Index index;
						// Parameter rows whose index was not loaded by the first query are
						// skipped.
						if ( indexesById.TryGetValue( indexId, out index ) )
						{
							index.Parameters.Add( new IndexParameter
							{
								ParameterId = dataReader.GetInt32( 1 ),
								CheckDefaultValue = dataReader.GetInt32( 2 ) > 0,
							} );
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Получить идентификатор индекса (Index) уникальности типа объекта с указанным идентификатором.
		/// </summary>
		/// <param name="classId">Идентификатор типа объекта.</param>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <returns>
		/// Идентификатор индекса (Index) уникальности типа объекта с указанным идентификатором.
		/// В случае отсутствия индекса (Index) или если классу подчинены объекты других типов,
		/// метод вернет 0.
		/// </returns>
		public int GetClassUniqueIndex( int referenceId, int classId )
		{
			// The table function is scoped by referenceId and then filtered to the requested
			// class.
			var queryBuilder = SelectQueryBuilder.Create( TabFunc( Functions.GetClassUniqueIndexes, null, referenceId ), Database );
			queryBuilder.AddField( Fields.GetClassUniqueIndexes.UniqueIndexID );
			queryBuilder.Where.AddTerm( Fields.GetClassUniqueIndexes.ClassID, "=", classId );

			using ( new DatabaseSession( Database ) )
			{
				var result = queryBuilder.ExecuteInt( false );
				// Any non-positive result, including no row, is reported as 0.
				return result > 0 ? result : 0;
			}
		}

		/// <summary>
		/// With an import context the index's references are replaced and the access check is
		/// skipped; without one, write access to the group is checked first.
		/// </summary>
		public GuidKey SaveIndex( Index index, ImportContext context )
		{
			index.Key = index.Key ?? new GuidKey();
			int importId = 0;

			if ( context != null )
			{
				importId = index.ReplaceImported( context );
			}
			else
			{
				CheckAccess( index.GroupId );
			}

			// A non-empty key is only a candidate for update; it is confirmed against the table
			// below.
			bool create = index.Key.IsEmpty;
			List< int > parameterIds = null;

			if ( !create )
			{
				var queryBuilder = SelectQueryBuilder.Create( SystemTables.Indexes, Database );
				queryBuilder.Top = 1;
				queryBuilder.AddField( Fields.Indexes.PK );
				// The key must match within the same group. If nothing is found, Key.Id is
				// overwritten with the non-positive result and the index is inserted as new.
				queryBuilder.AddKeyTerm( index.Key, Fields.Indexes.PK, Fields.Indexes.Guid );
				queryBuilder.Where.AddTerm( Fields.Indexes.GroupID, "=", index.GroupId );

				using ( new DatabaseSession( Database ) )
				{
					create = ( index.Key.Id = queryBuilder.ExecuteInt( false ) ) <= 0;

					if ( !create )
					{
						parameterIds = new List< int >();

						queryBuilder = SelectQueryBuilder.Create( SystemTables.IndexParameters, Database );
						queryBuilder.AddField( Fields.IndexParameters.ParameterID );
						queryBuilder.Where.AddTerm( Fields.IndexParameters.IndexID, "=", index.Key.Id );

						// Stored parameter ids are kept so that parameters no longer present can
						// be found and deleted later.
						parameterIds.AddRange( queryBuilder.ExecuteList< int >( 0, false ) );
					}
				}
			}

			using ( var databaseSession = new DatabaseSession( Database, "SaveIndex", true, IsolationLevel.Unspecified ) )
			{
				var batch = new Batch( Database );
				var normalizedParameters = new NormalizedParametersGateway( this );

				FieldValuesQueryBuilder queryBuilder;

				//
				// Индивидуальные свойства
				//

				if ( create )
				{
					queryBuilder = InsertQueryBuilder.Create( SystemTables.Indexes, Database );

					( ( InsertQueryBuilder )queryBuilder ).ReturnIdentity = true;
					// A new index keeps a caller-supplied Guid and receives a fresh one only when
					// it is empty.
					if ( index.Key.Guid == Guid.Empty )
						index.Key.Guid = Guid.NewGuid();
					queryBuilder.SetFieldValue( Fields.Indexes.Guid, queryBuilder.Escape( index.Key.Guid ) );
					queryBuilder.SetFieldValue( Fields.Indexes.GroupID, index.GroupId );
				}
				else
				{
					queryBuilder = UpdateQueryBuilder.Create( SystemTables.Indexes, Database );

					queryBuilder.Where.AddTerm( Fields.Indexes.PK, "=", index.Key.Id );
				}

				// A null name is stored as an empty string, and Escape is given a limit of 255.
				queryBuilder.SetFieldValue( Fields.Indexes.Name, queryBuilder.Escape( index.Name ?? string.Empty, 255 ) );
				queryBuilder.SetFieldValue( Fields.Indexes.UniqueKey, queryBuilder.Escape( index.UniqueKey ) );

				if ( create )
				{
					// ReturnIdentity makes ExecuteInt yield the new identity, and a non-positive
					// value aborts the save.
					index.Key.Id = queryBuilder.ExecuteInt( false );
					if ( index.Key.Id <= 0 )
						throw new InvalidOperationException();
				}
				else
				{
					var queryResult = queryBuilder.ExecuteNonQuery( false, IsolationLevel.Unspecified );
					// The update must touch exactly one row; any other count aborts the save.
					if ( queryResult != 1 )
						throw new InvalidOperationException();
				}

				foreach ( var parameter in index.Parameters )
				{
					// Each parameter already stored is updated and removed from parameterIds,
					// while others are inserted. For example, stored {3,5,8} and given {5,9}: 5 is
					// updated, 9 inserted, and {3,8} remain for deletion.
					create = parameterIds == null || !parameterIds.Contains( parameter.ParameterId );

					if ( create )
					{
						queryBuilder = InsertQueryBuilder.Create( SystemTables.IndexParameters, Database );

						queryBuilder.SetFieldValue( Fields.IndexParameters.IndexID, index.Key.Id );
						queryBuilder.SetFieldValue( Fields.IndexParameters.ParameterID, parameter.ParameterId );
					}
					else
					{
						queryBuilder = UpdateQueryBuilder.Create( SystemTables.IndexParameters, Database );

						queryBuilder.Where.AddTerm( Fields.IndexParameters.IndexID, "=", index.Key.Id );
						queryBuilder.Where.AddTerm( Fields.IndexParameters.ParameterID, "=", parameter.ParameterId );

						parameterIds.Remove( parameter.ParameterId );
					}

					// The flag is stored as 1 or 0, and reading treats any value above 0 as true.
					queryBuilder.SetFieldValue( Fields.IndexParameters.CheckDefaultValue, parameter.CheckDefaultValue ? 1 : 0 );

					var queryResult = queryBuilder.ExecuteNonQuery( false, IsolationLevel.Unspecified );
					if ( queryResult != 1 )
						throw new InvalidOperationException();

					//
					// Если добавляемое правило проверки уникальности использует новый тип ссылки - нормализуем параметр
					//

					if ( normalizedParameters.CanNormalizeParameter( index.GroupId, parameter.ParameterId, false ) )
					{
						var parameterInfo = new ParametersGateway( normalizedParameters ).GetParameter( parameter.ParameterId );

						batch.AddBatch( normalizedParameters.BuildNormalizeParameterBatch( parameterInfo.GroupId, parameter.ParameterId ) );
					}
				}

				// What remains in parameterIds is no longer part of the index; the deleted row
				// count must equal the list size.
				if ( parameterIds != null && parameterIds.Count > 0 )
				{
					var deleteQueryBuilder = DeleteQueryBuilder.Create( SystemTables.IndexParameters, Database );
					deleteQueryBuilder.Where.AddTerm( Fields.IndexParameters.IndexID, "=", index.Key.Id );
					deleteQueryBuilder.Where.AddOneOfTerm( Fields.IndexParameters.ParameterID, parameterIds );

					var queryResult = deleteQueryBuilder.ExecuteNonQuery( false, IsolationLevel.Unspecified );
					if ( queryResult != parameterIds.Count )
						throw new InvalidOperationException();

					foreach ( var parameterId in parameterIds )
					{
						// Parameters removed from the index are checked for denormalization
						// against the index's own group.
						if ( normalizedParameters.CanDenormalizeParameter( index.GroupId, parameterId, false ) )
						{
							batch.AddBatch( normalizedParameters.BuildDenormalizeParameterBatch( index.GroupId, parameterId, null ) );
						}
					}
				}

				// The batch runs before Commit, so any failure in it throws before the session is
				// committed.
				batch.Execute( null, IsolationLevel.Unspecified );
				databaseSession.Commit();
			}

			// Outside an import the group's cached data is dropped; during an import, the import
			// id is mapped to the new database id.
			if ( context == null )
				ParameterGroupCache.Remove( index.GroupId );
			else
				context.AddIndex( importId, index.Key.Id );

			return index.Key;
		}

		/// <summary>
		/// Returns true when a row was deleted, or throws ObjectRestricted when the restriction
		/// query returns a positive value.
		/// </summary>
		public bool DeleteIndex( int groupId, int indexId )
		{
			var groupIndexesGateway = new IndexesGateway( this );
			// The index is loaded before deletion so its parameters are still known for
			// denormalization afterwards.
			var index = groupIndexesGateway.GetGroupIndexes( groupId ).FirstOrDefault( i => i.Key.Id == indexId );

			var queryBuilder = SelectQueryBuilder.Create( SystemTables.Indexes, Database );
			queryBuilder.AddField( Fields.Indexes.PK );
			queryBuilder.Where.AddTerm( Fields.Indexes.PK, "=", indexId );
			queryBuilder.Where.AddTerm( Fields.Indexes.GroupID, "=", groupId );

			// The id and group match is combined with an inverted block of membership terms over
			// the UniqueIndexID values used by Classes and ParameterGroups.
			var notUnique = queryBuilder.Where.AddBlockInversed();

			var restrictionQueryBuilder = SelectQueryBuilder.Create( SystemTables.Classes, Database );
			restrictionQueryBuilder.Distinct = true;
			restrictionQueryBuilder.AddField( Fields.Classes.UniqueIndexID );
			restrictionQueryBuilder.Where.AddTerm( Fields.Classes.UniqueIndexID, ">", 0 );

			notUnique.AddOneOfTerm( Fields.Indexes.PK, restrictionQueryBuilder );

			restrictionQueryBuilder = SelectQueryBuilder.Create( SystemTables.ParameterGroups, Database );
			restrictionQueryBuilder.Distinct = true;
			restrictionQueryBuilder.AddField( Fields.ParameterGroups.UniqueIndexID );
			restrictionQueryBuilder.Where.AddTerm( Fields.ParameterGroups.UniqueIndexID, ">", 0 );

			notUnique.AddOneOfTerm( Fields.Indexes.PK, restrictionQueryBuilder );

			using ( new DatabaseSession( Database ) )
			{
				// Access is checked inside the session, before the restriction query runs.
				CheckAccess( groupId );

				var restrictionsCount = queryBuilder.ExecuteInt( false );
				if ( restrictionsCount > 0 )
				{
					throw Fault.Build( FaultType.ObjectRestricted, null );
				}

				var batch = new Batch( Database );
				var normalizedParameters = new NormalizedParametersGateway( this );

				var deleteQueryBuilder = DeleteQueryBuilder.Create( SystemTables.Indexes, Database );
				deleteQueryBuilder.Where.AddTerm( Fields.Indexes.PK, "=", indexId );
				deleteQueryBuilder.Where.AddTerm( Fields.Indexes.GroupID, "=", groupId );

				var queryResult = deleteQueryBuilder.ExecuteNonQuery( false, IsolationLevel.Unspecified );
				// When a row was removed, the group's cache entry is dropped.
				var result = queryResult > 0;

				if ( result )
					ParameterGroupCache.Remove( groupId );

				// If the id did not match an index of this group, no denormalization is queued.
				if ( index != null )
				{
					foreach ( var parameter in index.Parameters )
					{
						if ( normalizedParameters.CanDenormalizeParameter( index.GroupId, parameter.ParameterId, false ) )
						{
							batch.AddBatch( normalizedParameters.BuildDenormalizeParameterBatch( index.GroupId, parameter.ParameterId, null ) );
						}
					}
				}

				batch.Execute( null, IsolationLevel.Unspecified );

				return result;
			}
		}

		/// <summary>
		/// Deletes index rows whose id, by each negated term, is not among the positive
		/// UniqueIndexID values of Classes and not among those of ParameterGroups.
		/// </summary>
		public static void DeleteTemporaryIndexes( DatabaseGateway database )
		{
			var queryBuilder = DeleteQueryBuilder.Create( SystemTables.Indexes, database );

			var restrictionQueryBuilder = SelectQueryBuilder.Create( SystemTables.Classes, database );
			restrictionQueryBuilder.Distinct = true;
			restrictionQueryBuilder.AddField( Fields.Classes.UniqueIndexID );
			restrictionQueryBuilder.Where.AddTerm( Fields.Classes.UniqueIndexID, ">", 0 );

			queryBuilder.Where.AddOneOfTerm( Fields.Indexes.PK, restrictionQueryBuilder ).Not = true;

			restrictionQueryBuilder = SelectQueryBuilder.Create( SystemTables.ParameterGroups, database );
			restrictionQueryBuilder.Distinct = true;
			restrictionQueryBuilder.AddField( Fields.ParameterGroups.UniqueIndexID );
			restrictionQueryBuilder.Where.AddTerm( Fields.ParameterGroups.UniqueIndexID, ">", 0 );

			queryBuilder.Where.AddOneOfTerm( Fields.Indexes.PK, restrictionQueryBuilder ).Not = true;

			queryBuilder.ExecuteNonQuery( false, IsolationLevel.Unspecified );
		}

		/// <summary>
		/// A group that GetParameterGroup cannot find passes without a check; otherwise the group
		/// must allow ReferenceChangeStructure.
		/// </summary>
		private void CheckAccess( int parameterGroupId )
		{
			var parameterGroupsGateway = new ParameterGroupsGateway( this );

			var parameterGroup = parameterGroupsGateway.GetParameterGroup( parameterGroupId, true );
			if ( parameterGroup == null )
				return;

			parameterGroupsGateway.CheckSaveParameterGroupAccess( parameterGroup, AccessCommandId.ReferenceChangeStructure );
		}
	}
}
