/*
 * Keeps a record of fragments in a "LegacyFragments" table in the destination database: each row
 * links a master file and a slave file through four integer ids, a fragment guid and a binary
 * insert context. The Created property makes sure the table exists and, when it lacks the Id4
 * column, drops and rebuilds it. FindInDatabase builds a select whose filter depends on the search
 * type, and GetFromReader turns each row into a LegacyFragment. Insert uses a lookup by fragment
 * guid to decide between adding a row, updating an existing one or doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Отсутствует комментарий XML для открытого видимого типа или члена

namespace SelroLia.DOCs.Converter.Legacy
{
	public class LegacyFragments
	{
		public static class SerchTypes
		{
			public static SourceImportRec Full = new SourceImportRec(0, "Полное совпадение");
			public static SourceImportRec ByGuid = new SourceImportRec(1, "По гуиду");
			public static SourceImportRec ByCode = new SourceImportRec(2, "По коду");
			public static SourceImportRec ByMasterFileID = new SourceImportRec(2, "По идентификатору ведущего файла");

			/// <summary>
			/// Maps id 1 to ByGuid and id 2 to ByCode; any other id, including 0 and negatives,
			/// falls back to Full.
			/// </summary>
			public static SourceImportRec GetByID(int id)
			{
				switch (id)
				{
					case 1:
						return ByGuid;
					case 2:
						return ByCode;
				}

				return Full;
			}
		}

		public class LegacyFragment
		{
			public Guid FragmentGuid { get; set; }

			public Guid MasterFileID { get; set; }

			public Guid SlaveFileID { get; set; }

			public byte[] InsertContext { get; set; }

			public int Id1 { get; set; }

			public int Id2 { get; set; }

			public int Id3 { get; set; }

			public int Id4 { get; set; }

			public LegacyFragment(Guid masterFileID, Guid slaveFileID, int id1, int id2, int id3, int id4, Guid fragmentGuid, byte[] insertContext)
			{
				MasterFileID = masterFileID;
				SlaveFileID = slaveFileID;
				Id1 = id1;
				Id2 = id2;
				Id3 = id3;
				Id4 = id4;
				FragmentGuid = fragmentGuid;
				InsertContext = insertContext;
			}

			/// <summary>
			/// Builds a key from the master file id and the four ids, for example
			/// "&lt;MasterFileID&gt;_1_2_3_4" for ids 1, 2, 3 and 4, which matches the columns used
			/// by a ByCode search.
			/// </summary>
			public string GetCode()
			{
				return $"{MasterFileID}_{Id1}_{Id2}_{Id3}_{Id4}";
			}
		}

		private DatabaseGateway _database;
		private bool _created;
		private string _tableName; 

		private string GetCode(LegacyFragment fragment)
		{
			return fragment.GetCode();
		}

		public LegacyFragments(DatabaseSession DestinationDatabaseSession)
		{
			_database = DestinationDatabaseSession.Database;
			_tableName = "LegacyFragments";
		}

		/// <summary>
		/// Runs CreateTable until it returns true and then caches the result, so later reads touch
		/// no database. Insert and FindInDatabase don't read this property, so callers must read it
		/// before their first query.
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

		private bool CreateTableStructure()
		{
			using (var session = new DatabaseSession(_database))
			{
				if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
				{
					var tableQuery = new CreateTableQueryBuilder(_tableName, _database, false);

					// Guid columns get a new-guid default and int columns get "0", so rows
					// inserted without those values still get filled in.
					tableQuery.AddField("MasterFileID", ParameterTypeId.UniqueIdentifier, -1, true, _database.SystemFunctions.NewGuid(), null, -1);					
					tableQuery.AddField("SlaveFileID", ParameterTypeId.UniqueIdentifier, -1, true, _database.SystemFunctions.NewGuid(), null, -1);					
					tableQuery.AddField("Id1", ParameterTypeId.Int, -1, false, "0", null, -1);
					tableQuery.AddField("Id2", ParameterTypeId.Int, -1, false, "0", null, -1);
					tableQuery.AddField("Id3", ParameterTypeId.Int, -1, false, "0", null, -1);
					tableQuery.AddField("Id4", ParameterTypeId.Int, -1, false, "0", null, -1);
					tableQuery.AddField("FragmentGuid", ParameterTypeId.UniqueIdentifier, -1, true, _database.SystemFunctions.NewGuid(), null, -1);
					tableQuery.AddField("InsertContext", ParameterTypeId.VarBinary, -1, true, "0x", null, -1);

					//Создаём таблицу
					tableQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}

				return true;
			}
		}

		private bool CreateTable()
		{
			// A missing table is built directly. CreateTableStructure checks existence again, so a
			// repeated call creates nothing.
			if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
			{
				return CreateTableStructure();

			}

			// An existing table without Id4 is treated as an old layout. It is dropped and
			// rebuilt, so any rows it held are lost.
			var checkId4 = TableColumnsExistCache.Instance.CheckColumnExists(_database, _tableName, "Id4", true);

			if (!checkId4)
			{
				var dropTable = new DropTableQueryBuilder(_tableName, _database, false, true);
				dropTable.ExecuteNonQuery(false, IsolationLevel.Unspecified);

				CreateTableStructure();
			}

			return true;
		}

		public LegacyFragment GetFromReader(DbDataReader reader)
		{
			// Column indexes follow the field order set in FindInDatabase: 0 MasterFileID, 1
			// SlaveFileID, 2–5 Id1–Id4, 6 FragmentGuid, 7 InsertContext. A row with a null guid in
			// 0, 1 or 6 gives null, and the caller skips it.
			if (reader.IsDBNull(0) || reader.IsDBNull(1) || reader.IsDBNull(6)) return null;

			var masterFileID = reader.GetGuid(0);
			var slaveFileID = reader.GetGuid(1);
			// A null id is read as 0, the same value as the column default.
			var id1 = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
			var id2 = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
			var id3 = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
			var id4 = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
			var fragmentGuid = reader.GetGuid(6);
			var insertContext = reader.IsDBNull(7) ? null : (byte[])reader.GetValue(7);

			return new LegacyFragment(masterFileID, slaveFileID, id1, id2, id3, id4, fragmentGuid, insertContext);
		}

		public List<LegacyFragment> FindInDatabase(LegacyFragment legacyFragment, SourceImportRec code)
		{
			var result = new List<LegacyFragment>();
			var query = SelectQueryBuilder.Create(_tableName, _database);

			query.AddField("MasterFileID");
			query.AddField("SlaveFileID");
			query.AddField("Id1");
			query.AddField("Id2");
			query.AddField("Id3");
			query.AddField("Id4");
			query.AddField("FragmentGuid");
			query.AddField("InsertContext");

			// Each search type adds its own conditions. A type that matches none of the three,
			// such as Full, adds no condition to the select.
			if (code == SerchTypes.ByGuid)
			{
				query.Where.AddTerm("FragmentGuid", "=", query.Escape(legacyFragment.FragmentGuid));
			}
			if (code == SerchTypes.ByCode)
			{
				query.Where.AddTerm("MasterFileID", "=", query.Escape(legacyFragment.MasterFileID));
				// Ids are written into the condition as plain number text, while guids go through
				// Escape.
				query.Where.AddTerm("Id1", "=", legacyFragment.Id1.ToString());
				query.Where.AddTerm("Id2", "=", legacyFragment.Id2.ToString());
				query.Where.AddTerm("Id3", "=", legacyFragment.Id3.ToString());
				query.Where.AddTerm("Id4", "=", legacyFragment.Id4.ToString());
			}
			if (code == SerchTypes.ByMasterFileID)
			{
				query.Where.AddTerm("MasterFileID", "=", query.Escape(legacyFragment.MasterFileID));
			}

			using (var session = new DatabaseSession(_database))
			{			
				DbDataReader reader = null;

				try
				{
					reader = query.ExecuteReader();
					while (reader.Read())
					{
						var inItem = GetFromReader(reader);

						if (inItem != null)
						{
							result.Add(inItem);
						}
					}
				}
				finally
				{
					// The reader is closed in finally even if Read or GetFromReader throws. A
					// reader stays null only when ExecuteReader itself failed.
					if (reader != null)
					{
						reader.Close();
					}
				}
			}

			return result;
		}

		public bool ExistsInDatabase(LegacyFragment legacyFragment, SourceImportRec code)
		{
			var items = FindInDatabase(legacyFragment, code);
			// Fetches every matching row just to count them, so a search that matches many rows
			// costs a full read.
			return items.Count > 0;
		}

		public LegacyFragment Insert(LegacyFragment legacyFragment, bool withUpdate)
		{
			using (new DatabaseSession(_database))
			{
				// Existence is checked only by FragmentGuid. Two fragments with the same master
				// file and ids but different guids are both inserted.
				if (!ExistsInDatabase(legacyFragment, SerchTypes.ByGuid))
				{
					var queryBuilder = InsertQueryBuilder.Create(_tableName, _database);
					
					queryBuilder.SetFieldValue("MasterFileID", queryBuilder.Escape(legacyFragment.MasterFileID));					
					queryBuilder.SetFieldValue("SlaveFileID", queryBuilder.Escape(legacyFragment.SlaveFileID));					
					queryBuilder.SetFieldValue("Id1", legacyFragment.Id1);
					queryBuilder.SetFieldValue("Id2", legacyFragment.Id2);
					queryBuilder.SetFieldValue("Id3", legacyFragment.Id3);
					queryBuilder.SetFieldValue("Id4", legacyFragment.Id4);
					queryBuilder.SetFieldValue("FragmentGuid", queryBuilder.Escape(legacyFragment.FragmentGuid));
					queryBuilder.SetFieldValue("InsertContext", queryBuilder.Escape(legacyFragment.InsertContext));

					queryBuilder.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}
				else if(withUpdate)
				{
					var updateData = UpdateQueryBuilder.Create(_tableName, _database);

					updateData.Where.AddTerm("FragmentGuid", "=", updateData.Escape(legacyFragment.FragmentGuid));

					updateData.SetFieldValue("MasterFileID", updateData.Escape(legacyFragment.MasterFileID));					
					updateData.SetFieldValue("SlaveFileID", updateData.Escape(legacyFragment.SlaveFileID));					
					
					updateData.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}
			}

			// Returns the argument unchanged on every path, so it does not reflect the stored row
			// when the update was skipped or partial.
			return legacyFragment;
		}

		/// <summary>
		/// Wraps the values in a LegacyFragment and passes it to the overload above, with the same
		/// insert-or-update rules.
		/// </summary>
		public LegacyFragment Insert(Guid masterFileID, Guid slaveFileID, int id1, int id2, int id3, int id4, Guid FragmentGuid, byte[] insertContext, bool withUpdate)
		{
			var inItem = new LegacyFragment(masterFileID, slaveFileID, id1, id2, id3, id4, FragmentGuid, insertContext);
			return Insert(inItem, withUpdate);
		}
	}
}

#pragma warning restore CS1591 // Отсутствует комментарий XML для открытого видимого типа или члена
