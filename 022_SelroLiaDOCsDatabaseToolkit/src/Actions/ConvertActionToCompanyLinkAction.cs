/*
 * Copies every row of one link parameter group into a second link parameter group, reversing each
 * link so the old slave becomes the new master. If either group cannot be found, the action does
 * nothing. Run first reads all source rows into a list and closes the reader. Only then does it
 * query and insert into the target group, so the reader is never open while other commands run. A
 * pair that already exists in the target group is skipped, so running the action again adds only
 * missing links.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
  public class ConvertActionToCompanyLinkAction : SetupAction
  {
    /// <summary>
    /// Always hidden, so this conversion never shows up as a step of its own.
    /// </summary>
    public override bool Visible
    {
      get { return false; }
    }

    private static readonly Guid _actionToCompanyLinkGuid = new Guid("ed5570c2-45bd-4023-aa0b-d452f5902ecf");
    private static readonly Guid _companyToActionsLinkGuid = new Guid("5cab304c-50b6-4435-afdd-2c98ccfa8899");

    /// <summary>
    /// Holds one source link row between the read pass and the insert pass.
    /// </summary>
    private class LinkInfo
    {
      public int MasterID { get; set; }

      public int SlaveID { get; set; }

      public int AddedClientViewID { get; set; }

      public int DeletedClientViewID { get; set; }

      public int CreatedChangelistID { get; set; }

      public int DeletedChangelistID { get; set; }

      public object Context { get; set; }
    }

    public ConvertActionToCompanyLinkAction()
    {
    }

    protected override void Run( DatabaseSession session )
    {
      var parameterGroupsGateway = new ParameterGroupsGateway( Database, DefaultSession );
      ParameterGroup actionToCompanyLink = parameterGroupsGateway.GetParameterGroup( _actionToCompanyLinkGuid, false, false );
      ParameterGroup companyToActionLink = parameterGroupsGateway.GetParameterGroup( _companyToActionsLinkGuid, false, false );
      // If either group is missing there is nothing to convert, so the action quietly finishes.
      if ( actionToCompanyLink == null || companyToActionLink == null )
        return;

      SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create( actionToCompanyLink, Database )
      .AddField( LinkSystemFields.MasterID )
      .AddField( LinkSystemFields.SlaveID )
      .AddField( LinkSystemFields.AddedClientViewID )
      .AddField( LinkSystemFields.DeletedClientViewID )
      .AddField( LinkSystemFields.CreatedChangelistID )
      .AddField( LinkSystemFields.DeletedChangelistID )
      .AddField( LinkSystemFields.Context );

      var links = new List<LinkInfo>();
      using ( var dataReader = selectQueryBuilder.ExecuteReader() )
      {
        while ( dataReader.Read() )
        {
          var linkInfo = new LinkInfo();
          // Column 1 goes into MasterID and column 0 into SlaveID. With the fields added in the
          // order above, this swaps the two ends of each link.
          linkInfo.MasterID = dataReader.GetInt32(1);
          linkInfo.SlaveID = dataReader.GetInt32(0);
          linkInfo.AddedClientViewID = dataReader.GetInt32(2);
          linkInfo.DeletedClientViewID = dataReader.GetInt32(3);
          linkInfo.CreatedChangelistID = dataReader.GetInt32(4);
          linkInfo.DeletedChangelistID = dataReader.GetInt32(5);
          linkInfo.Context = dataReader.GetValue(6);

          links.Add( linkInfo );
        }
      }

      foreach ( LinkInfo linkInfo in links )
      {
        // Looks for an existing target row with the same master and slave. A result of zero or
        // less is treated as no such link.
        int newLinkId = SelectQueryBuilder.Create( companyToActionLink, Database )
        .WithTerm( LinkSystemFields.MasterID, "=", linkInfo.MasterID ).WithTerm( LinkSystemFields.SlaveID, "=", linkInfo.SlaveID )
        .ExecuteInt();
        if ( newLinkId <= 0 )
        {
          FieldValuesQueryBuilder insertQueryBuilder = InsertQueryBuilder.Create( companyToActionLink, Database )
            .SetFieldValue( LinkSystemFields.MasterID, linkInfo.MasterID )
            .SetFieldValue( LinkSystemFields.SlaveID, linkInfo.SlaveID )
            .SetFieldValue( LinkSystemFields.AddedClientViewID, linkInfo.AddedClientViewID )
            .SetFieldValue( LinkSystemFields.DeletedClientViewID, linkInfo.DeletedClientViewID )
            .SetFieldValue( LinkSystemFields.CreatedChangelistID, linkInfo.CreatedChangelistID )
            .SetFieldValue( LinkSystemFields.DeletedChangelistID, linkInfo.DeletedChangelistID );
          // Context is added separately because it must go through Escape as a binary value, not
          // as a plain field value.
          insertQueryBuilder.SetFieldValue(LinkSystemFields.Context, insertQueryBuilder.Escape( linkInfo.Context, ParameterTypeId.Binary ));
          insertQueryBuilder.ExecuteNonQuery( false );
        }
      }
    }
  }
}
