/*
 * Keeps the old database's reference tables with a per-table import flag, saving and restoring
 * that choice across runs. LoadFromServer reads the list of tables from the server and then calls
 * LoadSettings to restore the saved flags. CheckLinked then turns on the flags of tables that a
 * chosen table links to, and keeps following those links, while IsImport answers per group GUID.
 * The server data comes from either constructor; the parameterless one only holds deserialized
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Queries;
using System.Data;

namespace SelroLia.DOCs.Converter
{
    [Serializable]
    public class ImportedRefrenceList
    {
        /// <summary>
        /// Connection data reused by every server query; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private string serverName;
        private string databaseName;
        private string userName;
        private string password;

        #region Classes
        /// <summary>
        /// One source reference table: its caption, its PartableID and its group GUID, plus whether
        /// it should be imported.
        /// </summary>
        [Serializable()]
        public class OLDRefrence
        {
            public bool import { get; set; }

            public string caption { get; private set; } 

            public int partableid { get; private set; }

            public Guid rowguid { get; private set; }

            public OLDRefrence(bool Import, string Caption, int Partableid, Guid Rowguid)
            {
                import = Import;
                caption = Caption;
                partableid = Partableid;
                rowguid = Rowguid;
            }
        }
        #endregion
        #region Constructors                

        public ImportedRefrenceList(SelroLia.DOCs.Database.DatabaseGateway SourceDatabase)
        {
            serverName = SourceDatabase.ServerName;
            databaseName = SourceDatabase.DatabaseName;
            userName = SourceDatabase.UserName;
            password = SourceDatabase.Password;
        }

        public ImportedRefrenceList(string ServerName, string DatabaseName, string UserName, string Password)
        {
            serverName = ServerName;
            databaseName = DatabaseName;
            userName = UserName;
            password = Password;
        }

        /// <summary>
        /// Used for instances that only hold data read back from the XML file, which have no server
        /// connection.
        /// </summary>
        public ImportedRefrenceList()
        {
        }
        #endregion
        #region Fields

        /// <summary>
        /// Public so it is written and read with the rest of the object in the settings file.
        /// </summary>
        public List<OLDRefrence> References = new List<OLDRefrence>();
        #endregion
        #region methoflda

        /// <summary>
        /// Rebuilds References from the server and returns the Documents group's PartableID, or 0
        /// if no such row exists.
        /// </summary>
        public int LoadFromServer()
        {
            References.Clear();
            int documentPartableId = 0;
            using (var dbGateway = SelroLia.DOCs.Database.DatabaseGateway.CreateSqlGateway(
                serverName,
                databaseName,
                userName,
                password,
                1433,
                600))
            using (var session = new SelroLia.DOCs.Database.DatabaseSession(dbGateway))
            {
                // TableCaption is wrapped in isnull so that GetString never meets a DBNull.
                String query = (String.Format(@"Select PartableID,isnull(TableCaption,''),ObjID groupGuid From ParPlaces Where tableType in (3,0,6) And IsNull(RefTypeGUID,'00000000-0000-0000-0000-000000000000') <> '641025FC-AF20-4114-A0B0-DB4730C5FC9B' And ObjID Not In ('{0}','{1}') Order by TableCaption", OldDatabaseMetods.OldGroupsGuid.UnitsTypes, OldDatabaseMetods.OldGroupsGuid.ReplacedTP));
                using (var result = session.Database.ExecuteReader(query))
                    while (result.Read())
                    {
                        // The Documents row is never added to References; only its id is kept for
                        // the return value.
                        if (result.GetGuid(2) == SystemParameterGroups.Documents)
                        {
                            documentPartableId = result.GetInt32(0);
                            continue;
                        }
                        References.Add(new OLDRefrence(
                            false,
                            result.GetString(1),
                            result.GetInt32(0),
                            result.GetGuid(2)));
                    }
            }
            // Must come after the list is rebuilt, because saved flags are matched by rowguid
            // against the fresh entries.
            LoadSettings();
            return documentPartableId;
        }


        public void SaveSettings()
        {
            // The file sits in the temp folder and is overwritten on each save.
            XmlFileSerializer serializer = new XmlFileSerializer("_refrenceList.xml", Path.GetTempPath());
            serializer.Write(this, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        public void LoadSettings()
        {
            ImportedRefrenceList importedRefrenceList = new ImportedRefrenceList();
            XmlFileSerializer serializer = new XmlFileSerializer("_refrenceList.xml", Path.GetTempPath());
            // Returns null when there is no earlier file, and then every flag stays false.
            importedRefrenceList = serializer.ReadPreviousImportedRefrenceList(FileMode.Open);
            if (importedRefrenceList != null)
            {
                foreach (OLDRefrence reference in importedRefrenceList.References)
                {
                    // Saved entries whose rowguid no longer exists are skipped, and new tables
                    // keep import = false.
                    var tmpReference = References.Find(or => { return or.rowguid == reference.rowguid; });
                    if (tmpReference != null)
                        tmpReference.import = reference.import;
                }
            }

        }

        /// <summary>
        /// Marks each table reached from partableid through reference links for import, going down
        /// recursively and opening a new connection on each call.
        /// </summary>
        public void CheckLinked(int partableid, bool checklinks, bool checkObjects)
        {
            // Picks the second argument passed to dbo.GetRefFields: -1 when checklinks is set, 1
            // otherwise.
            int sourceFieldIndex = checklinks ? -1 : 1;
            using (var dbGateway = SelroLia.DOCs.Database.DatabaseGateway.CreateSqlGateway(
                serverName,
                databaseName,
                userName,
                password,
                1433,
                600))
            using (var session = new SelroLia.DOCs.Database.DatabaseSession(dbGateway))
            {
                string query = string.Format(@"Select pp.ParTableID from ParPlaces pp join ParametersList pl on pp.ParTableID = pl.ParTableID and pp.TableType in (3) and pl.ParID in (select LinkedParID from dbo.GetRefFields({0},{1},0)) AND IsNull(pp.RefTypeGUID,'00000000-0000-0000-0000-000000000000') <> '641025FC-AF20-4114-A0B0-DB4730C5FC9B' AND pp.ObjID NOT IN ('{2}','{3}') and tabletype not in (38)", partableid, sourceFieldIndex, OldDatabaseMetods.OldGroupsGuid.UnitsTypes, OldDatabaseMetods.OldGroupsGuid.ClassObjects);
                if (checkObjects)
                {
                    // The subquery yields MAX(PartableID)+1 only when the place is the
                    // ChangingNotice group, and -1 otherwise. For other places only IDs below -1
                    // pass.
                    query += " UNION " + string.Format(@"Select Distinct PartableID from NFCRegTable_New where PartableID < (select case When objid = '{1}' then (Select MAX(PartableID)+1 from ParPlaces) else -1 end from ParPlaces where partableid = {0})", partableid, OldDatabaseMetods.OldGroupsGuid.ChangingNotice);
                }
                using (var result = session.Database.ExecuteReader(query))
                    while (result.Read())
                    {
                        int reffid = result.GetInt32(0);
                        OLDRefrence tmpReference = null;
                        // An id of 0 is taken to mean the Documents group and is resolved through
                        // the reference with that rowguid.
                        if (reffid != 0)
                            tmpReference = References.Find(or => { return or.partableid == reffid; });
                        else
                        {
                            tmpReference = References.Find(or => { return or.rowguid == SystemParameterGroups.Documents; });
                            if (tmpReference != null)
                                reffid = tmpReference.partableid;

                        }
                        // Setting import before the recursive call means each reference is
                        // expanded at most once, so link cycles end.
                        if (tmpReference != null && !tmpReference.import)
                        {
                            tmpReference.import = true;
                            CheckLinked(reffid, checklinks, checkObjects);
                        }

                    }
            }
        }

        /// <summary>
        /// Returns true if any reference with this GUID is marked for import, and false for unknown
        /// GUIDs.
        /// </summary>
        public bool IsImport(Guid rowguid)
        {
            foreach (OLDRefrence or in References)
                if (or.rowguid == rowguid && or.import)
                    return true;

            return false;
        }

        #endregion
    }
}
