/*
 * On SQL Server 2012 or later, raises the current database's compatibility level to master's level
 * when it is lower; an equal or higher level is left as is. Example: 110 against master's 150
 * becomes 150, while 160 against 150 stays 160. Other servers, or Features that are not
 * SqlServerFeatures, end the action without changes.
 */
using NLog;
using System;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.SqlServer;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class SetDbCompatibilityLevelAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			if (session.Database.DatabaseServer != Common.DatabaseServerType.SqlServer || session.Database.ServerVersion < DatabaseVersions.SqlServer.V2012)
			{
				return;
			}

			int masterDbCompLevel;
			SqlServerFeatures sqlServerFeatures = session.Database.Features as SqlServerFeatures;

            if (sqlServerFeatures != null)
            {
                masterDbCompLevel = sqlServerFeatures.GetDatabaseCompatibilityLevel("master");
            }
            else
            {
                return;
            }  

			if (sqlServerFeatures.DatabaseCompatibilityLevel >= masterDbCompLevel)
				return;

			sqlServerFeatures.DatabaseCompatibilityLevel = masterDbCompLevel;
		}

		public override bool Visible
		{
			get { return false; }
		}

		public override String ActionComment
		{
			get { return Texts.SetDbCompatibilityLevelAction; }
		}
	}
}
