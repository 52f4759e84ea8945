/*
 * Fills in the default legacy rows for the agreements group: groups, the parameter rows hung under
 * them and class rows. CreateDefaults first inserts the main group keyed by
 * OldGroupsGuid.Agreements_CRM_trial and uses the PK of the returned group for its 42 parameter
 * rows and its class row. It then inserts a second group with 14 parameter rows and a class row,
 * and ends with twelve more groups that get no rows here. The group Insert calls run
 * unconditionally, while parameter and class rows are written only when legacyParameters or
 * legacyClasses report Created. Each group must be inserted before its rows, because the rows take
 * its PK.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.ObjectTypes;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Derives from LegacyGroups and adds only the CreateDefaults override. The Insert method,
    /// legacyParameters and legacyClasses come from the base class, and both constructors only
    /// forward their argument to it.
    /// </summary>
    class Agreement_CRM_trial : LegacyGroups
    {
        /// <summary>
        /// Builds the instance from a DatabaseGateway and passes it straight to the base
        /// constructor, with no setup of its own.
        /// </summary>
        public Agreement_CRM_trial(SelroLia.DOCs.Database.DatabaseGateway database) : base(database) { }
        /// <summary>
        /// Same as the gateway overload, but takes an existing DatabaseSession, so the base class
        /// works on that session rather than opening its own from a gateway.
        /// </summary>
        public Agreement_CRM_trial(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }
        #region Overrides

        /// <summary>
        /// Runs in a fixed order: main group, its parameters, its class, the file group, its
        /// parameters and class, then the remaining groups. Moving a parameter block above its
        /// group's Insert would leave the PK variable it reads unassigned.
        /// </summary>
        public override void CreateDefaults()
        {
            // The returned group is kept, because every parameter row in the next block reads
            // Agreement_CRM_trial.PK. SystemParameterGroups.Agreements fills both of the middle
            // constructor slots here, whereas the later groups pass a separate GUID in the second
            // slot.
            LegacyGroup Agreement_CRM_trial = Insert(new LegacyGroup(OldGroupsGuid.Agreements_CRM_trial, SystemParameterGroups.Agreements, SystemParameterGroups.Agreements, 0, SourceImport.auto));
            #region legacyParameters
            // Parameter rows are written only while legacyParameters.Created is true. When it is
            // false, the group above is still inserted but gets no parameter rows from this
            // method.
            if (legacyParameters.Created)
            {
                // Every row in this block passes, in order, the old group GUID, a per-row GUID, a
                // target GUID, the agreements parameter group, the main group's PK and an import
                // mode. Only the middle two GUIDs change from row to row.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("8854DACF-D6B7-451D-BC71-025774795E7C"), new Guid("f76d5d61-d48a-4305-b776-5c1839ae3120"/*Номер*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("2CAB3D8A-5080-4D18-B95B-AD5A22CAF07C"), new Guid("0d365678-ec52-4cce-8f85-751915186346"/*Дата*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("7CE2E5BB-1F56-4B7D-903B-96FFBB0F1A30"), new Guid("c9f2441e-55c0-459e-8473-c659abea0392"/*Сумма*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("BF00D032-5A72-459B-B0CF-97E91331563A"), new Guid("848fb69e-e8d1-47db-b3bc-099c1c140959"/*Вид*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // The target GUID here, a8112adb-…, is passed again further down by a row whose
                // first GUID is different. Two rows in this block therefore share one target while
                // keeping distinct first GUIDs.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("5F3B70CA-7F0E-40D1-BED2-E52AE0DABF24"), new Guid("a8112adb-ce33-40fc-bd24-a50d76370e34"/*Описание*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // This row and the one for 20474A64-… carry the same word in their trailing
                // comments but pass different target GUIDs. The comment text doesn't tie them
                // together, so each must be edited by its GUID.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("164FD8DA-9028-4F20-88D1-E75C500E50C9"), new Guid("cb2830bb-9d87-45d0-a1c1-588de28e9427"/*Состояние*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // The five numbered rows that follow pair separate source GUIDs with separate
                // targets, one per index, so adding or dropping an index means adding or dropping
                // a whole row.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("79D3680B-A961-48BE-95D3-AA2E122F9722"), new Guid("D69516A1-B19D-4C4F-9BFA-92B04B628897"/*Метка 1*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("4F701FCC-78E3-4641-8257-BCFEF6D7914C"), new Guid("BC1E89C2-F12C-487B-922F-4009FB40C6D0"/*Метка 2*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("AC1BE71D-01FD-42B6-9293-17F3DB0F750D"), new Guid("0A46E1CB-BFBF-452D-802F-561A002F8853"/*Метка 3*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("2FCF0E55-D82A-4BA9-AAD5-1B003946B32F"), new Guid("7E09308C-0D1E-4EF1-A1CB-00C2C2D79608"/*Метка 4*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("2F4403CD-108B-4669-86C6-C9C0878151DB"), new Guid("EBBB169B-1F94-4529-81F0-262B944268FD"/*Метка 5*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("9ACC6543-5C9E-459B-8859-83326EAA9FC7"), new Guid("05E30BF0-B174-428B-A948-25F8AE1E2A7D"/*Проект*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // Second row labelled with the same comment as the earlier 164FD8DA-… row. The
                // target GUID AB1880A8-… is distinct, so the two rows are not duplicates of each
                // other.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("20474A64-9B86-48E4-9BE9-DB3DC02C57F5"), new Guid("AB1880A8-1961-401D-B0F0-EDFEF62FB389"/*Состояние*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("0F2329A4-A1B5-42DD-8190-CA6290DC9249"), new Guid("6077A534-39D9-4828-B0E6-426F9D39CCF4"/*Локальная папка*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("9D96D0D6-2A2F-4B78-818C-5203DA002B7A"), new Guid("A656EE7E-2A83-4E35-A7AB-E4D7E4ECDE00"/*Информация*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("4AF1EDB8-CAB5-4A5F-B1FA-94FC2561F94C"), new Guid("C6044100-1B2D-482E-97BA-3F78FC6B39D3"/*Наименование*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("8A81DC3E-9721-4066-A85D-87EDCABD8E1A"), new Guid("38098C85-F4B2-4961-9596-E3600E5BD7AE"/*Обозначение*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("FF38A5A9-1674-4400-8BD7-2EA526FF204B"), new Guid("035166A9-D026-4145-AD71-AD79F6D07801"/*Отметка доступности*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("4992042C-702C-4725-9EF9-3609DCDDD3BD"), new Guid("5AD78D4D-C9EE-45EC-ACBC-08FBEFBA7D98"/*Производитель*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // From here on, several rows pass the same GUID as both the per-row GUID and the
                // target, while the rest pass two different GUIDs. Changing one of these values
                // means changing both arguments, or the pair no longer matches.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("B06C06F9-8676-4D26-8BF7-D81952EB95A3"), new Guid("B06C06F9-8676-4D26-8BF7-D81952EB95A3"/*Ссылка на файл*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("0FE32748-C65B-43CF-AEE2-B27DBBDEE34B"), new Guid("A658389D-7212-4631-B72E-CD510A7B425B"/*Дата окончания действия*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("2C0DA330-7CC9-43D1-934E-B571E8C2349F"), new Guid("138B65E1-605A-4C9D-8072-85404FBAF95B"/*Дата начала действия*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("C7C16631-69F6-4D50-8041-FE331B621EE7"), new Guid("C7C16631-69F6-4D50-8041-FE331B621EE7"/*Номер объединения*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("F171ED99-1323-4227-A695-579FECB160D2"), new Guid("F171ED99-1323-4227-A695-579FECB160D2"/*Обозначение документа*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("0DFA0331-480F-4B17-8AAE-D47B9A1EED4B"), new Guid("0DFA0331-480F-4B17-8AAE-D47B9A1EED4B"/*Толщина*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("E24518CB-A4E9-46B8-A116-5E36DABF3129"), new Guid("E24518CB-A4E9-46B8-A116-5E36DABF3129"/*Высота издания*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // Here the per-row GUID and the target differ again, unlike the identical pairs
                // just above.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("391D6604-DAD7-46AA-AB4E-E48D591E87AC"), new Guid("85598E50-941A-43F6-8086-41F82FAA52D3"/*Расширенное обозначение типоразмера*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("0ACBA40E-EF73-4C1D-B8D1-5129C22C35F8"), new Guid("3FABEA52-978D-40F1-BCDC-88B045B58210"/*Позиция в комплекте*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("56704CAA-852C-44A7-9368-BFF1D49726AF"), new Guid("56704CAA-852C-44A7-9368-BFF1D49726AF"/*Ширина издания*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("B208C343-8563-4DCF-B833-F6BF7178CA22"), new Guid("B208C343-8563-4DCF-B833-F6BF7178CA22"/*Копия файла*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("EF8D9CDC-DCE8-4D62-9A91-20D9880AA72B"), new Guid("EF8D9CDC-DCE8-4D62-9A91-20D9880AA72B"/*Бумага*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("CF1CE0E9-61D4-4FA2-8ACD-8FD0227E987B"), new Guid("CF1CE0E9-61D4-4FA2-8ACD-8FD0227E987B"/*Категория*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("37AEF4B0-BA72-44B0-9EDC-836B3D19A813"), new Guid("37AEF4B0-BA72-44B0-9EDC-836B3D19A813"/*Отверстие*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // The rows from here to the end of the block go on passing the same group GUID and
                // PK. A new row for this group follows the same argument pattern and belongs
                // inside this Created check.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("055DD1D2-AAD7-413E-9BAC-378435A93C6A"), new Guid("02DBBB70-B4BC-4A34-8A81-F5D48FEF377E"/*Дополнительная информация*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // Reuses target a8112adb-…, already passed by an earlier row in this block, under
                // a different first GUID. This is the only repeated target in the block.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("85FC6510-0CB6-491A-B82F-719B85DF156C"), new Guid("a8112adb-ce33-40fc-bd24-a50d76370e34"/*Описание в справочнике*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("7A929DC9-7D40-407D-8C97-ADA49CDC1852"), new Guid("9248DCBB-55ED-4117-812F-3F2481D3698F"/*Единица измерения*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("54A9D2D0-CABB-4C92-8D0D-83A12A7CC89B"), new Guid("12F05540-4FFE-4086-B034-901DA41EBA3B"/*Номенклатурный код*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("A935AAC5-9B30-49B4-A072-BBF07706D03E"), new Guid("C9B2C1D1-7D11-48D1-B129-3D48059865B9"/*Основной*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("9890CD77-25D4-424B-8A54-B1F835C14EA7"), new Guid("9890CD77-25D4-424B-8A54-B1F835C14EA7"/*Закладка*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // The one row in the block that passes SourceImport.skip instead of
                // SourceImport.auto, and the only one given the named argument hidden: true. Every
                // other row leaves hidden at its default.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("3C51DDF0-295A-47F2-9B6F-F47683D41A3C"), new Guid("CE75ACFB-B587-4606-9173-E7E8EED5FFAE"/*Тип файла*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.skip, hidden: true);
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("CC885166-98DD-4FA4-ADE7-81C5FC64B94C"), new Guid("4104AEBD-5A6A-45A7-87FD-1E2C79D9ED1F"/*Состояние в корзине*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
                // Last parameter row of the main group. That group's 42 rows run from the first
                // Insert in this block down to this one.
                legacyParameters.Insert(OldGroupsGuid.Agreements_CRM_trial, new Guid("D154A30F-7561-40A9-AE25-296C82D7DC4A"), new Guid("55CE2F7A-5C51-4C93-BAC8-D9BF0A8CC1A3"/*Ссылка на местоположение файла*/), SystemParameterGroups.Agreements, Agreement_CRM_trial.PK, SourceImport.auto);
            }
            #endregion
            #region legacyClasses
            // Checked separately from legacyParameters.Created, so the class row below can be
            // written even when no parameter rows were.
            if (legacyClasses.Created)
            {
                // Passes OldGroupsGuid.Agreements_CRM_trial in all three GUID slots, with the
                // agreements parameter group and SourceImport.auto. Unlike the parameter rows, it
                // passes no group PK.
                legacyClasses.Insert(OldGroupsGuid.Agreements_CRM_trial, OldGroupsGuid.Agreements_CRM_trial, OldGroupsGuid.Agreements_CRM_trial, SystemParameterGroups.Agreements, SourceImport.auto);
            }
            #endregion
            // Inserts a group whose result isn't kept, because no rows reference its PK in this
            // method.
            Insert(new LegacyGroup(new Guid("991252E3-FDC6-43CC-AE3F-E2E462278262"), new Guid("db218480-0dcd-4022-86c0-5a7cf45596d0"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // Kept in files_study because the parameter rows below need its PK. The GUID
            // 101575CD-… passed here also fills the fourth slot of each of this group's parameter
            // rows and of its class row.
            LegacyGroup files_study = Insert(new LegacyGroup(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            #region legacyParameters
            // Same guard as for the main group: the file group's 14 parameter rows are written
            // only while legacyParameters.Created is true.
            if (legacyParameters.Created)
            {
                // Each row here passes the group GUID as a literal instead of an OldGroupsGuid
                // member. It also passes 101575CD-… where the main group's rows pass
                // SystemParameterGroups.Agreements, and links to files_study.PK rather than the
                // main group. The literal must stay equal to the GUID given to files_study.
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("BCB34A99-19E1-40B0-B5E3-03199C683D9F"), new Guid("12C4DEBE-1ACF-48D7-B754-9584DEBF3E9C"/*Подразделение*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("9B69B63C-FA30-4134-9D35-7BD5B96EC7FD"), new Guid("CEB49C03-5FC0-4C65-AC7A-E48DDFABC785"/*Дата последней модификации*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("0B3A3AA1-E425-4F2E-8C28-2E12370BEE28"), new Guid("009842F3-68B8-4B87-84A0-752BC31BAF6C"/*Путь к файлу*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("FBEF0890-CEFA-4588-911B-2680D3C591DC"), new Guid("11239975-5012-40F5-86BC-010C59CC0AAD"/*Размер файла*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("7D9C5491-DD2F-42D9-98FB-64237359A805"), new Guid("60995843-9A23-4406-B294-59C49188BBD6"/*LDV файл*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("E7251E00-9E71-4596-B968-64785975B8EB"), new Guid("163BE99B-4A9F-4BE0-8745-9CA9BDF2816D"/*Сервер*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("EEA7049B-86D6-46FC-9037-F28503CEF65D"), new Guid("C1FAB3BF-908D-4FB9-8DE2-6E880A0562C4"/*Состояние*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("5AB0AF6F-B61A-438E-B33A-B850D2742CC6"), new Guid("A3300586-4785-414D-8EF5-6DDEE10CFCD5"/*Владелец*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("EE6C3E9E-6EC8-46A4-B97F-AD5BA20D5370"), new Guid("F7B18928-8674-4B19-88B2-EF5FCB5A5289"/*Хранилище комментариев*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                // The per-row and target GUIDs here are identical; this is the only such row for
                // the file group.
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("1B4D4FD5-15AD-4280-80FD-1AA92BE0C6FB"), new Guid("1B4D4FD5-15AD-4280-80FD-1AA92BE0C6FB"/*Локальный интерфейс файла*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("31AD9920-1182-415F-873D-C4C377852AA6"), new Guid("C6BC081F-5671-43A0-83C7-F3EABC3031A5"/*Ревизия*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("D58DE74D-CAE1-4F2B-9D10-BAF0FF2D7776"), new Guid("5C8EDEB1-4122-4CC7-881D-80ABE0F0F9F3"/*Срок рецензии*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("C54C0680-0B4A-415D-8D67-870EF726D1F8"), new Guid("33944E59-F82D-4D6E-B2AC-16106AF73873"/*MD5 хэш*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                // Last of the file group's 14 parameter rows, all with SourceImport.auto and no
                // hidden argument.
                legacyParameters.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("19FC81A0-3E00-43F5-B57E-65986CC97AE4"), new Guid("4E7A1786-39BA-405F-A5EC-82F4E60E5025"/*Число попыток*/), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), files_study.PK, SourceImport.auto);
                #region legacyClasses
                // Nested inside the legacyParameters.Created block, so this class row is written
                // only when both legacyParameters.Created and legacyClasses.Created are true. The
                // main group's class row needs only the second flag.
                if (legacyClasses.Created)
                {
                    // Repeats the file group GUID in the first two slots and passes a different
                    // GUID, 4f88ca66-…, in the third. The main group's class row repeats the same
                    // GUID in all three.
                    legacyClasses.Insert(new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("6B58FAB8-7B61-476C-8301-861D9AEBCEB9"), new Guid("4f88ca66-8945-4777-8584-4dc8dc5b815e"), new Guid("101575CD-8B58-4D48-9321-B576992D826D"/*Файл*/), SourceImport.auto);
                }
                #endregion
            }
            #endregion
            // The twelve groups from here to the end are inserted with their results discarded and
            // no parameter or class rows. Each passes SystemParameterGroups.Agreements, 0 and
            // SourceImport.auto after its two GUIDs.
            Insert(new LegacyGroup(new Guid("001EC4E9-1FAA-4415-B74D-AF0E1D0FBA35"), new Guid("B2826761-84D3-42E2-B0E9-69AD183B693B"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("8ECEDB71-9FA4-470F-BD50-5BC86A9FEBAD"), new Guid("4B100850-225B-45E2-9A94-38A920FEC27F"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // Passes the same GUID in both of the first two slots. A few of the groups that follow
            // do the same, while the rest pair two different GUIDs.
            Insert(new LegacyGroup(new Guid("CC55C8B1-2784-4F00-B006-B430ACA4B782"), new Guid("CC55C8B1-2784-4F00-B006-B430ACA4B782"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("80FA3529-4AD7-46E9-ADE1-86627968722C"), new Guid("375C90C5-3A0D-4C32-9148-5867AC1334E4"/*Карточки*/), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("60D27AB0-1CD1-44E3-BAA9-20D96B040B82"), new Guid("D1EA472C-01B7-4D64-92E8-938DEA4D0B97"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("56582EA5-283B-4DB0-8568-9AC7D9DE8012"), new Guid("689D041E-311D-488B-8C0D-7B8E2122F811"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("3EEEEFDF-67FD-4D6A-B07D-C4867E8610D9"), new Guid("0CFCE7A4-298A-4997-83FB-E6D2FD922384"/*Состояния*/), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("86FBC14A-3410-4ADC-9FB5-1166FA5670E0"), new Guid("86FBC14A-3410-4ADC-9FB5-1166FA5670E0"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("9D964DF6-0448-4E57-AA22-6D879F38A117"), new Guid("9D964DF6-0448-4E57-AA22-6D879F38A117"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("808E515C-60A0-4ADF-8384-00C34AB56DAA"), new Guid("808E515C-60A0-4ADF-8384-00C34AB56DAA"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            Insert(new LegacyGroup(new Guid("D55C925B-712A-4ADF-9895-4CFFEE473143"), new Guid("D55C925B-712A-4ADF-9895-4CFFEE473143"), SystemParameterGroups.Agreements, 0, SourceImport.auto));
            // Last group inserted by CreateDefaults, which returns nothing. Here, as with the
            // other bare groups, any rows they need are not created by this method.
            Insert(new LegacyGroup(new Guid("515377db-7d9e-49e4-92a5-6aa94fed6b24"), new Guid("358285F4-10C3-4EA6-9EE2-7BFF4BACF4D8"/*Контрагенты*/), SystemParameterGroups.Agreements, 0, SourceImport.auto));
        }

        #endregion
    }
}
