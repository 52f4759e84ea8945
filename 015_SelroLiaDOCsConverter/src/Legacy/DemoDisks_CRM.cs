/*
 * Registers the legacy mapping for the DemoDisks_CRM group in the destination database, with its
 * parameters, one class and three more groups. CreateDefaults, an override of the LegacyGroups
 * method, first inserts the group and keeps the returned object, because every parameter row is
 * tied to that group's PK. Parameter rows are written only when legacyParameters.Created is true.
 * The class row is written only when both legacyParameters.Created and legacyClasses.Created are
 * true. The three group inserts at the end run no matter how either flag is set.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Objects;
using SelroLia.DOCs.Converter.OldDatabaseMetods;



namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Specialises LegacyGroups for one group. Insert, legacyParameters and legacyClasses are not
    /// declared in this class, so they come from the base class chain.
    /// </summary>
    class DemoDisks_CRM : LegacyGroups
    {
        #region Конструкторы

        /// <summary>
        /// Either constructor can be used, one taking a DatabaseGateway and the other a
        /// DatabaseSession. Neither does anything beyond passing its argument to the matching base
        /// constructor.
        /// </summary>
        public DemoDisks_CRM(DatabaseGateway database) : base(database) { }
        public DemoDisks_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }
       
        #endregion

    
        #region Методы

                
        /// <summary>
        /// Инсерт параметров группы.
        /// Создание собственных групп
        /// Создание собственных классов
        /// </summary>
        public override void CreateDefaults()
        {
            #region 33 DemoDisks_CRMParameters

            // The same OldGroupsGuid.DemoDisks_CRM value fills all three GUID arguments, followed
            // by 0 and SourceImport.auto. The returned LegacyGroup is kept because its PK links
            // each parameter row below to this group, so this insert has to run before them.
            LegacyGroup group = Insert(new LegacyGroup(OldGroupsGuid.DemoDisks_CRM, OldGroupsGuid.DemoDisks_CRM, OldGroupsGuid.DemoDisks_CRM, 0, SourceImport.auto));

            // When legacyParameters.Created is false the whole block is skipped, so neither the
            // parameters nor the class are inserted. The group above and the three groups at the
            // end are still inserted.
            if (legacyParameters.Created)
            {
                #region 33 DemoDisks_CRMParameters
                
                // Each call in this region has the same shape: the group GUID, one parameter GUID
                // passed twice, the group GUID again as the fourth argument, group.PK, an import
                // mode and two zeros. All 33 calls use SourceImport.auto except the single one
                // marked further down.
                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("C4BAEB5D-3290-44D0-9ECD-2ADD37163473"),
                new Guid("C4BAEB5D-3290-44D0-9ECD-2ADD37163473"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("EEA998EE-A3F2-49EE-B0C9-3D3F3696806D"),
                new Guid("EEA998EE-A3F2-49EE-B0C9-3D3F3696806D"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("303A6B1F-04FA-48E8-9904-4648BE89C67A"),
                new Guid("303A6B1F-04FA-48E8-9904-4648BE89C67A"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("AEBEFFEA-59F0-48F2-AD5C-2105F91DFC42"),
                new Guid("AEBEFFEA-59F0-48F2-AD5C-2105F91DFC42"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("C6D04B7C-C8F3-444C-BBE7-BA48BD6EC1E1"),
                new Guid("C6D04B7C-C8F3-444C-BBE7-BA48BD6EC1E1"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("6186BEE5-C788-411D-9840-66FE578455B4"),
                new Guid("6186BEE5-C788-411D-9840-66FE578455B4"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("EFB0769B-EAFC-4DBD-B617-D7EEC0DDF003"),
                new Guid("EFB0769B-EAFC-4DBD-B617-D7EEC0DDF003"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("C9824EB5-6E8F-4A60-9AD9-1F7D9BD41CC1"),
                new Guid("C9824EB5-6E8F-4A60-9AD9-1F7D9BD41CC1"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("08B8A8B1-54F0-4DFE-9042-942750145F2E"),
                new Guid("08B8A8B1-54F0-4DFE-9042-942750145F2E"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("9AA59C64-D9A4-4A67-A20F-F6B3988BB656"),
                new Guid("9AA59C64-D9A4-4A67-A20F-F6B3988BB656"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("3EFF46FF-2608-4A96-AA04-49E2A64B9112"),
                new Guid("3EFF46FF-2608-4A96-AA04-49E2A64B9112"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("54442E49-C0FC-40F6-8CCD-DB5909C0CA8E"),
                new Guid("54442E49-C0FC-40F6-8CCD-DB5909C0CA8E"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("F8658594-A93D-4075-A099-629DAF71613A"),
                new Guid("F8658594-A93D-4075-A099-629DAF71613A"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("2B152657-7E0A-4270-B5F8-9BB640090B00"),
                new Guid("2B152657-7E0A-4270-B5F8-9BB640090B00"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("E4963265-7714-467B-83AE-A64102C48924"),
                new Guid("E4963265-7714-467B-83AE-A64102C48924"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("2F61F928-BD79-4ED4-AB3C-FB1665254C3D"),
                new Guid("2F61F928-BD79-4ED4-AB3C-FB1665254C3D"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("80675252-A422-454B-BB37-7F1A579F4CA9"),
                new Guid("80675252-A422-454B-BB37-7F1A579F4CA9"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("DF3A1BCF-9B53-46CD-BA94-B43D857BFE04"),
                new Guid("DF3A1BCF-9B53-46CD-BA94-B43D857BFE04"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("8E773A50-B328-43D8-BD9C-6ED8CC3F691E"),
                new Guid("8E773A50-B328-43D8-BD9C-6ED8CC3F691E"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("C749FDB3-638F-4DCA-B550-F8D737BF29E7"),
                new Guid("C749FDB3-638F-4DCA-B550-F8D737BF29E7"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("FD57E4A5-FE1B-4220-A305-8169D5F04307"),
                new Guid("FD57E4A5-FE1B-4220-A305-8169D5F04307"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("F87FFC92-7D21-472D-AA62-97E353D14B5E"),
                new Guid("F87FFC92-7D21-472D-AA62-97E353D14B5E"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("11DB0D6F-ABF6-4CFC-9F0E-95B1CFFAF6D6"),
                new Guid("11DB0D6F-ABF6-4CFC-9F0E-95B1CFFAF6D6"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("9078E5E3-5102-436A-A539-2CBE1B4F9335"),
                new Guid("9078E5E3-5102-436A-A539-2CBE1B4F9335"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("FF0CAFAE-3C48-4825-9A10-50E0AB5ED503"),
                new Guid("FF0CAFAE-3C48-4825-9A10-50E0AB5ED503"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("872CD03E-76FC-4685-A7BA-32BCCF02E7E1"),
                new Guid("872CD03E-76FC-4685-A7BA-32BCCF02E7E1"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                // This is the only parameter of this group inserted with SourceImport.skip instead
                // of auto. It is also the only call here that passes the extra trailing true
                // argument; its other arguments follow the same pattern as its neighbours.
                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("C812968C-0E5A-4C42-9BE7-2A9E6AC2D7C1"),
                new Guid("C812968C-0E5A-4C42-9BE7-2A9E6AC2D7C1"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.skip, 0, 0, true);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("56452271-CE00-43ED-A590-520F84AE5076"),
                new Guid("56452271-CE00-43ED-A590-520F84AE5076"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("02010E78-FC40-44B5-B34C-AC764BF80010"),
                new Guid("02010E78-FC40-44B5-B34C-AC764BF80010"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("16DD681E-6EA2-4A1D-84EC-5202BA5AD8ED"),
                new Guid("16DD681E-6EA2-4A1D-84EC-5202BA5AD8ED"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("DF71CA43-D196-4A72-B5B7-0E0BEEEA69ED"),
                new Guid("DF71CA43-D196-4A72-B5B7-0E0BEEEA69ED"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("7447EBAB-6D06-4AD5-91FF-1DF7FDA08A22"),
                new Guid("7447EBAB-6D06-4AD5-91FF-1DF7FDA08A22"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.DemoDisks_CRM, new Guid("1D5AB8B5-C5F7-48DA-A9C7-FA881672A532"),
                new Guid("1D5AB8B5-C5F7-48DA-A9C7-FA881672A532"), OldGroupsGuid.DemoDisks_CRM,
                group.PK, SourceImport.auto, 0, 0);

                #endregion

                // This check is nested inside the parameter check, so the class row needs both
                // flags to be true. In Distributors the class check stands on its own instead.
                if (legacyClasses.Created)
                {
                    // The group GUID fills the first, second and fourth arguments and the class
                    // GUID the third, with SourceImport.auto and 0 last.
                    legacyClasses.Insert(OldGroupsGuid.DemoDisks_CRM, OldGroupsGuid.DemoDisks_CRM, new Guid("df3fb135-4428-4641-956a-2f10a8e04714"), OldGroupsGuid.DemoDisks_CRM, SourceImport.auto, 0);
                }            
            }
            #endregion

            // These three groups sit outside both flag checks, so every call to CreateDefaults
            // inserts them. Each passes its own GUID twice and OldGroupsGuid.Accounts_CRM as the
            // third argument, where the DemoDisks_CRM group passes its own GUID. Their return
            // values are discarded because no parameter or class rows are attached to them in this
            // method.
            Insert(new LegacyGroup(new Guid("7F2A1AA0-EFFD-4D07-AD58-9F9F25A65621"), new Guid("7F2A1AA0-EFFD-4D07-AD58-9F9F25A65621"), OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));

            Insert(new LegacyGroup(new Guid("54276FD8-DCB9-4F8A-94A9-9EEF912FB55A"), new Guid("54276FD8-DCB9-4F8A-94A9-9EEF912FB55A"), OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));

            Insert(new LegacyGroup(new Guid("1BE454D7-DDAE-4919-AF06-2041289E18EC"), new Guid("1BE454D7-DDAE-4919-AF06-2041289E18EC"), OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
        }
        #endregion
    }
}
