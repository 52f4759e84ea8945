/*
 * Copies fragment records from a legacy source database into the destination database. Run opens a
 * destination session if none exists, loads the import context, the legacy groups and a
 * LegacyObjects map for the Files group. It counts the source fragments to set subTotalCount for
 * progress, then reads them row by row, maps each master and slave id to its destination object
 * id, and inserts the result. Rows with an empty id, or whose master or slave has no destination
 * match, are skipped rather than failing the import.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Converter.Actions
{
  class ImportLegacyFragmentsAction : ImportRefrenceObjectsAction
  {
    public ImportLegacyFragmentsAction( DatabaseGateway SourceDatabase, string Caption, ImportContext context ) : base( SourceDatabase, 0, SystemParameterGroups.Files, Caption, context, false, SystemParameterGroups.Files, 1 )
    {
    }

    public override string ToString()
    {
      return Properties.Resources.CreateLegacyFragments;
    }

    protected override void Run( DatabaseSession destinationDatabaseSession )
    {
      // A session is opened only when the destination has none, so an existing session is reused.
      if( destinationDatabaseSession.Database.SessionCount == 0 )
        destinationDatabaseSession.Database.BeginSession();

      LoadContext();

      _groupsGateway = new ParameterGroupsGateway( destinationDatabaseSession.Database, DefaultSession );
      _legacyGroups = new LegacyGroups( destinationDatabaseSession );
      _legacyGroups.Load();
      _legacyGroup = _legacyGroups.FindNew( _sourceGroupGuid, _destinationGroupGuid );

      LegacyFragments fragments = new LegacyFragments( destinationDatabaseSession );
      // When LegacyFragments reports it was not created, the run stops before touching the source
      // database.
      if( !fragments.Created )
        return;

      LegacyObjects objects = new LegacyObjects( destinationDatabaseSession.Database, SystemParameterGroups.Files, SystemParameterGroups.Files );
      objects.Load();

      using( var localSourceSession = new DatabaseSession( _sourceDatabase ) )
      {
        System.Data.Common.DbDataReader reader = null;

        // The count runs in its own session before the reading pass to give the progress total; if
        // it returns no row, the whole import ends here.
        string sqlQuery = Queries.Repository.GetQuery( _sourceDatabase.DatabaseServer, "Converter.Fragments.CountFragments", SqlValidatorMode.None );

        try
        {
          reader = localSourceSession.Database.ExecuteReader( sqlQuery, -1 );

          if( reader.Read() )
            subTotalCount = reader.GetInt32( 0 );
          else
            return;
        }
        finally
        {
          // Closing in finally releases the reader on the early return and on exceptions too.
          if( reader != null )
            reader.Close();
        }
      }

      subCaptionMessage = Properties.Resources.CreateLegacyFragments + Properties.Resources.CountMessage;
      using( DatabaseSession localSourceSession = new DatabaseSession( _sourceDatabase ) )
      {
        int subCount = 0;

        string sqlQuery = Queries.Repository.GetQuery( _sourceDatabase.DatabaseServer, "Converter.Fragments.ReadFragments", SqlValidatorMode.None );

        using( DbDataReader reader = localSourceSession.Database.ExecuteReader( sqlQuery, -1 ) )
        {
          // An empty result set ends the run without the progress reset at the end.
          if( !reader.HasRows )
            return;

          // Ordinals are resolved once, outside the loop, so each row is read by index.
          int fragmentGuidOrdinal = reader.GetOrdinal( "fragment_guid" );
          int masterGuidOrdinal = reader.GetOrdinal( "master_guid" );
          int slaveGuidOrdinal = reader.GetOrdinal( "slave_guid" );
          int fragmentIndex1Ordinal = reader.GetOrdinal( "FragmentIndex1" );
          int fragmentIndex2Ordinal = reader.GetOrdinal( "FragmentIndex2" );
          int fragmentIndex3Ordinal = reader.GetOrdinal( "FragmentIndex3" );
          int fragmentIndex4Ordinal = reader.GetOrdinal( "FragmentIndex4" );
          int insertContextOrdinal = reader.GetOrdinal( "insertContext" );

          LegacyFragments.LegacyFragment fragment;

          while( reader.Read() )
          {
            // Progress is raised before the skip checks, so skipped rows still advance subCount.
            RaiseMessage( 0, subCount++ );

            Guid fragmentGuid = reader.GetGuid( fragmentGuidOrdinal );

            if( fragmentGuid == Guid.Empty )
              continue;

            Guid masterGuid = objects.FindDestinationObjectGuid( reader.GetGuid( masterGuidOrdinal ) );
            Guid slaveGuid = objects.FindDestinationObjectGuid( reader.GetGuid( slaveGuidOrdinal ) );

            // A mapped id of Guid.Empty is treated as unmatched and the row is dropped.
            if( masterGuid == Guid.Empty || slaveGuid == Guid.Empty )
              continue;

            // A NULL insertContext is stored as an empty byte array, not null.
            fragment = new LegacyFragments.LegacyFragment(
              masterGuid,
              slaveGuid,
              reader.GetInt32( fragmentIndex1Ordinal ),
              reader.GetInt32( fragmentIndex2Ordinal ),
              reader.GetInt32( fragmentIndex3Ordinal ),
              reader.GetInt32( fragmentIndex4Ordinal ),
              fragmentGuid,
              reader.IsDBNull( insertContextOrdinal ) ? new byte[ 0 ] : (byte[])reader.GetValue( insertContextOrdinal ) );

            fragments.Insert( fragment, false );
          }
        }
      }
      // Clearing the total and raising zero progress marks the sub-step as finished.
      subTotalCount = 0;
      RaiseMessage( 0, 0 );
    }
  }
}
