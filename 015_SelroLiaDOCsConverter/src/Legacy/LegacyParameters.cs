/*
 * Keeps a mapping between parameters of a source database and parameters of a destination
 * database. The mapping is stored in a table of the destination database and copied into an
 * in-memory list. The table is created on first use through the Created property, which Load
 * checks before reading the stored rows into the list. Lookups search only the list, so Load or
 * Insert calls must fill it first. Insert methods find the stored row by source group, source
 * parameter, destination group and legacy group ID, then insert it, update it or take its values,
 * and finally cache the result.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Converter.Legacy
{
	public class LegacyParameters
	{
		#region structure

		/// <summary>
		/// One mapping row: source group and parameter, their destination counterparts, the legacy
		/// group ID, import mode, show flag and the table's identity key.
		/// </summary>
		public class LegacyParameter
		{
			public Guid sourceParameterGUID;
			public Guid sourceGroupGUID;
			public Guid destinationParameterGUID;
			public Guid destinaitionGroupGUID;
			public int legacyGroupID;
			private int _pk;
			/// <summary>
			/// Holds whatever the constructor was given until Insert sets it from the new identity
			/// or from the Id of the matching stored row.
			/// </summary>
			public int PK
			{
				get => _pk;
				set => _pk = value;
			}
			/// <summary>
			/// These initial values are always overwritten by the class's single constructor.
			/// </summary>
			public SourceImportRec import = SourceImport.auto;
			public int show = 1;
			public LegacyParameter(Guid SourceGroupGUID, Guid SourceParameterGUID, Guid DestinationParameterGUID, Guid DestinaitionGroupGUID, int LegacyGroupID, SourceImportRec Import, int Show, int PK)
			{
				_pk = PK;
				sourceParameterGUID = SourceParameterGUID;
				sourceGroupGUID = SourceGroupGUID;
				destinationParameterGUID = DestinationParameterGUID;
				destinaitionGroupGUID = DestinaitionGroupGUID;
				legacyGroupID = LegacyGroupID;
				import = Import;
				show = Show;
			}
		}

		#endregion

		/// <summary>
		/// Cache that every Find method searches; Load and Insert fill it, and only Clear empties
		/// it.
		/// </summary>
		private List<LegacyParameter> _parameterList;
		private DatabaseGateway _database;

		public void Clear()
		{
			_parameterList.Clear();
		}

		public LegacyParameters(DatabaseSession DestinationDatabaseSession)
		{
			_database = DestinationDatabaseSession.Database;
			_tableName = "LegacyParameter";
			_parameterList = new List<LegacyParameter>();
		}
		public LegacyParameters(DatabaseGateway database)
		{
			_database = database;
			_tableName = "LegacyParameter";
			_parameterList = new List<LegacyParameter>();
		}

		private bool _created = false;
		/// <summary>
		/// Creates or checks the table on first read; once CreateTable returns true, the result is
		/// kept and the table is not checked again.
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

		string _tableName;

		/// <summary>
		/// Builds the table with an identity primary key Id and the mapping columns. GUID columns
		/// default to a database-generated GUID, legacyGroupID and import to 0, and show to 1. Does
		/// nothing if the table already exists.
		/// </summary>
		private bool CreateTableStructure()
		{

			using (new DatabaseSession(_database))
			{
				//Создание таблицы
				if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
				{
					var query = new CreateTableQueryBuilder(_tableName, _database);

					query.AddIndentityField(SystemFields.Id, ParameterTypeId.Int, 1, 0, 1);
					query.SetPrimaryKey(null, SystemFields.Id.ToString());
					query.AddField("sourceParameterGUID", ParameterTypeId.Guid, -1, false, _database.SystemFunctions.NewGuid());
					query.AddField("sourceGroupGUID", ParameterTypeId.Guid, -1, false, _database.SystemFunctions.NewGuid());

					query.AddField("destinationParameterGUID", ParameterTypeId.Guid, -1, false, _database.SystemFunctions.NewGuid());
					query.AddField("destinaitionGroupGUID", ParameterTypeId.Guid, -1, false, _database.SystemFunctions.NewGuid());
					query.AddField("legacyGroupID", ParameterTypeId.Int, -1, false, "0");
					query.AddField("import", ParameterTypeId.Int, -1, false, "0");
					query.AddField("show", ParameterTypeId.Int, -1, false, "1");
					query.ExecuteNonQuery();
				}
				return true;
			}
		}

		/// <summary>
		/// An existing table without the Id column is dropped with all its rows and then rebuilt,
		/// because Insert and Load read Id as the row key.
		/// </summary>
		private bool CreateTable()
		{
			using (new DatabaseSession(_database))
			{
				if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
				{
					return CreateTableStructure();
				}
				else
				{

					if (!TableColumnsExistCache.Instance.CheckColumnExists(_database, _tableName, SystemFields.Id))
					{
						var query = new DropTableQueryBuilder(_tableName, _database);
						query.ExecuteNonQuery();
						CreateTableStructure();
					}
					return true;
				}
			}
		}

		//Находит GUID параметра в целевой базе данных
		public Guid FindParameterGuid(Guid SourceGroupGUID, Guid SourceParameterGUID, Guid DestinaitionGroupGUID)
		{
			// Matches on the three GUIDs only, ignoring legacyGroupID, and takes the first match.
			// Guid.Empty means no match, so a cached row whose destination GUID is itself empty
			// also reads as absent.
			var parameter = _parameterList.Find(le =>
			{
				return le.sourceGroupGUID == SourceGroupGUID && le.sourceParameterGUID == SourceParameterGUID && le.destinaitionGroupGUID == DestinaitionGroupGUID;
			});
			if (parameter != null) return parameter.destinationParameterGUID;
			return Guid.Empty;
		}

		//Находит GUID параметра в целевой базе данных
		public Guid FindParameterGuid(int legacyGroupID, Guid SourceParameterGUID)
		{
			// Here the key is legacyGroupID plus source parameter, so the source and destination
			// groups are ignored.
			var parameter = FindParameter(legacyGroupID, SourceParameterGUID);
			if (parameter != null)
				return parameter.destinationParameterGUID;
			return Guid.Empty;
		} 

		public LegacyParameter FindParameter(int legacyGroupID, Guid SourceParameterGUID)
		{
			return _parameterList.FirstOrDefault(le =>
			{
				return le.legacyGroupID == legacyGroupID && le.sourceParameterGUID == SourceParameterGUID;
			});
		}

		public List<LegacyParameter> FindParameters(Guid SourceParameterGUID)
		{
			// Returns every cached mapping of the source parameter across all groups, or an empty
			// list when there is none.
			return _parameterList.Where(LegacyParameter => LegacyParameter.sourceParameterGUID == SourceParameterGUID).ToList();
		}

		public LegacyParameter InsertOrUpdate(LegacyParameter parameter)
		{
			// Values of the passed object overwrite a matching stored row.
			return Insert(parameter, true);
		}

		/// <summary>
		/// With no matching row, inserts one and takes the new identity as PK. With a match, PK
		/// comes from that row; then changeOnExists either writes the object's values to the row
		/// or, when false, copies the row's stored values into the object. The passed object is
		/// changed in place and returned.
		/// </summary>
		public LegacyParameter Insert(LegacyParameter parameter, bool changeOnExists)
		{
			var query = SelectQueryBuilder.Create(_tableName, _database);
			query = SelectQueryBuilder.Create(_tableName, _database);
			query = SelectQueryBuilder.Create(_tableName, _database);
			query.AddField("destinationParameterGUID");
			query.AddField("legacyGroupID");
			query.AddField("import");
			query.AddField("show");
			query.AddField(SystemFields.Id.ToString());

			// The lookup uses four columns, while the cache identity uses three GUIDs. Rows that
			// differ only by legacyGroupID are therefore separate in the table but count as one
			// entry in the list.
			query.Where.AddTerm("SourceGroupGUID", "=", query.Escape(parameter.sourceGroupGUID));
			query.Where.AddTerm("sourceParameterGUID", "=", query.Escape(parameter.sourceParameterGUID));

			query.Where.AddTerm("DestinaitionGroupGUID", "=", query.Escape(parameter.destinaitionGroupGUID));
			query.Where.AddTerm("legacyGroupID", "=", parameter.legacyGroupID);
			using (new DatabaseSession(_database))
			{
				DbDataReader dr = query.ExecuteReader();
				if (!dr.HasRows)
				{
					// Closing the reader first keeps it from staying open while the insert runs in
					// the same session.
					dr.Close();
					//Insert

					var ins_query = InsertQueryBuilder.Create(_tableName, _database);
					ins_query.ReturnIdentity = true;
					ins_query.SetFieldValue("SourceGroupGUID", ins_query.Escape(parameter.sourceGroupGUID));
					ins_query.SetFieldValue("sourceParameterGUID", ins_query.Escape(parameter.sourceParameterGUID));

					ins_query.SetFieldValue("destinationParameterGUID", ins_query.Escape(parameter.destinationParameterGUID));
					ins_query.SetFieldValue("DestinaitionGroupGUID", ins_query.Escape(parameter.destinaitionGroupGUID));
					ins_query.SetFieldValue("legacyGroupID", ins_query.Escape(parameter.legacyGroupID));
					// The import mode is stored as its integer Value; Load maps it back with
					// SourceImport.GetByID.
					ins_query.SetFieldValue("import", ins_query.Escape(parameter.import.Value));
					ins_query.SetFieldValue("show", ins_query.Escape(parameter.show));
					parameter.PK = ins_query.ExecuteInt();
				}
				else
				{
					// Only the first matching row is read.
					dr.Read();
					parameter.PK = dr.GetInt32(dr.GetOrdinal(SystemFields.Id.ToString()));
					var destinationParameterGUID = dr.GetGuid(dr.GetOrdinal("destinationParameterGUID"));
					var legacyGroupID = dr.GetInt32(dr.GetOrdinal("legacyGroupID"));
					var import = dr.GetInt32(dr.GetOrdinal("import"));
					var show = dr.GetInt32(dr.GetOrdinal("show"));
					// Reader values are copied out before closing, because the update branch
					// issues another command.
					dr.Close();
					if (changeOnExists)
					{
						//Update
						var upd_query = UpdateQueryBuilder.Create(_tableName, _database);
						upd_query.Where.AddTerm("SourceGroupGUID", "=", upd_query.Escape(parameter.sourceGroupGUID));
						upd_query.Where.AddTerm("sourceParameterGUID", "=", upd_query.Escape(parameter.sourceParameterGUID));

						upd_query.Where.AddTerm("DestinaitionGroupGUID", "=", upd_query.Escape(parameter.destinaitionGroupGUID));
						upd_query.Where.AddTerm("legacyGroupID", "=", parameter.legacyGroupID);
						upd_query.SetFieldValue("destinationParameterGUID", upd_query.Escape(parameter.destinationParameterGUID));
						upd_query.SetFieldValue("legacyGroupID", upd_query.Escape(parameter.legacyGroupID));
						upd_query.SetFieldValue("import", upd_query.Escape(parameter.import.Value));
						upd_query.SetFieldValue("show", upd_query.Escape(parameter.show));
						upd_query.ExecuteNonQuery();
					}
					else
					{
						//Object
						parameter.destinationParameterGUID = destinationParameterGUID;
						parameter.legacyGroupID = legacyGroupID;
						parameter.import = SourceImport.GetByID(import);
						parameter.show = show;
					}
				}
			}
			// Every path, whether insert, update or keep, ends by caching the parameter. When
			// changeOnExists is set, an entry already cached with the same three GUIDs is
			// replaced by the updated object.
			if (changeOnExists)
				_parameterList.RemoveAll(le => le.sourceGroupGUID == parameter.sourceGroupGUID && le.sourceParameterGUID == parameter.sourceParameterGUID && le.destinaitionGroupGUID == parameter.destinaitionGroupGUID);
			Add(parameter);
			return parameter;
		}

		public LegacyParameter Insert(Guid SourceGroupGUID, Guid SourceParameterGUID, Guid DestinationParameterGUID, Guid DestinaitionGroupGUID, Int32 LegacyGroupID, SourceImportRec Import, Int32 Show, Int32 Pk)
		{
			// Passes changeOnExists as false, so any stored row is kept and the returned object
			// carries its values and PK.
			return Insert(new LegacyParameter(SourceGroupGUID, SourceParameterGUID, DestinationParameterGUID, DestinaitionGroupGUID, LegacyGroupID, Import, Show, Pk), false);
		}
		public LegacyParameter Insert(Guid SourceGroupGUID, Guid SourceParameterGUID, Guid DestinationParameterGUID, Guid DestinaitionGroupGUID, Int32 LegacyGroupID, SourceImportRec Import = null, Int32 Show = 1, bool hidden = false, bool skipSpecific = false)
		{
			// A hidden row is not shown (show 0); a row of a specific skip replaces a stored one.
			return Insert(SourceGroupGUID, SourceParameterGUID, DestinationParameterGUID, DestinaitionGroupGUID, LegacyGroupID, Import ?? SourceImport.auto, hidden ? 0 : Show, 0, skipSpecific);
		}
		/// <summary>
		/// Full overload; the other Insert overloads that take separate values pass through it or
		/// build the object the same way.
		/// </summary>
		public LegacyParameter Insert(Guid SourceGroupGUID, Guid SourceParameterGUID, Guid DestinationParameterGUID, Guid DestinaitionGroupGUID, Int32 LegacyGroupID, SourceImportRec Import, Int32 Show, Int32 Pk, bool changeOnExists)
		{
			return Insert(new LegacyParameter(SourceGroupGUID, SourceParameterGUID, DestinationParameterGUID, DestinaitionGroupGUID, LegacyGroupID, Import, Show, Pk), changeOnExists);
		}

		/// <summary>
		/// Appends each valid stored row to the list without clearing it or checking for
		/// duplicates, so a second call without Clear adds the rows again.
		/// </summary>
		public void Load()
		{
			if (Created)
			{
				var query = SelectQueryBuilder.Create(_tableName, _database);
				query.AddField("sourceGroupGUID");
				query.AddField("sourceParameterGUID");
				query.AddField("destinationParameterGUID");
				query.AddField("destinaitionGroupGUID");
				query.AddField("legacyGroupID");
				query.AddField("import");
				query.AddField("show");
				query.AddField(SystemFields.Id.ToString());
				using (new DatabaseSession(_database))
				{
					DbDataReader dr = null;
					try
					{
						dr = query.ExecuteReader();
						while (dr.Read())
						{
							// Column indexes follow the AddField order above: 0 is source group, 1
							// source parameter, 2 destination parameter and 7 Id. A row with any
							// of these null is skipped.
							if (
									//К не DBNull
									!dr.IsDBNull(0) &&
									!dr.IsDBNull(1) &&
									!dr.IsDBNull(2) &&
									!dr.IsDBNull(7)
								)
							{
								// Nullable columns fall back to defaults: destination group to
								// Guid.Empty, legacy group to 0, import to auto when null or not
								// positive (for example the column default 0), and show to 1.
								var destinaitionGroupGUID = dr.IsDBNull(3) ? Guid.Empty : dr.GetGuid(3);
								var legacyGroupID = dr.IsDBNull(4) ? 0 : dr.GetInt32(4);
								var import = SourceImport.auto;
								if (!dr.IsDBNull(5))
								{
									var imp = dr.GetInt32(5);
									if (imp > 0)
									{
										import = SourceImport.GetByID(imp);
									}
								}
								var show = dr.IsDBNull(6) ? 1 : dr.GetInt32(6);

								var pk = dr.GetInt32(7);
								Add(
												dr.GetGuid(0),
												dr.GetGuid(1),
												dr.GetGuid(2),
												destinaitionGroupGUID,
												legacyGroupID,
												import,
												show,
												pk,
												false
								);
							}
						}
					}
					finally
					{
						// The reader is closed even if reading or adding throws.
						if (dr != null)
							dr.Close();
					}
				}
			}
		}

		/// <summary>
		/// With checkExists, the parameter is skipped when FindParameterGuid already finds the same
		/// three GUIDs. Returns true whether or not it was added.
		/// </summary>
		private bool Add(LegacyParameter parameter, bool checkExists)
		{
			if (checkExists)
			{
				if (FindParameterGuid(parameter.sourceGroupGUID, parameter.sourceParameterGUID, parameter.destinaitionGroupGUID) == Guid.Empty)
				{
					_parameterList.Add(parameter);
				}
			}
			else
			{
				_parameterList.Add(parameter);
			}
			return true;
		}
		/// <summary>
		/// The public single-object Add always checks for duplicates.
		/// </summary>
		public bool Add(LegacyParameter parameter)
		{
			return Add(parameter, true);
		}

		/// <summary>
		/// Load calls this with checkExists false, since rows come straight from the table.
		/// </summary>
		public bool Add(Guid SourceGroupGUID, Guid SourceParameterGUID, Guid DestinationParameterGUID, Guid DestinaitionGroupGUID, Int32 LegacyGroupID, SourceImportRec Import, Int32 Show, Int32 Pk, bool checkExists)
		{
			return Add(new LegacyParameter(SourceGroupGUID, SourceParameterGUID, DestinationParameterGUID, DestinaitionGroupGUID, LegacyGroupID, Import, Show, Pk), checkExists);
		}
	}
}
