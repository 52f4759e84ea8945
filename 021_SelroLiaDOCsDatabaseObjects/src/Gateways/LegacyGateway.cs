/*
 * Finds the slave files linked to a master file in the legacy fragments table and returns each
 * one's id, four integer ids and file path. A single query reads the fragment rows and embeds a
 * subquery on the files parameter group to fetch the path, counting only files in the valid server
 * state. Rows with no such path are skipped. If the legacy table is missing, an empty list comes
 * back without any query being run.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class LegacyGateway : Gateway
	{
		public LegacyGateway(DatabaseGateway database, ClientSessionData session) : base(database, session) { }

		public List<LegacySlaveFileInfo> GetLegacySlaveFileInfo(Guid masterFileGuid)
		{
			List<LegacySlaveFileInfo> slaveFiles = new List<LegacySlaveFileInfo>();

			using (new DatabaseSession(Database))
			{
				// The legacy table may not exist in every database. In that case the still-empty
				// list is returned.
				if(!TableExistCache.Instance.CheckTableExists<LegacyTable>(Database, LegacyTable.LegacyFragments))
					return slaveFiles;

				SelectQueryBuilder slaveQueryBuilder = SelectQueryBuilder.Create<LegacyTable>(LegacyTable.LegacyFragments, "lf", Database);
				slaveQueryBuilder.AddField<LegacyFragments>("lf", LegacyFragments.SlaveFileID);
				slaveQueryBuilder.AddField<LegacyFragments>("lf", LegacyFragments.Id1);
				slaveQueryBuilder.AddField<LegacyFragments>("lf", LegacyFragments.Id2);
				slaveQueryBuilder.AddField<LegacyFragments>("lf", LegacyFragments.Id3);
				slaveQueryBuilder.AddField<LegacyFragments>("lf", LegacyFragments.Id4);

				ParameterGroupsGateway pgGateway = new ParameterGroupsGateway(this);
				ParameterGroup pgFiles = pgGateway.GetParameterGroup(SystemParameterGroups.Files, true, true, true, true);
				SelectQueryBuilder filesQueryBuilder = SelectQueryBuilder.Create(pgFiles, "f", Database);
				filesQueryBuilder.AddField("f", pgFiles.Parameters.Find(SystemFileReferenceFields.Path));
				// This term ties the subquery to each outer fragment row through its slave file
				// id.
				filesQueryBuilder.Where.AddTerm("f", SystemFields.Id, "=", "lf", LegacyFragments.SlaveFileID);
				filesQueryBuilder.Where.AddTerm("f", SystemFields.ServerState, "=", (int)ServerFileStates.Valid);
				// The subquery becomes the sixth column, index 5. It is null when no valid file
				// row matches.
				slaveQueryBuilder.AddFieldQuery(filesQueryBuilder, null);

				slaveQueryBuilder.Where.AddTerm("lf", LegacyFragments.MasterFileID, "=", slaveQueryBuilder.Escape(masterFileGuid));

				using (System.Data.Common.DbDataReader reader = slaveQueryBuilder.ExecuteReader())
				{
					while (reader.Read())
					{
						// A null path means the slave file is missing or not valid, so the row is
						// left out.
						if (reader.IsDBNull(5))
							continue;

						LegacySlaveFileInfo fileInfo = new LegacySlaveFileInfo();
						fileInfo.SlaveFileGuid = reader.GetGuid(0);
						// Columns 1 to 4 hold Id1 to Id4, in the order they were added above.
						fileInfo.Ids = new[] { reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3), reader.GetInt32(4) };
						fileInfo.SlaveFilePath = reader.GetString(5);
						slaveFiles.Add(fileInfo);
					}
				}
			}

			return slaveFiles;
		}

		/// <summary>
		/// Used for addressing fields in the legacy fragments table
		/// </summary>
		enum LegacyFragments
		{
			MasterFileID,
			SlaveFileID,
			Id1,
			Id2,
			Id3,
			Id4,
			FragmentGuid,
			InsertContext
		}

		/// <summary>
		/// Used for addressing tables
		/// </summary>
		enum LegacyTable
		{
			LegacyFragments
		}
	}
}
