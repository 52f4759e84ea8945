/*
 * Converts legacy access types from a source SQL database into access groups in the destination
 * database and records which new group each old access ID became. ExecuteMerge calls MergeType
 * four times, once per pairing of source table (AccessType, AccessType_Refrence) and destination
 * kind (command groups, command objects). For each source row, MergeType reads the valid
 * operations and turns them into new command IDs through one of four static maps. It marks every
 * other command of that kind as forbidden, then reuses a matching cached group or saves a new one.
 * The old-to-new pairs collect in _List, which Find searches and which Merged checks to stop a
 * second run.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Collections.Generic;

using SelroLia.DOCs;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.Converter.Legacy
{
	internal class LegacyAccessTypes
	{
		/// <summary>
		/// The value is passed as the second argument of CheckOperationsInAccess and, together with
		/// AccessType, picks which map translates operations.
		/// </summary>
		internal enum SourceType : short
		{
			Documents = 0,
			Refrence = 1
		}
		/// <summary>
		/// These values are also the TypeId saved on new groups and the group type passed to
		/// GetGroups: 1 for command groups, 2 for command objects.
		/// </summary>
		internal enum AccessType : short
		{
			CommandGroups = 1,
			CommandObjects = 2
		}
		/// <summary>
		/// One recorded mapping holds a legacy access ID, the destination group ID it was matched
		/// to or saved as, and the destination kind it belongs to.
		/// </summary>
		private class LegacyType
		{
			public int OldTypeID, NewTypeID;
			public AccessType DestinationType;

			public LegacyType(int oldTypeID, int newTypeID, AccessType destinationType)
			{
				OldTypeID = oldTypeID;
				NewTypeID = newTypeID;
				DestinationType = destinationType;
			}
		}

		#region Карты команд
		/// <summary>
		/// Each map translates a legacy operation ID to a new command ID. Its static constructor
		/// fills the table once, and Find returns 0 for an unlisted ID, which MergeType treats as
		/// no command.
		/// </summary>
		private static class RefrenceCommandMap
		{
			private static Dictionary<int, int> _map;

			static RefrenceCommandMap()
			{
				_map = new Dictionary<int, int>(4);
				AddInfo(2, 11);
				AddInfo(3, 10);
				AddInfo(4, 13);
				AddInfo(5, 12);
			}

			private static void AddInfo(int oldID, int newID)
			{
				_map.Add(oldID, newID);
			}

			public static int Find(int oldID)
			{
				int ret = 0;
				// TryGetValue leaves ret at 0 on a miss; for example, old ID 1 is not listed here,
				// so Find(1) returns 0.
				_map.TryGetValue(oldID, out ret);
				return ret;
			}

			public static int GetTypeID => (int)AccessCommandType.Reference;
		}

		private static class RefrenceObjectCommandMap
		{
			private static Dictionary<int, int> _map;

			static RefrenceObjectCommandMap()
			{
				_map = new Dictionary<int, int>(6);
				AddInfo(1, 1);
				AddInfo(2, 3);
				AddInfo(3, 4);
				AddInfo(4, 2);
				AddInfo(5, 6);
				// Old ID 6 has no entry, so a reference operation 6 maps to 0 and is dropped.
				AddInfo(7, 5);
			}

			private static void AddInfo(int oldID, int newID)
			{
				_map.Add(oldID, newID);
			}

			public static int Find(int oldID)
			{
				int ret = 0;
				_map.TryGetValue(oldID, out ret);
				return ret;
			}

			public static int GetTypeID => (int)AccessCommandType.Object;
		}

		private static class DocumentCommandMap
		{
			private static Dictionary<int, int> _map;

			static DocumentCommandMap()
			{
				_map = new Dictionary<int, int>(6);
				AddInfo(1, 10);
				AddInfo(2, 11);
				AddInfo(3, 12);
				AddInfo(4, 13);
			}

			private static void AddInfo(int oldID, int newID)
			{
				_map.Add(oldID, newID);
			}

			public static int Find(int oldID)
			{
				int ret = 0;
				_map.TryGetValue(oldID, out ret);
				return ret;
			}

			public static int GetTypeID => (int)AccessCommandType.Reference;
		}

		private static class DocumentObjectCommandMap
		{
			private static Dictionary<int, int> _map;

			static DocumentObjectCommandMap()
			{
				_map = new Dictionary<int, int>(10);
				AddInfo(1, 2);
				AddInfo(2, 1);
				AddInfo(3, 4);
				// Example: document operation 6 becomes object command 3, while 4, 5, 8 and 10 to
				// 12 have no entry and yield 0.
				AddInfo(6, 3);
				AddInfo(7, 5);
				AddInfo(9, 6);
				AddInfo(13, 7);
				AddInfo(14, 8);
				AddInfo(15, 9);
			}

			private static void AddInfo(int oldID, int newID)
			{
				_map.Add(oldID, newID);
			}

			public static int Find(int oldID)
			{
				int ret = 0;
				_map.TryGetValue(oldID, out ret);
				return ret;
			}

			public static int GetTypeID => (int)AccessCommandType.Object;
		}
		#endregion

		/// <summary>
		/// MergeType fills this across all four passes. AccessType entries come before
		/// AccessType_Refrence ones, so for an ID present in both tables Find returns the
		/// AccessType mapping.
		/// </summary>
		private List<LegacyType> _List = new List<LegacyType>();

		private DatabaseGateway _Sourcedatabase;
		private DatabaseGateway _Destinationdatabase;
        private AccessGateway _AccessGateway;

        /// <summary>
        /// These are cached destination groups of type 1 and type 2, searched by FindAccessType and
        /// refreshed by ReloadGroups.
        /// </summary>
        List<AccessGroup> refrenceGroups;
        List<AccessGroup> RefrenceObjectGroups;
        /// <summary>
        /// These lists hold every command of each kind; any command a legacy group does not allow
        /// is added to its forbidden list.
        /// </summary>
        List<AccessCommandId> listCommandsObjects;
        List<AccessCommandId> listCommandsGroups;

        public LegacyAccessTypes(DatabaseGateway sourcedatabase, DatabaseGateway destinationdatabase, ClientSessionData session)
		{
			_Sourcedatabase = sourcedatabase;
			_Destinationdatabase = destinationdatabase;
            _AccessGateway = new AccessGateway(_Destinationdatabase, session);
            listCommandsObjects = AccessCommandTypeExtensions.GetCommands(AccessCommandType.Object).ToList();
            listCommandsGroups = AccessCommandTypeExtensions.GetCommands(AccessCommandType.Reference).ToList();
            // Groups are loaded here so FindAccessType has lists to search before the first
            // MergeType.
            ReloadGroups();
        }
        public bool Merged
        {
            get
            {
                // This is true once any mapping exists, which makes repeat calls to ExecuteMerge
                // do nothing.
                if (_List.Count() > 0)
                {
                    return true;
                }
                return false;
            }
        }
		/// <summary>
		/// A linear scan returns the first pair matching both the old ID and the destination kind,
		/// or 0 when none matches.
		/// </summary>
		public int Find(int OldID, AccessType destinationType)
		{
			foreach (LegacyType l in _List)
				if ((l.OldTypeID == OldID) && (l.DestinationType == destinationType))
					return l.NewTypeID;
			return 0;
		}

        /// <summary>
        /// Returns the key ID of the first cached group whose allowed list contains all of
        /// oldAccess's allowed commands and whose forbidden list contains all of its forbidden
        /// commands, otherwise 0. The test is containment, so a cached group with extra entries
        /// also matches.
        /// </summary>
        private int FindAccessType(AccessGroup oldAccess, AccessType destinationType)
        {
            List<AccessGroup> refrence = null;
            if (destinationType == AccessType.CommandGroups)
            {
                refrence = refrenceGroups;
            }
            else
            {
                refrence = RefrenceObjectGroups;
            }

            foreach (AccessGroup r in refrence)
            {
                bool isEqual = true;
                foreach (int accOperation in oldAccess.AllowedCommands)
                {
                    // FirstOrDefault yields 0 when nothing matches, so 0 here means the command is
                    // missing from the candidate.
                    if (r.AllowedCommands.FirstOrDefault(op => op == accOperation) == 0)
                    {
                        isEqual = false;
                        break;
                    }
                }
                foreach (int accOperation in oldAccess.ForbiddenCommands)
                {
                    if (r.ForbiddenCommands.FirstOrDefault(op => op == accOperation) == 0)
                    {
                        isEqual = false;
                        break;
                    }
                }
                if (isEqual)
                {
                    return r.Key.Id;
                }
            }
            return 0;
        }

        private int AddAccessType(AccessGroup oldAccess, AccessType destinationType)
        {
            // Clears the legacy access ID the group was built with and stamps the destination kind
            // before saving; the ID the gateway returns is used as the new mapping.
            oldAccess.Key.Id = 0;
            oldAccess.TypeId = (int)(short)destinationType;
            return _AccessGateway.SaveGroup(oldAccess, true).Id;
        }
        public void MergeType(SourceType type, AccessType destinationType, string query)
		{
            int oldID;
            // The outer session streams legacy rows, and rows with a null ID or null name are
            // skipped.
            using (DatabaseSession sourceDatabaseSession = new DatabaseSession(DatabaseGateway.CreateSqlGateway(
                _Sourcedatabase.ServerName,
                _Sourcedatabase.DatabaseName,
                _Sourcedatabase.UserName,
                _Sourcedatabase.Password)))
            {
				using (DbDataReader sourceReader = sourceDatabaseSession.Database.ExecuteReader(query))
				{
					while (sourceReader.Read())
						if ((!sourceReader.IsDBNull(0)) && (!sourceReader.IsDBNull(1)))
						{
                            oldID = sourceReader.GetInt32(0);
							AccessGroup accessGroup = new AccessGroup(oldID, Guid.NewGuid());
							accessGroup.Name = sourceReader.GetString(1);

                            // A separate session is opened for each row's operations query while
                            // the outer reader is still open.
                            using (DatabaseSession readSession = new DatabaseSession(DatabaseGateway.CreateSqlGateway(
                                                _Sourcedatabase.ServerName,
                                                _Sourcedatabase.DatabaseName,
                                                _Sourcedatabase.UserName,
                                                _Sourcedatabase.Password)))
                            {
                                // Only operations flagged valid are read; the type argument is 0
                                // for AccessType and 1 for AccessType_Refrence.
                                string selOperationsQuery = string.Format("select OperationID,OperationValid from dbo.[CheckOperationsInAccess]({0},{1}) where OperationValid = 1", oldID, (short)type);
								using (DbDataReader rd = readSession.Database.ExecuteReader(selOperationsQuery))
								{
									while (rd.Read())
									{
										int operationid = rd.GetInt32(0);
										int itmpid = 0;
                                        // The map depends on both kinds: Documents with
                                        // CommandObjects maps operation 9 to 6, while Refrence
                                        // with CommandGroups maps 4 to 13.
                                        if ((short)type == (int)SourceType.Documents)
                                        {
                                            itmpid = (destinationType == AccessType.CommandObjects) ?
                                                DocumentObjectCommandMap.Find(operationid) : DocumentCommandMap.Find(operationid);
                                        }
                                        else
                                        {
                                            itmpid = (destinationType == AccessType.CommandObjects) ?
                                               RefrenceObjectCommandMap.Find(operationid) : RefrenceCommandMap.Find(operationid);
                                        }
										// Unmapped operations return 0 and are left out, so a row
										// with none mapped ends up with every command forbidden.
										if (itmpid >0 )
										    accessGroup.AllowedCommands.Add(itmpid);

                                    }
								}
                            }
                            // Allowed and forbidden together then cover every command of the
                            // destination kind, which is what FindAccessType compares.
                            if (destinationType == AccessType.CommandObjects)
                            {
                                foreach(AccessCommandId cm in listCommandsObjects)
                                {
                                    if (!accessGroup.AllowedCommands.Contains((int)cm))
                                    {
                                        accessGroup.ForbiddenCommands.Add((int)cm);
                                    }
                                }
                            }
                            else
                            {
                                foreach (AccessCommandId cm in listCommandsGroups)
                                {
                                    if (!accessGroup.AllowedCommands.Contains((int)cm))
                                    {
                                        accessGroup.ForbiddenCommands.Add((int)cm);
                                    }
                                }
                            }

                            int groupid = FindAccessType(accessGroup, destinationType);
                            if (groupid > 0)
                            {
                                _List.Add(new LegacyType(oldID, groupid, destinationType));
                            }
                            else
                            {
                                // After saving, the caches are reloaded so later rows with the
                                // same command set match this group instead of creating another.
                                _List.Add(new LegacyType(oldID, AddAccessType(accessGroup, destinationType), destinationType));
                                ReloadGroups();
                            }
                        }
				}
            }
		}

		public void ExecuteMerge()
		{
			if (!Merged)
			{
				string query = "";

                // Both passes over a table reuse the same query, so each legacy row yields one
                // command-group mapping and one command-object mapping.
                query = string.Format(@"select AccessID,AccessName from AccessType ");
                MergeType(SourceType.Documents, AccessType.CommandGroups, query);
                MergeType(SourceType.Documents, AccessType.CommandObjects, query);

                query = string.Format(@"select AccessID,AccessName from AccessType_Refrence ");
                MergeType(SourceType.Refrence, AccessType.CommandGroups, query);
                MergeType(SourceType.Refrence, AccessType.CommandObjects, query);
            }
        }

		/// <summary>
		/// Wraps a single user and group pair in an array and passes it to SetAccess along with the
		/// reference and object IDs, 0 and null.
		/// </summary>
		public void AddObjectAccess(int referenceid, int objectId, int userId, int accessGroupId)
		{
			var accessObject = new[]
			{
				new AccessObject
				{
					UserId = userId,
					GroupId = accessGroupId
				}
			};
            _AccessGateway.SetAccess(referenceid, objectId, 0, accessObject, null);
        }

        private void ReloadGroups()
        {
            // Type 1 groups serve CommandGroups lookups and type 2 groups serve CommandObjects,
            // matching the TypeId that AddAccessType writes.
            refrenceGroups = _AccessGateway.GetGroups(1, 0, 0);
            RefrenceObjectGroups = _AccessGateway.GetGroups(2, 0, 0);
        }
    }
}
