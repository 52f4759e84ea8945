/*
 * Keeps a two-way, in-memory map between objects in a source store and the objects created for
 * them in a destination database, and persists it to a "LegacyObjects" table. A first lookup or
 * insert calls Load, which creates or rebuilds the table through Created and then reads the rows
 * that match the current source and destination group filters. Each mapping is indexed three ways:
 * by source GUID, by destination GUID and by a compare code built from the source ID and both
 * group GUIDs. Insert writes to the table first and then updates the three indexes, while Add and
 * Clear change only the in-memory indexes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Converter.Legacy
{
	public class LegacyObjects : IEnumerable<LegacyObjects.LegacyObject>
	{
		/// <summary>
		/// One mapping row; the group GUIDs and the compare code are fixed at construction, so
		/// changing sourceObjectID afterwards leaves the compare code unchanged.
		/// </summary>
		public class LegacyObject
		{
			public Guid sourceObjectGUID { get; private set; }
			public Guid sourceGroupGUID { get; private set; }
			public int sourceObjectID;
			public Guid destinaitionGroupGUID { get; private set; }
			public Guid destinaitionObjectGUID;
			int _pk;
			public int alternativeId;

			/// <summary>
			/// Returns the stored key when one has been set; otherwise it falls back to
			/// sourceObjectID. For example, with sourceObjectID 42 and no key set, PK is 42; after
			/// an insert returns identity 7, PK is 7.
			/// </summary>
			public int PK
			{
				get
				{
					if (_pk != 0)
						return _pk;
					return sourceObjectID;
				}
				set { _pk = value; }
			}

			/// <summary>
			/// Built once in the constructor as "id/sourceGroup/destinationGroup", e.g. "42/{source
			/// group}/{destination group}", and used as the key of compareObjects.
			/// </summary>
			string _compareCode;

			public string GetCompareCode()
			{
				return _compareCode;
			}

			public SourceImportRec import = SourceImport.auto;


			public LegacyObject(Guid SourceObjectGUID, Guid SourceGroupGUID, int SourceObjectID, Guid DestinaitionGroupGUID, Guid DestinaitionObjectGUID, SourceImportRec Import, int AlternativeId)
			{
				sourceObjectGUID = SourceObjectGUID;
				sourceGroupGUID = SourceGroupGUID;
				sourceObjectID = SourceObjectID;
				destinaitionGroupGUID = DestinaitionGroupGUID;
				destinaitionObjectGUID = DestinaitionObjectGUID;
				import = Import;
				alternativeId = AlternativeId;

				_compareCode = string.Format("{0}/{1}/{2}", sourceObjectID, sourceGroupGUID, destinaitionGroupGUID);

			}

		}

		/// <summary>
		/// The three indexes over the same objects; Add overwrites by key, so objects that share a
		/// destination GUID (such as Guid.Empty) or a compare code keep only the last one in that
		/// index.
		/// </summary>
		private Dictionary<Guid, LegacyObject> sourceObjects;
		private Dictionary<Guid, LegacyObject> destinationObjects;
		private Dictionary<string, LegacyObject> compareObjects;

		private DatabaseGateway _database;

		/// <summary>
		/// Setting either group drops all cached mappings, so the next lookup reloads using the new
		/// filter.
		/// </summary>
		public Guid SourceGroup
		{
			get
			{
				return _sourceGroup;
			}
			set
			{
				_sourceGroup = value;
				Clear();
			}
		}

		public Guid DestinationGroup
		{
			get
			{
				return _destinationGroup;
			}
			set
			{
				_destinationGroup = value;
				Clear();
			}
		}

		private bool _created;
		private Guid _sourceGroup;
		private Guid _destinationGroup;

		private bool _loaded;
		private string _tableName;


		/// <summary>
		/// Both constructors only set up empty indexes and the group filters; no database access
		/// happens until Created or Load is used.
		/// </summary>
		public LegacyObjects(DatabaseSession DestinationDatabaseSession, Guid sourceGroupGUID, Guid destinaitionGroupGUID)
		{
			_database = DestinationDatabaseSession.Database;
			_tableName = "LegacyObjects";

			sourceObjects = new Dictionary<Guid, LegacyObject>();
			destinationObjects = new Dictionary<Guid, LegacyObject>();
			compareObjects = new Dictionary<string, LegacyObject>();

			_sourceGroup = sourceGroupGUID;
			_destinationGroup = destinaitionGroupGUID;

		}

		public LegacyObjects(DatabaseGateway database, Guid sourceGroupGUID, Guid destinaitionGroupGUID)
		{
			_database = database;
			_tableName = "LegacyObjects";

			sourceObjects = new Dictionary<Guid, LegacyObject>();
			destinationObjects = new Dictionary<Guid, LegacyObject>();
			compareObjects = new Dictionary<string, LegacyObject>();

			_sourceGroup = sourceGroupGUID;
			_destinationGroup = destinaitionGroupGUID;
		}

		/// <summary>
		/// Checks and builds the table once per instance; CreateTable returns true on every path,
		/// so later reads skip the database.
		/// </summary>
		public bool Created
		{
			get
			{
				if (!_created)
				{
					_created = CreateTable();
				}
				return _created;
			}
		}

		/// <summary>
		/// Defines an identity Id as primary key and non-null columns whose defaults are a new GUID
		/// or "0"; it does nothing when the existence cache already reports the table.
		/// </summary>
		private bool CreateTableStructure()
		{
			using (DatabaseSession session = new DatabaseSession(_database))
			{
				if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
				{
					CreateTableQueryBuilder CreateQuery = new CreateTableQueryBuilder(_tableName, _database);
					CreateQuery.AddIndentityField(SystemFields.Id, ParameterTypeId.Int, 1, 0, 1);
					CreateQuery.SetPrimaryKey(null, SystemFields.Id.ToString());
					CreateQuery.AddField("sourceObjectGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
					CreateQuery.AddField("sourceGroupGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
					CreateQuery.AddField("destinaitionObjectGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
					CreateQuery.AddField("destinaitionGroupGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
					CreateQuery.AddField("sourceObjectID", ParameterTypeId.Int, -1, false, "0");
					CreateQuery.AddField("import", ParameterTypeId.Int, -1, false, "0");
					CreateQuery.AddField("AlternativeId", ParameterTypeId.Int, -1, false, "0");
					CreateQuery.ExecuteNonQuery();
				}
			return true;
			}
		}

		/// <summary>
		/// A missing table is created; an existing table without the AlternativeId column is
		/// dropped and recreated, which discards every stored mapping in it.
		/// </summary>
		private bool CreateTable()
		{
			using (DatabaseSession session = new DatabaseSession(_database))
			{
				if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
				{
					return CreateTableStructure();
				}
				else
				{
					if (!TableColumnsExistCache.Instance.CheckColumnExists(_database, _tableName, "AlternativeId"))
					{
						DropTableQueryBuilder DropQuery = new DropTableQueryBuilder(_tableName, _database);
						DropQuery.ExecuteNonQuery();

						CreateTableStructure();
					}
				}


				return true;
			}
		}

		/// <summary>
		/// Returns Guid.Empty when no mapping is known for the source GUID, so callers cannot tell
		/// a missing mapping from one stored with an empty destination.
		/// </summary>
		public Guid FindDestinationObjectGuid(Guid sourceObjectGUID)
		{
			LegacyObject legacyObject = FindSourceObject(sourceObjectGUID);
			if (legacyObject != null)
				return legacyObject.destinaitionObjectGUID;
			else
				return Guid.Empty;
		}



		public Guid FindDestinationObjectGuid(int ObjectID)
		{
			LegacyObject legacyObject = FindSourceObject(ObjectID);
			if (legacyObject != null)
				return legacyObject.destinaitionObjectGUID;
			else
				return Guid.Empty;
		}

		public LegacyObject FindSourceObject(int sourceObjectID)
		{
			if (!_loaded)
				Load();

			// This search loads the stored mappings first when they are not yet in memory. With
			// duplicate IDs, whichever entry the dictionary yields
			// first is returned.
			return sourceObjects.FirstOrDefault(le => le.Value.sourceObjectID == sourceObjectID).Value;
		}

		/// <summary>
		/// Direct dictionary lookup by source GUID; returns null when absent.
		/// </summary>
		public LegacyObject FindSourceObject(Guid ObjectGUID)
		{
			if (!_loaded)
				Load();
			LegacyObject legacyObject = null;
			sourceObjects.TryGetValue(ObjectGUID, out legacyObject);
			return legacyObject;
		}

		public LegacyObject FindDestinationObject(int ObjectID)
		{

			// Despite its name this searches the source map by source object ID, the same as
			// FindSourceObject(int), but does not trigger a load.
			return sourceObjects.FirstOrDefault(le => le.Value.sourceObjectID == ObjectID).Value;
		}

		/// <summary>
		/// Looks only at the in-memory compareObjects and does not call Load, so it finds nothing
		/// until mappings are loaded or added.
		/// </summary>
		public LegacyObject FindComparedObject(int sourceObjectID, Guid sourceGroupGUID, Guid destinaitionGroupGUID)
		{
			// A temporary object is built only to produce the compare code in the same format that
			// Add uses as the key.
			LegacyObject legacyObject = new LegacyObject(Guid.Empty, sourceGroupGUID, sourceObjectID, destinaitionGroupGUID, Guid.Empty, SourceImport.auto, 0);
			LegacyObject rreturn;
			if (compareObjects.TryGetValue(legacyObject.GetCompareCode(), out rreturn))
				if (rreturn != null)
					return rreturn;
			return null;
		}

		/// <summary>
		/// Lookup by destination GUID after loading; with several objects sharing that GUID, the
		/// one added last is returned.
		/// </summary>
		public LegacyObject FindDestinationObject(Guid ObjectGUID)
		{
			if (!_loaded)
				Load();
			LegacyObject legacyObject = null;
			destinationObjects.TryGetValue(ObjectGUID, out legacyObject);
			return legacyObject;
		}

		/// <summary>
		/// Writes the mapping to the table and then to the indexes, loading first so the existence
		/// check sees the stored rows that match the group filters.
		/// </summary>
		public LegacyObject Insert(LegacyObject legacyObject)
		{
			if (!_loaded) Load();
			using (new DatabaseSession(_database))
			{

				// An unknown source GUID becomes a new row; a known one updates the row that
				// matches its source GUID and both groups.
				if (FindSourceObject(legacyObject.sourceObjectGUID) == null)
				{
					InsertQueryBuilder InsertQuery = InsertQueryBuilder.Create(_tableName, _database);
					InsertQuery.ReturnIdentity = true;
					InsertQuery.SetFieldValue("sourceGroupGUID", InsertQuery.Escape(legacyObject.sourceGroupGUID));
					InsertQuery.SetFieldValue("sourceObjectGUID", InsertQuery.Escape(legacyObject.sourceObjectGUID));
					InsertQuery.SetFieldValue("destinaitionGroupGUID", InsertQuery.Escape(legacyObject.destinaitionGroupGUID));
					InsertQuery.SetFieldValue("destinaitionObjectGUID", InsertQuery.Escape(legacyObject.destinaitionObjectGUID));
					InsertQuery.SetFieldValue("sourceObjectID", InsertQuery.Escape(legacyObject.sourceObjectID));
					InsertQuery.SetFieldValue("import", InsertQuery.Escape(legacyObject.import.Value));
					InsertQuery.SetFieldValue("AlternativeId", InsertQuery.Escape(legacyObject.alternativeId));

					// The identity value returned by the insert becomes the object's PK, replacing
					// the sourceObjectID fallback.
					legacyObject.PK = InsertQuery.ExecuteInt();
				}
				else
				{
					UpdateQueryBuilder UpdateQuery = UpdateQueryBuilder.Create(_tableName, _database);
					UpdateQuery.Where.AddTerm("sourceGroupGUID", "=", UpdateQuery.Escape(legacyObject.sourceGroupGUID));
					UpdateQuery.Where.AddTerm("sourceObjectGUID", "=", UpdateQuery.Escape(legacyObject.sourceObjectGUID));
					UpdateQuery.Where.AddTerm("destinaitionGroupGUID", "=", UpdateQuery.Escape(legacyObject.destinaitionGroupGUID));
					UpdateQuery.SetFieldValue("destinaitionObjectGUID", UpdateQuery.Escape(legacyObject.destinaitionObjectGUID));
					UpdateQuery.SetFieldValue("sourceObjectID", UpdateQuery.Escape(legacyObject.sourceObjectID));
					UpdateQuery.SetFieldValue("import", UpdateQuery.Escape(legacyObject.import.Value));
					UpdateQuery.SetFieldValue("AlternativeId", UpdateQuery.Escape(legacyObject.alternativeId));
					UpdateQuery.ExecuteNonQuery();
				}
			}

			// The indexes are updated on both paths, replacing any earlier object with the same
			// source GUID, destination GUID or compare code.
			Add(legacyObject);

			return legacyObject;
		}

		public LegacyObject Insert(Guid sourceObjectGUID, Guid sourceGroupGUID, int sourceObjectID, Guid destinaitionGroupGUID, Guid destinaitionObjectGUID, SourceImportRec import, int alternativeId)
		{
			return Insert(new LegacyObject(sourceObjectGUID, sourceGroupGUID, sourceObjectID, destinaitionGroupGUID, destinaitionObjectGUID, import, alternativeId));
		}

		/// <summary>
		/// Reads the table once; the column order set by the AddField calls fixes the reader
		/// indexes used below (0 source GUID, 1 source group, 2 ID, 3 destination group, 4
		/// destination GUID, 5 import, 6 Id, 7 AlternativeId).
		/// </summary>
		public void Load()
		{
			if (Created && !_loaded)
			{
				SelectQueryBuilder SelectQuery = SelectQueryBuilder.Create(_tableName, _database);
				SelectQuery.AddField("sourceObjectGUID");
				SelectQuery.AddField("sourceGroupGUID");
				SelectQuery.AddField("sourceObjectID");
				SelectQuery.AddField("destinaitionGroupGUID");
				SelectQuery.AddField("destinaitionObjectGUID");
				SelectQuery.AddField("import");
				SelectQuery.AddField(SystemFields.Id.ToString());
				SelectQuery.AddField("AlternativeId");

				// Guid.Empty for a group means no filter on it, so every row for that side is
				// loaded.
				if (_sourceGroup != Guid.Empty)
				{
					SelectQuery.Where.AddTerm("SourceGroupGUID", "=", SelectQuery.Escape(_sourceGroup));
				}
				if (_destinationGroup != Guid.Empty)
				{
					SelectQuery.Where.AddTerm("DestinaitionGroupGUID", "=", SelectQuery.Escape(_destinationGroup));
				}

				using (new DatabaseSession(_database))
				{

					using (DbDataReader Reader = SelectQuery.ExecuteReader())
						while (Reader.Read())
						{
							// Rows missing the source GUID, source group or destination group are
							// skipped; other missing values fall back to 0 or Guid.Empty.
							if (!Reader.IsDBNull(0) && !Reader.IsDBNull(1) && !Reader.IsDBNull(3))
							{
								Guid sourceObjectGUID = Reader.GetGuid(0);
								Guid sourceGroupGUID = Reader.GetGuid(1);
								int sourceObjectID = Reader.IsDBNull(2) ? 0 : Reader.GetInt32(2);
								Guid destinaitionGroupGUID = Reader.GetGuid(3);
								Guid destinaitionObjectGUID = Reader.IsDBNull(4) ? Guid.Empty : Reader.GetGuid(4);
								SourceImportRec import = SourceImport.auto;
								// An import value of 0 or null keeps SourceImport.auto; only
								// positive values are resolved with GetByID.
								if (!Reader.IsDBNull(5))
									if (Reader.GetInt32(5) > 0)
										import = SourceImport.GetByID(Reader.GetInt32(5));
								int pk = Reader.IsDBNull(6) ? 0 : Reader.GetInt32(6);
								int alternativeId = Reader.IsDBNull(7) ? 0 : Reader.GetInt32(7);

								LegacyObject legacyObject = new LegacyObject(
									sourceObjectGUID, sourceGroupGUID, sourceObjectID,
									destinaitionGroupGUID, destinaitionObjectGUID, import, alternativeId);
								legacyObject.PK = pk;

								Add(legacyObject);
							}
						}
					// Marked loaded even when no rows matched, so an empty table does not cause
					// repeated queries.
					_loaded = true;
				}
			}
		}

		/// <summary>
		/// Clears only memory; the table rows stay, and the next lookup reloads them.
		/// </summary>
		public void Clear()
		{
			_loaded = false;

			sourceObjects.Clear();
			destinationObjects.Clear();
			compareObjects.Clear();

		}

		/// <summary>
		/// Registers the object in all three indexes without touching the database.
		/// </summary>
		public bool Add(LegacyObject legacyObject)
		{
			sourceObjects[legacyObject.sourceObjectGUID] = legacyObject;
			destinationObjects[legacyObject.destinaitionObjectGUID] = legacyObject;
			compareObjects[legacyObject.GetCompareCode()] = legacyObject;
			return true;
		}

		public bool Add(Guid sourceObjectGUID, Guid sourceGroupGUID, int sourceObjectID, Guid destinaitionGroupGUID, Guid destinaitionObjectGUID, SourceImportRec import, int Pk, int AlternativeId)
		{
			var le = new LegacyObject(sourceObjectGUID, sourceGroupGUID, sourceObjectID, destinaitionGroupGUID, destinaitionObjectGUID, import, AlternativeId);
			le.PK = Pk;

			return Add(le);
		}

		/// <summary>
		/// Enumerates the compare-code index, so objects replaced there by a later object with the
		/// same code are not returned.
		/// </summary>
		public IEnumerator<LegacyObject> GetEnumerator()
		{
			return compareObjects.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
