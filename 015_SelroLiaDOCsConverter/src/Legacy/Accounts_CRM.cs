/*
 * Seeds a fixed catalogue of legacy group, parameter and class rows for the Accounts_CRM group,
 * each keyed by a hard-coded GUID. CreateDefaults first inserts the root group and keeps the
 * returned object, so its PK can be stamped on each of the root's parameter rows. It then adds one
 * class row and inserts fifteen further groups that name the Accounts_CRM GUID in third position.
 * One of those groups (a710b892…) gets its own parameter rows, tied to its PK. Parameter and class
 * rows are written only when the inherited legacyParameters and legacyClasses report Created,
 * while group inserts are unconditional.
 */
using System;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Only CreateDefaults is overridden here. Insert, legacyParameters and legacyClasses are not
    /// declared in this class, so they come from the LegacyGroups side, along with any connection
    /// handling.
    /// </summary>
    class Accounts_CRM : LegacyGroups
    {
        /// <summary>
        /// Forwards a DatabaseGateway to the base constructor unchanged. This class declares no
        /// fields of its own, so all setup happens in the base.
        /// </summary>
        public Accounts_CRM(DatabaseGateway database)
            : base(database)
        {
        }

        /// <summary>
        /// Second entry point, taking a DatabaseSession instead of a gateway. It passes the session
        /// straight to the base with no extra work, so both constructors leave the object in
        /// whatever state the base sets up.
        /// </summary>
        public Accounts_CRM(DatabaseSession DestinationDatabaseSession)
            : base(DestinationDatabaseSession)
        {
        }

        /// <summary>
        /// Order matters in this method. Each parameter block passes the PK of a LegacyGroup
        /// returned by an earlier Insert call, so a group must be inserted before any parameter
        /// that names it. Moving a parameter block above its group's Insert would not compile,
        /// because the local holding that group would not yet be declared.
        /// </summary>
        public override void CreateDefaults()
        {
            // The root group passes OldGroupsGuid.Accounts_CRM for its first three arguments, so
            // it names itself in third position where the later groups name this GUID. The
            // returned object is kept because its PK is passed to every parameter row in the next
            // block. The local shares the class name, so Accounts_CRM.PK below refers to this
            // local, not to the type.
            LegacyGroup Accounts_CRM = Insert(new LegacyGroup(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            // Root parameter rows are written only when legacyParameters.Created is true. When it
            // is false, this whole block, including the nested class row, is skipped, but the
            // group inserts that follow the block still run.
            if (legacyParameters.Created)
            {
                // Each row uses the same argument layout: the owning group's GUID, the parameter
                // GUID twice, the group GUID again, the owning group's PK, the import mode and two
                // zeros. In this row, e5f65f0a… fills the second and third positions and
                // Accounts_CRM.PK the fifth.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("e5f65f0a-ff23-432f-a2a1-61daca2d276e"), Guid.Parse("e5f65f0a-ff23-432f-a2a1-61daca2d276e"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("244cd6a9-3996-4883-99bd-8024635b66d5"), Guid.Parse("244cd6a9-3996-4883-99bd-8024635b66d5"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Тип объекта (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("99e2ba5e-aa8f-48ef-a363-292e978a2082"), Guid.Parse("99e2ba5e-aa8f-48ef-a363-292e978a2082"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Основной вид деятельности (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("39ae411f-1560-4559-b22c-f2d70a44f2fe"), Guid.Parse("39ae411f-1560-4559-b22c-f2d70a44f2fe"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Существует (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("94931d04-bd32-4ca6-a768-0e7390020e77"), Guid.Parse("94931d04-bd32-4ca6-a768-0e7390020e77"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Организационная форма (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("a85c1b20-18de-4f33-b1fe-121718d42af7"), Guid.Parse("a85c1b20-18de-4f33-b1fe-121718d42af7"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Группа компаний ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("0cf6bf70-841b-460d-a096-927035e5a7c3"), Guid.Parse("0cf6bf70-841b-460d-a096-927035e5a7c3"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Географическая метка (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("c77cc1ad-c95d-43d7-9bab-d774268d971c"), Guid.Parse("c77cc1ad-c95d-43d7-9bab-d774268d971c"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Тип контакта (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("e3eabf1a-a33f-4f4a-b578-3c879a425377"), Guid.Parse("e3eabf1a-a33f-4f4a-b578-3c879a425377"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Адрес по ОКН ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("88f32bb7-2dda-4efe-a26b-6895d5354de1"), Guid.Parse("88f32bb7-2dda-4efe-a26b-6895d5354de1"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Категория ID
                // This is the only root row without a trailing label. Its arguments follow the
                // same pattern as its neighbours, with the auto import mode.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("395563ce-0592-4adc-911a-419e841caef5"), Guid.Parse("395563ce-0592-4adc-911a-419e841caef5"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("a72256cc-7c3a-4c14-9fc5-8b80b675254d"), Guid.Parse("a72256cc-7c3a-4c14-9fc5-8b80b675254d"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Кол-во лицензий
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("50d8eecf-084b-4bf4-9303-d9993e6d56f7"), Guid.Parse("50d8eecf-084b-4bf4-9303-d9993e6d56f7"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Крупность (Classifier)
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("dc291d93-d6c3-4280-8949-022341ef07f6"), Guid.Parse("dc291d93-d6c3-4280-8949-022341ef07f6"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Позиция в таблице
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("5619d864-15c3-4540-a103-b344185be791"), Guid.Parse("5619d864-15c3-4540-a103-b344185be791"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Приоритет ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("48f03b3c-795c-40c8-9032-470c05e836f3"), Guid.Parse("48f03b3c-795c-40c8-9032-470c05e836f3"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Регион ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("e7888245-955e-4cac-8b01-77521abfeafe"), Guid.Parse("e7888245-955e-4cac-8b01-77521abfeafe"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Страна ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("ccaa5dfd-9b3c-49b8-9bd0-546be3dfbde2"), Guid.Parse("ccaa5dfd-9b3c-49b8-9bd0-546be3dfbde2"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Примечание ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("73a3981d-cb0c-429d-bef0-6c4e71ea0f01"), Guid.Parse("73a3981d-cb0c-429d-bef0-6c4e71ea0f01"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Описание ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("fbce3c2a-51c6-4f61-8613-78cd3f9a4e21"), Guid.Parse("fbce3c2a-51c6-4f61-8613-78cd3f9a4e21"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Адрес ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("3d85da00-1383-45aa-a0da-3263de38036d"), Guid.Parse("3d85da00-1383-45aa-a0da-3263de38036d"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // График работы ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("ca68dc61-aca3-4adf-920a-81c596aca395"), Guid.Parse("ca68dc61-aca3-4adf-920a-81c596aca395"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // График оплаты ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("c0ab5e31-d743-47f8-a3c7-4a5205a2ab9a"), Guid.Parse("c0ab5e31-d743-47f8-a3c7-4a5205a2ab9a"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // График рассылок ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("1431157e-9a22-467f-8723-d758a4f01267"), Guid.Parse("1431157e-9a22-467f-8723-d758a4f01267"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Контактная информация ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("70bb545c-098d-45a5-beb8-1b7ecc86a13f"), Guid.Parse("70bb545c-098d-45a5-beb8-1b7ecc86a13f"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // OC ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("e53eb913-b86c-49a2-9a27-9a03afae2543"), Guid.Parse("e53eb913-b86c-49a2-9a27-9a03afae2543"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Tелекс ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("98039f9d-64a4-4c3f-a453-d2745a2c81ab"), Guid.Parse("98039f9d-64a4-4c3f-a453-d2745a2c81ab"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Телефон ID
                // A later row carries the same label but a different GUID (9c211914…), so the two
                // are separate parameter rows, not a repeat of one.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("7eb7bc88-5f8b-47ec-8de0-4ba62b0c1440"), Guid.Parse("7eb7bc88-5f8b-47ec-8de0-4ba62b0c1440"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Факс ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("31a6450a-8948-4d17-8e94-7d49075f4fde"), Guid.Parse("31a6450a-8948-4d17-8e94-7d49075f4fde"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Электронная почта ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("05fe77f8-6de9-436c-8993-0a9f89491fc2"), Guid.Parse("05fe77f8-6de9-436c-8993-0a9f89491fc2"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Расчетных счетов ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("f37bc3f4-6c01-43fd-ab99-05a13bc9edb3"), Guid.Parse("f37bc3f4-6c01-43fd-ab99-05a13bc9edb3"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Расчетный счет ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("f241f18f-68b9-4c59-9e69-4449ef7f7fc4"), Guid.Parse("f241f18f-68b9-4c59-9e69-4449ef7f7fc4"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Выделенный счет ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("00bafe7e-5896-4701-9355-64475c161760"), Guid.Parse("00bafe7e-5896-4701-9355-64475c161760"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Центральный офис
                // Like every other row in this block except one, this row uses SourceImport.auto.
                // Only the row labelled Краткое наименование differs.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("4372fae4-16d2-4848-80a7-1c010c29dded"), Guid.Parse("4372fae4-16d2-4848-80a7-1c010c29dded"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Дата последней модификации
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("03e6fac5-9049-43f0-8c0d-f62852bfd546"), Guid.Parse("03e6fac5-9049-43f0-8c0d-f62852bfd546"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Email-рассылка ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("ad47c2cc-ee57-4fc7-911e-8a2cd8e43fa4"), Guid.Parse("ad47c2cc-ee57-4fc7-911e-8a2cd8e43fa4"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // GPS координаты ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("d6f272cb-69bb-4355-9026-f0184bf905c7"), Guid.Parse("d6f272cb-69bb-4355-9026-f0184bf905c7"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Дата запланированных закупок
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("3a7e8373-0049-43bf-b113-5026378ea665"), Guid.Parse("3a7e8373-0049-43bf-b113-5026378ea665"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Стоимость закупок
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("22d6c1d7-a23a-47d8-9c18-af00c26b324a"), Guid.Parse("22d6c1d7-a23a-47d8-9c18-af00c26b324a"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Предполагаемая сумма
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("5bd27882-c89e-4e9b-9828-f9b96822161b"), Guid.Parse("5bd27882-c89e-4e9b-9828-f9b96822161b"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Валюта (Classifier)
                // This row and the next share the same label text but use different GUIDs
                // (acd44a42… and b3374d91…), so two parameters are registered, not one.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("acd44a42-cde1-4671-bd99-6dd5c0616fb3"), Guid.Parse("acd44a42-cde1-4671-bd99-6dd5c0616fb3"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Годовой оборот ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("b3374d91-f77c-4288-8350-271a65d864b6"), Guid.Parse("b3374d91-f77c-4288-8350-271a65d864b6"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Годовой оборот 
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("521459d2-b52e-4dae-90ac-05a8c158bc06"), Guid.Parse("521459d2-b52e-4dae-90ac-05a8c158bc06"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Сайт компании или ИП
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("8e85ced7-7d01-4c34-9c9e-4659f3484f67"), Guid.Parse("8e85ced7-7d01-4c34-9c9e-4659f3484f67"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Количество сотрудников ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("9c211914-a41e-417d-b07d-ca17aa73eb80"), Guid.Parse("9c211914-a41e-417d-b07d-ca17aa73eb80"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Факс ID
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("0aca0391-79af-41a6-9118-bbca78acef01"), Guid.Parse("0aca0391-79af-41a6-9118-bbca78acef01"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // ИД бывшего Клиента
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("f4a54a22-f720-4cbe-8622-99dc81887dae"), Guid.Parse("f4a54a22-f720-4cbe-8622-99dc81887dae"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // ИНН
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("017bd975-3c12-4306-9432-684bee49dcf0"), Guid.Parse("017bd975-3c12-4306-9432-684bee49dcf0"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // КПП
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("06ba6c7e-7532-461f-88d5-63b54f652e63"), Guid.Parse("06ba6c7e-7532-461f-88d5-63b54f652e63"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // ОКПО
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("00c4665b-8ff2-4d13-920c-4813363b9b36"), Guid.Parse("00c4665b-8ff2-4d13-920c-4813363b9b36"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // ОГРН
                // Unlike every other parameter in both blocks, this one is registered with
                // SourceImport.skip instead of SourceImport.auto. Its GUID, group and PK arguments
                // are otherwise laid out like its neighbours.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("5f92654b-a2ee-440c-936d-74f6831461e1"), Guid.Parse("5f92654b-a2ee-440c-936d-74f6831461e1"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.skip, 0, 0);     // Краткое наименование
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("1b74f6a0-c9f9-40ed-b218-193c5f0d93d5"), Guid.Parse("1b74f6a0-c9f9-40ed-b218-193c5f0d93d5"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Получено напоминаний
                // Last of the 53 root parameter rows. The class-row check that follows sits inside
                // the same Created branch.
                legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Guid.Parse("5ed07a72-b738-4d47-afb5-e3669a480af7"), Guid.Parse("5ed07a72-b738-4d47-afb5-e3669a480af7"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, Accounts_CRM.PK, SourceImport.auto, 0, 0);     // Тип отношения с организацией (Classifier)
                // This check is nested inside the parameter check, so a class row is written only
                // when legacyParameters.Created and legacyClasses.Created are both true. If
                // parameters are not created, the classes flag is never looked at.
                if (legacyClasses.Created)
                {
                    // Registers a single class row for the root group. The group GUID fills the
                    // first, second and fourth arguments and 410d29f0… the third, followed by the
                    // auto mode and a zero. Unlike the parameter rows, this call takes no PK.
                    legacyClasses.Insert(OldDatabaseMetods.OldGroupsGuid.Accounts_CRM,
                        OldDatabaseMetods.OldGroupsGuid.Accounts_CRM,
                        Guid.Parse("410d29f0-d13d-4466-a2b1-bee7d1e8ff31"),
                        OldDatabaseMetods.OldGroupsGuid.Accounts_CRM,
                        SourceImport.auto, 0);
                }
            }

            // From here on, each group passes its own GUID in the first two positions,
            // OldGroupsGuid.Accounts_CRM in the third, then 0 and the auto mode. These inserts sit
            // outside any Created check, so they run on every call. Their return values are
            // discarded because nothing below refers to them.
            Insert(new LegacyGroup(Guid.Parse("c6ca9bb0-151e-4371-a716-1741d5fac8aa"), Guid.Parse("c6ca9bb0-151e-4371-a716-1741d5fac8aa"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            // Same pattern as the row above, with its own GUID 58bdb0b8… in the first two
            // positions.
            Insert(new LegacyGroup(Guid.Parse("58bdb0b8-99e5-4467-822b-35f9f724000d"), Guid.Parse("58bdb0b8-99e5-4467-822b-35f9f724000d"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("d058ffd0-7472-490a-8c5c-35130811ecb0"), Guid.Parse("d058ffd0-7472-490a-8c5c-35130811ecb0"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            // This child is the only one whose result is kept, because its PK feeds the 27
            // parameter rows in the next block. Its GUID a710b892… is repeated as a literal in
            // every one of those rows instead of being read from the object, so changing it means
            // editing each of them and this line together.
            LegacyGroup Accounts_CRM_References = Insert(new LegacyGroup(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            // This is a second check on the same flag, placed after the child group above so that
            // its PK already exists before the rows that use it. The root block and this block
            // both depend on legacyParameters.Created.
            if (legacyParameters.Created)
            {
                // The layout matches the root block, except that the owning group is a710b892… and
                // the PK comes from Accounts_CRM_References. These rows therefore attach to that
                // child group, not to the root.
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("edaee756-3b3f-4d19-acd1-a3ca50514a41"), Guid.Parse("edaee756-3b3f-4d19-acd1-a3ca50514a41"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("ae287dc1-813c-492c-a0db-b5307b44764f"), Guid.Parse("ae287dc1-813c-492c-a0db-b5307b44764f"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Тип объекта (Classifier)
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("5cb87273-9d15-4d11-accb-c6c6a2acdd47"), Guid.Parse("5cb87273-9d15-4d11-accb-c6c6a2acdd47"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Тип справочника (Classifier)
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("e61ed7d8-bf94-40d0-b8a0-c9d5b3ddfa98"), Guid.Parse("e61ed7d8-bf94-40d0-b8a0-c9d5b3ddfa98"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Отраслевой код ID (КВЭД) - Код (Classifier)
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("bfb849eb-fde8-4a5c-8012-8550d092cae2"), Guid.Parse("bfb849eb-fde8-4a5c-8012-8550d092cae2"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Основной вид деятельности - Наименование ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("2073fc5d-fdfd-49c1-ba3b-2ad6da68765c"), Guid.Parse("2073fc5d-fdfd-49c1-ba3b-2ad6da68765c"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Существует (Classifier)
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("bb9efaa9-79f6-421a-9d84-3a95b6e4023e"), Guid.Parse("bb9efaa9-79f6-421a-9d84-3a95b6e4023e"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Организационная форма (Classifier)
                // Labels in this block often pair a root label with a second name after the dash.
                // The GUIDs still differ from the matching root rows: 08f620a5… here against
                // a85c1b20… for Группа компаний ID above. So no parameter row is shared between
                // the two blocks.
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("08f620a5-530d-4c28-a046-56ff72ed48d4"), Guid.Parse("08f620a5-530d-4c28-a046-56ff72ed48d4"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Группа компаний ID - ИНН
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("b1e24d16-a1a9-4dcf-bb63-006bf1f7118d"), Guid.Parse("b1e24d16-a1a9-4dcf-bb63-006bf1f7118d"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Географическая метка - Наименование ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("5e6cd4bd-42f9-43cd-b86e-85b692b5d552"), Guid.Parse("5e6cd4bd-42f9-43cd-b86e-85b692b5d552"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Тип контакта (Classifier)
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("b11d6ec9-47da-4acf-8c09-c7a0c555aaa1"), Guid.Parse("b11d6ec9-47da-4acf-8c09-c7a0c555aaa1"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Категория - Наименование ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("e02ed5e0-6da4-441c-8a19-5fd0f8f2eb81"), Guid.Parse("e02ed5e0-6da4-441c-8a19-5fd0f8f2eb81"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Отрасль - Отрасль ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("8a27db2a-9f95-4b04-80db-03e05c41d675"), Guid.Parse("8a27db2a-9f95-4b04-80db-03e05c41d675"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Крупность - Название ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("fe9ed327-36c7-4d6c-9a76-a35c8675ec90"), Guid.Parse("fe9ed327-36c7-4d6c-9a76-a35c8675ec90"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Позиция в таблице - Номер ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("b965deeb-90b0-4fdc-9204-8e696ebb66d7"), Guid.Parse("b965deeb-90b0-4fdc-9204-8e696ebb66d7"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Приоритет - Реквизит ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("8cf50eb4-7efd-40d0-b206-063734ccfe0a"), Guid.Parse("8cf50eb4-7efd-40d0-b206-063734ccfe0a"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Регион - Название ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("b8e8be51-6600-4977-b4f7-96c858d5a97f"), Guid.Parse("b8e8be51-6600-4977-b4f7-96c858d5a97f"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Страна - Страна ID
                // For example, Примечание ID appears at the root as ccaa5dfd… and here as
                // 292e9a7d…. Each block owns its own row under its own group PK.
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("292e9a7d-77cc-43a4-8cc4-bb5c7ba9510f"), Guid.Parse("292e9a7d-77cc-43a4-8cc4-bb5c7ba9510f"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Примечание ID - Номер телефона
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("7c87d18b-5013-433a-beeb-f1b81bca5c12"), Guid.Parse("7c87d18b-5013-433a-beeb-f1b81bca5c12"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Описание ID - Описание ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("9b35d31c-b07f-4540-a28a-75acac5d0f1c"), Guid.Parse("9b35d31c-b07f-4540-a28a-75acac5d0f1c"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Адрес ID - Адрес ID
                // These three schedule rows have labels ending in the same second name, but their
                // GUIDs (1879b9b8…, be5def71…, 2b8a507d…) differ, so each is a distinct parameter.
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("1879b9b8-cbd5-4c2e-9fcc-7a1a7327fb94"), Guid.Parse("1879b9b8-cbd5-4c2e-9fcc-7a1a7327fb94"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // График работы ID - График работы ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("be5def71-4d1e-4f8c-9543-583e5f12c82c"), Guid.Parse("be5def71-4d1e-4f8c-9543-583e5f12c82c"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // График оплаты ID - График работы ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("2b8a507d-68f4-40ad-be4a-7017f82cbd22"), Guid.Parse("2b8a507d-68f4-40ad-be4a-7017f82cbd22"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // График рассылок ID - График работы ID
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("079926d9-862c-4414-888f-0ef47d2fcac9"), Guid.Parse("079926d9-862c-4414-888f-0ef47d2fcac9"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Контактная информация ID - Номер контактной информации
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("19e6795b-98f4-4aff-bc4c-4e3dbf5620e1"), Guid.Parse("19e6795b-98f4-4aff-bc4c-4e3dbf5620e1"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Elex Code ID - Elex Code
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("7b73d373-8cc1-4bc6-8ff4-285e28838f7b"), Guid.Parse("7b73d373-8cc1-4bc6-8ff4-285e28838f7b"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Тип юр лица - Тип юр лица
                // Closes the 27 rows of the child block, all of which use the auto mode.
                legacyParameters.Insert(Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Guid.Parse("69df1e02-735a-4988-83d0-7baa464a7263"), Guid.Parse("69df1e02-735a-4988-83d0-7baa464a7263"), Guid.Parse("a710b892-c85a-43f9-9bc7-df3ab5b698c8"), Accounts_CRM_References.PK, SourceImport.auto, 0, 0);     // Форма собственности - Название ID
            }
            // The remaining eleven children, like the first three, get a group row only. They have
            // no parameter or class rows, and no reference to them is kept.
            Insert(new LegacyGroup(Guid.Parse("7b2b5478-b1f7-46b8-9d48-3f0d4d70883c"), Guid.Parse("7b2b5478-b1f7-46b8-9d48-3f0d4d70883c"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("bcb5bb60-7b51-4f4a-ac58-c636675f47c6"), Guid.Parse("bcb5bb60-7b51-4f4a-ac58-c636675f47c6"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("564f62cd-a863-4bbe-b478-12df5db08078"), Guid.Parse("564f62cd-a863-4bbe-b478-12df5db08078"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("2cfa001f-e496-4a45-8659-e83632e4f010"), Guid.Parse("2cfa001f-e496-4a45-8659-e83632e4f010"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("16b3da43-b3e1-4648-9efc-b1ab386deb90"), Guid.Parse("16b3da43-b3e1-4648-9efc-b1ab386deb90"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("ab437954-b45b-4735-9cd6-70982489f547"), Guid.Parse("ab437954-b45b-4735-9cd6-70982489f547"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("27f84dc3-ed47-40a3-8aea-653f9a51da2c"), Guid.Parse("27f84dc3-ed47-40a3-8aea-653f9a51da2c"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("d37e1807-ed8b-4b64-89f4-8ef73f481edd"), Guid.Parse("d37e1807-ed8b-4b64-89f4-8ef73f481edd"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("d342edba-6c5c-41bd-b56f-dcf095d0a4e9"), Guid.Parse("d342edba-6c5c-41bd-b56f-dcf095d0a4e9"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            Insert(new LegacyGroup(Guid.Parse("1dce0882-339d-4810-99b2-f3849dff3795"), Guid.Parse("1dce0882-339d-4810-99b2-f3849dff3795"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
            // Final group insert. The method returns nothing, so its only effects are the Insert
            // calls made on this object and on the two row collections.
            Insert(new LegacyGroup(Guid.Parse("e8b2c172-ba52-4513-86df-3d9e37d5b531"), Guid.Parse("e8b2c172-ba52-4513-86df-3d9e37d5b531"), OldDatabaseMetods.OldGroupsGuid.Accounts_CRM, 0, SourceImport.auto));
        }
    }
}
