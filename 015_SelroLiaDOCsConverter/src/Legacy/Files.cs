/*
 * Registers the default legacy mapping for the Files system parameter group. A single group record
 * is written through the base class's Update. Then, only when the inherited legacyClasses object
 * reports Created, a fixed list of class rows is inserted under that group. Each class row passes
 * the same GUID in both identifier positions and names SystemParameterGroups.Files as both owning
 * and target group. The class adds no state of its own and relies on whichever constructor
 * initialised the base with a gateway or a session.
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
    /// Legacy group definition for Files: apart from the two constructors and the CreateDefaults
    /// override, all behaviour comes from LegacyGroups.
    /// </summary>
    class Files : LegacyGroups
    {
        #region Конструкторы

        /// <summary>
        /// Builds the definition against a DatabaseGateway and leaves all setup to the base
        /// constructor.
        /// </summary>
        public Files(DatabaseGateway database) :
            base(database)
        {
        }

        /// <summary>
        /// Binds the definition to a DatabaseSession instead of a gateway, again leaving setup to
        /// the base constructor.
        /// </summary>
        public Files(DatabaseSession DestinationDatabaseSession) :
            base(DestinationDatabaseSession)
        {
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// The group is written before any class rows, and every class row names that group as its
        /// owner. Keep this order when adding entries.
        /// </summary>
        public override void CreateDefaults()
        {
            // Update is used here rather than Insert, and SystemParameterGroups.Files fills all
            // three identifier slots. The return value is discarded because the class rows below
            // refer to the group by its GUID rather than by a key.
            Update(new LegacyGroup
                       (SystemParameterGroups.Files,
                        SystemParameterGroups.Files,
                        SystemParameterGroups.Files,
                        ShowInterfaceType.OnlyClasses,
                        SourceImport.intoExisting));
            // When Created is false, the method does nothing beyond the group update above.
            if (legacyClasses.Created)
            {
                // The arguments in each row are the owning group GUID, the class GUID given twice,
                // the target group, the import mode and a trailing integer that rises down the
                // list (7, 9, 10, 12, ...). To add a class, copy a row and change its GUIDs and
                // its number.
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("61581BBB-72D3-41F6-8AA7-7F3895BCF94B"), new Guid("61581BBB-72D3-41F6-8AA7-7F3895BCF94B"), SystemParameterGroups.Files, SourceImport.intoExisting, 7);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("E440761F-2D0F-465E-A2B7-641427901C9A"), new Guid("E440761F-2D0F-465E-A2B7-641427901C9A"), SystemParameterGroups.Files, SourceImport.intoExisting, 9);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("5CC9CA39-4766-462E-8C5D-5FC2640886A8"), new Guid("5CC9CA39-4766-462E-8C5D-5FC2640886A8"), SystemParameterGroups.Files, SourceImport.intoExisting, 10);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("3B874FAD-1C48-4587-978B-C95AC791EC25"), new Guid("3B874FAD-1C48-4587-978B-C95AC791EC25"), SystemParameterGroups.Files, SourceImport.intoExisting, 12);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("8D1E1B01-F235-4590-A247-8E971FF32EE1"), new Guid("8D1E1B01-F235-4590-A247-8E971FF32EE1"), SystemParameterGroups.Files, SourceImport.intoExisting, 13);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("57B69CC9-07BD-4F1E-81FA-DD7422E2BC02"), new Guid("57B69CC9-07BD-4F1E-81FA-DD7422E2BC02"), SystemParameterGroups.Files, SourceImport.intoExisting, 14);
                // This is the only row in this list imported with SourceImport.skip. It shares the
                // trailing value 14 with the row above it.
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("FE2D95FA-C429-4FCA-A6A7-751CC293D14E"), new Guid("FE2D95FA-C429-4FCA-A6A7-751CC293D14E"), SystemParameterGroups.Files, SourceImport.skip, 14);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("B5832684-994A-449B-93CB-F07F036304F9"), new Guid("B5832684-994A-449B-93CB-F07F036304F9"), SystemParameterGroups.Files, SourceImport.intoExisting, 16);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("BE98CAFE-947F-479F-8F82-938F4CD6AF1D"), new Guid("BE98CAFE-947F-479F-8F82-938F4CD6AF1D"), SystemParameterGroups.Files, SourceImport.intoExisting, 17);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("9000F1C5-D7BE-40C1-83CD-E01AE66D2B19"), new Guid("9000F1C5-D7BE-40C1-83CD-E01AE66D2B19"), SystemParameterGroups.Files, SourceImport.intoExisting, 19);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("8E33FB51-4C69-4162-9A87-451D324DB0A9"), new Guid("8E33FB51-4C69-4162-9A87-451D324DB0A9"), SystemParameterGroups.Files, SourceImport.intoExisting, 20);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("7B54E0B4-8A98-43FD-8D89-FD47DC237E32"), new Guid("7B54E0B4-8A98-43FD-8D89-FD47DC237E32"), SystemParameterGroups.Files, SourceImport.intoExisting, 21);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("CF277E70-A602-4CB1-B561-CAFB2AAE5230"), new Guid("CF277E70-A602-4CB1-B561-CAFB2AAE5230"), SystemParameterGroups.Files, SourceImport.intoExisting, 22);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("EBBFC4F4-85C7-4914-9A8E-0177B7DEF1A3"), new Guid("EBBFC4F4-85C7-4914-9A8E-0177B7DEF1A3"), SystemParameterGroups.Files, SourceImport.intoExisting, 23);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("EE70E777-A1F1-4537-B908-0BECA9915049"), new Guid("EE70E777-A1F1-4537-B908-0BECA9915049"), SystemParameterGroups.Files, SourceImport.intoExisting, 606);
                // From here to the end of the list, the trailing values run consecutively from
                // 5001 to 5010.
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("A477F9ED-37B5-4B70-A968-A89F8AF1B37D"), new Guid("A477F9ED-37B5-4B70-A968-A89F8AF1B37D"), SystemParameterGroups.Files, SourceImport.intoExisting, 5001);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("641698E9-1C05-48C9-A7C5-441F10ADDB99"), new Guid("641698E9-1C05-48C9-A7C5-441F10ADDB99"), SystemParameterGroups.Files, SourceImport.intoExisting, 5002);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("B77CFBD4-7969-4275-B235-97EAEA01B8BC"), new Guid("B77CFBD4-7969-4275-B235-97EAEA01B8BC"), SystemParameterGroups.Files, SourceImport.intoExisting, 5003);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("9737C699-2E14-4C1D-8B50-16EBD11F210F"), new Guid("9737C699-2E14-4C1D-8B50-16EBD11F210F"), SystemParameterGroups.Files, SourceImport.intoExisting, 5004);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("2DF429BC-E082-4A88-B1FB-CEFFBE3ED397"), new Guid("2DF429BC-E082-4A88-B1FB-CEFFBE3ED397"), SystemParameterGroups.Files, SourceImport.intoExisting, 5005);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("A657456C-BB41-4BDE-946B-CB6E448D736A"), new Guid("A657456C-BB41-4BDE-946B-CB6E448D736A"), SystemParameterGroups.Files, SourceImport.intoExisting, 5006);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("6A623AEA-2375-4603-B954-F29D31863088"), new Guid("6A623AEA-2375-4603-B954-F29D31863088"), SystemParameterGroups.Files, SourceImport.intoExisting, 5007);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("9309A4CF-C2D0-48A6-BCE1-C1835CC1E09B"), new Guid("9309A4CF-C2D0-48A6-BCE1-C1835CC1E09B"), SystemParameterGroups.Files, SourceImport.intoExisting, 5008);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("36ABF401-C58A-4833-BB2A-B9A26D66D92E"), new Guid("36ABF401-C58A-4833-BB2A-B9A26D66D92E"), SystemParameterGroups.Files, SourceImport.intoExisting, 5009);
                legacyClasses.Insert(SystemParameterGroups.Files, new Guid("C1BF5A59-62FD-4483-A325-3F89A5D71526"), new Guid("C1BF5A59-62FD-4483-A325-3F89A5D71526"), SystemParameterGroups.Files, SourceImport.intoExisting, 5010);
            }
        }

        #endregion

    }
}
