/*
 * Looks up the Id and Version of a given set of objects in a parameter group's table. It then
 * keeps only the rows that fit the search target. The query object carries the ids, group and
 * target. The handler builds a select that joins the group table to an inline list of the ids. It
 * adds either a file filter or the "actual" conditions for the client view, then reads each row
 * into an ObjectVersion.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
	internal class GetActualObjectVersionQuery
	{
		public GetActualObjectVersionQuery( ICollection<ObjectId> objectIds, ParameterGroup parameterGroup, SearchTargets searchTarget )
		{
			ObjectIds      = objectIds;
			ParameterGroup = parameterGroup;
			SearchTarget   = searchTarget;
		}

		public ICollection<ObjectId> ObjectIds { get; }
		public ParameterGroup        ParameterGroup { get; }
		public SearchTargets         SearchTarget { get; }
	}

	internal class GetActualObjectVersionQueryHandler : IGetActualObjectVersionQueryHandler
	{
		private readonly DatabaseGateway _database;
		private readonly int             _clientViewId;

		public GetActualObjectVersionQueryHandler( DatabaseGateway database, int clientViewId )
		{
			_database     = database;
			_clientViewId = clientViewId;
		}

		public ICollection<ObjectVersion> Handle( GetActualObjectVersionQuery query )
		{
			SelectQueryBuilder selectQuery = BuildQuery( query );
			return Execute( selectQuery );
		}

		private ICollection<ObjectVersion> Execute( SelectQueryBuilder query )
		{
			var versions = new List<ObjectVersion>();
			// The reader runs inside a DatabaseSession opened on the gateway, and both are
			// disposed once all rows are read.
			using ( var session = new DatabaseSession( _database ) )
			{
				using ( var reader = query.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						versions.Add( ReadObjectVersion( reader ) );
					}
				}
			}

			return versions;
		}

		private static ObjectVersion ReadObjectVersion( System.Data.Common.DbDataReader reader )
		{
			// Column 0 is Id and column 1 is Version, in the order the fields are added in
			// BuildQuery.
			return new ObjectVersion( reader.GetInt32( 0 ), reader.GetInt32( 1 ) );
		}

		private SelectQueryBuilder BuildQuery( GetActualObjectVersionQuery query )
		{
			// The alias is built from the group's numeric id, so group 12 is selected as "g12".
			string          alias       = "g" + query.ParameterGroup.Key.Id;
			SelectQueryBuilder selectQuery = SelectQueryBuilder.Create( query.ParameterGroup, alias, _database )
			 .AddField( alias, SystemFields.Id )
			 .AddField( alias, SystemFields.Version );

			// Builds an inline common table expression named "d", sized to the number of ids, with
			// each id set in turn below. Joining on it limits the select to those objects.
			ConstantSelectQueryBuilder dataQuery = ConstantSelectQueryBuilder.Create( "d", _database, query.ObjectIds.Count, useCte: true );
			foreach ( ObjectId objectId in query.ObjectIds )
			{
				dataQuery.SetFieldValue( SystemFields.Id, objectId.Value );
			}

			selectQuery.AddJoinQuery( dataQuery, "d" )
			 .On.AddTerm( alias, SystemFields.Id, "=", "d", SystemFields.Id );

			BuildConditions( selectQuery, alias, query.SearchTarget );
			return selectQuery;
		}

		private void BuildConditions( SelectQueryBuilder selectQuery, string alias, SearchTargets searchTarget )
		{
			// All conditions go into one AND block of the WHERE clause.
			TermBlock termBlock = selectQuery.Where.AddBlock( LogicalOperatorType.And, "", "" );

			if ( searchTarget == SearchTargets.FileContent )
			{
				// File-content hits are kept only when the row is marked as a file.
				termBlock.AddTerm( alias, SystemFields.IsFile, "=", 1 );
			}
			else
			{
				// Field hits are restricted by ReferenceTermsBuilder's actual-version terms for
				// this handler's client view.
				ReferenceTermsBuilder.AddActualTerms( alias, termBlock, _clientViewId );
			}
		}
	}
}
