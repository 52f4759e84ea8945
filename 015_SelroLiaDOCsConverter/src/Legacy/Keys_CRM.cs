/*
 * Writes the default rows for the Keys_CRM group into the legacy group, parameter and class
 * tables, using only members inherited from LegacyGroups. CreateDefaults first inserts the
 * Keys_CRM group itself and keeps the returned object. It then adds a long run of parameter rows
 * and one class row that point at that group's PK. After that it inserts further groups that pass
 * OldGroupsGuid.Keys_CRM as their third argument, and one of them,
 * 6941872A-622E-4C87-B9C9-006F56AD80FA, gets its own parameter and class rows in the same way. The
 * Created flags of legacyParameters and legacyClasses decide which of these rows are written. Each
 * group Insert must run before the parameter rows that read its PK.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Declares only two constructors, which pass their single argument straight to the
    /// LegacyGroups base, and an override of CreateDefaults. Every table write goes through
    /// inherited members: Insert for groups, legacyParameters for parameter rows and legacyClasses
    /// for class rows.
    /// </summary>
    internal class Keys_CRM : LegacyGroups
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор класса Keys_CRM
        /// <param name="database">Шлюз базы данных</param>
        /// </summary>
        public Keys_CRM(DatabaseGateway database) : base(database) { }

        /// <summary>
        /// Конструктор класса Keys_CRM
        /// <param name="DestinationDatabaseSession">Подключение к базе данных</param>
        /// 3.3.3 Переход на DatabaseSession
        /// </summary>
        public Keys_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }
        #endregion
        #region Открытие, закрытие таблицы, создание данных по умолчанию
        /// <summary>
        /// Создает данные по умолчанию в таблице параметров  и классов
        /// </summary>
        public override void CreateDefaults()
        {
            // The group object returned by Insert is kept because each parameter row in the block
            // below needs its PK as the fifth argument. Moving these parameter inserts above this
            // line would leave no key to pass. This group uses OldGroupsGuid.Keys_CRM in all three
            // GUID positions, while the groups inserted later carry their own GUID in the first
            // two positions and Keys_CRM only in the third.
            LegacyGroup tmpLegacyGroup = Insert(new LegacyGroup(OldGroupsGuid.Keys_CRM, OldGroupsGuid.Keys_CRM,
                OldGroupsGuid.Keys_CRM, 0));

            // The group above is inserted whether or not this check passes. When
            // legacyParameters.Created is false, the Keys_CRM group is still written but none of
            // its parameter rows or its class row are.
            if (legacyParameters.Created)
            {
                //Заполняем уникальный ключ домашним, пустым
                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("CA256026-16A0-4709-B1F6-0FF414E7B4EB"),
                    new Guid("CA256026-16A0-4709-B1F6-0FF414E7B4EB"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                // Every call in this run has the same shape. OldGroupsGuid.Keys_CRM is the first
                // and fourth argument, the parameter's own GUID fills both the second and third,
                // tmpLegacyGroup.PK is fifth, and SourceImport.auto and two zeros follow. Only the
                // parameter GUID changes between calls, so here both middle arguments are
                // 9C86DD36-F20B-42AA-8254-C83E23D2BCC5.
                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("9C86DD36-F20B-42AA-8254-C83E23D2BCC5"),
                    new Guid("9C86DD36-F20B-42AA-8254-C83E23D2BCC5"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("03A8FB7E-740C-4DE5-9CD2-68246A4DBF8B"),
                    new Guid("03A8FB7E-740C-4DE5-9CD2-68246A4DBF8B"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("DD7DABFF-772F-410F-B3E2-3C1AAC141935"),
                    new Guid("DD7DABFF-772F-410F-B3E2-3C1AAC141935"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("3486C1D4-B435-48F5-995E-0D79DD2D5A58"),
                    new Guid("3486C1D4-B435-48F5-995E-0D79DD2D5A58"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("9B109FF9-32C7-4710-849A-A37CB2541253"),
                    new Guid("9B109FF9-32C7-4710-849A-A37CB2541253"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("F50959E3-A2B4-4959-8826-C5BBEEA14409"),
                    new Guid("F50959E3-A2B4-4959-8826-C5BBEEA14409"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("BFEC879E-FDE7-4F4E-B3C0-3DC2055046FF"),
                    new Guid("BFEC879E-FDE7-4F4E-B3C0-3DC2055046FF"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("D32C97B0-C360-4E31-A0EF-296318F242B0"),
                    new Guid("D32C97B0-C360-4E31-A0EF-296318F242B0"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                // No call in this run reads a value produced by another. Each depends only on
                // constants and on tmpLegacyGroup.PK, which is fixed before the run starts.
                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("4920453E-9A4A-40B9-88C0-E2606BCB3854"),
                    new Guid("4920453E-9A4A-40B9-88C0-E2606BCB3854"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("ABB9F976-70FE-47C5-9570-BB0720EEAF5F"),
                    new Guid("ABB9F976-70FE-47C5-9570-BB0720EEAF5F"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("FB4A15E4-0311-4C1A-95E0-B7FF97A64C05"),
                    new Guid("FB4A15E4-0311-4C1A-95E0-B7FF97A64C05"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("A3E71AA9-0EB0-422E-A266-A795DA42C914"),
                    new Guid("A3E71AA9-0EB0-422E-A266-A795DA42C914"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("1A053774-D869-4456-9682-0F79FFD4194E"),
                    new Guid("1A053774-D869-4456-9682-0F79FFD4194E"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("5F42B777-D83E-4189-991B-AD797CCCDDB0"),
                    new Guid("5F42B777-D83E-4189-991B-AD797CCCDDB0"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("B015A1A9-3912-42F7-9398-CB47C0038CDE"),
                    new Guid("B015A1A9-3912-42F7-9398-CB47C0038CDE"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("B4AD091E-B622-4DAF-BF70-9BF590FC01FA"),
                    new Guid("B4AD091E-B622-4DAF-BF70-9BF590FC01FA"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);
                // To add a parameter to the Keys_CRM group, copy a call of this shape inside the
                // legacyParameters.Created block and keep tmpLegacyGroup.PK as the fifth argument.
                // A call placed outside the block would also run when Created is false.
                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("046DC71C-F7B6-4FB1-A5A6-5EEAF65AC166"),
                    new Guid("046DC71C-F7B6-4FB1-A5A6-5EEAF65AC166"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("1BB80994-A3D9-47FE-8ADB-E0D2777DA974"),
                    new Guid("1BB80994-A3D9-47FE-8ADB-E0D2777DA974"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("8B3DD564-25C3-4BB9-90BE-BBD0E90A263B"),
                    new Guid("8B3DD564-25C3-4BB9-90BE-BBD0E90A263B"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("7ACCD9B0-66E9-4C5F-A2C6-439F5B5EF39E"),
                    new Guid("7ACCD9B0-66E9-4C5F-A2C6-439F5B5EF39E"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("F22686EC-0FBC-41C0-BEC5-504A2C32EAD8"),
                    new Guid("F22686EC-0FBC-41C0-BEC5-504A2C32EAD8"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("CEF6A620-3235-4361-B45C-12F4EF0F63FE"),
                    new Guid("CEF6A620-3235-4361-B45C-12F4EF0F63FE"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("C97EC6E1-0A8C-4063-8289-FC8C566D9B52"),
                    new Guid("C97EC6E1-0A8C-4063-8289-FC8C566D9B52"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("73808BA0-5C4B-4AA0-AFAF-8A8110735255"),
                    new Guid("73808BA0-5C4B-4AA0-AFAF-8A8110735255"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("93BB9BD7-AF2F-4A10-B186-A85D7C4B7629"),
                    new Guid("93BB9BD7-AF2F-4A10-B186-A85D7C4B7629"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("A9AA030C-9D6F-4F4E-8A53-9645BE81A747"),
                    new Guid("A9AA030C-9D6F-4F4E-8A53-9645BE81A747"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("81E9C724-6D53-4211-A957-5309BF2C4A92"),
                    new Guid("81E9C724-6D53-4211-A957-5309BF2C4A92"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("EE575C9F-F191-4555-B834-A67FD07A43AD"),
                    new Guid("EE575C9F-F191-4555-B834-A67FD07A43AD"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("C8D4F76D-E6DD-45C1-967B-EC323B6B7D11"),
                    new Guid("C8D4F76D-E6DD-45C1-967B-EC323B6B7D11"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("AC5A1909-0A75-4449-AD75-4E470E3680D8"),
                    new Guid("AC5A1909-0A75-4449-AD75-4E470E3680D8"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("5F24F323-AE27-481E-BC80-2C12F2E41549"),
                    new Guid("5F24F323-AE27-481E-BC80-2C12F2E41549"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("AD8081B4-B0F2-4B74-95E8-5D934313FE42"),
                    new Guid("AD8081B4-B0F2-4B74-95E8-5D934313FE42"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("F0EFE6B0-D014-40D5-A096-0914614B2D86"),
                    new Guid("F0EFE6B0-D014-40D5-A096-0914614B2D86"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("ADA04EA0-644F-41B5-9EBA-3EA2C67B3BA3"),
                    new Guid("ADA04EA0-644F-41B5-9EBA-3EA2C67B3BA3"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("E071AE63-8C27-4B32-9D7A-22041B7F0867"),
                    new Guid("E071AE63-8C27-4B32-9D7A-22041B7F0867"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("2779A980-CFAC-48A1-93FC-8CB4908BB279"),
                    new Guid("2779A980-CFAC-48A1-93FC-8CB4908BB279"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("0D5CE70B-48F0-4A2F-AC30-7CDD80C95C5F"),
                    new Guid("0D5CE70B-48F0-4A2F-AC30-7CDD80C95C5F"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Keys_CRM, new Guid("B5B140DA-0889-4689-8D92-68DE39F555C3"),
                    new Guid("B5B140DA-0889-4689-8D92-68DE39F555C3"), OldGroupsGuid.Keys_CRM, tmpLegacyGroup.PK,
                    SourceImport.auto, 0, 0);

                // This check sits inside the parameter guard, so the Keys_CRM class row is written
                // only when both legacyParameters.Created and legacyClasses.Created are true. The
                // class block for 6941872A-622E-4C87-B9C9-006F56AD80FA further down checks
                // legacyClasses.Created alone.
                if (legacyClasses.Created)
                {
                    //Заполняем таблицу классов
                    legacyClasses.Insert(OldGroupsGuid.Keys_CRM, OldGroupsGuid.Keys_CRM,
                        new Guid("280dbf1f-4ee1-4b45-8003-99d2af72091c"), OldGroupsGuid.Keys_CRM, SourceImport.auto, 0);
                }
            }

            // This group and the two that follow are inserted on every call, with no Created
            // check. Their returned objects are discarded because no parameter or class row refers
            // to them here.
            Insert(new LegacyGroup(new Guid("D3A4D386-3C65-407B-9616-5D132070A854"), new Guid("D3A4D386-3C65-407B-9616-5D132070A854"), OldGroupsGuid.Keys_CRM, 0));

            // This is the only group in this method built with a fifth argument,
            // SourceImport.intoExisting. The other groups here use the four-argument constructor.
            Insert(new LegacyGroup(new Guid("D6B823FA-D80E-43C9-950B-FB7C0B82857F"), new Guid("D6B823FA-D80E-43C9-950B-FB7C0B82857F"), OldGroupsGuid.Keys_CRM, 0, SourceImport.intoExisting));

            Insert(new LegacyGroup(new Guid("215F3C5B-E8A8-41BA-B46D-9E17A8CF4055"), new Guid("215F3C5B-E8A8-41BA-B46D-9E17A8CF4055"), OldGroupsGuid.Keys_CRM, 0));

            // This group's returned object is kept as tmpLegacyGroup2 because its PK is the fifth
            // argument of the parameter rows in the next block. Those rows need this insert to run
            // first.
            LegacyGroup tmpLegacyGroup2 = Insert(new LegacyGroup(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"), new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"), OldGroupsGuid.Keys_CRM, 0));

            // Reads legacyParameters.Created a second time, separately from the first block. The
            // group above has already been inserted whatever the flag says.
            if (legacyParameters.Created)
            {
                // In this block, the first and fourth arguments are the GUID of group
                // 6941872A-622E-4C87-B9C9-006F56AD80FA, not OldGroupsGuid.Keys_CRM, and the fifth
                // is tmpLegacyGroup2.PK. These rows therefore belong to that group rather than to
                // the one inserted first.
                legacyParameters.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("9E4D75A1-DC77-4AA8-A3B7-98028ECAA3BA"),
                    new Guid("9E4D75A1-DC77-4AA8-A3B7-98028ECAA3BA"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    tmpLegacyGroup2.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("016AEC8F-1A41-42E0-9A73-12EDC1505E93"),
                    new Guid("016AEC8F-1A41-42E0-9A73-12EDC1505E93"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    tmpLegacyGroup2.PK,
                    SourceImport.auto, 0, 0);

                // From this call on, the second and third arguments are different GUIDs. In every
                // earlier parameter call in this method the two were the same, so when copying a
                // row here, the two values cannot be assumed to match.
                legacyParameters.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("814AAF68-7D8F-45DE-8937-0F719B515EC7"),
                    new Guid("2515ffd0-8669-4d8d-950e-b0372c844d2a"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    tmpLegacyGroup2.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("5DFBDBAD-2C52-431D-9975-50168E4BCA63"),
                    new Guid("10408165-aaf0-4fdc-a557-e3928fee2c27"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    tmpLegacyGroup2.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("FBD1078C-56E2-4BAD-8BE0-74FDDB626014"),
                    new Guid("96e81cb1-87bd-403d-8cf0-ef3dfd8a8f98"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    tmpLegacyGroup2.PK,
                    SourceImport.auto, 0, 0);

                legacyParameters.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"), 
                    new Guid("7CFB5734-39B0-4BBA-A990-F4221620B693"),
                    new Guid("eceabb07-2b4e-45e7-a514-6566c5b54d76"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"), 
                    tmpLegacyGroup2.PK,
                    SourceImport.auto, 0, 0);
            }
            // Stands outside the parameter guard, so this class row is written whenever
            // legacyClasses.Created is true, even if the parameter rows above were skipped.
            if (legacyClasses.Created)
            {
                // Follows the shape of the Keys_CRM class row. The group's GUID is first, second
                // and fourth, a separate class GUID is third, then SourceImport.auto and 0.
                legacyClasses.Insert(new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    new Guid("347f5c7f-ce02-42b4-bc26-d8511fa7acfa"),
                    new Guid("6941872A-622E-4C87-B9C9-006F56AD80FA"),
                    SourceImport.auto, 0);
            }

            // The last three groups are inserted on every call, after all parameter and class
            // rows. They pass Keys_CRM as the third argument and get no rows of their own here.
            Insert(new LegacyGroup(new Guid("4FB4276A-35DF-4ACC-9538-7E970B6F2F83"), new Guid("4FB4276A-35DF-4ACC-9538-7E970B6F2F83"), OldGroupsGuid.Keys_CRM, 0));
            Insert(new LegacyGroup(new Guid("48F03EBA-78FE-4502-9933-375E7B865FA3"), new Guid("48F03EBA-78FE-4502-9933-375E7B865FA3"), OldGroupsGuid.Keys_CRM, 0));
            Insert(new LegacyGroup(new Guid("1E2EA33A-CA95-408F-B18C-19D482BB48F3"), new Guid("1E2EA33A-CA95-408F-B18C-19D482BB48F3"), OldGroupsGuid.Keys_CRM, 0));
        }

        #endregion
    }
}
