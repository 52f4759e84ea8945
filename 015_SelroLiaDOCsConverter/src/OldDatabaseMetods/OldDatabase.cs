/*
 * Reads structural metadata from a legacy SQL Server database (tables such as ParametersList,
 * ParPlaces, UserStruct and archivestruct), installs helper SQL functions in it and applies a few
 * fixed repairs. Most methods build a fresh SqlDatabaseGateway from the server, database, user and
 * password of the source gateway, wrap it in a DatabaseSession, run SQL text composed with string
 * formatting, and read the first row or first column. The IsValidToListConversion overloads chain
 * two steps. A GetMasterParametersGuid overload first gathers the GUIDs of referencing parameters
 * and runs staged checks that stop once a check fails. HasMasterParamsInList then counts how many
 * of those parameters are not skipped by the import settings. FindRevertLink calls
 * dbo.fn_FindRevertLink, so CreateFindRevertLinkFunction must have run against the same database
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.Converter.OldDatabaseMetods
{
  /// <summary>
  /// Each instance is bound to one source database through _sourceDatabase, and every query the
  /// class runs goes to that database's server and catalogue.
  /// </summary>
  public class OldDatabase
  {

    #region Fields & properties

    /// <summary>
    /// Either passed in or built by the constructor. Only GetSourceParameterID, CheckGuid (when
    /// check &gt; 0), GetRootArchives (through Clone) and the ComareRefrence built in
    /// CheckNomenclatureObjects use it directly. The other methods only read its ServerName,
    /// DatabaseName, UserName and Password to open their own short-lived gateways.
    /// </summary>
    private DatabaseGateway _sourceDatabase; // Подключение к базе источнику
    
    /// <summary>
    /// These four properties mirror the connection settings of _sourceDatabase; both constructors
    /// fill them, so they always describe the same server and database as the gateway.
    /// </summary>
    private string _sourceServerName { get; set; } // Сервер источника
    private string _sourceDbName { get; set; } // Имя базы данных источника
    private string _sourceUserLogin { get; set; } // Имя пользователя для подключения
    private string _sourceUserPassword { get; set; } // Пароль пользователя для подключения

    #endregion

    #region Constructor 
    /// <summary>
    /// Свойства источника для работы
    /// </summary>
    /// <param name="sourceServerName"></param>
    /// <param name="sourceDbName"></param>
    /// <param name="sourceUserLogin"></param>
    /// <param name="sourceUserPassword"></param>
    public OldDatabase( string sourceServerName, string sourceDbName, string sourceUserLogin, string sourceUserPassword)
    {
      _sourceServerName = sourceServerName;
      _sourceDbName = sourceDbName;
      _sourceUserLogin = sourceUserLogin;
      _sourceUserPassword = sourceUserPassword;

      // The gateway is built from the same four values just stored, so the properties and the
      // gateway agree from the start.
      _sourceDatabase = DatabaseGateway.CreateSqlGateway(sourceServerName, sourceDbName, sourceUserLogin, sourceUserPassword);
    }

    /// <summary>
    /// Старая база данных
    /// </summary>
    /// <param name="sourceDatabase"></param>
    public OldDatabase(DatabaseGateway sourceDatabase)
    {
      // The other direction: the gateway is the source of truth and the connection settings are
      // copied back from it.
      _sourceDatabase = sourceDatabase;

      _sourceServerName = _sourceDatabase.ServerName;
      _sourceDbName = _sourceDatabase.DatabaseName;
      _sourceUserLogin = _sourceDatabase.UserName;
      _sourceUserPassword = _sourceDatabase.Password;
    }

    #endregion

    /// <summary>
    /// Для справочников который являются преобразованиями из активных параметров.
    /// </summary>
    /// <param name="SourceGroupGuid"> Guid справочника)</param>
    /// <param name="SourceParameterGuid">Guid параметра</param>
    /// <returns>Id параметра который фигурирует в группе</returns>
    public int GetSourceParameterID(Guid SourceGroupGuid, Guid SourceParameterGuid)
    {
      // Stays 0 when no ParametersList row matches the parameter GUID within the group's table.
      int id = 0;

      using (DatabaseSession grp = new DatabaseSession(_sourceDatabase))
      {
        string sql = "";

        // The inner query turns the group GUID into its ParTableID through ParPlaces. Because it
        // is compared with '=', SQL Server raises an error if more than one ParPlaces row carries
        // that ObjID. IsNull maps a missing ParID to 0.
        sql = string.Format("Select IsNull(ParID,0) From ParametersList Where ObjID ='{0}' and ParTableID = (Select ParTableID From ParPlaces Where ObjID ='{1}')", SourceParameterGuid.ToString("D"), SourceGroupGuid.ToString("D"));
        using (DbDataReader reader = _sourceDatabase.ExecuteReader(sql))
        {
          // If several rows match, the loop keeps overwriting id, so the last row read wins.
          while (reader.Read())
          {
            if (!reader.IsDBNull(0))
            {
              id = reader.GetInt32(0);
            }
          }
        }
      }
      return id;
    }

    /// <summary>
    /// Возвращает список параметров, ссылающихся на параметры таблицы partableID
    /// </summary>
    /// <param name="partableID"></param>
    /// <returns></returns>
    public List<Guid> GetMasterParametersGuid(int partableID)
    {
      List<Guid> guids = new List<Guid>();

      // The gateway is private to this call and is disposed when the using block ends, so nothing
      // stays open between calls.
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // Selects parameters whose LinkedParID points at any parameter of table partableID,
          // leaving out field names that match the LIKE pattern 'Lre_%', in which the underscore
          // stands for any single character.
          string sql = string.Format("Select ObjID from ParametersList Where ParFieldName not like 'Lre_%' and LinkedParID in (Select ParID from ParametersList where ParTableID = {0})", partableID);
          using (DbDataReader reader = gateway.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              if (!reader.IsDBNull(0))
              {
                guids.Add(reader.GetGuid(0));
              }
            }
          }
        }
      }
      return guids;
    }
    
    /// <summary>
    /// Возвращает список параметров, ссылающихся на параметры таблицы partableID.
    /// Преобразование недопустимо, если таких параметров больше одного, в таблице больше двух параметров
    /// или справочник не может быть преобразован в список
    /// </summary>
    /// <param name="partableID"></param>
    /// <returns></returns>
    public List<Guid> GetMasterParametersGuid(int partableID, out bool ConversionIsValid)
    {
      // The flag starts true and three checks run in order; each later check runs only while the
      // flag is still true, so the first failure skips the remaining queries.
      ConversionIsValid = true;
      List<Guid> guids = new List<Guid>();
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          string sql = string.Format("Select ObjID from ParametersList Where ParFieldName not like 'Lre_%' and LinkedParID in (Select ParID from ParametersList where ParTableID = {0})", partableID);
          using (DbDataReader reader = gateway.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              if (!reader.IsDBNull(0))
              {
                guids.Add(reader.GetGuid(0));
                // A second referencing parameter marks the conversion invalid, but the loop keeps
                // reading, so the returned list still holds every referencing GUID.
                if (guids.Count > 1) { ConversionIsValid = false; }
              }
            }
          }
          if (ConversionIsValid)
          {
            // A table with more than two parameters cannot be converted: a count of 2 passes, a
            // count of 3 fails.
            sql = string.Format("Select count(ParID) from ParametersList where ParTableID = {0} ", partableID);
            using (DbDataReader reader = gateway.ExecuteReader(sql))
            {
              while (reader.Read())
              {
                if (!reader.IsDBNull(0))
                {
                  if (reader.GetInt32(0) > 2) { ConversionIsValid = false; }
                }
              }
            }
          }
          if (ConversionIsValid)
          {
            // The first non-null ParPlaces ObjID for the table decides the outcome through
            // OldGroupsGuid.ConvertibleToList, and the break stops reading. If no row comes back,
            // the flag stays true.
            sql = string.Format("Select ObjID  from ParPlaces where  ParTableID = {0}", partableID);
            using (DbDataReader reader = gateway.ExecuteReader(sql))
            {
              while (reader.Read())
              {
                if (!reader.IsDBNull(0))
                {
                  ConversionIsValid = OldGroupsGuid.ConvertibleToList(reader.GetGuid(0)); break;
                }
              }
            }
          }
        }
      }
      return guids;
    }

    /// <summary>
    /// Возвращает список параметров, для которых в таблице ParametersList LinkedParID = linkedParID.
    /// Преобразование недопустимо, если таких параметров больше одного, в таблице есть другие видимые параметры
    /// кроме linkedParID и shownParID или справочник не может быть преобразован в список
    /// </summary>
    /// <param name="linkedParID"></param>/// <param name="shownParID"></param>
    /// <returns></returns>
    public List<Guid> GetMasterParametersGuid(int linkedParID, int shownParID, out bool ConversionIsValid)
    {
      ConversionIsValid = true;
      List<Guid> guids = new List<Guid>();
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // Unlike the partableID overload, this matches parameters that link directly to the
          // single parameter linkedParID rather than to any parameter of a table.
          string sql = string.Format(
            "Select ObjID from ParametersList Where linkedParID = {0} and ParFieldName not like 'Lre_%'"
            , linkedParID);
          using (DbDataReader reader = gateway.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              if (!reader.IsDBNull(0))
              {
                guids.Add(reader.GetGuid(0));
                if (guids.Count > 1) { ConversionIsValid = false; }
              }
            }
          }
          if (ConversionIsValid)
          {
            // This batch finds the table of linkedParID and counts its other visible parameters,
            // excluding linkedParID and shownParID; a NULL VisiblePar counts as not visible. If
            // linkedParID does not exist, @partableID stays NULL, the comparison matches nothing,
            // the count is 0 and the check passes.
            sql = string.Format(
              "Declare @partableID int " +
              "select @partableID = ParTableID from ParametersList Where ParID = {0} " +
              "Select count(ParID) from ParametersList where @partableID = ParTableID " +
              "and ParID not in ({0},{1}) and isNull(VisiblePar,0) = 1"
              , linkedParID, shownParID);
            using (DbDataReader reader = gateway.ExecuteReader(sql))
            {
              while (reader.Read())
              {
                if (!reader.IsDBNull(0))
                {
                  // Even one extra visible parameter fails the check; for example, a table with
                  // columns linkedParID, shownParID and one more visible field gives a count of 1
                  // and is rejected.
                  if (reader.GetInt32(0) > 0) { ConversionIsValid = false; }
                }
              }
            }
          }
          if (ConversionIsValid)
          {
            // The same table lookup is repeated, because the variable declared in the previous
            // batch does not carry over to this separate statement.
            sql = string.Format(
              "Declare @partableID int " +
              "select @partableID = ParTableID from ParametersList Where ParID = {0} " +
              "Select ObjID from ParPlaces where @partableID = ParTableID"
              , linkedParID);
            using (DbDataReader reader = gateway.ExecuteReader(sql))
            {
              while (reader.Read())
              {
                if (!reader.IsDBNull(0))
                {
                  // As in the partableID overload, the first non-null group GUID alone decides,
                  // and an empty result leaves the flag true.
                  ConversionIsValid = OldGroupsGuid.ConvertibleToList(reader.GetGuid(0)); break;
                }
              }
            }
          }
        }
      }
      return guids;
    }

    /// <summary>
    /// Возвращает список параметров, ссылающихся на параметры справочника SourceGroupGuid.
    /// Преобразование недопустимо, если таких параметров больше одного или в справочнике больше двух параметров
    /// </summary>
    /// <param name="SourceGroupGuid"></param>
    /// <returns></returns>
    public List<Guid> GetMasterParametersGuid(Guid SourceGroupGuid, out bool ConversionIsValid)
    {
      ConversionIsValid = true;
      List<Guid> guids = new List<Guid>();
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // The group is found by its ParPlaces ObjID, and the join expands it to all of its
          // parameters, whose ParIDs are the link targets searched for.
          string sql = string.Format(
            "Select ObjID from ParametersList Where ParFieldName not like 'Lre_%' and LinkedParID in (Select pl.ParID from ParametersList pl " +
                                       "join ParPlaces pp on pl.ParTableID = pp.ParTableID and pp.ObjID ='{0}')", SourceGroupGuid.ToString("D"));
          using (DbDataReader reader = gateway.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              if (!reader.IsDBNull(0))
              {
                guids.Add(reader.GetGuid(0));
                if (guids.Count > 1) { ConversionIsValid = false; }
              }
            }
          }
          // This overload has no ConvertibleToList step; only the count of referencing parameters
          // and the count of table parameters are checked.
          if (ConversionIsValid)
          {
            sql = string.Format("Select count(ParID) from ParametersList pl join ParPlaces pp on pl.ParTableID = pp.ParTableID and pp.ObjID ='{0}'", SourceGroupGuid.ToString("D"));
            using (DbDataReader reader = gateway.ExecuteReader(sql))
            {
              while (reader.Read())
              {
                if (!reader.IsDBNull(0))
                {
                  // The count covers every parameter of every ParPlaces row that shares the group
                  // GUID, and more than two of them fails the check.
                  if (reader.GetInt32(0) > 2) { ConversionIsValid = false; }
                }
              }
            }
          }
        }
      }
      return guids;
    }

    /// <summary>
    /// Проверяет, что среди параметров из списка переносится не более одного
    /// </summary>
    /// <param name="guids"></param>
    /// <returns></returns>
    private bool HasMasterParamsInList(List<Guid> guids, LegacyParameters legacyParameters)
    {
      // Counts across all GUIDs together, not per GUID. Each LegacyParameter that FindParameters
      // returns and that SourceImport.Skip does not exclude adds one. An empty list returns true.
      bool ConversionIsValid = true;
      int counter = 0;
      foreach (Guid parGuid in guids)
        {
        foreach (LegacyParameters.LegacyParameter parameter in legacyParameters.FindParameters(parGuid))
        {
          if (!SourceImport.Skip(parameter.import))
          {
            counter++;
            // Example: GUIDs A and B, each with one imported parameter, bring counter to 2 and
            // give false. If A has one skipped and one imported parameter and B has none, counter
            // reaches 1 and the result is true. The break leaves only the inner loop, but once the
            // result is false it cannot turn true again.
            if (counter >  1)
            {
              ConversionIsValid = false;
              break;
            }
          }
        }
      }
      return ConversionIsValid;
    }

    // Проверка преобразовании параметров объектов типа MANYTOONE в LIST
    public bool IsValidToListConversion(int linkedParID, int shownParID, LegacyParameters legacyParameters)
    {
      // Checks whether a MANYTOONE parameter pair (link and shown field) can be converted into a
      // list. The database checks come first, and the import-settings check runs only if they
      // pass.
      bool ConversionIsValid;
      List<Guid> guids = new List<Guid>();
      // The empty list created above is replaced by the list the query returns.
      guids = GetMasterParametersGuid(linkedParID, shownParID, out ConversionIsValid);
      if (ConversionIsValid) { ConversionIsValid = HasMasterParamsInList(guids, legacyParameters); }
      return ConversionIsValid;
    }
    // Проверка преоборазавания в словарей
    public bool IsValidToListConversion(int partableID, LegacyParameters legacyParameters)
    {
      // Same two-stage check as above, keyed by a table id and using the partableID overload, so
      // the ConvertibleToList step is included.
      bool ConversionIsValid;
      List<Guid> guids = new List<Guid>();
      guids = GetMasterParametersGuid(partableID, out ConversionIsValid);
      if (ConversionIsValid) { ConversionIsValid = HasMasterParamsInList(guids, legacyParameters); }
      return ConversionIsValid;
    }

    /// <summary>
    /// Picks the lookup by what the legacy group carries: with OldId 0 it searches by OldGuid,
    /// which uses the overload without the ConvertibleToList check; otherwise it searches by the
    /// numeric table id.
    /// </summary>
    public bool IsValidToListConversion(LegacyGroups.LegacyGroup legacyGroup, LegacyParameters legacyParameters)
    {
      bool ConversionIsValid;
      List<Guid> guids = new List<Guid>();
      if (legacyGroup.OldId == 0)
        guids = GetMasterParametersGuid(legacyGroup.OldGuid, out ConversionIsValid);
      else
        guids = GetMasterParametersGuid(legacyGroup.OldId, out ConversionIsValid);
      if (ConversionIsValid) { ConversionIsValid = HasMasterParamsInList(guids, legacyParameters); }
      return ConversionIsValid;
    }

    /// <summary>
    /// Создание в источнике function под названием "GetTableMaster" функция поиска реального мастер справочника
    /// </summary>
    public void CreateTableMasterFunction()
    {
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // Dropping any existing version first lets the method be called again without failing on
          // CREATE. CREATE FUNCTION must open its own batch in SQL Server, which is why it is sent
          // as a separate ExecuteNonQuery.
          string sql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[GetTableMaster]') " +
                       "AND type in (N'FN', N'IF', N'TF', N'FS', N'FT')) \n" +
                       "DROP FUNCTION [dbo].[GetTableMaster]";
          grp.Database.ExecuteNonQuery(sql);
          // The recursive CTE walks from @partableid up the MasterTableID chain, labelling the
          // start table as level 0 and each master one level higher. It returns the nearest table
          // whose tabletype is 3, 0 or 32 and whose level exceeds @level, or NULL if there is
          // none. With @WithCurrent = 1, @level becomes -1, so the start table itself can qualify.
          // Example: table 10 (type 31) whose master is 5 (type 3) returns 5 with either flag,
          // while a start table of type 3 returns itself only when @WithCurrent is 1. A cycle in
          // MasterTableID stops at SQL Server's default recursion limit of 100 and raises an
          // error.
          sql = "CREATE FUNCTION [dbo].[GetTableMaster] (@partableid int, @WithCurrent int) " +
            "\r\nRETURNS int AS " +
              "\r\nBEGIN " +
                  "\r\nDECLARE @i int;" +
                  "\r\nDECLARE @level int;" +
                  "\r\nSET @level = 0;" +
                  "\r\nIF @WithCurrent = 1 SET @level = -1; " +
                  "\r\nWITH a (partableID, mastertableid, tabletype, level) AS (" +
                  "\r\n    SELECT partableID, mastertableid, tabletype, 0 FROM ParPlaces WHERE ParTableID = @partableid " +
                  "\r\nUNION ALL " +
                  "\r\n    SELECT p.partableID, p.MasterTableID, p.tabletype, a.level+1 FROM ParPlaces p " +
                  "\r\n    JOIN a ON p.ParTableID = a.mastertableid" +
                  "\r\n) " +
                  "\r\nSELECT TOP 1 @i = partableID FROM a WHERE tabletype in (3,0,32) AND [level] > @level ORDER BY LEVEL; " +
                  "\r\nRETURN @i; " +
              "\r\nEND";
          grp.Database.ExecuteNonQuery(sql);
        }
      }
    }

    /// <summary>
    /// создание функции в базе данных
    /// </summary>
    public void CreateFindRevertLinkFunction()
    {
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // The old-style sysobjects check drops any previous version, so the CREATE that follows
          // can run repeatedly.
          string sql = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[fn_FindRevertLink]') and xtype in (N'FN', N'IF', N'TF')) \n" +
                       "drop function [dbo].[fn_FindRevertLink]";
          grp.Database.ExecuteNonQuery(sql);

          // The function body comes from the shared query repository under the key
          // Converter.fn_FindRevertLink; FindRevertLink depends on this function existing.
          sql = Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.fn_FindRevertLink");
          grp.Database.ExecuteNonQuery(sql);
        }
      }
    }

    /// <summary>
    /// Создание рекурсивной функции в старой бд
    /// </summary>
    /// <param name="partableId"></param>
    /// <param name="tableName"></param>
    /// <param name="keyField"></param>
    public void RecursiveFunction(int partableId, bool drop, string tableName, string keyField)
    {
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // The function name ends with partableId, so each table gets its own GetChildObjectList
          // function. The existing one is always dropped first, whatever the value of drop.
          string sql = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[GetChildObjectList{0}]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT')) \n" +
                       "DROP FUNCTION [dbo].[GetChildObjectList{0}]";
          grp.Database.ExecuteNonQuery(string.Format(sql, partableId));
          // With drop set to true, the call only removes the function and does not recreate it.
          if (!drop)
          {
            // Placeholders: {0} is the table id in the function name, {1} is the key column and
            // {2} is the table, which must also have a ParentID column. Level 0 is the row whose
            // key equals @ParentID, and level 1 holds its direct children. The loop then adds the
            // children of the previous level until an insert adds no rows. Passing 0 makes rows
            // with a NULL or 0 key or parent act as roots. Because the key is the primary key of
            // the result table, a cycle that brings a key back raises a duplicate-key error.
            sql = "create FUNCTION [dbo].[GetChildObjectList{0}] (@ParentID int) \n" +
                "RETURNS @Tree_table TABLE ({1} int primary key, ParentID int, Level int) AS \n" +
                "BEGIN \n" +
                "declare @Level int \n" +
                "declare @userID int \n" +
                "set @Level = 0 \n" +
                "insert into @Tree_table ({1}, ParentID, Level) \n" +
                  "select tt.{1}, tt.ParentID, @Level \n" +
                  "From {2} tt \n" +
                  "Where IsNull(tt.{1},0) = @ParentID \n" +
                "set @Level = @Level + 1 \n" +
                "insert into @Tree_table ({1}, ParentID, Level) \n" +
                  "select tt.{1}, tt.ParentID, @Level \n" +
                  "From {2} tt \n" +
                  "Where IsNull(tt.ParentID,0) = @ParentID \n" +
                "While 1=1 \n" +
                "begin \n" +
              "set @Level = @Level + 1 \n" +
              "insert into @Tree_table ({1}, ParentID, Level) \n" +
                "select tt.{1}, tt.ParentID, @Level \n" +
                "From {2} tt \n" +
                "Where tt.ParentID in (select {1} from @Tree_table where Level = @Level - 1) \n" +
                "if @@ROWCOUNT = 0 \n" +
                  "goto end_proc \n" +
                "end \n" +
                "end_proc: \n" +
                "RETURN \n" +
                "END";
            grp.Database.ExecuteNonQuery(string.Format(sql, partableId, keyField, tableName));
          }
        }
      }
    }

    /// <summary>
    /// Получение id мастер группы для рекурсии
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public int GetMasterGroupID(int groupId)
    {
      int parId = 0;
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          string sql = "";
          // If the table's own type is 3 or 32, the batch returns it unchanged. Otherwise it
          // climbs MasterTableID until a table of type 3, 32 or 0 is found or a master of 0 stops
          // the climb, and returns the last table reached. Example: table 10 (type 31, master 5)
          // and table 5 (type 3) give 5. A groupId with no ParPlaces row leaves @TableType NULL,
          // the NOT IN test is not true, and groupId itself is returned.
          sql = string.Format(
            "declare @PartableID int \n" +
            "Set @PartableID = {0} \n" +
            "declare @MasterTableID int \n" +
            "declare @TableType int \n" +
            "Select @MasterTableID = MasterTableID,@TableType = TableType from ParPlaces where ParTableID = @PartableID \n" +
            "if @TableType not in (3,32) \n" +
            "While 1 = 1 \n" +
            "begin \n" +
            "Select @MasterTableID = MasterTableID,@TableType = TableType from ParPlaces where ParTableID = @PartableID \n" +
            "if @MasterTableID = 0 break \n" +
            "if @TableType in (3,32,0) break \n" +
            "Set @PartableID = @MasterTableID \n" +
            "end \n" +
            "else Set @PartableID = @PartableID \n" +
            "select @PartableID", groupId);
          using (DbDataReader reader = gateway.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              if (!reader.IsDBNull(0))
              {
                parId = reader.GetInt32(0);
                // A result of 0 falls back to the requested groupId, so callers never receive 0
                // for a non-zero input.
                if (parId == 0) parId = groupId;
              }
            }
          }
        }
      }
      return parId;
    }

    /// <summary>
    /// Поиск самого верхнего справочника в иерархии
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public int FindRevertLink(int groupId)
    {
      int parId = 0;
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          string sql = "";
          // This requires dbo.fn_FindRevertLink, created by CreateFindRevertLinkFunction. A NULL
          // result leaves parId at 0.
          sql = string.Format("Select [dbo].[fn_FindRevertLink] ({0})", groupId);
          using (DbDataReader reader = gateway.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              if (!reader.IsDBNull(0))
              {
                parId = reader.GetInt32(0);
              }
            }
          }
        }
      }
      return parId;
    }

    /// <summary>
    /// Получить описание старого справочника
    /// </summary>
    /// <param name="key">Ключ справочника</param>
    /// <returns></returns>
    public GroupDocs11 GetOldGroup( GuidKey key)
    {
      // An empty key yields null without touching the database.
      if (key.IsEmpty) { return null; }

      string sql = "";

      // A positive Id selects the ParPlaces row directly; otherwise the key's GUID is first turned
      // into a ParTableID.
      if (key.Id > 0)
      {
        // TableType is normalised: 0 becomes 3, the first listed group of codes becomes 31, the
        // second group becomes 32, and any other code passes through. GuidFieldName is checked
        // against sys.all_columns, so it is an empty string when the column named by
        // GetTableGUIDfield does not exist on the table.
        sql = string.Format("select ParTableID, dbo.GetBracketON(TableName), KeyField, MasterField, case When TableType = 0 then 3 " +
                    "When TableType in (1,2,4,110,14) then 31 When TableType in (21,41,5,120,13,330,331,39,40) then 32 Else TableType END TableType, " +
                              "ObjID, MasterTableID, (Select count(partableid) from ParPlaces Where TableType in (32,21,41,5,120,13,330,331,39,40,33,34,35,36,37,38,39,40) " +
                            "and MasterTableID = rt.partableid) hasmanygroups, " +
                            "(SELECT COUNT(ParID) AS Expr1 FROM dbo.ParametersList AS Pl WHERE (ParTableID = rt.ParTableID) AND (ParFieldName = 'ParentID')) AS hasparent, IsNUll(rt.TableCaption,'') caption, \r\n" +
                            "IsNull((Select name from sys.all_columns col where col.object_id = OBJECT_ID(rt.TableName) and col.name = dbo.[GetTableGUIDfield] (rt.tablename)),'') GuidFieldName \n" +
                            "from ParPlaces rt where rt.ParTableID = {0} ",
          key.Id);
      }
      else
      {
        // If no ParPlaces row has this ObjID, @partableid stays NULL, the select returns no row,
        // and the method returns null.
        sql = string.Format("Declare @partableid int " +
                    "\nselect @partableid = partableid From ParPlaces WHERE ObjID ='{0}' " +
                    "\nselect ParTableID, dbo.GetBracketON(TableName), KeyField, MasterField, case When TableType = 0 then 3 " +
                    "When TableType in (1,2,4,110,14) then 31 When TableType in (21,41,5,120,13,330,331,39,40) then 32 Else TableType END TableType, " +
                    "ObjID, MasterTableID, (Select count(partableid) from ParPlaces Where TableType in (32,21,41,5,120,13,330,331,39,40,33,34,35,36,37,38,39,40) " +
                            "and MasterTableID = rt.partableid) hasmanygroups, " +
                            "(SELECT COUNT(ParID) AS Expr1 FROM dbo.ParametersList AS Pl WHERE (ParTableID = rt.ParTableID) AND (ParFieldName = 'ParentID')) AS hasparent, IsNUll(rt.TableCaption,'') caption, \r\n" +
                            "IsNull((Select name from sys.all_columns col where col.object_id = OBJECT_ID(rt.TableName) and col.name = dbo.[GetTableGUIDfield] (rt.tablename)),'') GuidFieldName \n" +
                            "from ParPlaces rt where ParTableID = @partableid ",
          key.Guid.ToString("D"));
      }
      GroupDocs11 parPlaces = null;
      using (SqlDatabaseGateway gateway = SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
	      using (DatabaseSession grp = new DatabaseSession(gateway))
	      {
	        using (DbDataReader reader = grp.Database.ExecuteReader(sql))
	        {
	          // Only the first row is read. The unnamed columns are read by position, in the order
	          // of the SELECT list, and caption and GuidFieldName by name. TableName comes back
	          // already wrapped by dbo.GetBracketON.
	          if (reader.Read())
	          {
	            parPlaces = new GroupDocs11();
	            parPlaces.ParTableID = reader.GetInt32(0);
	            parPlaces.TableName = reader.GetString(1);
	            parPlaces.Caption = reader.GetString(reader.GetOrdinal("caption"));
	            parPlaces.KeyField = reader.GetString(2);
	            parPlaces.MasterField = reader.GetString(3);
	            parPlaces.TableType = reader.GetInt32(4);
	            // ObjID becomes a new LegacyGroup built with empty GUIDs, 0 and SourceImport.auto,
	            // which carries the ParTableID as OldId and the ParPlaces ObjID as OldGuid.
	            parPlaces.ObjID = new LegacyGroups.LegacyGroup(Guid.Empty, Guid.Empty, Guid.Empty, 0, SourceImport.auto) { OldId = parPlaces.ParTableID, OldGuid = reader.GetGuid(5) };
	            parPlaces.MasterTableID = reader.GetInt32(6);
	            parPlaces.GuidFieldName = reader.GetString(reader.GetOrdinal("GuidFieldName"));
	          }
	        }
	      } 
      }
      
      return parPlaces;
    }

    /// <summary>
    /// Получить группу "Типы объектов","Типы узлов дерева объектов","Типы ассоциированных объектов" 
    /// </summary>
    /// <returns></returns>
    public int GetNodeTypeRefrenceId()
    {
      int parptableId = 0;
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // Looks up the ParTableID of the ParPlaces row with this fixed ObjID; 0 is returned when
          // no such row exists or its id is NULL.
          using (DbDataReader reader = grp.Database.ExecuteReader("select ParTableID from ParPlaces where objid = 'C10582D8-E68B-4184-A6C8-2ADDD3ED46BE'"))
          {
            if (reader.Read() && !reader.IsDBNull(0))
            {
              parptableId = reader.GetInt32(0);
            }
          }
        }
        return parptableId;
      }
    }

    /// <summary>
    /// Получить кол-во объектов в справочнике
    /// </summary>
    /// <param name="keyField"></param>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public int GetObjectsCount(string keyField, string tableName)
    {
      int objectscount = 0;

      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
	      using (DatabaseSession grp = new DatabaseSession(gateway))
	      {
	        // Both names are inserted into the SQL as given, so they must already be valid and
	        // bracketed where needed. COUNT on the key column skips rows whose key is NULL.
	        using (DbDataReader reader = grp.Database.ExecuteReader(string.Format("select count(tbl.{0}) from {1} tbl", keyField, tableName)))
	        {
	          if (reader.Read() && !reader.IsDBNull(0))
	          {
	            objectscount = reader.GetInt32(0);
	          }
	        }
	      } 
      }
      
      return objectscount;
    }

    /// <summary>
    /// Получение кол-во объектов в справочнике
    /// </summary>
    /// <param name="parPlaces"></param>
    /// <returns></returns>
    public int GetObjectsCount(GroupDocs11 parPlaces)
    {
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // SelectFrom and SelectWhere from the GroupDocs11 are spliced in unchanged, so the count
          // follows whatever source and filter that object defines.
          object count = grp.Database.ExecuteScalar(string.Format("select count(*) from {0} {1}", parPlaces.SelectFrom, parPlaces.SelectWhere));
          // COUNT(*) returns an int on SQL Server, so the boxed value passes this test. A null
          // result or any other type gives 0.
          if (count != null && count is int)
          {
            return Convert.ToInt32(count);
          }
          return 0;
        }
      }
    }

    /// <summary>
    /// Возвращает Максимальный номер id
    /// </summary>
    /// <param name="sourceGroupGuid"></param>
    /// <returns></returns>
    public int GetMaxOldID(Guid sourceGroupGuid)
    {
      // The Users group is handled separately, because its maximum id is read from UserStruct
      // rather than from a ParPlaces table.
      if (sourceGroupGuid == SystemParameterGroups.Users)
      {
        return GetMaxOldUserID();
      }

      // The first statement builds a second SELECT from the group's KeyField and bracketed
      // TableName, and exec runs it. IsNull makes an empty table return 0, and the key column must
      // be an integer type for GetInt32 below.
      var sql = $"Declare @Script varchar(max) " +
                $"Select @Script ='select isnull(max('+ KeyField+'),0) from '+ dbo.GetBracketON(TableName) " +
                    $"from ParPlaces Where objid = '{sourceGroupGuid.ToString("D")}' " +
                $"exec (@Script)";
        
      int oldKey = 0;

      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
	      using (DatabaseSession grp = new DatabaseSession(gateway))
	      {
	        using (DbDataReader reader = grp.Database.ExecuteReader(sql))
	        {
	          if (reader.Read() && !reader.IsDBNull(0))
	          {
	            oldKey = reader.GetInt32(0);
	          }
	        }
	      }
      }

      return oldKey;
    }

    /// <summary>
    /// Возвращает Максимальный номер id для Users
    /// </summary>
    /// <returns></returns>
    private int GetMaxOldUserID()
    {
      // IsNull turns an empty UserStruct into 0 instead of NULL.
      var maxUserIDQuery = $"select isnull(max(UserID),0) from UserStruct";

      int oldKey = 0;

      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          using (DbDataReader reader = grp.Database.ExecuteReader(maxUserIDQuery))
          {
            if (reader.Read() && !reader.IsDBNull(0))
            {
              oldKey = reader.GetInt32(0);
            }
          }
        }
      }

      return oldKey;
    }

    /// <summary>
    /// Проверка существования поля
    /// </summary>
    /// <param name="tableName">Таблица</param>
    /// <param name="fieldName">Поле таблицы</param>
    /// <returns></returns>
    public bool FieldExists(string tableName, string fieldName)
    {
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // The lookup is delegated to the shared TableColumnsExistCache instance, using the
          // gateway opened for this call.
          return TableColumnsExistCache.Instance.CheckColumnExists(gateway, tableName, fieldName, true);
        }
      }
    }

    /// <summary>
    /// Исправление призрачных параметров . их объекты фигурировали в документации и источнике
    /// </summary>
    public void RepareParameters()
    {
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
      // Each update rewrites the ObjID of ParametersList rows chosen by both their current ObjID
      // and their ParFieldName, so rows that shared one ObjID end up with distinct ones. Once the
      // rows are rewritten the WHERE clauses no longer match, so running the method again changes
      // nothing.
      string sql =
      "update ParametersList Set ObjID = '8EF40B25-6EFD-4CD2-AF36-CE548973253F' \n"+
      "where ObjID = 'A592841D-4BCA-459C-A5B2-7D048E8ED568' and ParFieldName ='TypeID' \n"+
      "update ParametersList Set ObjID = 'DF19D0AE-A8E0-4E52-BE26-E41AA5AD3FD6' \n"+
      "where ObjID = 'A592841D-4BCA-459C-A5B2-7D048E8ED568' and ParFieldName ='Name' \n";

      // Changes partype from 2 to 27 only for the parameter with this ObjID, and only while its
      // partype is still 2.
      sql += "Update ParametersList Set partype = 27 where ObjID = 'B5B7B854-1975-45CF-AB92-3EC46F0CD3EC' and partype = 2 \n"; 

      sql +=
      "update ParametersList Set ObjID = 'E893C1FB-DE95-4073-A748-DC0EBFE1ED67' \n" +
      "where ParFieldName = 'IDStageDiagram' and ObjID = '08F5BA6F-A84A-4AA9-B935-130DE2DC75D1' \n" +
      "update ParametersList Set ObjID = '87564D11-8E3D-485C-931D-1081CF2A4B00' \n" +
      "where ParFieldName ='DiagramName' and ObjID = '08F5BA6F-A84A-4AA9-B935-130DE2DC75D1' \n" +
      "update ParametersList Set ObjID = '8BA2EF47-A250-4E99-8A51-193AC6DF7DFD' \n" +
      "where ParFieldName ='DiagramDescription' and ObjID = '08F5BA6F-A84A-4AA9-B935-130DE2DC75D1' \n";
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
        // All statements are sent together as one batch in a single call.
        grp.Database.ExecuteNonQuery(sql);
        }
      }
    }

    public string GetShownParamererName(Guid mainParameter)
    {
      string fieldname = string.Empty;
      // Finds the parameter pm with the given ObjID and returns the ParFieldName of the parameter
      // its ShownParID points to. The result is an empty string when there is no such pair, and
      // only the first row is used.
      string sql = string.Format("Select pl.parfieldname from parametersList Pl join parametersList pm on Pl.ParID = pm.ShownParID Where pm.objid = '{0}'", mainParameter.ToString("D"));
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          using (DbDataReader reader = grp.Database.ExecuteReader(sql))
          {
            if (reader.Read() && !reader.IsDBNull(0))
            {
              fieldname = reader.GetString(0);
            }
          }
        }
      }
      return fieldname;
    }

    /// <summary>
    /// Для справочника номенклатуры. проверяет что исключаемые типы объектов не используются объектами
    /// </summary>
    /// <param name="excludeClasses"></param>
    /// <param name="messages"></param>
    /// <returns></returns>
    public bool CheckNomenclatureObjects(Dictionary<int, List<ClassDocs11>> excludeClasses, out List<int> notCompatibleClasses,out List<string> messages, List<LegacyGroups.LegacyGroup> NomenclatureLegacyGroups, DatabaseGateway destinationDatabase)
    {
      // Works through excludeClasses, keyed by the legacy group primary key, and collects every
      // class or group that still has objects. The method returns true only when nothing was
      // collected. An empty dictionary returns true with empty lists.
      List<int> listNotCompatibleClasses = new List<int>();
      List<string> listMessages = new List<string>();
      if (excludeClasses.Count != 0)
      {
        // Legacy groups are loaded from the destination database, because the dictionary keys are
        // resolved there with FindPk.
        LegacyGroups legacyGroups = new LegacyGroups(destinationDatabase);
        legacyGroups.Load();
        // проверяем для каждого справочника может ли он встать на место "Пустого класса"
        foreach (KeyValuePair<int, List<ClassDocs11>> emptyclass in excludeClasses)
        {
          // A new source gateway is opened for each dictionary entry and disposed when that entry
          // is finished.
          using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
          {
            LegacyGroups.LegacyGroup legacyGroup = legacyGroups.FindPk(emptyclass.Key);
            if (legacyGroup != null)
            {
              // находим объекты документаций для которых 
              if (legacyGroup.OldGuid == SystemParameterGroups.Documents)
              {
                using (DatabaseSession grp = new DatabaseSession(gateway))
                {
                  string nodetypes = string.Empty;
                  List<int> l_nodetypes = new List<int>();
                  // Only classes whose legacyClass is set and not skipped by the import settings
                  // take part in the document check.
                  foreach (var nodetype in emptyclass.Value)
                  {
                    if (nodetype.legacyClass != null)
                      if (!SourceImport.Skip(nodetype.legacyClass.import))
                        l_nodetypes.Add(nodetype.NodeTypeID);
                  }
                  OneOfTerm term = new OneOfTerm(gateway.Naming.GetFieldName(null, "Code"), l_nodetypes.Select(intVal => intVal.ToString()).ToArray(), false);
                  // When the term renders as an empty string, no Code filter is added, and the
                  // query covers documents of every class.
                  if (term.ToString() != string.Empty) nodetypes = string.Format(" and  {0}", term.ToString());
                    // Counts non-deleted documents that have NeedBOM or PartOfProduct set, grouped
                    // by class. For ObjectClass 700 or 900 the class is taken from RefDocClass
                    // instead, and {0} receives the optional Code filter.
                    const string sql =
                    "select cl.Code, cl.Name, COUNT (astr.DocID) objectCount from archivestruct astr \n" +
                    "join DocMainParams bp on astr.DocID = bp.DocID join ClassObjects cl on \n" +
                    "cl.Code = case when astr.ObjectClass in (700,900) then astr.RefDocClass else astr.ObjectClass end \n" +
                    "Where astr.DocID > 0 and ISNULL(astr.Deleted,0) = 0 and (isNull(bp.NeedBOM,0) != 0 or isNull(bp.PartOfProduct,0) != 0) {0} \n" +
                    "group by cl.Code, cl.Name having COUNT (astr.DocID) > 0";
                    using (DbDataReader reader = gateway.ExecuteReader(string.Format(sql, nodetypes), 600))
                    {
                      int touchCnt = 0;
                      while (reader.Read())
                      {
                        int code = reader.GetInt32(0);
                        // Rows with code 700 or 900 are left out of the report. Every other code
                        // adds one message line and is marked incompatible, and the heading line
                        // is written only before the first one.
                        switch (code)
                        {
                          case 700:
                            break;
                          case 900:
                            break;
                          default:
                            if (touchCnt == 0)
                            {
                              listMessages.Add(string.Format("Документы:"));
                              touchCnt++;
                            }
                            string caption = reader.GetString(1);
                            int counter = reader.GetInt32(2);
                            listMessages.Add(string.Format(" - {0} - {1} об.", caption, counter));
                            listNotCompatibleClasses.Add(code);
                            break;
                        }
                      }
                    }
                }
              }
              else
              {
                // Находим группы для которых возможен перенос в номенклатуру.
                LegacyGroups.LegacyGroup group = NomenclatureLegacyGroups.Find(delegate(LegacyGroups.LegacyGroup lg) { return (lg.OldGuid == legacyGroup.OldGuid); });
                // Non-document groups are checked only when the same OldGuid is also among the
                // nomenclature groups passed in; other groups are ignored.
                if (group != null)
                {
                  // ComareRefrence is prepared to obtain the master group's table, key, type
                  // field, caption and object count used below.
                  ComareRefrence declassifier = new ComareRefrence(group, _sourceDatabase, destinationDatabase, new LegacyGroups(destinationDatabase), false, 0);
                  declassifier.Prepare();
                  // Для групп которые содержат поле "Типы объектов" проверяем что бы этот тип обекта не был использхван в группе
                  if (declassifier.MasterGroup.TypeField != string.Empty)
                  {
                    int touchCnt = 0;
                    // Для каждого объекта смотрим групп если есть то
                    foreach (ClassDocs11 nodetype in emptyclass.Value)
                    {
                      using (DatabaseSession grp = new DatabaseSession(gateway))
                      {
                        // Counts rows in the master group's table whose type field equals the
                        // excluded node type. The alias is " tbl" followed by the ParTableID, for
                        // example " tbl42".
                        string sql = String.Format("Select Count({0}) FROM {1} as {2} WHERE {3} = {4}",
                                                   declassifier.MasterGroup.KeyField, declassifier.MasterGroup.TableName,
                                                   " tbl" + declassifier.MasterGroup.ParTableID,
                                                   declassifier.MasterGroup.TypeField, nodetype.NodeTypeID);
                        using (DbDataReader reader = gateway.ExecuteReader(sql))
                        {
                          while (reader.Read())
                          {
                            int objcount = reader.GetInt32(0);
                            if (objcount > 0)
                            {
                              // The group caption is written once, before its first offending
                              // type, and each type with objects then adds its own line.
                              if (touchCnt == 0)
                              {
                                listMessages.Add(declassifier.MasterGroup.Caption);
                                touchCnt++;
                              }

                              listMessages.Add(string.Format(" - {0} - {1} об.", nodetype.s_Name, objcount));
                              listNotCompatibleClasses.Add(nodetype.NodeTypeID);
                            }
                          }
                        }
                      }
                    }
                  }
                  else
                  {
                    // A group without a type field cannot be split by type, so any objects at all
                    // make it incompatible. In that case the group's ParTableID, not a NodeTypeID,
                    // is added to the list.
                    int objcount = declassifier.ObjectCount;
                    if (objcount > 0)
                    {
                      listMessages.Add(declassifier.MasterGroup.Caption);
                      listMessages.Add(string.Format(" - {0} - {1} об.", declassifier.MasterGroup.Caption, objcount));
                      listNotCompatibleClasses.Add(declassifier.MasterGroup.ParTableID);
                    }
                  }
                }
              }
            }
          }
        }
      }
      // The out parameters are always assigned, including the empty-dictionary case.
      notCompatibleClasses = listNotCompatibleClasses;
      messages = listMessages;
      return (listNotCompatibleClasses.Count == 0);
    }

    /// <summary>
    /// Проверяет существуют ли значения объектов в поле равные нулю
    /// </summary>
    /// <param name="parameterGuid"></param>
    /// <param name="parameterType"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public bool ExistsZeroValues(Guid parameterGuid, ParameterTypeId parameterType, int length)
    {
      string sql = "";
      string whereClause = "";
      // This text is later placed inside a T-SQL string literal, so the quotes splice the
      // bracketed field name in at run time. COUNT on the field skips NULLs, so NULL values are
      // not counted as zero.
      string selectClause = " count('+@ParFieldName+') ";
      bool ret = false;
      // Date, boolean, document, array, GUID and time parameters are never checked and always give
      // false.
      switch (parameterType)
      {
        case ParameterTypeId.DateTime:
        case ParameterTypeId.Boolean:
        case ParameterTypeId.Document:
        case ParameterTypeId.Array:
        case ParameterTypeId.Guid:
        case ParameterTypeId.Time:
          {
            return ret;
          }
        case ParameterTypeId.Int:
        case ParameterTypeId.Double:
        case ParameterTypeId.Money:
          {
            // For numeric types a positive length means there is nothing to check. With length 0
            // the count looks for values equal to 0.
            if (length > 0) { return ret; }
            whereClause = "@ParFieldName+' = 0'";
            break;
          }
        case ParameterTypeId.Image:
        case ParameterTypeId.VarBinary:
          {
            // Binary fields are tested by byte length: length 0 looks for empty values, and a
            // positive length looks for values longer than that many bytes. COUNT(*) counts whole
            // rows here.
            if (length == 0)
            {
              whereClause = "' datalength(' +@ParFieldName+') = 0'";
            }
            else
            {
              whereClause = $"' datalength(' +@ParFieldName+') > {length}'";
            }
            selectClause = " count(*) ";
            break;
          }
        case ParameterTypeId.Char:
        case ParameterTypeId.VarChar:
        case ParameterTypeId.Text:
        default:
          {
            // Text fields are measured after left-trimming, so a value of three spaces has a
            // length of 0 and counts as empty. With a positive length, for example 50, a varchar
            // holding 60 bytes after trimming is counted.
            if (length == 0)
            {
              whereClause = "' datalength(Ltrim(' +@ParFieldName+')) = 0'";
            }
            else
            {
              whereClause = $"' datalength(Ltrim(' +@ParFieldName+')) > {length}'";
            }
            break;
          }
      }
      // The batch finds the bracketed table and field of the parameter through ParPlaces and
      // ParametersList, keeping the first match. It then runs dynamic SQL such as "Select
      // count([F]) c from [T] where [F] = 0". The result is true when that count is above zero.
      sql = $"Declare @tablename sysname; "+
            $"Declare @ParFieldName sysname; "+
            $"Select top 1 @tablename = dbo.GetBracketON(tablename), @ParFieldName = dbo.GetBracketON(pl.ParFieldName) "+
            $"from parplaces pp Join parametersList pl ON pp.partableid = pl.partableid and pl.objid = '{parameterGuid.ToString("D")}'; "+
            $"exec ('Select {selectClause} c from '+ @tablename+' where '+{ whereClause}) ";

      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          using (DbDataReader reader = grp.Database.ExecuteReader(sql))
          {
            if (reader.Read() && !reader.IsDBNull(0))
            {
              if (reader.GetInt32(0) > 0)
              {
                ret = true;
              }
            }
          }
        }
      }
      return ret; 
    }

    public string CheckGuid(int partableId, int check)
    {
      // The query template comes from the repository, and partableId and check fill its {0} and
      // {1} placeholders.
      string sql = string.Format(Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.СheckDuplicateGUIDs"), partableId, check);
      string ret = string.Empty;
      using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          // With a positive check, the statement runs without results on the shared
          // _sourceDatabase rather than on the gateway opened here, and an empty string is
          // returned.
          if (check > 0)
          {
            _sourceDatabase.ExecuteNonQuery(sql);
          }
          else
          {
            using (DbDataReader reader = grp.Database.ExecuteReader(sql))
            {
              while (reader.Read())
              {
                // The heading " Table " followed by the name of the first result column is written
                // once, before the first row.
                if (ret == string.Empty)
                {
                  ret = string.Format(" Table {0} ", reader.GetName(0));
                }
                if (!reader.IsDBNull(0))
                {
                  // An Id is added only for rows where column 0 is a non-null int, and a Guid only
                  // when column 1 has type Guid. The GetType calls on int.MaxValue and
                  // Guid.NewGuid simply yield typeof(int) and typeof(Guid).
                  if (reader.GetFieldType(0) == int.MaxValue.GetType())
                    ret += "\r\n" + " Id =" + reader.GetInt32(0) + ";";
                }
                if (reader.GetFieldType(1) == Guid.NewGuid().GetType())
                  ret += " Guid =" + reader.GetGuid(1) + ";";
              }
            }
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Returns the root archives keyed by GUID. Each LegacyArchiveKey pairs that GUID with the
    /// integer id and carries a caption.
    /// </summary>
    public Dictionary<Guid, LegacyArchiveKey> GetRootArchives()
    {
      Dictionary<Guid, LegacyArchiveKey> _list = new Dictionary<Guid, LegacyArchiveKey>();
      var sql = Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.GetRootArchives");
      // A clone of the source gateway is used and disposed at the end, so the shared gateway
      // itself is left as it was.
      using (DatabaseGateway gateway = _sourceDatabase.Clone())
      {
        using (DatabaseSession grp = new DatabaseSession(gateway))
        {
          using (DbDataReader reader = grp.Database.ExecuteReader(sql))
          {
            while (reader.Read())
            {
              // Column 0 is the GUID key, column 1 the caption and column 2 the integer id.
              // Dictionary.Add throws if the query returns the same GUID twice.
              _list.Add(reader.GetGuid(0), new LegacyArchiveKey { Key = new GuidKey(reader.GetInt32(2), reader.GetGuid(0)), Caption = reader.GetString(1) });
            }
          }
        }
      }
      return _list;
    }
  }
}
