/*
 * Seeds the legacy mapping for the drafts group. One group record, keyed by OldGroupsGuid.Drafts
 * and targeting SystemParameterGroups.Files, is inserted first, and its returned PK is attached to
 * every parameter row. Parameter rows are written only when legacyParameters reports Created, and
 * class rows only when legacyClasses does; the two checks are independent. Each row maps its first
 * GUID onto its second. Where the two differ only in letter case they are still the same value,
 * because Guid parsing ignores case.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Shell;

namespace SelroLia.DOCs.Converter.Legacy
{
    using Common;
    using DatabaseObjects;
    using SelroLia.DOCs.Converter.OldDatabaseMetods;
    using Model.References.Files;
    using SelroLia.DOCs.Model.Macros.ObjectModel;
    using Database;
    using Model;
    using Model.Structure.FileServers;

    /// <summary>
    /// Legacy group definition for drafts, built on LegacyGroups in the same way as the Files
    /// definition.
    /// </summary>
    class LD_Drafts : LegacyGroups
    {
        #region Конструкторы

        /// <summary>
        /// Builds the definition against a DatabaseGateway and leaves setup to the base
        /// constructor.
        /// </summary>
        public LD_Drafts(DatabaseGateway database) :
            base(database)
        {
        }

        /// <summary>
        /// Binds the definition to a DatabaseSession and leaves setup to the base constructor.
        /// </summary>
        public LD_Drafts(DatabaseSession DestinationDatabaseSession) :
            base(DestinationDatabaseSession)
        {
        }

        #endregion

        #region Virtual Methods

        public override void CreateDefaults()
        {
            // The local variable named Files holds the inserted group and shadows the Files class
            // inside this method, so each Files.PK below reads this record's key. The group itself
            // is marked skipAndHide, while its parameters are imported intoExisting.
            LegacyGroup Files = Insert(new LegacyGroup
                                           (OldGroupsGuid.Drafts,
                                            SystemParameterGroups.Files,
                                            SystemParameterGroups.Files,
                                            0,
                                            SourceImport.skipAndHide));

            // Every parameter row passes the drafts GUID as owner and the group PK as parent, and
            // ends with two zero integers. Several rows map a GUID onto a different one, so check
            // both positions when editing a row.
            if (legacyParameters.Created)
            {
                // PDM_REPLICATION
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("a74c5a59-f8d6-45fa-b10a-3eb20018708c"), new Guid("ADDA774C-DBDF-48BA-BCF6-87BB42A67E90"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_PROTECTED_ENVIRONMENT
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("10bfec17-1016-4dbd-939c-a6f8bc5645b3"), new Guid("262a61a6-ca61-4404-9131-ddb992230c31"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_CRYPTED_DATA
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("96921480-3812-43fd-84d5-0f077da8cc4c"), new Guid("63AA0058-4A37-4754-8973-FFBC1B88F576"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_MACROS_AND_ADK_IN_PROJECT
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("f19198fa-75a9-4d24-83c6-0c8f711fa902"), new Guid("F19198FA-75A9-4D24-83C6-0C8F711FA902"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_UPDATE_LAST_APPLETS_VERSIONS
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("bed1dc3e-3f70-430c-b06b-53f52222c054"), new Guid("BED1DC3E-3F70-430C-B06B-53F52222C054"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_UPDATE_LAST_APPLETS_VERSIONS
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("606e3e02-6a22-4a39-b915-19b90f2f5329"), new Guid("606E3E02-6A22-4A39-B915-19B90F2F5329"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_REPLICATION
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("A805C057-6E8C-4F0F-8A5A-EF1E513304F7"), new Guid("A805C057-6E8C-4F0F-8A5A-EF1E513304F7"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_UPDATE_LAST_APPLETS_VERSIONS
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("d03dd01a-17e7-461f-a3f9-45d90e2866d4"), new Guid("D03DD01A-17E7-461F-A3F9-45D90E2866D4"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_MACROS_AND_ADK_IN_PROJECT
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("F7D4FDA6-E5D3-4016-82BC-0F93C4B6D4A6"), new Guid("F7D4FDA6-E5D3-4016-82BC-0F93C4B6D4A6"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_UPDATE_LAST_APPLETS_VERSIONS
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("e87a8285-a8ad-4b2d-abfc-aee90de6699f"), new Guid("E87A8285-A8AD-4B2D-ABFC-AEE90DE6699F"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
                // PDM_DOCUMENTS_VIEWER_PARAM
                legacyParameters.Insert(OldGroupsGuid.Drafts, new Guid("4646359b-3edb-4ac3-9479-f1af8c01e47f"), new Guid("4646359B-3EDB-4AC3-9479-F1AF8C01E47F"), SystemParameterGroups.Files, Files.PK, SourceImport.intoExisting, 0, 0);
            }

            // Only the first class row is imported, and it maps its GUID onto itself. The other
            // two rows are skipped and point at other targets: 8c34b00d points at the first row's
            // GUID, and 41CA5DDE points at E440761F, a class also listed in the Files definition.
            // The trailing integers 1 to 3 follow row order.
            if (legacyClasses.Created)
            {
                // Ежедневный дубликат
                legacyClasses.Insert(OldGroupsGuid.Drafts, new Guid("5dc9c6c0-42e4-4d93-a36b-13641771c57c"), new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), SystemParameterGroups.Files, SourceImport.intoExisting, 1);
                // Спецификация 2D
                legacyClasses.Insert(OldGroupsGuid.Drafts, new Guid("8c34b00d-d26b-4f7d-88ab-4e4a07595669"), new Guid("5dc9c6c0-42e4-4d93-a36b-13641771c57c"), SystemParameterGroups.Files, SourceImport.skip, 2);
                // Сборка 3D
                legacyClasses.Insert(OldGroupsGuid.Drafts, new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("E440761F-2D0F-465E-A2B7-641427901C9A"), SystemParameterGroups.Files, SourceImport.skip, 3);
            }
        }

        #endregion
    }
}
