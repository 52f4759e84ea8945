/*
 * Seeds a fixed set of legacy group records under OldGroupsGuid.Delivery_CRM, each with hard-coded
 * Guid keys, together with the parameter and class rows that hang off some of them. CreateDefaults
 * overrides the base routine and inserts eleven groups in sequence through the inherited Insert.
 * It keeps the returned LegacyGroup for the first three so that their PK can be passed into each
 * of their parameter rows. Parameter rows are written only when legacyParameters.Created is true,
 * and the two class rows only when legacyClasses.Created is also true, while every group insert
 * runs unconditionally. The last eight groups get no parameters or classes, and the two
 * constructors only forward a gateway or a session to the base.
 */
using System;

using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Data.Common.DataTransferObjects;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// The class declares no fields of its own. Insert, legacyParameters and legacyClasses are not
    /// declared here, so they are members inherited through LegacyGroups, and all state this code
    /// reads or writes is held there. Every group built below passes OldGroupsGuid.Delivery_CRM as
    /// its third argument, 0 as its fourth and SourceImport.auto as its fifth.
    /// </summary>
    class Delivery_CRM : LegacyGroups
    {
        ///<summary>
        /// Конструктор
        ///</summary>
        /// <param name="database">Уровень доступа к базе данных-источнику</param>
        public Delivery_CRM(DatabaseGateway database) : base(database) { }

        /// <summary>
        /// Second entry point, taking a DatabaseSession instead of a DatabaseGateway. As with the
        /// first constructor, nothing is done beyond handing the argument to the matching base
        /// constructor. Which constructor a caller picks therefore decides only what the base works
        /// against, not what CreateDefaults inserts.
        /// </summary>
        public Delivery_CRM(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

        /// <summary>
        /// Перегрузка создания минимальной структуры групп
        /// </summary>
        public override void CreateDefaults()
        {
            // The first group uses OldGroupsGuid.Delivery_CRM for all three Guid arguments. The
            // group must be inserted before the rows below, because each of them takes
            // SupplierReceipt.PK from the value Insert returns. For example, if that PK were 7,
            // all fourteen rows would be inserted with 7 as their fifth argument.
            LegacyGroup SupplierReceipt = Insert(new LegacyGroup(OldGroupsGuid.Delivery_CRM, OldGroupsGuid.Delivery_CRM, OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            // The gate is legacyParameters.Created, not anything about the group itself. When the
            // flag is false the group above is still inserted but receives no parameters. Every
            // row in this block repeats OldGroupsGuid.Delivery_CRM as its first and fourth
            // argument and ends with SupplierReceipt.PK, SourceImport.auto, 0, 0.
            if (legacyParameters.Created)
            {
                //-----------------------------------------------------------------------
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("B6AED07D-6B9C-4887-8E44-694D1ABF4A43"), new Guid("B6AED07D-6B9C-4887-8E44-694D1ABF4A43"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Дата складского прихода
                // Rows are inserted one after another in source order. Nothing in this method
                // checks whether a row already exists or reads the result of any
                // legacyParameters.Insert call, so behaviour on repeated runs depends entirely on
                // that Insert.
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("FE451080-ADEA-438F-9D64-979F683F44D6"), new Guid("FE451080-ADEA-438F-9D64-979F683F44D6"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Дата документа
                // Unlike the rows on either side, the second and third Guid arguments differ here.
                // The code forwards both as written, so a row's pairing has to be kept exactly
                // when it is edited.
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("09010DBF-C31F-4F17-8A6C-C071042E9923"), new Guid("fb26afbc-b0d0-4c1f-a29a-16d201d6727b"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Номер документа
                // Back to one Guid passed twice. This form and the differing-pair form are mixed
                // throughout the method with no other change to the call's shape.
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("5EE299F6-6AEB-43C1-98D7-ECC8FB505DD6"), new Guid("5EE299F6-6AEB-43C1-98D7-ECC8FB505DD6"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Файл с приложенной накладной
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("FE2D0EB4-63E9-45CA-B71E-7C0A2361B02D"), new Guid("FE2D0EB4-63E9-45CA-B71E-7C0A2361B02D"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Комментарий о накладной
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("2D6F36B9-19A5-4267-AF37-1A8A2493D098"), new Guid("2D6F36B9-19A5-4267-AF37-1A8A2493D098"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Внешний номер ТТН
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("9A2C14EA-5FC2-4ACC-BB4F-A565DC0F200A"), new Guid("9A2C14EA-5FC2-4ACC-BB4F-A565DC0F200A"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Способ доставки
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("6E778674-5828-41CB-9247-80C8CCA9BA65"), new Guid("2e16de85-c44b-424a-8d74-8c4d2389ca3d"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Сроки хранения
                // From here to the end of the block every row pairs two different Guids, as did
                // the third and eighth rows. The other six rows of this group pass one value
                // twice.
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("24B7FCE2-3D73-4DB8-B510-4E12F725F62F"), new Guid("90bc0543-e206-4aff-9cc7-c1b917456d23"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);// Договор
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("A0598E37-988C-4D09-869E-58C08E91852B"), new Guid("f07c14fb-0edf-4295-8660-be4c38091468"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);// Поставщик
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("23A9BCC0-5208-4E5C-86C2-D51C41E8FC72"), new Guid("9cfc98cd-90cf-4f3e-b5c1-55d37852e1e0"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);//Производственная единица
                // Guid parsing ignores letter case, so the lower-case literals used for the third
                // argument in these rows are compared purely by value with the upper-case ones
                // elsewhere.
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("2A0015FF-27F6-4E11-96B2-5588D9CC60E7"), new Guid("273f9744-caaf-4198-812a-f29ffb0c5823"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);// цех
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("DC9EB6AE-AA50-4AEF-8EAA-ACF024799DD2"), new Guid("2c6e2445-fed7-4d60-b127-6c5c2d9980f5"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);// участок
                // Last of the fourteen rows for this group. A new parameter for it belongs inside
                // this block with the same first, fourth and fifth arguments; with different ones
                // it would point at another group or PK.
                legacyParameters.Insert(OldGroupsGuid.Delivery_CRM, new Guid("907FB58F-E04D-4546-8964-4D05E8AE14CB"), new Guid("c4efd967-36aa-437a-9590-add8afdde6ac"), OldGroupsGuid.Delivery_CRM, SupplierReceipt.PK, SourceImport.auto, 0, 0);// сотрудник
            }
            //-----------------------------------------------------------------------
            LegacyGroup Delivery = Insert(new LegacyGroup(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            // The second group uses one Guid literal for its first and second arguments. That
            // literal recurs as the first and fourth argument of every row below and in three
            // places in the class row, so changing the group's key means editing each occurrence.
            // Delivery.PK is what ties the rows to the group that was actually inserted.
            if (legacyParameters.Created)
            {
                //-----------------------------------------------------------------------
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("64F89AB1-E991-45C6-8BE5-DE8948609D38"), new Guid("64F89AB1-E991-45C6-8BE5-DE8948609D38"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//addressDelivery
                // Rows here follow the same shape as the first block, with this group's Guid and
                // Delivery.PK in place of the first group's values. The trailing comments label
                // each row and are the only place in this code where a Guid pair is given a
                // meaning.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("AF4FB914-3587-42A0-9104-B4386D2C9A60"), new Guid("AF4FB914-3587-42A0-9104-B4386D2C9A60"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//note
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("FC1D63AE-A215-4A19-B971-DB163A467185"), new Guid("e302ded6-df69-4693-af48-7ce46be867de"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//companyContPerson
                // This row and most that follow pair two different Guids. Only this row's
                // predecessor and the one above it, plus four rows further down, pass a single
                // value twice.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("6B1C6B8E-FB4E-4664-BE12-D7F8466F3592"), new Guid("1a3ae93a-1438-40e2-84b4-a044ed59e583"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//number
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("C7A4D5F7-AE58-4283-ADA5-589ED6A01CBC"), new Guid("ad8987e4-1ddf-4c6b-828b-489ba23daf3b"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//deliveryPos
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("DAE82F33-F62B-47B5-8DE1-242FB1F5BEE3"), new Guid("db879540-563b-4b77-bf4f-fab3a87df6fc"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//deliveryMethod
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("BFB649C4-B421-4E8A-B1F6-C68F8890C1DF"), new Guid("0f1db065-418f-4405-bec5-94d4039c7318"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// deliveryType
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("13D3998E-6567-4C7A-B948-EE30395AF3A6"), new Guid("c657a8fa-2abe-4686-8eba-db437b35923d"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// dateDelivery
                // Here the second argument is written in lower case and the third in upper case,
                // the reverse of the neighbouring rows. Since case is ignored when parsing, only
                // the values matter, and the two values differ.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("0efab7b9-d1c1-46c0-85e1-56f0c3add350"), new Guid("56C2B637-26DA-4344-A29E-26CAAB164B93"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// dateNum
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("EC7882FB-3CEA-49F6-B20D-C59879767E26"), new Guid("d7a12d58-cefd-4ff0-9650-281743feeafc"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//serviceAgreement
                // This row and the next carry closely related labels but distinct Guid pairs, so
                // they are separate parameters and both are inserted whenever the flag is set.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("0D7501B8-B7E1-4115-8B87-FD7351BC7F1D"), new Guid("02b034b1-9ce1-4ed1-8bba-76dfcf1f0856"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Тип документа поставки
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("691D87BC-894A-48E6-85EB-CED110090309"), new Guid("b2e61303-a3da-48c2-9435-e2096634607a"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Тип документа поставки для Ленты расходов материалов
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("E2FDD82B-4352-466D-8196-49DB457D7000"), new Guid("35ceda1e-495a-4849-8c28-a6d2fa467203"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Сопроводительный документ
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("D406E7B4-98AB-4600-8800-84405AC6628D"), new Guid("bccafc72-1f26-45e3-9f04-1766dbd80c5f"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Позиция прихода
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("9CE50BB7-7104-4AF8-97DC-09D4B75A8ADC"), new Guid("0af76c55-efec-4d61-ad76-5ad59b579a84"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// Файл позиции прихода
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("7328BF60-B601-454A-A47F-C9E3D97CB4B1"), new Guid("94809908-8b3f-4207-9929-f9cccee90909"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Краткое имя счета
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("F84DFB81-77FE-4D5A-9CE0-40673E605DDD"), new Guid("0153f030-1a41-49c9-8b50-732f34f18550"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// Доставка
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("3F25E90F-6D5F-4764-86BA-852A09F2131B"), new Guid("582b09fa-ef28-4cfd-9e25-694c5469ff2a"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// Закрыта всем
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("E0F99065-B6BE-44A1-94DF-C2E0F4AD1D39"), new Guid("61f64749-3b55-4bb3-9448-89f2e43e6023"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// Универсальный счет-фактура
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("CDE4AC19-087B-48DC-B33C-460251B4947D"), new Guid("4b2858cc-4f36-42d2-8720-538045a397e0"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Строка первичного документа
                // Placement within the block has no effect beyond insert order, because every row
                // receives the same group Guid and the same Delivery.PK regardless of position.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("24DDB114-BE27-4943-BF95-373FB81FAD9E"), new Guid("77593e59-7508-4b19-8aec-86abcd717058"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Основание документа
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("E610FBBF-60C9-4759-B691-6E14F1F17E2C"), new Guid("fec1b200-e9d8-44d8-b13b-e41e23abc78d"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Признак ручной корректировки суммы
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("6E970CF4-FC48-4B20-A798-A9CFAA23795C"), new Guid("48bea763-69f7-4e8d-82d9-ea18cb189a21"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Статус инвойса
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("268A4CCE-D048-4397-989D-09D771590368"), new Guid("75ba976b-1bb7-49f1-9705-723b590eac9e"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//УПД ЭДО
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("626D61F6-65D9-4B6C-9871-550CA7D27285"), new Guid("7e59f443-5365-4098-908b-8d03419b7316"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Прислать счет-фактуру
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("97C643DD-5D7C-4647-97A4-A9EEE0CF4283"), new Guid("f6f4aab0-28bb-40b9-a316-1dfd4016ab89"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Прислать УПД
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("668A63C3-7E6C-4AFF-9DD5-41FE0AED7B16"), new Guid("32b5a35f-363a-4182-91cc-5f1f2788324a"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Полный выход
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("2138DB21-9F75-4C60-BF24-DF9069FC50BD"), new Guid("50ddad1c-a2bd-4481-83e0-2961039fcfcf"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Признак отправки документа в 1С
                // This row and the next three pass the same Guid as second and third argument. In
                // this group they and the first two rows are the only six of thirty-seven that do;
                // the rest pair different values.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("E82B3E91-17AB-4F62-AF1E-1CF256A2801B"), new Guid("E82B3E91-17AB-4F62-AF1E-1CF256A2801B"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// 1С КОД
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("4465FC20-EAA5-47D8-8ADE-168D4C6FEBBD"), new Guid("4465FC20-EAA5-47D8-8ADE-168D4C6FEBBD"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// Выполнено
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("46FC8A37-2F9C-4BC5-8B62-8DE6F1E0E8C8"), new Guid("46FC8A37-2F9C-4BC5-8B62-8DE6F1E0E8C8"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);// Оплачено
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("126CF916-A2FC-410D-A0C1-44E5B3A4CF07"), new Guid("126CF916-A2FC-410D-A0C1-44E5B3A4CF07"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Погашено
                // The trailing label contains empty parentheses; it is a comment only and does not
                // affect the call.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("AA0A0D42-20D3-482C-BE24-633F7CB43D00"), new Guid("20804f59-4dfd-4218-b5dd-0fd61a38e9c9"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Отправка () из ()
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("78A729CC-3F3B-46C2-B602-972CC248EB43"), new Guid("99ff68c9-8528-4119-9d92-7d5429bb0036"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Всего наименований
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("9F62AA42-FE5F-47E4-ABBF-BFE30DA74CAC"), new Guid("78f781d1-d4b1-44ee-ad11-943a3b92f740"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Сумма НДС
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("8ECD52D5-C90A-4829-85C0-F817F56BE3C7"), new Guid("711626f6-43b9-40dd-941c-8dfd0b607779"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Всего к оплате
                // Last parameter row for this group, making thirty-seven rows written under
                // Delivery.PK when legacyParameters.Created is true.
                legacyParameters.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("A7A47D7A-2C9F-43B7-9618-7FB34841A1AA"), new Guid("9ee46ecd-1826-4187-92d9-421ee6e9d93f"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), Delivery.PK, SourceImport.auto, 0, 0);//Сумма без НДС
                //-----------------------------------------------------------------------
                if (legacyClasses.Created)
                {
                    // This call is nested inside the parameter block, so the class row is written
                    // only when legacyParameters.Created and legacyClasses.Created are both true.
                    // If only the classes flag is set, this group gets no class row. Unlike
                    // parameter rows it takes no PK: the group Guid fills the first, second and
                    // fourth arguments, a separate Guid the third, followed by SourceImport.auto
                    // and 0.
                    legacyClasses.Insert(new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), new Guid("d028f6b5-a079-414a-b84a-3498958a8dc6"), new Guid("6BB5DDD2-CD3E-4631-AE4B-60372C9C8B16"), SourceImport.auto, 0);
                }
            }
            //-----------------------------------------------------------------------
            LegacyGroup SupplierReceiptCosts = Insert(new LegacyGroup(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            // The third group repeats the pattern of the second. It uses one Guid for its first
            // two arguments and keeps its PK for five parameter rows, and it gets a class row
            // under the same nested condition. As before, the group has to be inserted before its
            // rows because they read SupplierReceiptCosts.PK.
            if (legacyParameters.Created)
            {
                //-----------------------------------------------------------------------
                legacyParameters.Insert(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("A2A27D35-9C0B-46AA-8E5A-07CEF9F28892"), new Guid("A2A27D35-9C0B-46AA-8E5A-07CEF9F28892"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), SupplierReceiptCosts.PK, SourceImport.auto, 0, 0);// Acc
                // This row and the one above pass identical second and third Guids. The three rows
                // below pass differing ones.
                legacyParameters.Insert(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("D53ED599-A9FE-4409-BEC4-16EA332F6EA7"), new Guid("D53ED599-A9FE-4409-BEC4-16EA332F6EA7"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), SupplierReceiptCosts.PK, SourceImport.auto, 0, 0);// amount
                // Each row here repeats the group's Guid literal as first and fourth argument, so
                // that literal must stay in step with the one given to the group insert above.
                legacyParameters.Insert(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("0012320C-1AC8-4048-B9DF-ADD69D7EA671"), new Guid("613325be-d4ec-4ec7-86a6-25ceca6ddb3b"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), SupplierReceiptCosts.PK, SourceImport.auto, 0, 0);// code
                legacyParameters.Insert(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("9E49CB24-006B-466D-B411-D3264F2085B4"), new Guid("0bf480fa-6423-4a97-a8e8-3bc7e9a9d52f"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), SupplierReceiptCosts.PK, SourceImport.auto, 0, 0);// costItem
                // Last of the five rows tied to SupplierReceiptCosts.PK.
                legacyParameters.Insert(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("A1F90964-51EB-4E9B-873E-B245AAEEBA4D"), new Guid("eeadacca-3e33-40f1-9e25-98bc2a51b150"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), SupplierReceiptCosts.PK, SourceImport.auto, 0, 0);// note
                //-----------------------------------------------------------------------
                if (legacyClasses.Created)
                {
                    // Class row for the third group, again written only when both Created flags
                    // are true and taking no PK. The group inserts that follow do not keep their
                    // results, so none of those eight groups receives parameter or class rows
                    // here. Two of them share the same second Guid. In three others the second
                    // Guid equals the first once case is ignored.
                    legacyClasses.Insert(new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), new Guid("b95c68ab-7789-43c2-97ca-83391c5aa24b"), new Guid("DC8592F3-8403-428D-9513-6184D1601435"), SourceImport.auto, 0);
                }
            }
            //-----------------------------------------------------------------------
            //Закупка CRM
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("54DDEA94-8FD3-430B-8BED-BFFA2C4C4471"), new Guid("4B100850-225B-45E2-9A94-38A920FEC27F"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("844E49D0-8453-4EF2-8629-DE07C9213BDA"), new Guid("4B100850-225B-45E2-9A94-38A920FEC27F"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("23552BF0-EEE0-4DC5-AAB5-65A7E226803A"), new Guid("646e2735-8104-4b33-809a-19ed103400de"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("13FF0F3B-C6A5-4ED3-B3CD-8F21BB70ECDA"), new Guid("13ff0f3b-c6a5-4ed3-b3cd-8f21bb70ecda"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("EF34F5C3-D7B5-46C8-9B0A-7BC757D7D008"), new Guid("8101250d-63dc-4732-b35e-26aa868b7209"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("03F18AB5-4C05-4022-970F-B3483C0F4BF8"), new Guid("03f18ab5-4c05-4022-970f-b3483c0f4bf8"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("4FF459BD-D3BF-4951-989E-94E352E9FDC6"), new Guid("3771a383-6774-4227-ab48-ccb5f7e7f8fe"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
            Insert(new LegacyGroup(new Guid("D9529C90-22F3-467C-9847-EDCC74D9E7B5"), new Guid("d9529c90-22f3-467c-9847-edcc74d9e7b5"), OldGroupsGuid.Delivery_CRM, 0, SourceImport.auto));
            //-----------------------------------------------------------------------
        }
    }
}
