/*
 * Seeds the legacy mapping for the file server group. The group record uses
 * SystemParameterGroups.FileServers in all three identifier slots, is inserted with skipAndHide,
 * and has its PK attached to four parameter rows. Unlike the other definitions, it writes its
 * parameters through its own LegacyParameters instance, built from _database at the start of
 * CreateDefaults, rather than through an inherited one.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Shell;

namespace SelroLia.DOCs.Converter.Legacy
{
    using Common;
    using DatabaseObjects;
    using Model.References.Files;
    using SelroLia.DOCs.Model.Macros.ObjectModel;
    using Database;
    using Model;
    using Model.Structure.FileServers;
    using SelroLia.DOCs.Converter.OldDatabaseMetods;

    class LD_FileServer : LegacyGroups
    {
        /// <summary>
        /// Null until CreateDefaults runs; each call to CreateDefaults replaces it with a fresh
        /// instance.
        /// </summary>
        private LegacyParameters parameters;

        #region Конструкторы

        public LD_FileServer(DatabaseGateway database) :
            base(database)
        {
        }

        public LD_FileServer(DatabaseSession DestinationDatabaseSession) :
            base(DestinationDatabaseSession)
        {
        }

        #endregion

        #region Virtual Methods

        public override void CreateDefaults()
        {
            parameters = new LegacyParameters(_database);
            // The returned group supplies the PK that every parameter row below uses as its
            // parent.
            LegacyGroup FileServers = Insert(new LegacyGroup
                                                 (SystemParameterGroups.FileServers,
                                                  SystemParameterGroups.FileServers,
                                                  SystemParameterGroups.FileServers,
                                                  0,
                                                  SourceImport.skipAndHide));
            // Rows are added only when this fresh instance reports Created. Every row is
            // skipAndHide like the group, ends with two zero integers, and maps its GUID onto the
            // same value.
            if (parameters.Created)
            {
                // PDM_CFG_FS_ADR
                parameters.Insert(SystemParameterGroups.FileServers, new Guid("d91b493a-b4ad-461d-a94c-9d830e523c1f"), new Guid("D91B493A-B4AD-461D-A94C-9D830E523C1F"), SystemParameterGroups.FileServers, FileServers.PK, SourceImport.skipAndHide, 0, 0);
                // PDM_CFG_FS_GUID
                parameters.Insert(SystemParameterGroups.FileServers, new Guid("61e8ca12-19b1-4a8e-9c0e-154830767d45"), new Guid("61E8CA12-19B1-4A8E-9C0E-154830767D45"), SystemParameterGroups.FileServers, FileServers.PK, SourceImport.skipAndHide, 0, 0);
                // PDM_CFG_FS_IP
                parameters.Insert(SystemParameterGroups.FileServers, new Guid("c616a3c9-4008-4ea4-a7b6-742aff92d5c6"), new Guid("C616A3C9-4008-4EA4-A7B6-742AFF92D5C6"), SystemParameterGroups.FileServers, FileServers.PK, SourceImport.skipAndHide, 0, 0);
                // PDM_CFG_FS_LANG
                parameters.Insert(SystemParameterGroups.FileServers, new Guid("d3afeea7-148e-45b1-9239-c2e0765752b9"), new Guid("D3AFEEA7-148E-45B1-9239-C2E0765752B9"), SystemParameterGroups.FileServers, FileServers.PK, SourceImport.skipAndHide, 0, 0);
            }
        }

        #endregion
    }
}
