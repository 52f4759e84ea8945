/*
 * Copies access rights from a legacy source database into the destination database, one imported
 * reference group at a time. Run loads the legacy group mapping and makes sure the legacy access
 * types are merged, merging them itself when none were passed in. It also requires the Users
 * reference to be among the imported references. For each other imported reference it reads access
 * rows from the source, maps old user, object and access IDs to new ones, and stores each row
 * whose IDs all map.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.Properties;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.Converter.Actions
{
	internal class ImportRefrenceAccessAction : SetupAction
	{
		private SqlDatabaseGateway _SourceDatabase;
		ImportContext _context;
		LegacyAccessTypes _legacyAccess;
		ImportedRefrenceList _refrenceList;
		/// <summary>
		/// Together these choose which source rows are read: both true reads all rows, only
		/// _refrenceAccess reads group-level rows (DocID = 0), and only _objectAccess reads
		/// object-level rows (DocID not 0).
		/// </summary>
		bool _refrenceAccess;
		bool _objectAccess;
		private string _SourceServerName { get; set; }
		private string _SourceDbName { get; set; }
		private string _SourceUserLogin { get; set; }
		private string _SourceUserPassword { get; set; }

		public ImportRefrenceAccessAction(ImportContext context, string SourceServerName, string SourceDbName, string SourceUserLogin, string SourceUserPassword,
			ImportedRefrenceList refrenceList, LegacyAccessTypes legacyAccess,
			bool refrenceAccess, bool objectAccess)
		{
			_context = context;
			_SourceServerName = SourceServerName;
			_SourceDbName = SourceDbName;
			_SourceUserLogin = SourceUserLogin;
			_SourceUserPassword = SourceUserPassword;
			// Used only when Run has to build and merge the access type map itself.
			_SourceDatabase = DatabaseGateway.CreateSqlGateway(_SourceServerName, _SourceDbName, SourceUserLogin, SourceUserPassword);
			_legacyAccess = legacyAccess;
			_refrenceList = refrenceList;
			_refrenceAccess = refrenceAccess;
			_objectAccess = objectAccess;
		}

		protected override void Run(DatabaseSession DestinationDatabaseSession)
		{
			LegacyGroups groups = new LegacyGroups(DestinationDatabaseSession);
			groups.Load();
			// A caller-supplied map is reused as is; nothing below runs unless the map reports
			// Merged.
			if (_legacyAccess == null)
			{
				_legacyAccess = new LegacyAccessTypes(_SourceDatabase, DestinationDatabaseSession.Database, this.DefaultSession);
				_legacyAccess.ExecuteMerge();
			}

			if (_legacyAccess.Merged)
			{
				ParameterGroupCache.Clear();
				ParameterGroupsGateway gateway = new ParameterGroupsGateway(DestinationDatabaseSession.Database, this.DefaultSession);
				int UsersscidOLD = 0;
				// Finds the old Users table ID among the references marked for import. A value of
				// 0 means Users is not imported, and Run throws, because old user IDs are mapped
				// within the Users scope.
				foreach (ImportedRefrenceList.OLDRefrence fo in _refrenceList.References)
				{
					if (fo.rowguid == SystemParameterGroups.Users && fo.import)
					{
						UsersscidOLD = fo.partableid;
						break;
					}
				}


				if (UsersscidOLD == 0)
				{
					throw new ArgumentException(Properties.Resources.UsersReferenceWillBeImported);
				}

				// The new Users group ID, passed negated to FindNewObject as the scope for mapping
				// old user IDs.
				int UsersIDNew = ((PrimaryKey)gateway.GetParameterGroup(SystemParameterGroups.Users, true).Key).Id;

				foreach (ImportedRefrenceList.OLDRefrence fo in _refrenceList.References)
				{
					// Users, Units and FileServers, and any reference not marked for import, get
					// no access rows copied.
					if (fo.rowguid == SystemParameterGroups.Users) continue;
					if (fo.rowguid == SystemParameterGroups.Units) continue;
					if (fo.rowguid == SystemParameterGroups.FileServers) continue;
					if (!fo.import) continue;
					foreach (LegacyGroups.LegacyGroup fn in groups.FindNewListAdd(fo.rowguid))
					{
						// Office documents read from DataAccess; every other group reads from
						// DataAccess_Refrence.
						int objRefrInc = fo.rowguid == SystemParameterGroups.OfficeDocuments ? 0 : 1;
						string where;
						if (_refrenceAccess)
						{
							where = _objectAccess ? "" : " and DocID = 0";
						}
						else
						{
							if (_objectAccess)
							{
								where = "and DocID <>0 ";
							}
							else
							{
								where = " and DocID = 0 and DocID <> 0";
							}
						}

						string tableName = objRefrInc == 0 ? "DataAccess" : "DataAccess_Refrence";
						// Each row yields AccessID, UserID and DocID, with nulls read as 0, for
						// the reference's old table ID.
						string query = string.Format("select isNull(AccessID,0),isNull(UserID,0),Isnull(DocID,0) from {0} where  PartableID ={1} {2} ",
							tableName, fo.partableid, where);
						ParameterGroup pg = gateway.GetParameterGroup(fn.NewGuid, true);
						// Groups with no matching destination parameter group are skipped.
						if (pg != null)
						{
							int DatainsID = ((PrimaryKey)pg.Key).Id;

							// Each group opens its own source session and begins it before
							// reading.
							using (var sourceSession = new DatabaseSession(DatabaseGateway.CreateSqlGateway(_SourceServerName, _SourceDbName, _SourceUserLogin, _SourceUserPassword)))
							{
								sourceSession.Database.BeginSession();
								using (var cedr = sourceSession.Database.ExecuteReader(query))
								{
									while (cedr.Read())
									{

										int UIDNew = _context.FindNewObject(cedr.GetInt32(1), -UsersIDNew, ImportedObjectType.Object);
										int DOCOBJNew = cedr.GetInt32(2);
										// A nonzero DocID is an object-level grant. The access ID
										// is mapped through the CommandObjects types, and the
										// object is mapped within the group's scope. For example,
										// the row (5, 12, 40) is stored only if access 5, user 12
										// and object 40 all map to nonzero IDs.
										if (DOCOBJNew != 0)
										{
											int ACCID = _legacyAccess.Find(cedr.GetInt32(0), LegacyAccessTypes.AccessType.CommandObjects);
											DOCOBJNew = _context.FindNewObject(DOCOBJNew, -DatainsID, ImportedObjectType.Object);
											if (ACCID != 0 && UIDNew != 0 && DatainsID != 0 && DOCOBJNew != 0)
											{
												_legacyAccess.AddObjectAccess(DatainsID, DOCOBJNew, UIDNew, ACCID);
											}
										}
										else
										{
											// A DocID of 0 is a group-level grant. Its access ID
											// is mapped through CommandGroups and stored with
											// object 0.
											int ACGroupID = _legacyAccess.Find(cedr.GetInt32(0), LegacyAccessTypes.AccessType.CommandGroups);
											if (ACGroupID != 0 && UIDNew != 0 && DatainsID != 0)
											{
												_legacyAccess.AddObjectAccess(DatainsID, 0, UIDNew, ACGroupID);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// The action's display text comes from a resource string.
		/// </summary>
		public override string ToString()
		{
			return Properties.Resources.ReferenceAccessImport;
		}
	}
}
