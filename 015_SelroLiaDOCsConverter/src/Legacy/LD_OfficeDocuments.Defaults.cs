/*
 * Seeds the conversion defaults for the office-documents branch through CreateDefaults. It records
 * legacy groups with the inherited Insert. When the inherited legacyParameters and legacyClasses
 * tables report Created, it also fills them with rows keyed by hard-coded GUIDs. Each parameter
 * block inserts its group first and then passes that group's PK to every one of its rows, so a
 * group insert must come before its rows, and the variable holding the group must not be
 * reassigned between them. Group inserts run on every call; only the parameter and class rows
 * depend on the Created flags.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{

    /// <summary>
    /// Adds the office-documents defaults on top of LegacyGroups. It declares no fields of its own
    /// and depends on the base for Insert, legacyParameters and legacyClasses, so both constructors
    /// only have to forward their argument.
    /// </summary>
    public class LD_OfficeDocuments : LegacyGroups
    {
        /// <summary>
        /// Конструктор легаси для ветки OfficeDocuments
        /// </summary>
        public LD_OfficeDocuments(DatabaseGateway database)
            : base(database)
        {
        }

        /// <summary>
        /// Second entry point, for callers that hold a DatabaseSession instead of a
        /// DatabaseGateway. Like the other constructor it only forwards to the base, so any
        /// difference in behaviour between the two comes from LegacyGroups, not from this class.
        /// </summary>
        public LD_OfficeDocuments(DatabaseSession DestinationDatabaseSession)
            : base(DestinationDatabaseSession)
        {
        }

        /// <summary>
        /// Writes all defaults in one pass and in a fixed order. First come the Documents group and
        /// its 29 parameter rows, then 38 class rows, then three groups each followed by their own
        /// parameter rows (DocMainParams, DocOfficeParams, DocPaperPars), and last a run of groups
        /// with no rows. The Created flags are read again before each block instead of once at the
        /// top. Every LegacyGroup built here has OfficeDocuments as its third argument and 0 as its
        /// fourth, and every parameter row has 0 as its last integer.
        /// </summary>
        public override void CreateDefaults()
        {
            // The returned group is kept because its PK is handed to every parameter row in the
            // next block. Its first two arguments, Documents and OfficeDocuments, reappear as the
            // first and fourth arguments of those rows. Every parameter block in this method
            // follows that pairing between a group and its rows.
            LegacyGroup lgGroupDocuments = Insert(new LegacyGroup(SystemParameterGroups.Documents, SystemParameterGroups.OfficeDocuments, SystemParameterGroups.OfficeDocuments, 0, SourceImport.intoExisting));

            // Parameter rows are written only when legacyParameters reports Created. If it does
            // not, the group above is still inserted, but this method gives it no rows, and the
            // class block below is decided by its own flag.
            if (legacyParameters.Created)
            {

                // Argument layout shared by every parameter row in this file: the group GUID, two
                // further GUIDs, the GUID matching the group's second argument, the group PK, a
                // SourceImport mode and two integers. Here both GUIDs are equal and the mode is
                // intoExisting. This is one of four such rows in the block, next to 24 skipAndHide
                // rows and a single auto row.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("B53FAB61-FB5E-4C5E-B3B2-A714A26A137B"), new System.Guid("B53FAB61-FB5E-4C5E-B3B2-A714A26A137B"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.intoExisting, 0, 0);

                // The skipAndHide rows that follow differ from one another only in their GUIDs. To
                // change how one entry is handled, edit its mode in place instead of adding a
                // second row with the same GUID, because how duplicate rows are treated is not
                // decided in this method.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC"), new System.Guid("4C76DC0C-15F0-45CC-B2F5-7DD6B1699ECC"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("89C72DC2-5343-403D-A918-754B20AE2DF0"), new System.Guid("89C72DC2-5343-403D-A918-754B20AE2DF0"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("F50C8F68-2E3B-453C-BE84-0C50BCD06AEE"), new System.Guid("F50C8F68-2E3B-453C-BE84-0C50BCD06AEE"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                // The only call in the file with a ninth argument, true. Every other parameter row
                // omits it, so changing this flag for another entry means adding the argument to
                // that call.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("B0D5239A-F5D8-4305-B711-7171A1441276"), new System.Guid("B0D5239A-F5D8-4305-B711-7171A1441276"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0, true);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("346D6CD0-08BF-4CBA-A784-779BC29D54DE"), new System.Guid("346D6CD0-08BF-4CBA-A784-779BC29D54DE"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("93DECBE0-B1C8-4C44-9DB4-C47DED709262"), new System.Guid("93DECBE0-B1C8-4C44-9DB4-C47DED709262"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                // The single row in the whole file that uses SourceImport.auto; every other
                // parameter, class and group row names intoExisting, skip or skipAndHide.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("DB93BFBB-5864-45C6-9357-EFDA2B840F58"), new System.Guid("DB93BFBB-5864-45C6-9357-EFDA2B840F58"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("23C432CE-6381-44B6-97CB-6D4A451F3406"), new System.Guid("23C432CE-6381-44B6-97CB-6D4A451F3406"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("E12CB09C-FE19-4692-8899-876FF307563D"), new System.Guid("E12CB09C-FE19-4692-8899-876FF307563D"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("207EB562-30FC-49BE-BF54-B61CB5B2D12D"), new System.Guid("207EB562-30FC-49BE-BF54-B61CB5B2D12D"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                // Second intoExisting row of this block. Like the first, it uses the same GUID in
                // both positions and 0 for both integers.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("09C5FBDD-0B6D-4991-91B2-8677067F4E82"), new System.Guid("09C5FBDD-0B6D-4991-91B2-8677067F4E82"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("E1935518-C7EA-40C1-BFB9-97B9CC6362D9"), new System.Guid("E1935518-C7EA-40C1-BFB9-97B9CC6362D9"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("4465C8D9-614C-4655-BC91-C54611AEDFE1"), new System.Guid("4465C8D9-614C-4655-BC91-C54611AEDFE1"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("F15BA135-E62E-421E-BA8E-E8CBA5E02268"), new System.Guid("F15BA135-E62E-421E-BA8E-E8CBA5E02268"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("E441825F-71D7-4FC8-AC2F-B31297CC706C"), new System.Guid("E441825F-71D7-4FC8-AC2F-B31297CC706C"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("84EC78D9-87D2-4012-A251-2D1A8EF42945"), new System.Guid("84EC78D9-87D2-4012-A251-2D1A8EF42945"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2"), new System.Guid("7C25FEFD-B4AA-4CDB-AD09-A0EFE5DEB6D2"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("04E85CA1-66B3-42D5-BD0B-E9A213BE525B"), new System.Guid("04E85CA1-66B3-42D5-BD0B-E9A213BE525B"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                // The one row of this block whose second GUID differs from its first. Such rows in
                // the later blocks carry 1 as their first integer, but this one carries 0, so that
                // rule does not hold across the whole file.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("8EFF44C2-447D-49AB-A3F4-946D24B855AA"), new System.Guid("9F632AEE-8EA0-4E61-B775-0CB56F407A57"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("1FEA4106-25B6-4290-8C32-C5F1CD8C375A"), new System.Guid("1FEA4106-25B6-4290-8C32-C5F1CD8C375A"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                // Last intoExisting row in this block; all remaining rows down to the end of the
                // block are skipAndHide with equal GUIDs.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("823C3A69-D4EF-49FB-AC03-F34FB0C11D63"), new System.Guid("823C3A69-D4EF-49FB-AC03-F34FB0C11D63"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("4FB2A305-D3BB-4659-BE59-4B1E6F15873A"), new System.Guid("4FB2A305-D3BB-4659-BE59-4B1E6F15873A"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("AFD09046-4F0E-4AE8-A413-64622982CA00"), new System.Guid("AFD09046-4F0E-4AE8-A413-64622982CA00"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("A9A09027-7EBF-4260-A98B-CA25FCFBB0D7"), new System.Guid("A9A09027-7EBF-4260-A98B-CA25FCFBB0D7"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("1E593E5F-0502-42BF-B522-B97D60242013"), new System.Guid("1E593E5F-0502-42BF-B522-B97D60242013"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("F13D28DE-210C-469F-9E65-10DF3CF044A9"), new System.Guid("F13D28DE-210C-469F-9E65-10DF3CF044A9"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("9D86DE9D-EE00-470A-926C-41010C09638F"), new System.Guid("9D86DE9D-EE00-470A-926C-41010C09638F"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);

                // Closes the Documents parameter block. A new entry for this group belongs inside
                // the Created check and must use lgGroupDocuments.PK, not lgGroupParam, which is
                // only declared and assigned further down.
                legacyParameters.Insert(SystemParameterGroups.Documents, new System.Guid("2DD2EFE9-0318-44C8-AC56-B00E8B14E035"), new System.Guid("2DD2EFE9-0318-44C8-AC56-B00E8B14E035"), SystemParameterGroups.OfficeDocuments, lgGroupDocuments.PK,
                    SourceImport.skipAndHide, 0, 0);
            }

            // Class rows are gated by legacyClasses.Created, independently of the parameter gate,
            // so either table can get its defaults without the other. These rows take no group PK.
            // Each passes Documents, two GUIDs, OfficeDocuments, a SourceImport mode and an
            // integer.
            if (legacyClasses.Created)
            {

                // Shared second GUID for four class rows, with integers 200, 201, 202 and 204.
                // Those rows map several different first GUIDs onto this one value, and holding it
                // in a local keeps the four calls in step.
                Guid guidDocument = new Guid("9420639D-E926-4D60-ADBA-551EA64EB413");

                {
                    // The first four rows, with integers 601, 602, 603 and 100, each have a second
                    // GUID distinct from their first and use intoExisting. No two rows in this
                    // block share an integer, and the rows are not listed in ascending order of
                    // it, so finding or choosing a value means scanning the whole block.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("8AB5DED7-0499-46F5-B8EA-2E3160C8B291"),
                        new System.Guid("204250AE-C810-4115-876D-C9EED32452EA"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 601);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("0352F37F-D9FD-4CD2-9F55-00E5D8DC8064"),
                        new System.Guid("45256369-AE50-4D09-8812-8BBADB4601CB"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 602);


                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("16AC080B-E75E-480D-9597-82661201270F"),
                        new System.Guid("80CDF3CA-C597-47C9-905E-4E27D398B1F4"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 603);

                    // Integer 100 sits with the 60x rows, not with 101 to 105, which appear
                    // further down as skip rows with equal GUIDs.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("011B761B-20F6-4E2B-946C-6127ABCC3CB8"),
                        new System.Guid("C19B2555-8870-4BB4-B624-0F3C843B8293"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 100);

                    // Rows 200, 201, 202 and 204 differ only in their first GUID and integer. All
                    // of them use guidDocument and intoExisting, while 203, 205 and 206 are listed
                    // later as skip rows.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("3E2D685E-20AC-4DAD-B9E1-9828834B98E9"),
                        guidDocument,
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 200);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("EE8A6BF0-43A3-4B8C-B5ED-D31D7D44E81F"),
                        guidDocument,
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 201);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("076C69FB-CFBA-45D9-BCE5-A1BEC538AA6B"),
                        guidDocument,
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 202);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("179AE52D-CC5A-4BED-81A5-4DD702300C1A"),
                        guidDocument,
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.intoExisting, 204);

                    // From here on the rows use the same GUID in both positions and
                    // SourceImport.skip, except the skipAndHide rows for 700, 900 and 10000. In
                    // this block only the first eight rows use intoExisting.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("4876D7AC-8EAE-45F5-9136-2BA0613755C7"),
                        new System.Guid("4876D7AC-8EAE-45F5-9136-2BA0613755C7"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 1);


                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("2D468413-E121-4537-B135-E1CFDFA41968"),
                        new System.Guid("2D468413-E121-4537-B135-E1CFDFA41968"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 2);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("2C821A27-9A21-4F2E-8B6A-C7364720F169"),
                        new System.Guid("2C821A27-9A21-4F2E-8B6A-C7364720F169"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 3);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("F2F52E0C-546D-4B02-BFDA-9F39D1EA8C3B"),
                        new System.Guid("F2F52E0C-546D-4B02-BFDA-9F39D1EA8C3B"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 10);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("9B51F766-E10D-4F5A-9CD0-7A9C3FAEF79E"),
                        new System.Guid("9B51F766-E10D-4F5A-9CD0-7A9C3FAEF79E"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 11);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("B6A76B16-C8F6-4879-879E-15176B339E58"),
                        new System.Guid("B6A76B16-C8F6-4879-879E-15176B339E58"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 12);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("23E704B7-0838-428B-BEC4-DC47B0F4D9AA"),
                        new System.Guid("23E704B7-0838-428B-BEC4-DC47B0F4D9AA"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 58);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("F42B5D73-FB55-409D-8F83-8BFCCE2C2703"),
                        new System.Guid("F42B5D73-FB55-409D-8F83-8BFCCE2C2703"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 59);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("ABCCB813-A4C2-4742-93F5-40E811624744"),
                        new System.Guid("ABCCB813-A4C2-4742-93F5-40E811624744"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 101);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("47797731-8561-4D3B-AA35-D5DAC64D41B3"),
                        new System.Guid("47797731-8561-4D3B-AA35-D5DAC64D41B3"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 102);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("CE299EB0-4382-4D76-BBC5-386E45961356"),
                        new System.Guid("CE299EB0-4382-4D76-BBC5-386E45961356"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 103);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("D8F204B5-EE69-416E-A413-A283DCADF22C"),
                        new System.Guid("D8F204B5-EE69-416E-A413-A283DCADF22C"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 104);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("5CF67504-3BDB-4A7C-96CD-F9D9C18E35B8"),
                        new System.Guid("5CF67504-3BDB-4A7C-96CD-F9D9C18E35B8"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 105);

                    // Integer 203 is placed here, away from 200 to 204 above, and carries skip
                    // instead of the intoExisting used by its neighbours there.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("74FFCAB3-E309-488A-B49A-6EA935F20244"),
                        new System.Guid("74FFCAB3-E309-488A-B49A-6EA935F20244"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 203);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("5C5E4BE5-0372-4950-B7B1-A675D230BD6F"),
                        new System.Guid("5C5E4BE5-0372-4950-B7B1-A675D230BD6F"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 205);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("86891F8C-77CF-4D18-9014-9CC99C6A4828"),
                        new System.Guid("86891F8C-77CF-4D18-9014-9CC99C6A4828"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 206);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("34E6396C-233A-4C3F-BB97-8175096C189E"),
                        new System.Guid("34E6396C-233A-4C3F-BB97-8175096C189E"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 300);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("37CE1354-6958-4CCE-B51A-AF40493CEA31"),
                        new System.Guid("37CE1354-6958-4CCE-B51A-AF40493CEA31"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 301);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("66D009CE-681D-41C5-B176-DAA1A125B925"),
                        new System.Guid("66D009CE-681D-41C5-B176-DAA1A125B925"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 400);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("B002FC4C-021F-4D8A-A70C-F95D5458E681"),
                        new System.Guid("B002FC4C-021F-4D8A-A70C-F95D5458E681"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 401);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("A2C6047D-B966-43F3-B3BA-C360299E81B2"),
                        new System.Guid("A2C6047D-B966-43F3-B3BA-C360299E81B2"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 402);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("117975F2-07CB-4F51-A193-2E8F81651BC7"),
                        new System.Guid("117975F2-07CB-4F51-A193-2E8F81651BC7"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 403);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("32E80EEF-72D7-4A4E-BB4D-FDAE9B833C52"),
                        new System.Guid("32E80EEF-72D7-4A4E-BB4D-FDAE9B833C52"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 500);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("568BFED2-386B-48A6-815C-C2C064547232"),
                        new System.Guid("568BFED2-386B-48A6-815C-C2C064547232"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 605);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("27E14295-6FB3-4B1C-90FD-FDB95C95FD89"),
                        new System.Guid("27E14295-6FB3-4B1C-90FD-FDB95C95FD89"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 606);


                    // First of three skipAndHide class rows; the other two are 900 and 10000.
                    // After the first eight rows, skip and skipAndHide are the only modes used.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("AD56F317-ED34-4056-BEC3-8A078AD8A6A4"),
                        new System.Guid("AD56F317-ED34-4056-BEC3-8A078AD8A6A4"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skipAndHide, 700);


                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("DD1B82D7-7454-4520-B2D2-A44E2A733A8A"),
                        new System.Guid("DD1B82D7-7454-4520-B2D2-A44E2A733A8A"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skipAndHide, 900);

                    // 1001 and 1002 return to plain skip, between the skipAndHide rows for 900 and
                    // 10000.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("DDD9272C-A1DD-4FD5-A6F9-F5E8550876B0"),
                        new System.Guid("DDD9272C-A1DD-4FD5-A6F9-F5E8550876B0"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 1001);

                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("4B013038-D015-42D8-8841-62108DCE22FB"),
                        new System.Guid("4B013038-D015-42D8-8841-62108DCE22FB"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skip, 1002);

                    // Last class row and the largest integer in the block. The inner brace pair
                    // around these calls only limits scope and does not change what is inserted.
                    legacyClasses.Insert(SystemParameterGroups.Documents, new System.Guid("1276A3A2-3E1A-4998-AEE8-2C15D706A117"),
                        new System.Guid("1276A3A2-3E1A-4998-AEE8-2C15D706A117"),
                        SystemParameterGroups.OfficeDocuments,
                        SourceImport.skipAndHide, 10000);

                }
            }

            // Reused holder for the group of each of the next three blocks. It is reassigned by
            // each group insert, and the parameter rows read its PK. Rows must therefore stay
            // between their own group's insert and the next reassignment, or they would be
            // attached to the wrong group.
            LegacyGroup lgGroupParam;

            #region DocMainParams
            // DocMainParams group, again with OfficeDocuments as its second argument, so its rows
            // pass OfficeDocuments as their fourth argument, the same pairing as in the Documents
            // block.
            lgGroupParam = Insert(new LegacyGroup(OldGroupsGuid.DocMainParams, SystemParameterGroups.OfficeDocuments, SystemParameterGroups.OfficeDocuments, 0, SourceImport.intoExisting));
            // Same gate as before; the group has already been inserted whether or not the
            // parameter table was created.
            if (legacyParameters.Created)
            {
                // The two rows of this block with differing GUIDs, both intoExisting with 1 as the
                // first integer. In this block and the next two, every row with differing GUIDs
                // has exactly this shape, and every row with equal GUIDs is skip or skipAndHide
                // with zero integers.
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("2C30F1FA-7933-42A2-BA10-E0547080C144"), new Guid("8C6C35FD-57DB-451B-B7FC-C483E5A1A553"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("0107ED7F-7089-4298-9CA4-AA47B7916D25"), new Guid("356989A0-D14D-410A-8EAD-237BA25C01E2"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                // Rows with equal GUIDs follow: this one is skipAndHide, the next four are skip,
                // and the rest of the block is skipAndHide, 22 rows in all.
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("FF5BBC2C-E6AB-4A96-A3BA-E0BC2B2D1004"), new Guid("FF5BBC2C-E6AB-4A96-A3BA-E0BC2B2D1004"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                // These four rows are the only parameter rows in the file that use
                // SourceImport.skip. Elsewhere, parameter rows that keep equal GUIDs use
                // skipAndHide, intoExisting or auto.
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("CE10C6E3-01AC-48F6-977F-39D4F562C524"), new Guid("CE10C6E3-01AC-48F6-977F-39D4F562C524"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skip, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("8DEF9DF7-C238-4031-81CF-E79FDBC87CFC"), new Guid("8DEF9DF7-C238-4031-81CF-E79FDBC87CFC"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skip, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9"), new Guid("B8DCE2C9-9D1C-45CF-97B2-3F244C851BB9"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skip, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48"), new Guid("3D263DDF-5E1D-448C-AB5B-ADECCBD9FD48"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skip, 0, 0);
                // From here to the end of the block every row is skipAndHide, with equal GUIDs and
                // zero integers.
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("36B22E67-58A6-460F-A89F-F125759BF6A6"), new Guid("36B22E67-58A6-460F-A89F-F125759BF6A6"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("696218F5-0686-4B7E-80E6-2BAF3C0BAE8A"), new Guid("696218F5-0686-4B7E-80E6-2BAF3C0BAE8A"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("1421AE4C-BA66-4620-8EC7-225194D49EDF"), new Guid("1421AE4C-BA66-4620-8EC7-225194D49EDF"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("BF92FB0D-8489-49A4-B18C-31222FE6C4CF"), new Guid("BF92FB0D-8489-49A4-B18C-31222FE6C4CF"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("AACA846E-EDF2-41D7-B753-DE804DB86682"), new Guid("AACA846E-EDF2-41D7-B753-DE804DB86682"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("AF75AC6C-21B0-4ABC-9A17-1943997472CE"), new Guid("AF75AC6C-21B0-4ABC-9A17-1943997472CE"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("D298FB8C-2442-436E-946D-8B298AB22AAB"), new Guid("D298FB8C-2442-436E-946D-8B298AB22AAB"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("C4AC92FE-9376-40E0-995A-4DB757DC93F3"), new Guid("C4AC92FE-9376-40E0-995A-4DB757DC93F3"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("57237DFC-D192-4E2F-8E09-F8C1CDBECB93"), new Guid("57237DFC-D192-4E2F-8E09-F8C1CDBECB93"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("DD88DC39-9B23-4025-85A7-8B841D8F2965"), new Guid("DD88DC39-9B23-4025-85A7-8B841D8F2965"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("AFEA49A1-29A8-4935-9715-C5DFD6AF2654"), new Guid("AFEA49A1-29A8-4935-9715-C5DFD6AF2654"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("640DE927-E7A0-461D-9B56-A348E012C9E5"), new Guid("640DE927-E7A0-461D-9B56-A348E012C9E5"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("CA24025C-5537-4038-A474-96F2337C7D6C"), new Guid("CA24025C-5537-4038-A474-96F2337C7D6C"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("1445CE57-A60A-475C-9566-FB5CE54DB433"), new Guid("1445CE57-A60A-475C-9566-FB5CE54DB433"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.DocMainParams, new Guid("2FF6D95A-B457-484A-808D-A7C1191A83D5"), new Guid("2FF6D95A-B457-484A-808D-A7C1191A83D5"), SystemParameterGroups.OfficeDocuments, lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
            }
            #endregion DocMainParams


            #region DocOfficeParams
            // The DocOfficeParams group takes a literal GUID as its second argument instead of
            // OfficeDocuments. Each row in the block repeats that literal as its fourth argument,
            // so changing it means updating the group and all 15 rows together.
            lgGroupParam = Insert(new LegacyGroup(OldGroupsGuid.DocOfficeParams, new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.intoExisting));
            // Gate for the DocOfficeParams rows; as in the other blocks, the group is stored
            // before this check runs.
            if (legacyParameters.Created)
            {
                // Ten rows with differing GUIDs, intoExisting and 1 as the first integer. Each
                // receives the PK of the DocOfficeParams group that was just assigned to
                // lgGroupParam.
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("0935FF75-0DCD-4286-96CB-CB5A70D08632"), new Guid("35931864-15D7-4395-B322-9B1560FFA202"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("D76697F0-EC52-48E3-96AF-BE617DF17E08"), new Guid("1C84E966-DCB2-4C20-8F5B-E3CE4DA497B3"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("297AFC05-FAF3-438F-8C5C-A614CB47DEAC"), new Guid("BCF2AFB4-20E0-43D1-9CC1-03062C450BE4"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("EEE655F6-0417-4E75-BCB4-F5E53B34FDDD"), new Guid("92F901CB-C6C2-443B-BF32-02D911A2A0A8"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("44A0E943-BAF8-40C2-B261-92AE3796F451"), new Guid("1933328E-BEEE-4F3F-AF08-1D52CF126528"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("AC088A97-E52E-423A-B54C-46CA4C2E2112"), new Guid("BE83F0B8-B34F-4110-B115-9413D9A5359B"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("01DCA9F3-2C78-40E3-BF4A-BC60BBF595C3"), new Guid("5393D299-9D26-4B1B-B21F-987D40787FE4"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("C4DE787D-ACCB-4F6A-B822-86989C080363"), new Guid("D8407A0F-7905-4CBE-9311-AE20A84E5329"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("8DD66857-EFB0-4171-A6C8-EBDF4B934932"), new Guid("2DEB209C-4550-4F17-9446-E4293590EA81"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("92547676-BCE7-444A-BAF7-ACFEF66D1081"), new Guid("013912FF-7F83-4ABF-B043-CC0C2E20EA27"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);

                // The one row of this block with equal GUIDs and the one marked skipAndHide. It
                // sits between two runs of intoExisting rows.
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("87D33303-6A9E-41B6-9BD3-B1ABA01BBBE6"), new Guid("87D33303-6A9E-41B6-9BD3-B1ABA01BBBE6"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                // Four more intoExisting rows with differing GUIDs close the block, making 14 of
                // its 15 rows intoExisting.
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("744BCAA0-0161-4A65-874C-00D31695D287"), new Guid("326DE2FB-0FF6-4FFE-8AEB-4B9A888E66C0"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("13B397F9-46D3-43A1-8ADE-1092F50C225D"), new Guid("BEA37FC0-19FC-4DBA-B98C-6E63B4AB6714"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("923D1CFC-2DFE-4121-8545-02364CD7CB76"), new Guid("D8692D00-CAAB-4915-94C6-BCF59B92C19F"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocOfficeParams, new Guid("38528A71-8C62-4A4C-BC9E-21E25AB81046"), new Guid("0674C203-FFA1-4676-98F5-9BA31045153C"), new Guid("EA473B4B-7642-473D-90A6-BABC7671C788"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);

            }
            #endregion DocOfficeParams

            #region DocPaperPars
            // The DocPaperPars group follows the DocOfficeParams pattern: a literal second GUID is
            // repeated as the fourth argument of each of its ten rows. lgGroupParam is reassigned
            // here so that those rows get this group's PK.
            lgGroupParam = Insert(new LegacyGroup(OldGroupsGuid.DocPaperPars, new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.intoExisting));
            if (legacyParameters.Created)
            {
                // The only skipAndHide row of this block and the only one with equal GUIDs.
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("263FCF30-5B74-4774-A191-5A9C5930D17B"), new Guid("263FCF30-5B74-4774-A191-5A9C5930D17B"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.skipAndHide, 0, 0);
                // Nine rows with differing GUIDs, all intoExisting with 1 as the first integer,
                // the same shape used for such rows in the two previous blocks.
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("61FD2302-0A04-42CF-AD5A-D87BB620B096"), new Guid("92C01CE0-9416-4449-B354-CBBC9C6C26B5"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("45E363D4-25D8-4B54-9F34-21D052E0EFDA"), new Guid("3919FE15-404B-46E1-97AE-6950D884088D"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("55433B4D-309B-41FB-9BD7-6A86B0248932"), new Guid("26E452DF-7643-452E-B400-26B1BA99B2C9"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("BB32F2AD-01FB-41CA-8D3E-4E06D9A671CB"), new Guid("2921B754-5B5C-44A4-9E91-AB49FF0C08AD"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("9A22BB9A-6D1A-4692-9200-1C8281AA5853"), new Guid("3E5E04DB-AAD2-4BE3-A181-698767F922AD"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("6D95744E-CE40-45C0-9E1A-16F2D0687E71"), new Guid("7D4C8023-063A-462A-A6EC-25FB137ED4B2"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("0A5AD756-3304-4AE5-BD29-AC522D80B0B2"), new Guid("53BDAB4D-F798-4096-954D-A95B65A09D68"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("A3ABF8A3-E5EF-4F61-BB46-4A63308DDF90"), new Guid("BF39D015-1C02-424A-A79C-FF1BB63030D8"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);
                legacyParameters.Insert(OldGroupsGuid.DocPaperPars, new Guid("ACF1F165-8882-4054-87A1-50EF791FE3BC"), new Guid("F3A2D93E-239C-443D-93C1-325999511946"), new Guid("71EF9003-2732-4AB3-9EAA-835413D48078"), lgGroupParam.PK, SourceImport.intoExisting, 1, 0);

            }
            #endregion DocPaperPars


            // From here on the method only inserts groups. Each passes its GUID twice, then
            // OfficeDocuments, 0 and a SourceImport mode, and discards the returned group because
            // no row refers to its PK. None of these inserts depends on a Created flag, so they
            // run on every call.
            Insert(new LegacyGroup(new Guid("FCCD066B-3BEF-4752-AECF-EBC36CC03ED2"), new Guid("FCCD066B-3BEF-4752-AECF-EBC36CC03ED2"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));

            // The skipAndHide groups continue; every group in this trailing run uses skipAndHide
            // except DocSignatures.
            Insert(new LegacyGroup(new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), new Guid("1BFF6071-1C31-4265-8276-55237299C9F0"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), new Guid("531D3254-7F14-44B0-879C-C00EEFC0DBB2"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("87D48913-C311-4758-9E8C-355E706594DD"), new Guid("87D48913-C311-4758-9E8C-355E706594DD"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            // Uses SystemParameterGroups.Documents for both of its first two arguments, with
            // skipAndHide. The first insert of the method instead pairs Documents with
            // OfficeDocuments and intoExisting.
            Insert(new LegacyGroup(SystemParameterGroups.Documents, SystemParameterGroups.Documents, SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87"), new Guid("A953EAA4-03A8-4EBD-904D-DB0CBE0F3D87"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), new Guid("41A54DE2-F6E0-48B8-A05C-B83ED4E62796"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("CE250408-D034-4E9F-8FCF-3797986A1970"), new Guid("CE250408-D034-4E9F-8FCF-3797986A1970"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            // DocSignatures is the only group inserted without parameter rows here that is marked
            // intoExisting.
            Insert(new LegacyGroup(OldGroupsGuid.DocSignatures, OldGroupsGuid.DocSignatures, SystemParameterGroups.OfficeDocuments, 0, SourceImport.intoExisting));

            // Another run of skipAndHide groups, each keyed by a literal GUID repeated in both
            // positions.
            Insert(new LegacyGroup(new Guid("ADB3FF78-53E3-4679-8E6B-6E02412524FD"), new Guid("ADB3FF78-53E3-4679-8E6B-6E02412524FD"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("4E933B00-40CB-48FB-A523-A5C41B5A916C"), new Guid("4E933B00-40CB-48FB-A523-A5C41B5A916C"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("A002D3D8-83D1-4020-92CA-06D4C21B8DF7"), new Guid("A002D3D8-83D1-4020-92CA-06D4C21B8DF7"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("6CE910D4-463A-42A6-A565-25D97A6EDE1B"), new Guid("6CE910D4-463A-42A6-A565-25D97A6EDE1B"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("B7FDAB91-830E-44A3-BC08-790FD2D548AD"), new Guid("B7FDAB91-830E-44A3-BC08-790FD2D548AD"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("23AEB3A6-10F3-4DE9-902E-002B99F095C2"), new Guid("23AEB3A6-10F3-4DE9-902E-002B99F095C2"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED"), new Guid("022FDBCA-7C9E-46EC-B5A0-C7715E46D9ED"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));

            // A further run of skipAndHide groups with identical first and second GUIDs.
            Insert(new LegacyGroup(new Guid("F33C27B9-9D08-4B66-A090-CEF9C0F8248C"), new Guid("F33C27B9-9D08-4B66-A090-CEF9C0F8248C"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("D3438B2C-0B4A-4641-A02A-65A3C89B21A2"), new Guid("D3438B2C-0B4A-4641-A02A-65A3C89B21A2"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("D2D1C36F-2401-4FC1-B87A-C8AD14A21465"), new Guid("D2D1C36F-2401-4FC1-B87A-C8AD14A21465"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541"), new Guid("B00FB0F0-3C8C-4AF0-B6DE-ADC8CE3E7541"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774"), new Guid("D9FCEF0A-F4C0-4BC3-8DE8-62CABC2E2774"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("AE6F60F2-F527-42F2-91B6-B446379D95CD"), new Guid("AE6F60F2-F527-42F2-91B6-B446379D95CD"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("1A4B2E83-7081-4863-BBC8-2D090CCBA1FA"), new Guid("1A4B2E83-7081-4863-BBC8-2D090CCBA1FA"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));

            // GetDocLog comes from OldGroupsGuid like DocSignatures, but unlike it is marked
            // skipAndHide.
            Insert(new LegacyGroup(OldGroupsGuid.GetDocLog, OldGroupsGuid.GetDocLog, SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));

            // Another run of literal-GUID groups, all skipAndHide.
            Insert(new LegacyGroup(new Guid("DC050A0C-D87F-418A-A77C-9C0788D1F846"), new Guid("DC050A0C-D87F-418A-A77C-9C0788D1F846"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("EA82CB9D-BC78-464C-A8FF-D07A49D10E45"), new Guid("EA82CB9D-BC78-464C-A8FF-D07A49D10E45"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("26D9870B-B5D6-4E12-B27F-344EE5E81A92"), new Guid("26D9870B-B5D6-4E12-B27F-344EE5E81A92"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("B7FFD283-1A98-4060-90BE-43DE6580C3D8"), new Guid("B7FFD283-1A98-4060-90BE-43DE6580C3D8"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("00F3709A-DCBA-4168-8241-E5CF44FE0576"), new Guid("00F3709A-DCBA-4168-8241-E5CF44FE0576"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("1E3357ED-DFCB-4700-9708-948B6726A03D"), new Guid("1E3357ED-DFCB-4700-9708-948B6726A03D"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("A03AB411-3577-4C46-AE62-3C082E944047"), new Guid("A03AB411-3577-4C46-AE62-3C082E944047"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("C9E74923-837E-420A-BA86-C4F2E828FCD8"), new Guid("C9E74923-837E-420A-BA86-C4F2E828FCD8"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
            Insert(new LegacyGroup(new Guid("87469AEE-F0B1-4C40-A9B9-22DC676B7482"), new Guid("87469AEE-F0B1-4C40-A9B9-22DC676B7482"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));

            // MessageInfo, the last OldGroupsGuid member used in this method, is also skipAndHide.
            Insert(new LegacyGroup(OldGroupsGuid.MessageInfo, OldGroupsGuid.MessageInfo, SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));

            // Final group of the method. A new trailing group can go after it, because nothing
            // later in this method refers to these groups.
            Insert(new LegacyGroup(new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"), new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"), SystemParameterGroups.OfficeDocuments, 0, SourceImport.skipAndHide));
        }
    }

}
