/*
 * Seeds the default legacy-group tree for the contact CRM area: one root group, twelve child
 * groups filed under it, and the parameter and class rows attached to them. The constructors only
 * hand a database gateway or a destination session to LegacyGroups, and all the work happens in
 * CreateDefaults, which runs as a fixed straight-line script with no branching other than the
 * Created checks. Each group is inserted first, and the PK returned by that insert is then passed
 * to the parameter rows that belong to it, so a group's insert must stay ahead of its parameters.
 * Groups are inserted on every call, while parameter and class rows are written only when
 * legacyParameters or legacyClasses report Created.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
    using System;
    using SelroLia.DOCs.Database;

    /// <summary>
    /// Holds no state of its own; Insert, legacyParameters and legacyClasses all come through the
    /// LegacyGroups base, so the class is just the data for this one area.
    /// </summary>
    class Contact_CRM : LegacyGroups
    {
        /// <summary>
        /// Forwards the gateway unchanged to the LegacyGroups constructor; there is nothing
        /// specific to Contact_CRM to initialise.
        /// </summary>
        public Contact_CRM(DatabaseGateway database) : base(database)
        {
        }

        /// <summary>
        /// Same as the gateway overload but takes a DatabaseSession, again forwarded unchanged to
        /// the base.
        /// </summary>
        public Contact_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
        {
        }

        /// <summary>
        /// The root group must be inserted first, because every child group passes crmGuid as its
        /// third argument and every parameter row needs the PK returned by its own group's insert.
        /// A second call makes every group Insert again; what happens to a duplicate group is up to
        /// Insert, while the parameter and class rows are held back by their Created checks.
        /// </summary>
        public override void CreateDefaults()
        {
            // Taken from the shared OldGroupsGuid table rather than a literal, so any other code
            // reading OldGroupsGuid.Contact_CRM gets this same value.
            var crmGuid = OldDatabaseMetods.OldGroupsGuid.Contact_CRM;
            // The root passes crmGuid in all three identifier slots, including the third slot that
            // every child group below fills with crmGuid. It is the only group created with
            // SourceImport.intoExisting; all twelve children use auto.
            var contactCrm = Insert(new LegacyGroup(crmGuid, crmGuid, crmGuid, 0, SourceImport.intoExisting));
            #region объекты Contact_CRM

            // Parameter rows are seeded only when legacyParameters reports Created. The group
            // inserts around these blocks run regardless, so on a run where Created is false the
            // groups are still inserted but none of their parameters are.
            if (legacyParameters.Created)
            {
                // Every parameter row has the same shape: owning group's Guid, two Guids, the
                // owning group's Guid again, that group's PK, an import mode, then 0 and 0. The
                // root receives twenty rows, all with SourceImport.auto.
                legacyParameters.Insert(crmGuid, new Guid("7A6C0006-400A-4CB4-94E0-48421CF5A16D"), new Guid("7A6C0006-400A-4CB4-94E0-48421CF5A16D"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("CF6C5648-18F2-456D-A6B1-D9936BFD8304"), new Guid("0612104e-7a10-4cdb-8090-5e61a87caa94"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("8B87D364-86ED-4425-B5F3-C4E531695D78"), new Guid("a8029b62-39f6-4758-a023-3b8a7b5df346"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("5F20C249-4DA9-4BCA-83B8-B874CBF9016A"), new Guid("6eea3fdd-ffdd-488c-9a28-1f0dc53a7a9c"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("38286561-31EB-47F1-81B6-527B5C521730"), new Guid("17672d51-6714-4bbd-8b8f-1868cd8b8da8"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("0A78200A-FD5C-423C-ABE9-03EEFCD343FF"), new Guid("b0c18f44-f532-4e79-8687-ef4f4d2828ed"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("CFB2205D-6F99-4F5A-8650-3D8847965615"), new Guid("4dc48448-8862-4d4b-acf9-0e7520cbe1c7"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                // From here to the end of the block every row repeats one Guid in both positions;
                // among the root's rows only the six just above use a distinct second Guid.
                legacyParameters.Insert(crmGuid, new Guid("D5F96CB7-55C9-40D6-AC5D-B143B26093EE"), new Guid("D5F96CB7-55C9-40D6-AC5D-B143B26093EE"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("FB983D41-88E4-473B-9FD1-2A7586D6E3CF"), new Guid("FB983D41-88E4-473B-9FD1-2A7586D6E3CF"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("6BB5A7A3-C4AC-44E4-BCD3-5E5703155AEB"), new Guid("6BB5A7A3-C4AC-44E4-BCD3-5E5703155AEB"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("C14A427D-6C6A-493F-9564-9B451BDD32B8"), new Guid("C14A427D-6C6A-493F-9564-9B451BDD32B8"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("9AABE1F8-E6E2-43CD-9687-469D562BB7EF"), new Guid("9AABE1F8-E6E2-43CD-9687-469D562BB7EF"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("ED6DAE28-B964-417B-B8FF-8124901A5B7B"), new Guid("ED6DAE28-B964-417B-B8FF-8124901A5B7B"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("E4C684D7-8F00-43DB-916C-43FAFDCBEFA2"), new Guid("E4C684D7-8F00-43DB-916C-43FAFDCBEFA2"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("0DA0D92C-9732-406E-8D82-411044C5EDB0"), new Guid("0DA0D92C-9732-406E-8D82-411044C5EDB0"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("47878C66-1788-4256-840A-5544098C860D"), new Guid("47878C66-1788-4256-840A-5544098C860D"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("7361AA1B-0223-4848-857F-5EF842E37192"), new Guid("7361AA1B-0223-4848-857F-5EF842E37192"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("F77B81E5-6951-4086-B315-9AB35844A6C8"), new Guid("F77B81E5-6951-4086-B315-9AB35844A6C8"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("61CA56D0-D7CE-4C6A-ABA7-D4E1BE2C1D20"), new Guid("61CA56D0-D7CE-4C6A-ABA7-D4E1BE2C1D20"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(crmGuid, new Guid("D9D8F939-9BC0-4C08-9336-B0137EB44110"), new Guid("D9D8F939-9BC0-4C08-9336-B0137EB44110"), crmGuid, contactCrm.PK, SourceImport.auto, 0, 0);
            }
            #endregion
            // Class rows have their own Created check, so the class store is seeded independently
            // of whether the parameter store was.
            if (legacyClasses.Created)
            {
                // The single class row links crmGuid to a separate class Guid with intoExisting,
                // the same mode as the root group, and unlike parameter rows it takes no PK.
                legacyClasses.Insert(crmGuid, crmGuid, new Guid("2F4EABD9-21E1-4708-A1D3-E155C72711C4"), crmGuid, SourceImport.intoExisting, 0);
            }

            // Each child group follows the same pattern: insert it with crmGuid in the third slot
            // and mode auto, keep the returned object, then hand its PK to its parameter rows.
            var contactsGuid = new Guid("85D539CD-C900-4D28-8FE8-9A5BFFFCEF0F");
            var contacts = Insert(new LegacyGroup(contactsGuid, contactsGuid, crmGuid, 0, SourceImport.auto));
            if (legacyParameters.Created)
            {
                // Six rows for the contacts group; only this first one uses a different second
                // Guid, and the other five repeat the same Guid twice.
                legacyParameters.Insert(contactsGuid, new Guid("257593C5-216F-4C0F-A9E3-6B1E54046FFB"), new Guid("88616034-e6a6-4341-b9ae-921e1f18f544"), contactsGuid, contacts.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(contactsGuid, new Guid("58E3E91C-BC59-416A-A975-B8A0E9813A14"), new Guid("58E3E91C-BC59-416A-A975-B8A0E9813A14"), contactsGuid, contacts.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(contactsGuid, new Guid("65BF0433-42B3-4FA6-BE83-BD07821409FB"), new Guid("65BF0433-42B3-4FA6-BE83-BD07821409FB"), contactsGuid, contacts.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(contactsGuid, new Guid("18302255-8777-455D-806D-D573B365B90D"), new Guid("18302255-8777-455D-806D-D573B365B90D"), contactsGuid, contacts.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(contactsGuid, new Guid("D4527223-2D1C-455B-BC01-BD2F49D328CC"), new Guid("D4527223-2D1C-455B-BC01-BD2F49D328CC"), contactsGuid, contacts.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(contactsGuid, new Guid("3173291F-60D5-400D-8D4F-084FB7DD715F"), new Guid("3173291F-60D5-400D-8D4F-084FB7DD715F"), contactsGuid, contacts.PK, SourceImport.auto, 0, 0);
            }

            // The details group also receives six rows, and here it is the other way round: only
            // the fifth row repeats one Guid, and the other five pair two different Guids.
            var detailsGuid = new Guid("7E96C738-0619-44D3-9245-EC8EF7C28360");
            var details = Insert(new LegacyGroup(detailsGuid, detailsGuid, crmGuid, 0, SourceImport.auto));
            if (legacyParameters.Created)
            {
                legacyParameters.Insert(detailsGuid, new Guid("53E7483A-EAF8-4C1C-9730-50B014BD6AAF"), new Guid("77ce4378-331a-4e83-8a62-5a8677148c37"), detailsGuid, details.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(detailsGuid, new Guid("DFAF22E3-6D5E-4988-9AEA-6E445EF297B8"), new Guid("d1888836-2d19-4ad9-8dc5-301ccbd20dd6"), detailsGuid, details.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(detailsGuid, new Guid("8D63C1EB-435D-4D59-A7CC-0ECE59D47CDF"), new Guid("d4112dc4-479e-449f-81eb-bb4da6de8eeb"), detailsGuid, details.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(detailsGuid, new Guid("4BF18CAA-5EE9-465E-8F6A-39621F35E397"), new Guid("c1a1310b-6241-4841-9e3a-f1a286dbeaf7"), detailsGuid, details.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(detailsGuid, new Guid("E341AE08-DCFD-449C-8B58-D96E360F3313"), new Guid("E341AE08-DCFD-449C-8B58-D96E360F3313"), detailsGuid, details.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(detailsGuid, new Guid("03ECC71B-D8CD-4AB5-B6C8-A22C7EE9667C"), new Guid("3608e9ab-bfd8-4a6c-9a25-74e123a3bfc4"), detailsGuid, details.PK, SourceImport.auto, 0, 0);
            }

            // Like the root, this identifier comes from OldGroupsGuid, so it matches anything else
            // reading Information_Contact_CRM. It is still filed under crmGuid with mode auto, the
            // same as the literal-Guid children.
            var informationGuid = OldDatabaseMetods.OldGroupsGuid.Information_Contact_CRM;
            var information = Insert(new LegacyGroup(informationGuid, informationGuid, crmGuid, 0, SourceImport.auto));
            #region объекты Contact_Information
            if (legacyParameters.Created)
            {
                // Nine rows for the information group; the first eight pair two different Guids.
                legacyParameters.Insert(informationGuid, new Guid("79D32459-1902-46E7-9710-E656C9E79731"), new Guid("015947b5-cd3d-416a-a1d2-b16aa961ec8c"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("C7C66D79-9C36-4F2A-8DAF-176986827B62"), new Guid("526c9d09-39eb-4320-87b2-c9b5b37c8ce8"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("1C9A62FB-3D82-4DE8-91B2-76EE5343DC75"), new Guid("cd482a51-1587-4e44-818c-45e6e36bcf31"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("766AE33A-E755-4BAA-ACDE-231D37D83934"), new Guid("2df752a7-1a7f-4fea-8859-e88ccd8d03a3"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("91B3A643-CB4E-490B-9EB1-088D72CFFCBC"), new Guid("8beab463-ebfd-4aeb-8c05-a93dc7a4ca72"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("C813CD6D-4DCC-43B3-BFE0-13CD2C64A855"), new Guid("47bec745-0fc4-4fc8-b20d-0c5e29cb8dab"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("7C2E1CC2-83B8-4D8F-83BE-F96ABA0A44AA"), new Guid("575739b1-9561-455e-878e-65de1592d34e"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(informationGuid, new Guid("3C71E489-A206-4566-B772-9262B5E8C13C"), new Guid("b20af4e8-7454-4b4b-9b16-e29f6aef98c4"), informationGuid, information.PK, SourceImport.auto, 0, 0);
                // The last information row is the only call in the method that passes a ninth
                // argument, true, and it also uses SourceImport.skip; what that flag changes is
                // decided inside legacyParameters.Insert.
                legacyParameters.Insert(informationGuid, new Guid("BC372D79-99C8-48ED-B3F0-CD737961C772"), new Guid("BC372D79-99C8-48ED-B3F0-CD737961C772"), informationGuid, information.PK, SourceImport.skip, 0, 0, true);
            }
            #endregion

            // The childs group receives nine rows, four of them marked SourceImport.skip: the
            // fourth, fifth, eighth and ninth.
            var childsGuid = new Guid("65FED872-8083-452F-81C3-DDC9FBE7FEE3");
            var childs = Insert(new LegacyGroup(childsGuid, childsGuid, crmGuid, 0, SourceImport.auto));
            #region объекты Contact_Child
            if (legacyParameters.Created)
            {
                legacyParameters.Insert(childsGuid, new Guid("95B18C91-BEC5-40FD-8324-9EED074BDD66"), new Guid("95B18C91-BEC5-40FD-8324-9EED074BDD66"), childsGuid, childs.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("FB3C3EBE-735C-46B7-A3E7-96D6265B10C8"), new Guid("d64f9d70-0cef-40db-b47d-13889f4fa4e4"), childsGuid, childs.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("9B7849D8-5103-4F71-8850-63533F0BE40D"), new Guid("a8026987-1742-49d4-a0f7-ea1d50514c5e"), childsGuid, childs.PK, SourceImport.auto, 0, 0);
                // Skip rows in this group use the usual eight-argument form, without the extra
                // true flag of the information row.
                legacyParameters.Insert(childsGuid, new Guid("C773E580-A25F-43AA-9646-5061EC68BF17"), new Guid("C773E580-A25F-43AA-9646-5061EC68BF17"), childsGuid, childs.PK, SourceImport.skip, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("EF8790EC-26D4-4094-A66F-063737D5663F"), new Guid("EF8790EC-26D4-4094-A66F-063737D5663F"), childsGuid, childs.PK, SourceImport.skip, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("0CDB8236-0C4F-4A2F-9B29-884C563BE1A3"), new Guid("0CDB8236-0C4F-4A2F-9B29-884C563BE1A3"), childsGuid, childs.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("647AF62D-8540-4D7E-A09B-58F6B3F7406E"), new Guid("6c8dde50-0e19-4a08-99dd-b4cad46edebb"), childsGuid, childs.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("C6991CE6-76FA-461A-9B24-2959D1404740"), new Guid("28c21069-0cde-4014-a446-921f42e47070"), childsGuid, childs.PK, SourceImport.skip, 0, 0);
                legacyParameters.Insert(childsGuid, new Guid("323EBD70-AE45-4D4F-9AD4-05C4FFE1C58C"), new Guid("323EBD70-AE45-4D4F-9AD4-05C4FFE1C58C"), childsGuid, childs.PK, SourceImport.skip, 0, 0);
            }
            #endregion

            // The links group receives ten rows, every one with mode auto and every one repeating
            // the same Guid in both positions.
            var linksGuid = new Guid("7284D288-7FAC-4831-82E2-57DD9719EB19");
            var links = Insert(new LegacyGroup(linksGuid, linksGuid, crmGuid, 0, SourceImport.auto));
            if (legacyParameters.Created)
            {
                legacyParameters.Insert(linksGuid, new Guid("C7E533E8-F775-4897-B9FE-01DC0570905A"), new Guid("C7E533E8-F775-4897-B9FE-01DC0570905A"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("7EDB3C6B-609C-49BC-9B9B-98E37C5286B3"), new Guid("7EDB3C6B-609C-49BC-9B9B-98E37C5286B3"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("1A7C8439-3647-4807-85D1-3C78FB43AB3F"), new Guid("1A7C8439-3647-4807-85D1-3C78FB43AB3F"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("9CDBF94C-4322-485E-A1CF-154B985AEE08"), new Guid("9CDBF94C-4322-485E-A1CF-154B985AEE08"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("7DF55935-B98D-4363-8013-817B1557DE27"), new Guid("7DF55935-B98D-4363-8013-817B1557DE27"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("A894FA16-FF7D-46D2-87D7-1E993D19E6C6"), new Guid("A894FA16-FF7D-46D2-87D7-1E993D19E6C6"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("1A270F9E-5A77-4F87-AB02-059A56BED3A8"), new Guid("1A270F9E-5A77-4F87-AB02-059A56BED3A8"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("7E0BC790-8B88-4481-807E-D7CE4449D8C6"), new Guid("7E0BC790-8B88-4481-807E-D7CE4449D8C6"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("E84EB84C-4AA9-4545-A24F-55D3E0D34D74"), new Guid("E84EB84C-4AA9-4545-A24F-55D3E0D34D74"), linksGuid, links.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(linksGuid, new Guid("F21F7F9F-F604-4F08-81AA-E9A565AC9B66"), new Guid("F21F7F9F-F604-4F08-81AA-E9A565AC9B66"), linksGuid, links.PK, SourceImport.auto, 0, 0);
            }

            // The last seven groups get no parameter rows, so the objects returned by Insert are
            // discarded. They are still filed under crmGuid with mode auto; four repeat one Guid
            // in the first two slots, while three pass a different second Guid.
            Insert(new LegacyGroup(new Guid("E8B5955D-303C-496C-A6EA-70813C1D74DE"), new Guid("97a58144-67e2-495e-bf6e-decdb03cd3cc"), crmGuid, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("A96CE7FB-51C2-4D3F-A395-45519B05D275"), new Guid("A96CE7FB-51C2-4D3F-A395-45519B05D275"), crmGuid, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("D32BAACF-0967-4834-AB77-044925BF96C2"), new Guid("2ee55e61-8748-4342-9e74-08efa69e8619"), crmGuid, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("D76D0255-793D-414E-8009-34B3B3CD5E68"), new Guid("D76D0255-793D-414E-8009-34B3B3CD5E68"), crmGuid, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("A0471F37-9121-4A33-856B-3588E7925ABA"), new Guid("9454188c-0a39-4fad-aeee-3e6dcd1c89c4"), crmGuid, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("FA73B0A2-7620-4D7F-90A3-65FB8B675731"), new Guid("FA73B0A2-7620-4D7F-90A3-65FB8B675731"), crmGuid, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("78A45594-97ED-403C-AA76-839D369D91F0"), new Guid("78A45594-97ED-403C-AA76-839D369D91F0"), crmGuid, 0, SourceImport.auto));
        }
    }
}
