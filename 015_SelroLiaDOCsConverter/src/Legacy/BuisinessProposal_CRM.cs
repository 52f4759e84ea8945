/*
 * Seeds default legacy mapping records for one group hierarchy. CreateDefaults inserts a top
 * LegacyGroup keyed by OldGroupsGuid.BuisinessProposal_CRM, then fifteen child groups that name it
 * as parent, and attaches parameter and class rows to two of these groups. Parameter rows need the
 * primary key of the group they belong to. Each owning group is therefore inserted first, and the
 * PK of the returned object is passed into every legacyParameters.Insert call that follows. The
 * legacyParameters and legacyClasses collections come from the LegacyGroups base class. Rows go
 * into them only when their Created flag is true, while every group insert runs unconditionally.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
    using System;

    using SelroLia.DOCs.Converter.OldDatabaseMetods;
    using SelroLia.DOCs.Database;

    /// <summary>
    /// Definition of one legacy group tree. All of its work happens in the CreateDefaults override,
    /// and the constructors add nothing beyond the base class.
    /// </summary>
    class BuisinessProposal_CRM: LegacyGroups
    {
        /// <summary>
        /// Builds the definition over a DatabaseGateway. The argument goes straight to the
        /// LegacyGroups constructor, and nothing else is initialized here.
        /// </summary>
        public BuisinessProposal_CRM(DatabaseGateway database)
            : base(database)
        {
        }

        /// <summary>
        /// Overload taking a DatabaseSession. It also forwards straight to the base constructor, so
        /// both overloads leave the object in whatever state LegacyGroups sets up.
        /// </summary>
        public BuisinessProposal_CRM(DatabaseSession DestinationDatabaseSession)
            : base(DestinationDatabaseSession)
        {
        }

        /// <summary>
        /// Runs top to bottom with no branching other than the Created checks. Every Insert(new
        /// LegacyGroup(...)) call executes on each run, while parameter and class rows depend on
        /// the flags. Order matters in two places: the top group must be inserted before its
        /// parameters because they read BuisinessProposal_CRM.PK, and DealCategory must be inserted
        /// before its own parameter block for the same reason. Every child group passes
        /// OldGroupsGuid.BuisinessProposal_CRM as its third argument, and the group with that GUID
        /// is already inserted before the first child call.
        /// </summary>
        public override void CreateDefaults()
        {
            #region BuisinessProposal_CRM

            // The top group uses OldGroupsGuid.BuisinessProposal_CRM in all three GUID slots, with
            // 0 and SourceImport.auto as the remaining arguments. The third slot is the one that
            // the child groups below fill with this same GUID. The returned object is kept in a
            // local named like the class. Its PK is the key every parameter row in the next block
            // attaches to, so this call has to stay ahead of that block.
            var BuisinessProposal_CRM =
            Insert(new LegacyGroup(OldGroupsGuid.BuisinessProposal_CRM,
                                    OldGroupsGuid.BuisinessProposal_CRM, OldGroupsGuid.BuisinessProposal_CRM, 0, SourceImport.auto));

            // Parameter rows for the top group are written only when legacyParameters.Created is
            // true; otherwise the whole block is skipped and the group is left with no parameter
            // rows. Each of the 51 calls passes the group GUID as its first and fourth arguments
            // and repeats one parameter GUID as its second and third. It then passes the top
            // group's PK, SourceImport.auto and 0. The one exception is the third row from the
            // end, which differs in import mode and argument count.
            if (legacyParameters.Created)
            {
                // First of the rows that share one shape. A new row of this kind copies the call,
                // replaces both GUID literals with the same new value, and keeps the group GUID
                // and PK arguments so the row stays tied to the top group.
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("C799A856-C190-4C6B-B8A8-74377618336D"), new Guid("C799A856-C190-4C6B-B8A8-74377618336D"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("AD8FDAF2-6D9A-4AA7-B3A5-4A5B64AED4C3"), new Guid("AD8FDAF2-6D9A-4AA7-B3A5-4A5B64AED4C3"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("8E17623C-FCE4-4237-A7C6-6667F94B0097"), new Guid("8E17623C-FCE4-4237-A7C6-6667F94B0097"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("34E68EDD-BD17-4B64-B4E8-A68952B2943E"), new Guid("34E68EDD-BD17-4B64-B4E8-A68952B2943E"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("237E47F8-8A21-4E8E-9CA4-227B7195A9AB"), new Guid("237E47F8-8A21-4E8E-9CA4-227B7195A9AB"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("5CDBC354-3ABC-49E3-A23C-58DDF0FE9549"), new Guid("5CDBC354-3ABC-49E3-A23C-58DDF0FE9549"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("B79BCF94-9604-4916-9119-5C9BEF2A5611"), new Guid("B79BCF94-9604-4916-9119-5C9BEF2A5611"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("A6B349B0-00A0-41EB-8D38-B9D63DCF393F"), new Guid("A6B349B0-00A0-41EB-8D38-B9D63DCF393F"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("63212CCD-FB1F-49C9-9FD4-64E27E1AAA5B"), new Guid("63212CCD-FB1F-49C9-9FD4-64E27E1AAA5B"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("C77E7BB4-2B22-4B32-9C1C-C6B4DD41D556"), new Guid("C77E7BB4-2B22-4B32-9C1C-C6B4DD41D556"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("B22E0FE9-AEB4-4AA6-8C0E-F39EC587F21C"), new Guid("B22E0FE9-AEB4-4AA6-8C0E-F39EC587F21C"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("744BA1D8-0342-4264-8714-7D9923BFB497"), new Guid("744BA1D8-0342-4264-8714-7D9923BFB497"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("360EC368-0F22-4172-BD85-6080D0260D3E"), new Guid("360EC368-0F22-4172-BD85-6080D0260D3E"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("43B1D1A6-B045-4E14-9181-4F6AACA904C6"), new Guid("43B1D1A6-B045-4E14-9181-4F6AACA904C6"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("02FFED44-ADD9-429C-BBB4-15D547704F89"), new Guid("02FFED44-ADD9-429C-BBB4-15D547704F89"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("C72055F5-C719-448E-879C-53EE64094A36"), new Guid("C72055F5-C719-448E-879C-53EE64094A36"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("58B0F02E-CACC-4BAF-87DC-871086F61EBD"), new Guid("58B0F02E-CACC-4BAF-87DC-871086F61EBD"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("DE225E1F-E23D-47FB-97D9-19110CCB9C57"), new Guid("DE225E1F-E23D-47FB-97D9-19110CCB9C57"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("ED9D8BD6-FEC9-4A60-9FE5-C2900D7A1014"), new Guid("ED9D8BD6-FEC9-4A60-9FE5-C2900D7A1014"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("E94AF8F6-BD6E-4DFB-98CD-9896A531133F"), new Guid("E94AF8F6-BD6E-4DFB-98CD-9896A531133F"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("00A73177-34CD-4DB2-BD76-124FB4046005"), new Guid("00A73177-34CD-4DB2-BD76-124FB4046005"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("9DE76C40-DCFB-4114-8DC2-BE951BB17A8D"), new Guid("9DE76C40-DCFB-4114-8DC2-BE951BB17A8D"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("53E2C756-FAF8-477D-BB3C-EC80F8111D73"), new Guid("53E2C756-FAF8-477D-BB3C-EC80F8111D73"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("869EBE82-5B60-4420-8424-6472EAC3DCC8"), new Guid("869EBE82-5B60-4420-8424-6472EAC3DCC8"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("8544755A-E9A2-474A-B930-53EA943D0C86"), new Guid("8544755A-E9A2-474A-B930-53EA943D0C86"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("960BB0D9-2AE3-47AE-8C46-0944C2683289"), new Guid("960BB0D9-2AE3-47AE-8C46-0944C2683289"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("0D42A3F4-E430-42BC-976B-0D32C1324F66"), new Guid("0D42A3F4-E430-42BC-976B-0D32C1324F66"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("59291E66-29DE-4960-9954-8A9D0B1FB9D9"), new Guid("59291E66-29DE-4960-9954-8A9D0B1FB9D9"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("7FF73A0C-08A6-4004-8F61-D4DB9AC1160C"), new Guid("7FF73A0C-08A6-4004-8F61-D4DB9AC1160C"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("F9688D74-0B48-4C7F-98A6-EE405D80A1B5"), new Guid("F9688D74-0B48-4C7F-98A6-EE405D80A1B5"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("E2F85C6A-3C86-44E1-9EFB-3F7EE065F120"), new Guid("E2F85C6A-3C86-44E1-9EFB-3F7EE065F120"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("4A8FBC9B-E21B-429F-AFA7-8971E2C39E67"), new Guid("4A8FBC9B-E21B-429F-AFA7-8971E2C39E67"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("8C33C150-F675-45E5-9464-60EE0FB7C8C6"), new Guid("8C33C150-F675-45E5-9464-60EE0FB7C8C6"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("07BCB8E7-E049-4F28-8D88-8876BEC034AE"), new Guid("07BCB8E7-E049-4F28-8D88-8876BEC034AE"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("AAB69AE7-1F93-4570-B59B-307825957F16"), new Guid("AAB69AE7-1F93-4570-B59B-307825957F16"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("2409DB31-A933-4E8B-9BC6-C26152265B22"), new Guid("2409DB31-A933-4E8B-9BC6-C26152265B22"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("93EB82AD-C72E-42CA-B7A6-E10D4CA600B8"), new Guid("93EB82AD-C72E-42CA-B7A6-E10D4CA600B8"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("B7018E04-CB1C-45CF-BB0F-F9EA57ED194B"), new Guid("B7018E04-CB1C-45CF-BB0F-F9EA57ED194B"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("698FA9E0-3B0F-4917-8FC0-FA37DA8AC37D"), new Guid("698FA9E0-3B0F-4917-8FC0-FA37DA8AC37D"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("48B6E8CB-525B-4E17-88BD-7CCD0079BCB5"), new Guid("48B6E8CB-525B-4E17-88BD-7CCD0079BCB5"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("F72021C1-42C2-4EAC-B5F6-546463724839"), new Guid("F72021C1-42C2-4EAC-B5F6-546463724839"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("83AB9F74-46D5-4C7C-8BD5-1A4666063079"), new Guid("83AB9F74-46D5-4C7C-8BD5-1A4666063079"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("F7BD38B1-C63A-4A40-9B0D-28F493EAB4F2"), new Guid("F7BD38B1-C63A-4A40-9B0D-28F493EAB4F2"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("7D98EAF1-52AD-4958-9B53-F01BD696EB91"), new Guid("7D98EAF1-52AD-4958-9B53-F01BD696EB91"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("388C7CBB-95DD-4D66-AC04-B56F1BC4C165"), new Guid("388C7CBB-95DD-4D66-AC04-B56F1BC4C165"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("1D56AF5C-69D4-421D-978B-34D699AE0A80"), new Guid("1D56AF5C-69D4-421D-978B-34D699AE0A80"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("D7CAD676-2882-4E21-8C0D-5FAE42CAAFBB"), new Guid("D7CAD676-2882-4E21-8C0D-5FAE42CAAFBB"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("AF8E42E3-D088-40DE-99A9-4D34C8E17163"), new Guid("AF8E42E3-D088-40DE-99A9-4D34C8E17163"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                // This row alone in the method passes SourceImport.skip instead of
                // SourceImport.auto. It also calls the longer overload with the extra trailing
                // arguments 0 and true. Keep those arguments when editing or reordering the block,
                // because rebuilding it from a neighbouring row would turn it into an auto row.
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("D26DCDF9-12FE-47D0-93F5-54B52BC1179E"), new Guid("D26DCDF9-12FE-47D0-93F5-54B52BC1179E"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.skip, 0, 0, true);
                // Rows after the skip entry go back to the common auto pattern, with the same
                // group GUID and PK.
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("22006E7D-253D-45DB-B540-3746F3463398"), new Guid("22006E7D-253D-45DB-B540-3746F3463398"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
                legacyParameters.Insert(OldGroupsGuid.BuisinessProposal_CRM, new Guid("EC9CF88D-31D6-4B72-9563-A592D166B053"), new Guid("EC9CF88D-31D6-4B72-9563-A592D166B053"),
                                            OldGroupsGuid.BuisinessProposal_CRM, BuisinessProposal_CRM.PK, SourceImport.auto, 0);
            }
             
            // The class row for the top group is gated on legacyClasses.Created alone,
            // independently of the parameter block above, so it can be written even when the
            // parameters were skipped. Unlike the parameter calls, it takes no PK. The group is
            // identified only by OldGroupsGuid.BuisinessProposal_CRM in the first, second and
            // fourth arguments, and one distinct class GUID sits in the third.
            if (legacyClasses.Created)
            {
                // new Guid parses hex digits case-insensitively, so the lower-case literal gives
                // an ordinary Guid value and needs no normalizing.
                legacyClasses.Insert(OldGroupsGuid.BuisinessProposal_CRM, OldGroupsGuid.BuisinessProposal_CRM, new Guid("06d290c0-fd6a-4a37-97eb-39e8718f203a"),
                                     OldGroupsGuid.BuisinessProposal_CRM, SourceImport.auto, 0);
            }
            #endregion

            #region Рекламные последовательности
            // Child groups from here on pass OldGroupsGuid.BuisinessProposal_CRM as the third
            // argument and 0 as the fourth, and use the shorter constructor without a SourceImport
            // argument. This one gives two different GUIDs in its first two slots, whereas most
            // siblings repeat one GUID in both. When a sibling is copied as a template, both slots
            // have to be set separately. The returned group is discarded, since no parameter rows
            // are attached to it.
            Insert(new LegacyGroup(new Guid("A370D15F-601E-4425-A4E4-1866F6EB6DE6"), new Guid("0960306A-EBBB-455E-8CF5-6A9691822060"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region RetentionRule
            // Same-GUID sibling: both identifier slots carry one value, with the parent and 0 as
            // above and no rows attached.
            Insert(new LegacyGroup(new Guid("037B752F-4AB6-452D-AFCA-8EE4B2A82583"), new Guid("037B752F-4AB6-452D-AFCA-8EE4B2A82583"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Setting
            // Another sibling with no rows attached. Its insert depends on no Created flag, so it
            // runs on every call of CreateDefaults.
            Insert(new LegacyGroup(new Guid("B95B0E18-E84F-450A-938A-2C99B2F8658A"), new Guid("B95B0E18-E84F-450A-938A-2C99B2F8658A"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region SchemeType
            // None of the child inserts uses a value returned by another child insert. Each one is
            // tied to the tree only through the parent GUID literal it passes.
            Insert(new LegacyGroup(new Guid("2045C67A-7889-4E30-AC05-716EACA442AE"), new Guid("2045C67A-7889-4E30-AC05-716EACA442AE"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Коммерческое предложение/Шаблоны документов
            // Second child with distinct first and second GUIDs. Like the earlier one, each
            // literal fills a different slot of the LegacyGroup, so they cannot be collapsed into
            // one.
            Insert(new LegacyGroup(new Guid("EEFAB6DD-13F6-42F7-9F35-533DF3281954"), new Guid("86FBC14A-3410-4ADC-9FB5-1166FA5670E0"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Коммерческое предложение/Шаблоны файлов
            // Third and last child with two distinct GUIDs. Its region label shares the part
            // before the slash with the previous region, but in code the two are linked only
            // through the common parent GUID.
            Insert(new LegacyGroup(new Guid("7057CB47-D87A-4729-9B6C-2FEBEC2BD695"), new Guid("38CBAD9E-E065-4559-9968-49BCCCB27F9B"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Комплектация
            // Plain sibling: one GUID in both identifier slots, the top group as parent, and 0.
            Insert(new LegacyGroup(new Guid("AB9C629F-1C48-4D30-B86D-E5AB4F6F6B9F"), new Guid("AB9C629F-1C48-4D30-B86D-E5AB4F6F6B9F"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Номенклатурные позиции
            // Plain sibling with the same argument shape and no parameter or class rows.
            Insert(new LegacyGroup(new Guid("41A92662-84E7-4F25-A964-9AFA3DBF64D6"), new Guid("41A92662-84E7-4F25-A964-9AFA3DBF64D6"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Процесс продаж
            // Unlike its siblings, this child passes SourceImport.auto explicitly and keeps the
            // returned group in DealCategory, because its PK is needed for the parameter rows
            // below. This insert must therefore precede that block. Its GUID literal is repeated
            // in every parameter and class call of this region rather than being stored in a
            // variable. Changing it means updating each copy, or those rows would name a different
            // group than the PK they carry.
            LegacyGroup DealCategory =
            Insert(new LegacyGroup(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"),
                                    OldGroupsGuid.BuisinessProposal_CRM, 0, SourceImport.auto));

            // DealCategory's 27 parameter rows are gated on legacyParameters.Created, the same
            // flag tested for the top group's parameter block, so both blocks follow the value of
            // that one flag.
            if (legacyParameters.Created)
            {
                // Each call passes the DealCategory GUID as its first and fourth arguments and
                // DealCategory.PK as the key. The first two rows repeat one parameter GUID in the
                // second and third slots, like the top group's rows.
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("19852F8C-3678-44C3-A787-6624353C3BA6"), new Guid("19852F8C-3678-44C3-A787-6624353C3BA6"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("6B691F2B-F39E-406E-9939-5F68A5CF318F"), new Guid("6B691F2B-F39E-406E-9939-5F68A5CF318F"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                // From this row on, the second and third arguments are two different GUIDs, the
                // second in upper case and the third in lower case. All 25 remaining rows have
                // this shape, so adding one means supplying both values rather than duplicating
                // one.
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("79617078-91A8-49F4-AA45-7D70CD924163"), new Guid("1480121b-63b8-4000-863b-b4cec3b4f44f"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("DB9D7D98-3573-4280-A25F-F0FCE80B395A"), new Guid("f8f9f5a5-b225-479f-ba9d-92c8e2a0188b"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("05A624BC-7574-42FE-8AA3-608761269668"), new Guid("359e8aba-a64f-436a-b1d9-5845587dfe29"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("41BA2FA2-AADE-4755-A552-E6D9AB127C3D"), new Guid("9fe96dbb-1d1c-4ed8-b5db-374c2a52f793"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("69B3A047-2840-470E-85EA-13FD1940DAF9"), new Guid("9bee4dbd-fbdb-4c34-9768-4bc7bb05b7e2"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("A93845C8-2998-46B4-88F2-577A7AFD8A7D"), new Guid("ce122ae3-3ec5-4c5f-9709-9719d288bbbf"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("D293635B-4865-466F-AF9A-D4125F03AE60"), new Guid("29385401-020c-47c4-bad4-6102d881e67a"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("578B01FE-3BAB-4A21-B5DD-1B4ABA3C0C91"), new Guid("7cff4831-11b8-4994-86d0-88d0afe3441d"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("3B1E0AC7-B869-4BC5-AEE6-8E8340E795E9"), new Guid("0726f957-592c-409a-8233-8901cd0d84b2"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("52052D71-843B-43C3-8991-5DA304EDD631"), new Guid("b009d92b-d57e-4950-9a5f-fa574f875680"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("B70C7992-D9F0-4E84-8DFE-BC7651466306"), new Guid("eceaff29-12fa-4eb0-a72f-c96ba844f994"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("75B731BA-4D83-4BD7-BE70-407C974F0AB0"), new Guid("9e9234e3-5a09-421c-ab39-60731321ff4d"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("5D9728B9-45FD-4079-AAA6-2A32899CDC78"), new Guid("14bd5484-90ca-49f6-9201-27c2278bc79b"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("B4E79260-235E-4250-B1E6-23A92E795F69"), new Guid("c69f934f-4112-4d5d-89e8-a586e76a6f1e"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("82792AFB-5B92-4840-8B62-7FA9CA323825"), new Guid("e8b47a96-65eb-4b81-9ce5-ca878b731071"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("45DDBA14-5904-4A59-95D0-F8EE127E930B"), new Guid("5d0f1a48-0551-4150-a19b-f589df9c6a2e"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("8FF34B0D-B963-4908-8F47-F7E461917972"), new Guid("881e43cc-06eb-43ad-b8f8-cef60d13fb41"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("FC6F375C-64FD-495E-83F0-A65148A83CBE"), new Guid("4f873b6a-99ba-4413-a065-34ce50edca59"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("150CEE8A-EB48-456C-9CED-19D2FA15E208"), new Guid("02dfb8f9-e263-47d0-81db-7722ebd09ba9"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("BBE7ACEF-5CAE-4E40-BAFC-785E9C5B5710"), new Guid("7e15b992-ae31-41a5-8f46-775bc11508f5"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("E3AE0499-F91D-469A-B572-490D47CF2AA4"), new Guid("dce936fc-4c63-4e52-92f1-a55385ddf400"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("F0968555-2AE5-43CB-91BA-86E21933BB74"), new Guid("2c2b908e-7cad-4777-b3ec-ae275885f8fd"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("6E2ED215-FB19-45AC-AD17-5C15CFFEFCA0"), new Guid("f2f66c15-a889-4293-87ec-1d9fba3f6724"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("EA90B45C-33E4-40C2-811F-3F41EB33DA86"), new Guid("205c834f-4123-427e-941d-bcbb234d7f00"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);
                // Last parameter row of this group. Any new row belongs inside the same Created
                // check so it stays subject to the flag.
                legacyParameters.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("00ACC62D-5DE0-469A-BC34-4856E5F4859E"), new Guid("964f65a8-3af3-41e5-a177-b1bc43afbd5a"),
                                           new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), DealCategory.PK, SourceImport.auto, 0);

                // Unlike the top group's class check, this one sits inside the parameter check.
                // DealCategory's class row is therefore written only when both
                // legacyParameters.Created and legacyClasses.Created are true, and moving it out
                // would let it be written without its parameter rows.
                if (legacyClasses.Created)
                {
                    // Same argument shape as the top group's class row: the group GUID in the
                    // first, second and fourth slots, the class GUID in the third, then
                    // SourceImport.auto and 0.
                    legacyClasses.Insert(new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), new Guid("5b1cf002-8930-4d00-943a-8d3a477db7dd"),
                                         new Guid("8D8631C0-3C46-4838-B9FA-A24EB61122E8"), SourceImport.auto, 0);
                }
            }

            #endregion

            #region Склад
            // The remaining children follow the plain pattern: one GUID twice, the top group as
            // parent, 0, and no stored result.
            Insert(new LegacyGroup(new Guid("3771A383-6774-4227-AB48-CCB5F7E7F8FE"), new Guid("3771A383-6774-4227-AB48-CCB5F7E7F8FE"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion

            #region Товарная номенклатура
            // Plain sibling; nothing later in the method refers to it.
            Insert(new LegacyGroup(new Guid("AFDD36A8-FB03-48FC-8A79-C671AFCFFED7"), new Guid("AFDD36A8-FB03-48FC-8A79-C671AFCFFED7"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Тип позиции
            // Plain sibling inserted unconditionally, like all the other group inserts.
            Insert(new LegacyGroup(new Guid("05780FF0-6623-4855-8C17-057178483598"), new Guid("05780FF0-6623-4855-8C17-057178483598"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Тип цены
            // Plain sibling; its two GUID slots carry the same value.
            Insert(new LegacyGroup(new Guid("BF00261E-CA95-4816-949B-30E0EF314CF7"), new Guid("BF00261E-CA95-4816-949B-30E0EF314CF7"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Тип цены позиции
            // Plain sibling with the same parent GUID and 0 as every other child.
            Insert(new LegacyGroup(new Guid("E7317A79-5484-4455-9A2F-A97FE35B2134"), new Guid("E7317A79-5484-4455-9A2F-A97FE35B2134"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion
            #region Цены по валютам
            // Final child insert. CreateDefaults returns nothing, so its results lie in the
            // records passed to Insert and to the two collections.
            Insert(new LegacyGroup(new Guid("9D4A5B2F-9BC9-43FD-A426-89EAF460BDE1"), new Guid("9D4A5B2F-9BC9-43FD-A426-89EAF460BDE1"),
                                   OldGroupsGuid.BuisinessProposal_CRM, 0));
            #endregion

        }
    }
}
