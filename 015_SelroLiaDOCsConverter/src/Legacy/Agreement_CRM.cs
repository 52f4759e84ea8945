/*
 * Seeds the default rows for the agreement legacy groups. CreateDefaults inserts group rows
 * through the inherited Insert. When the inherited legacyParameters and legacyClasses members
 * report Created, it also adds parameter and class rows that point back to those groups. The first
 * group is keyed by OldGroupsGuid.Agreements_CRM, and the PK of the returned row is passed to each
 * of its 51 parameter rows. A second group, keyed by one literal GUID, gets 27 parameter rows and
 * one class row the same way. Fourteen more groups are inserted last, with no parameters or
 * classes attached.
 */
using System;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;

using SelroLia.DOCs.Converter.OldDatabaseMetods;
using Guid = System.Guid;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// An agreement-specific subclass of LegacyGroups. It declares no fields of its own and only
    /// supplies default rows through CreateDefaults. It relies on the base class for Insert,
    /// legacyParameters and legacyClasses.
    /// </summary>
    class Agreement_CRM : LegacyGroups
    {
        /// <summary>
        /// Both constructors only forward their argument to the matching base constructor. The
        /// class can be built from a DatabaseGateway or from an existing DatabaseSession, and
        /// nothing in this file depends on which one was used.
        /// </summary>
        public Agreement_CRM(DatabaseGateway database) : base(database) { }
        /// <summary>
        /// Takes an already existing session rather than a gateway. Everything else in the class
        /// behaves the same whichever constructor ran.
        /// </summary>
        public Agreement_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

        /// <summary>
        /// Order matters here. Each group is inserted before the parameter and class rows that
        /// refer to it, because those rows take the group's PK from the object Insert returns.
        /// Moving a parameter block above its group's Insert would leave no PK to pass. Group
        /// inserts run unconditionally, while parameter and class inserts are gated by Created
        /// flags. With both flags false, Insert is still called for all 16 groups and nothing else
        /// is added.
        /// </summary>
        public override void CreateDefaults()
        {
            #region Объекты справочника параметров
            // The root group for CRM agreements. Its first argument is the OldGroupsGuid key, and
            // the next two are both SystemParameterGroups.Agreements, followed by 0 and
            // SourceImport.auto. The result is kept in Agreements_CRM because every parameter row
            // in the next block needs its PK.
            var Agreements_CRM = Insert(
                new LegacyGroup(
                    OldGroupsGuid.Agreements_CRM,
                    SystemParameterGroups.Agreements,
                    SystemParameterGroups.Agreements,
                    0,
                    SourceImport.auto));

            // Parameter rows are added only when legacyParameters.Created is true. Otherwise all
            // 51 calls below are skipped and the group inserted above gets no parameters from this
            // method.
            if (legacyParameters.Created)
            {
                // Each call passes the owning old group key, two GUIDs, the target group
                // SystemParameterGroups.Agreements, the PK of the Agreements_CRM row, the import
                // mode and two zeros. In this first run of six calls the two GUIDs differ, so the
                // second one is not a copy of the first. Keep each pair together when editing or
                // reordering.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("B6CA5199-4E20-4E1F-8941-233BC7AB43A8"), new Guid("f76d5d61-d48a-4305-b776-5c1839ae3120"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("DAE52D92-03EC-4C49-B72A-6921D5DAC84F"), new Guid("c9f2441e-55c0-459e-8473-c659abea0392"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("1D926F02-FCFC-4FAD-82D6-725D15A1287B"), new Guid("0d365678-ec52-4cce-8f85-751915186346"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("E922EE86-F9D0-4F12-8D65-5F7ABF88621D"), new Guid("cb2830bb-9d87-45d0-a1c1-588de28e9427"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("F2954C93-92B6-43ED-874D-FD76DC122703"), new Guid("a8112adb-ce33-40fc-bd24-a50d76370e34"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("D9589489-9BAA-44D9-8A5B-0D5CB8492714"), new Guid("848fb69e-e8d1-47db-b3bc-099c1c140959"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                // From here on, most calls pass the same GUID in both positions. Only one later
                // call in this block uses two different values again.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("D69516A1-B19D-4C4F-9BFA-92B04B628897"), new Guid("D69516A1-B19D-4C4F-9BFA-92B04B628897"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("BC1E89C2-F12C-487B-922F-4009FB40C6D0"), new Guid("BC1E89C2-F12C-487B-922F-4009FB40C6D0"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("0A46E1CB-BFBF-452D-802F-561A002F8853"), new Guid("0A46E1CB-BFBF-452D-802F-561A002F8853"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("7E09308C-0D1E-4EF1-A1CB-00C2C2D79608"), new Guid("7E09308C-0D1E-4EF1-A1CB-00C2C2D79608"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("EBBB169B-1F94-4529-81F0-262B944268FD"), new Guid("EBBB169B-1F94-4529-81F0-262B944268FD"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("05E30BF0-B174-428B-A948-25F8AE1E2A7D"), new Guid("05E30BF0-B174-428B-A948-25F8AE1E2A7D"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("AB1880A8-1961-401D-B0F0-EDFEF62FB389"), new Guid("AB1880A8-1961-401D-B0F0-EDFEF62FB389"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("1B99E66A-2228-41F5-894B-62449ECDA5F4"), new Guid("1B99E66A-2228-41F5-894B-62449ECDA5F4"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("306EF006-9207-40CA-9A84-54EBAD63DEAD"), new Guid("306EF006-9207-40CA-9A84-54EBAD63DEAD"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("6077A534-39D9-4828-B0E6-426F9D39CCF4"), new Guid("6077A534-39D9-4828-B0E6-426F9D39CCF4"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("A656EE7E-2A83-4E35-A7AB-E4D7E4ECDE00"), new Guid("A656EE7E-2A83-4E35-A7AB-E4D7E4ECDE00"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("C6044100-1B2D-482E-97BA-3F78FC6B39D3"), new Guid("C6044100-1B2D-482E-97BA-3F78FC6B39D3"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("38098C85-F4B2-4961-9596-E3600E5BD7AE"), new Guid("38098C85-F4B2-4961-9596-E3600E5BD7AE"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("035166A9-D026-4145-AD71-AD79F6D07801"), new Guid("035166A9-D026-4145-AD71-AD79F6D07801"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("5AD78D4D-C9EE-45EC-ACBC-08FBEFBA7D98"), new Guid("5AD78D4D-C9EE-45EC-ACBC-08FBEFBA7D98"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("869D6B5B-31EB-47CC-AEA3-BC27BE3640E9"), new Guid("869D6B5B-31EB-47CC-AEA3-BC27BE3640E9"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("58746EED-32F9-4477-8E3B-01CE1C26DF2E"), new Guid("58746EED-32F9-4477-8E3B-01CE1C26DF2E"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("BF87C4F0-BC64-4928-A8EB-9360C1C1172A"), new Guid("BF87C4F0-BC64-4928-A8EB-9360C1C1172A"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("B83FBCC0-24BB-4F42-8C0E-9978EB5E1C86"), new Guid("B83FBCC0-24BB-4F42-8C0E-9978EB5E1C86"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("041D8453-4975-46EA-9375-DBD39F350467"), new Guid("041D8453-4975-46EA-9375-DBD39F350467"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("7A6EB3A2-F6C7-4B79-AECB-6195E07024B2"), new Guid("7A6EB3A2-F6C7-4B79-AECB-6195E07024B2"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("138B65E1-605A-4C9D-8072-85404FBAF95B"), new Guid("138B65E1-605A-4C9D-8072-85404FBAF95B"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("A658389D-7212-4631-B72E-CD510A7B425B"), new Guid("A658389D-7212-4631-B72E-CD510A7B425B"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("6016EF66-A465-490A-B327-5A30665E1560"), new Guid("6016EF66-A465-490A-B327-5A30665E1560"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("A9168315-786B-4F3A-A301-DE78A8864FEE"), new Guid("A9168315-786B-4F3A-A301-DE78A8864FEE"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("7CE85DBE-1E8C-45E6-AF80-4C9481D4D2D7"), new Guid("7CE85DBE-1E8C-45E6-AF80-4C9481D4D2D7"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("15A2A5B6-0A8D-4074-8229-B50921733AE6"), new Guid("15A2A5B6-0A8D-4074-8229-B50921733AE6"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("639C7148-2D23-4D8E-A6A5-747CFEC87BB5"), new Guid("639C7148-2D23-4D8E-A6A5-747CFEC87BB5"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("462AEDC7-B54C-4744-AF04-5CBA468F7E46"), new Guid("462AEDC7-B54C-4744-AF04-5CBA468F7E46"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("0DDA28AF-EE28-4D40-9728-9EB01D5A8947"), new Guid("0DDA28AF-EE28-4D40-9728-9EB01D5A8947"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("ABEBD57D-305C-4C82-ABE2-3B60F27D32FF"), new Guid("ABEBD57D-305C-4C82-ABE2-3B60F27D32FF"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("85598E50-941A-43F6-8086-41F82FAA52D3"), new Guid("85598E50-941A-43F6-8086-41F82FAA52D3"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("3FABEA52-978D-40F1-BCDC-88B045B58210"), new Guid("3FABEA52-978D-40F1-BCDC-88B045B58210"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                // This is the exception in the run: the second GUID differs from the first. It
                // must not be changed to a repeated value like its neighbours, or it would no
                // longer carry the same pair.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("AF34ED89-5067-488B-882D-1C9D999D1665"), new Guid("56704CAA-852C-44A7-9368-BFF1D49726AF"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("6FEFF229-A695-4D0F-8A20-4BFBD8C810EF"), new Guid("6FEFF229-A695-4D0F-8A20-4BFBD8C810EF"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("53CFCA92-0675-4EB5-B22C-4BA857C301D6"), new Guid("53CFCA92-0675-4EB5-B22C-4BA857C301D6"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("5D02601A-E759-4E92-BE0C-4B402A061049"), new Guid("5D02601A-E759-4E92-BE0C-4B402A061049"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("02DBBB70-B4BC-4A34-8A81-F5D48FEF377E"), new Guid("02DBBB70-B4BC-4A34-8A81-F5D48FEF377E"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("9248DCBB-55ED-4117-812F-3F2481D3698F"), new Guid("9248DCBB-55ED-4117-812F-3F2481D3698F"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("12F05540-4FFE-4086-B034-901DA41EBA3B"), new Guid("12F05540-4FFE-4086-B034-901DA41EBA3B"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("02299DC0-4631-48B8-937C-42C99E847F0D"), new Guid("02299DC0-4631-48B8-937C-42C99E847F0D"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("C9B2C1D1-7D11-48D1-B129-3D48059865B9"), new Guid("C9B2C1D1-7D11-48D1-B129-3D48059865B9"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                // This is the only parameter in the method passed SourceImport.skip instead of
                // SourceImport.auto. It is also the only call given the extra trailing true
                // argument. Otherwise it has the same shape as its neighbours, with the same GUID
                // twice, the Agreements group, the CRM group PK and two zeros.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("CE75ACFB-B587-4606-9173-E7E8EED5FFAE"), new Guid("CE75ACFB-B587-4606-9173-E7E8EED5FFAE"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.skip, 0, 0, true);
                // The remaining two rows go back to SourceImport.auto and leave out the trailing
                // boolean again, matching the rest of the block.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("4104AEBD-5A6A-45A7-87FD-1E2C79D9ED1F"), new Guid("4104AEBD-5A6A-45A7-87FD-1E2C79D9ED1F"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM, new Guid("55CE2F7A-5C51-4C93-BAC8-D9BF0A8CC1A3"), new Guid("55CE2F7A-5C51-4C93-BAC8-D9BF0A8CC1A3"), SystemParameterGroups.Agreements, Agreements_CRM.PK, SourceImport.auto, 0, 0);
            }
            // Class rows have their own gate, legacyClasses.Created, which is independent of the
            // parameter flag. The CRM group can therefore get its class row even when its
            // parameter rows were skipped.
            if (legacyClasses.Created)
            {
                // Passes OldGroupsGuid.Agreements_CRM twice, then a further literal GUID,
                // SystemParameterGroups.Agreements, SourceImport.auto and 0. Unlike the parameter
                // calls, no group PK is passed here.
                legacyClasses.Insert(OldGroupsGuid.Agreements_CRM, OldGroupsGuid.Agreements_CRM, new Guid("BC32D5C3-C38F-4E31-9F1A-08219F119446"), SystemParameterGroups.Agreements, SourceImport.auto, 0);
            }

            // A second group whose key and second GUID are the same literal. The return value is
            // kept as contract so its PK can go to the parameter rows below. This literal is
            // written out many times in the method rather than held in a variable, so changing it
            // means changing every copy, in the group, parameter and class calls alike.
            var contract = Insert(new LegacyGroup(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // This uses the same gate as the first parameter block, but here the class insert is
            // nested inside it. The class Insert for this group runs only when
            // legacyParameters.Created and legacyClasses.Created are both true.
            if (legacyParameters.Created)
            {
                // These 27 calls differ from the first block in two ways. The owner key is the
                // contract GUID instead of an OldGroupsGuid member, and the fourth argument is
                // that same contract GUID instead of SystemParameterGroups.Agreements. Each passes
                // one GUID twice, contract.PK, SourceImport.auto and two zeros, with no trailing
                // boolean.
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("12C4DEBE-1ACF-48D7-B754-9584DEBF3E9C"), new Guid("12C4DEBE-1ACF-48D7-B754-9584DEBF3E9C"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("CEB49C03-5FC0-4C65-AC7A-E48DDFABC785"), new Guid("CEB49C03-5FC0-4C65-AC7A-E48DDFABC785"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("C6BC081F-5671-43A0-83C7-F3EABC3031A5"), new Guid("C6BC081F-5671-43A0-83C7-F3EABC3031A5"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("D17998F1-5583-4A5C-9938-FA8E17D4A043"), new Guid("D17998F1-5583-4A5C-9938-FA8E17D4A043"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("009842F3-68B8-4B87-84A0-752BC31BAF6C"), new Guid("009842F3-68B8-4B87-84A0-752BC31BAF6C"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("60995843-9A23-4406-B294-59C49188BBD6"), new Guid("60995843-9A23-4406-B294-59C49188BBD6"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("F129EF27-B746-438A-AC8B-1F593094AACB"), new Guid("F129EF27-B746-438A-AC8B-1F593094AACB"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("74D60B62-E69E-46AC-BD02-519B20F9EEC8"), new Guid("74D60B62-E69E-46AC-BD02-519B20F9EEC8"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("3ED62818-D753-487E-B61D-8163E43B954C"), new Guid("3ED62818-D753-487E-B61D-8163E43B954C"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("BE0C4DAC-C89C-4BB2-8D17-5C7C81CFC501"), new Guid("BE0C4DAC-C89C-4BB2-8D17-5C7C81CFC501"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("11239975-5012-40F5-86BC-010C59CC0AAD"), new Guid("11239975-5012-40F5-86BC-010C59CC0AAD"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("A3300586-4785-414D-8EF5-6DDEE10CFCD5"), new Guid("A3300586-4785-414D-8EF5-6DDEE10CFCD5"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("163BE99B-4A9F-4BE0-8745-9CA9BDF2816D"), new Guid("163BE99B-4A9F-4BE0-8745-9CA9BDF2816D"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("EC507530-E9B0-4F54-82D3-36732A112F25"), new Guid("EC507530-E9B0-4F54-82D3-36732A112F25"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("23367F3F-18B3-4B48-B39B-63B03DFA9942"), new Guid("23367F3F-18B3-4B48-B39B-63B03DFA9942"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("C1FAB3BF-908D-4FB9-8DE2-6E880A0562C4"), new Guid("C1FAB3BF-908D-4FB9-8DE2-6E880A0562C4"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("830DE35A-BBC9-4447-A014-125966C4DAC6"), new Guid("830DE35A-BBC9-4447-A014-125966C4DAC6"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("4E7A1786-39BA-405F-A5EC-82F4E60E5025"), new Guid("4E7A1786-39BA-405F-A5EC-82F4E60E5025"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("B82AB165-C6CB-43CE-BFF4-62FA7DC68C49"), new Guid("B82AB165-C6CB-43CE-BFF4-62FA7DC68C49"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("DAF477A9-8017-4C7D-AC8F-8DCB46675625"), new Guid("DAF477A9-8017-4C7D-AC8F-8DCB46675625"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("CBCC7D08-57A5-4167-9ED6-02A9E84EC09A"), new Guid("CBCC7D08-57A5-4167-9ED6-02A9E84EC09A"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("FB6D3948-FEC1-4503-BE91-15D50F9081BD"), new Guid("FB6D3948-FEC1-4503-BE91-15D50F9081BD"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("6492EADE-442E-45CB-9701-B50C888FFB05"), new Guid("6492EADE-442E-45CB-9701-B50C888FFB05"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("F7B18928-8674-4B19-88B2-EF5FCB5A5289"), new Guid("F7B18928-8674-4B19-88B2-EF5FCB5A5289"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("33944E59-F82D-4D6E-B2AC-16106AF73873"), new Guid("33944E59-F82D-4D6E-B2AC-16106AF73873"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("5C8EDEB1-4122-4CC7-881D-80ABE0F0F9F3"), new Guid("5C8EDEB1-4122-4CC7-881D-80ABE0F0F9F3"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("EAB0EF5C-F5E6-4A5C-8008-9489301183CC"), new Guid("EAB0EF5C-F5E6-4A5C-8008-9489301183CC"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), contract.PK, SourceImport.auto, 0, 0);
                // Checked again because legacyClasses has its own Created flag. Unlike the CRM
                // group's class insert, which stands on its own, this check sits inside the
                // parameter block.
                if (legacyClasses.Created)
                {
                    // Mirrors the CRM class row: the group key twice, a literal GUID, then the
                    // group reference, SourceImport.auto and 0. Here the group reference is the
                    // contract GUID rather than SystemParameterGroups.Agreements, matching the
                    // parameter rows above.
                    legacyClasses.Insert(new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), new Guid("4f88ca66-8945-4777-8584-4dc8dc5b815e"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"), SourceImport.auto, 0);
                }
            }
            // The remaining 14 groups are inserted with their return values discarded, since
            // nothing below needs their PK. None of them gets parameter or class rows in this
            // method. Each passes two GUIDs, SystemParameterGroups.Agreements, 0 and
            // SourceImport.auto, and in this call the second GUID differs from the first.
            Insert(new LegacyGroup(new Guid("142A2EE5-6AD8-4219-83D6-D4F29862630D"), new Guid("1b92d0db-419e-44b3-80d5-3ed90645186b"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // Another group whose two GUIDs differ. As with the parameter pairs, keep the values
            // paired as written.
            Insert(new LegacyGroup(new Guid("C2402105-B108-446D-9E7E-1D0E51606DF8"), new Guid("5d3e26e5-d13e-40de-9a9f-4398d0688686"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // The third group in a row with two different GUIDs. After it, most groups repeat one
            // value.
            Insert(new LegacyGroup(new Guid("EC4D56AD-6EDF-4F00-8F71-7BAD4E659E7A"), new Guid("B2826761-84D3-42E2-B0E9-69AD183B693B"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // The two GUIDs match here and in most of the groups that follow. Two later groups
            // still pass a different second value.
            Insert(new LegacyGroup(new Guid("4B100850-225B-45E2-9A94-38A920FEC27F"), new Guid("4B100850-225B-45E2-9A94-38A920FEC27F"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("358285F4-10C3-4EA6-9EE2-7BFF4BACF4D8"), new Guid("358285F4-10C3-4EA6-9EE2-7BFF4BACF4D8"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("C608BB6D-9BE8-4664-96E5-59C57BFE8019"), new Guid("C608BB6D-9BE8-4664-96E5-59C57BFE8019"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("375C90C5-3A0D-4C32-9148-5867AC1334E4"), new Guid("375C90C5-3A0D-4C32-9148-5867AC1334E4"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("D1EA472C-01B7-4D64-92E8-938DEA4D0B97"), new Guid("D1EA472C-01B7-4D64-92E8-938DEA4D0B97"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("0CFCE7A4-298A-4997-83FB-E6D2FD922384"), new Guid("0CFCE7A4-298A-4997-83FB-E6D2FD922384"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("38CBAD9E-E065-4559-9968-49BCCCB27F9B"), new Guid("38CBAD9E-E065-4559-9968-49BCCCB27F9B"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // A group whose second GUID differs from its first, unlike its immediate neighbours.
            Insert(new LegacyGroup(new Guid("72250F4B-38CE-4CE7-851E-E292F0A6361D"), new Guid("9d964df6-0448-4e57-aa22-6d879f38a117"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("9C7EB614-5E84-4233-8E8A-D59513347B1C"), new Guid("9C7EB614-5E84-4233-8E8A-D59513347B1C"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // The last group with two different GUIDs.
            Insert(new LegacyGroup(new Guid("524A7593-9E01-4D12-8F32-3D85CA86E61E"), new Guid("d55c925b-712a-4adf-9895-4cffee473143"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // The last group insert. Because none of these final groups receives parameters, a new
            // group can be added anywhere in this run. If it also needs parameters, keep its
            // Insert result and place those calls after it, as done for Agreements_CRM and
            // contract.
            Insert(new LegacyGroup(new Guid("689D041E-311D-488B-8C0D-7B8E2122F811"), new Guid("689D041E-311D-488B-8C0D-7B8E2122F811"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            #endregion
        }
    }
}
