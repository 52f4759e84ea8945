/*
 * Moves links between reports and user dialogs out of a link parameter group and into a parameter
 * stored with each report, then deletes the link group. Run first loads four parameter groups and
 * stops if any is missing. A query then maps each report id to the Guid of its linked dialog's
 * class. Each mapping is written with its own update, and a child delete action finally removes
 * the link group.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class ChangeLinkUserDialogToParamInReportsAction : SetupAction
	{
		//Guid Гиперссылки на отчеты из окна Параметры
		private static readonly Guid _reportToUserDialogLink = new Guid("44161fe9-5d72-432b-a8f1-97ffe42d3934");
		//Guid Параметры
		private static readonly Guid _reportParametersGroup = new Guid("2ad66744-a105-4fac-91ae-9be7867fbdae");

		/// <summary>
		/// Parameter in the Parameters group that receives each report's dialog class Guid.
		/// </summary>
		private static readonly Guid _userDialogParam = new Guid("55cc8157-d0ea-4567-8aa3-376cc233f8f6");

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( session.Database, DefaultSession );
			ParameterGroup link = parameterGroupsGateway.GetParameterGroup( _reportToUserDialogLink, true );
			ParameterGroup reports = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.Reports, true );
			ParameterGroup userDialogs = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.UserDialogs, true );
			ParameterGroup parameters = parameterGroupsGateway.GetParameterGroup( _reportParametersGroup, true, true, true, true );

			// With any group missing, nothing is migrated and the link group is not deleted
			// either.
			if( link == null || reports == null || userDialogs == null || parameters == null )
				return;

			// Each link row's master is a report and its slave a user dialog; the dialog's class
			// row supplies the Guid. Column 0 is the report id and column 1 the class Guid.
			SelectQueryBuilder select = SelectQueryBuilder.Create( link, "udl", Database );
			select.Distinct = true;
			select.AddJoin( reports, "reports", JoinType.LeftOuter ).On.AddTerm( "reports", SystemFields.ObjectId, "=", "udl", LinkSystemFields.MasterID );
			select.AddJoin( userDialogs, "userDialogs", JoinType.LeftOuter ).On.AddTerm( "userDialogs", SystemFields.ObjectId, "=", "udl", LinkSystemFields.SlaveID );
			select.AddJoin( SystemTables.Classes, "linkedClass", JoinType.LeftOuter, false ).On.AddTerm( "linkedClass", Classes.PK, "=", "userDialogs", SystemFields.ClassId );
			select.AddField( "reports", SystemFields.ObjectId );
			select.AddField( "linkedClass", Classes.Guid );

			// Holds one class Guid per report id, collected before any update runs.
			Dictionary<int, Guid> dictionary = new Dictionary<int, Guid>();
			using( System.Data.Common.DbDataReader reader = select.ExecuteReader() )
			{
				while( reader.Read() )
				{
					// With left joins, a report, dialog or class that is not found gives a null here,
					// and such rows are skipped.
					if( reader.IsDBNull( 0 ) || reader.IsDBNull( 1 ) )
						continue;
					int reportId = reader.GetInt32( 0 );
					Guid userDialogClassGuid = reader.GetGuid( 1 );

					dictionary.Add( reportId, userDialogClassGuid );
				}
			}

			ParameterInfo param = parameters.Parameters.Find( _userDialogParam );
			foreach( KeyValuePair<int, Guid> pair in dictionary )
			{
				// Writes the Guid to the Parameters row whose ObjectId equals the report id, so
				// report rows and their parameter rows share ids.
				UpdateQueryBuilder update = UpdateQueryBuilder.Create( parameters, Database );
				update.SetFieldValue( param, update.Escape( pair.Value ) );
				update.Where.AddTerm( SystemFields.ObjectId, "=", update.Escape( pair.Key ) );
				update.ExecuteNonQuery();
			}

			// Runs only after every update, so the link data has been read before its group is
			// removed.
			DeleteSystemObjectAction action = DeleteSystemObjectAction.DeleteParameterGroup( _reportToUserDialogLink );
			action.Parent = this;
			action.Run();
		}

		public override string ActionComment
		{
			get
			{
				return ServerResources.Strings.Texts.ChangeLinkUserDialogToParamInReportsAction;
			}
		}
	}
}
