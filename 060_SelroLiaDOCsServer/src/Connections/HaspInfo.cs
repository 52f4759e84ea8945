using System;

namespace SelroLia.DOCs.Server.Connections
{
    #region HaspLicenseId
    /// <summary>
    /// Лицензии.
    /// </summary>
    internal enum HASPLicenseID : ushort
    {
        /// <summary>
        /// Не определенна.
        /// </summary>
        hliUndefined = 0,
        /// <summary>
        /// Сервер.
        /// </summary>
        hliDOCsServer15 = 552, // 0x00000228
        /// <summary>
        /// Сервер SelroLia DOCs Standard.
        /// </summary>
        hliDOCsServerStandard15 = 553, // 0x00000229
        /// <summary>
        /// Сервер SelroLia DOCs Professional.
        /// </summary>
        hliDOCsServerProfessional15 = 554, // 0x0000022A
        /// <summary>
        /// Клиент.
        /// </summary>
        hliDOCsModuleClient15 = 571, // 0x0000023B
        /// <summary>
        /// Средства задания форматов и шаблонов печати.
        /// </summary>
        hliDOCsModuleEditing15 = 636, // 0x0000027C
        /// <summary>
        /// Делопроизводство.
        /// </summary>
        hliDOCsModuleChancellery15 = 572, // 0x0000023C
        /// <summary>
        /// Система взаимодействия с клиентами.
        /// </summary>
        hliDOCsModuleCRM15 = 576, // 0x00000240
        /// <summary>
        /// Модуль SelroLia DOCs SelroLia интеграция.
        /// </summary>
        hliDOCsSelroLiaIntegration15 = 582, // 0x00000246
        /// <summary>
        /// Управление конструкторским документооборотом.
        /// </summary>
        hliDOCsModuleNomenclature15 = 573, // 0x0000023D
        /// <summary>
        /// Управление закупками.
        /// </summary>
        hliDOCsModuleMaterials15 = 574, // 0x0000023E
        /// <summary>
        /// Управление проектами.
        /// </summary>
        hliDOCsModuleProjects15 = 575, // 0x0000023F
        /// <summary>
        /// Формирование отчётов.
        /// </summary>
        hliDOCsModuleReport15 = 578, // 0x00000242
        /// <summary>
        /// Администрирование.
        /// </summary>
        hliDOCsModuleAdministration15 = 579, // 0x00000243
        /// <summary>
        /// Инструментарий разработчика.
        /// </summary>
        hliDOCsModuleDevelopment15 = 580, // 0x00000244
        /// <summary>
        /// Набор SelroLia DOCs Базовый.
        /// </summary>
        hliDOCsSetBasic15 = 637, // 0x0000027D
        /// <summary>
        /// Набор SelroLia DOCs Стандарт.
        /// </summary>
        hliDOCsSetStandard15 = 556, // 0x0000022C
        /// <summary>
        /// Набор SelroLia DOCs ECM.
        /// </summary>
        hliDOCsSetEcm15 = 638, // 0x0000027E
        /// <summary>
        /// Набор SelroLia DOCs Проф.
        /// </summary>
        hliDOCsSetProfessional15 = 557, // 0x0000022D
        /// <summary>
        /// Набор SelroLia DOCs Делопроизводство.
        /// </summary>
        hliDOCsSetChancellery15 = 558, // 0x0000022E
        /// <summary>
        /// Набор SelroLia DOCs CRM.
        /// </summary>
        hliDOCsSetCrm15 = 639, // 0x0000027F
        /// <summary>
        /// Набор SelroLia DOCs Управляющий проектами.
        /// </summary>
        hliDOCsSetProjectManager15 = 561, // 0x00000231
        /// <summary>
        /// Набор SelroLia DOCs Администратор.
        /// </summary>
        hliDOCsSetAdministrator15 = 564, // 0x00000234
        /// <summary>
        /// Набор SelroLia DOCs Разработчик.
        /// </summary>
        hliDOCsSetDeveloper15 = 563, // 0x00000233
        /// <summary>
        /// Технологическая подготовка производства.
        /// </summary>
        hliDOCsModuleTechnology15 = 581, // 0x00000245
        /// <summary>
        /// Набор SelroLia DOCs Технолог.
        /// </summary>
        hliDOCsSetTechnology15 = 566, // 0x00000236
        /// <summary>
        /// Модуль SelroLia DOCs нормирование.
        /// </summary>
        hliDOCsModuleRationing15 = 567, // 0x00000237
        /// <summary>
        /// Модуль SelroLia DOCs Нормирование резки и сварки.
        /// </summary>
        hliDOCsModuleRationingWelding15 = 568, // 0x00000238
        /// <summary>
        /// Модуль SelroLia DOCs Нормирование окраски.
        /// </summary>
        hliDOCsModuleRationingCoating15 = 569, // 0x00000239
        /// <summary>
        /// Набор SelroLia DOCs Нормировщик.
        /// </summary>
        hliDOCsSetRationing15 = 590, // 0x0000024E
        /// <summary>
        /// Модуль SelroLia DOCs Pro/E Интеграция.
        /// </summary>
        hliDOCsProEIntegration15 = 583, // 0x00000247
        /// <summary>
        /// Модуль SelroLia DOCs SolidWorks интеграция.
        /// </summary>
        hliDOCsSolidWorksIntegration15 = 584, // 0x00000248
        /// <summary>
        /// Модуль SelroLia DOCs Inventor интеграция.
        /// </summary>
        hliDOCsInventorIntegration15 = 585, // 0x00000249
        /// <summary>
        /// Модуль SelroLia DOCs AutoCAD интеграция.
        /// </summary>
        hliDOCsAutoCADIntegration15 = 586, // 0x0000024A
        /// <summary>
        /// Модуль SelroLia DOCs Компас интеграция.
        /// </summary>
        hliDOCsKompasIntegration15 = 587, // 0x0000024B
        /// <summary>
        /// Модуль SelroLia DOCs NX интеграция.
        /// </summary>
        hliDOCsNxIntegration15 = 588, // 0x0000024C
        /// <summary>
        /// Набор SelroLia DOCs Офис-менеджер.
        /// </summary>
        hliDOCsSetOffice15 = 559, // 0x0000022F
        /// <summary>
        /// Набор SelroLia DOCs Полный.
        /// </summary>
        hliDOCsSetAllInclusive15 = 589, // 0x0000024D
        /// <summary>
        /// Модуль SelroLia DOCs Процессы.
        /// </summary>
        hliDOCsModuleWorkflow15 = 577, // 0x00000241
        /// <summary>
        /// These have no description. Their values must match the ids stored on the keys.
        /// </summary>
        hliDOCsServerLite15 = 775, // 0x00000307
        hliDOCsClientLite15 = 776, // 0x00000308
        hliDOCsServerLite_Unversioned = 777, // 0x00000309
        hliDOCsClientLite_Unversioned = 778, // 0x0000030A
    }
    #endregion

    #region HaspClassicMemory
    /// <summary>
    /// Состояние старого ключа.
    /// </summary>
    internal struct HaspClassicMemory
    {
        /// <summary>
        /// Страна.
        /// </summary>
        internal UInt32 Country;
        /// <summary>
        /// Счётчик запусков ключа в демонстрационном режиме.
        /// </summary>
        internal UInt16 DemoCount;
        /// <summary>
        /// Field order and sizes set the layout marshalled from the first 48 bytes of the key, so
        /// do not reorder or resize them.
        /// </summary>
        internal byte T_lt;
        internal byte T_flex;
        internal byte T_3d;
        internal byte Version;
        internal byte T_runtime;
        internal byte T_docs;
        internal byte T_cam2d;
        internal byte T_cam3d;
        internal UInt16 OsVersion;
        internal byte T_rask;
        internal byte T_se;
        internal byte T_lform;
        internal byte T_st;
        internal byte T_an;
        internal byte T_spr;
        internal UInt16 CheckSum0;
        internal UInt16 CheckSum1;
        internal UInt16 CheckSum2;
        internal UInt16 CheckSum3;

        /// <summary>
        /// The table size is counted in 2-byte entries. The extended memory offset and size are in
        /// bytes.
        /// </summary>
        internal UInt16 LicenseTableOffset;
        internal UInt16 LicenseTableSize; // таблица лицензий в расширенной памяти и её размер
        internal UInt16 ExtendedMemoryOffset;
        internal UInt16 ExtendedMemorySize;
        internal UInt16 Reserved;

        internal byte T_geo;
        internal byte T_cae;
        internal UInt16 SupportEnd; // дата окончания поддержки системы
        /// <summary>
        /// KeyId reports this value for legacy keys.
        /// </summary>
        internal UInt32 HaspID;
    }
    #endregion

    #region HaspCountry
    /// <summary>
    /// Значения страны из <see cref="HaspClassicMemory"/>.
    /// </summary>
    internal static class HaspCountry
    {
        /// <summary>
        /// Китай.
        /// </summary>
        internal const ushort CHINA_COUNTRY = 0x0001;
        /// <summary>
        /// США.
        /// </summary>
        internal const ushort USA_COUNTRY = 0x0002;
        /// <summary>
        /// Россия.
        /// </summary>
        internal const ushort RUSSIA_COUNTRY = 0x0004;
        /// <summary>
        /// Румыния.
        /// </summary>
        internal const ushort ROMANIA_COUNTRY = 0x0008;
        /// <summary>
        /// Германия.
        /// </summary>
        internal const ushort GERMANY_COUNTRY = 0x0010;
        /// <summary>
        /// Англия.
        /// </summary>
        internal const ushort ENGLAND_COUNTRY = 0x0020;
        /// <summary>
        /// Италия.
        /// </summary>
        internal const ushort ITALY_COUNTRY = 0x0040;
        /// <summary>
        /// Польша.
        /// </summary>
        internal const ushort POLAND_COUNTRY = 0x0080;
        /// <summary>
        /// Корея.
        /// </summary>
        internal const ushort KOREA_COUNTRY = 0x0100;
        /// <summary>
        /// Япония.
        /// </summary>
        internal const ushort JAPAN_COUNTRY = 0x0200;
        /// <summary>
        /// Чехия.
        /// </summary>
        internal const ushort CZECH_COUNTRY = 0x0400;
    }
    #endregion

    #region HaspKeyType
    /// <summary>
    /// Тип ключа.
    /// </summary>
    internal enum HaspKeyType
    {
        /// <summary>
        /// The value is passed to the key login to choose a hardware or software key.
        /// </summary>
        HL = 0,
        SL = 1,
    }
    #endregion

    #region HaspLicenseMemory
    /// <summary>
    /// Field order must match the 112 bytes read from the second memory area, which is 56 ushorts.
    /// </summary>
    internal struct HaspLicenseMemory
    {
        internal UInt16 T_flex_2d_net_number;
        internal UInt16 T_flex_2d_net_counter;
        internal UInt16 T_docs_net_number;
        internal UInt16 T_docs_net_counter;
        internal UInt16 T_flex_3d_net_number;
        internal UInt16 T_flex_3d_net_counter;
        internal UInt16 T_flex_lt_net_number;
        internal UInt16 T_flex_lt_net_counter;
        internal UInt16 T_flex_rt_net_number;
        internal UInt16 T_flex_rt_net_counter;
        internal UInt16 T_cam_2d_net_number;
        internal UInt16 T_cam_2d_net_counter;
        internal UInt16 T_cam_3d_net_number;
        internal UInt16 T_cam_3d_net_counter;
        internal UInt16 T_lform_net_number;
        internal UInt16 T_lform_net_counter;
        internal UInt16 T_rask_net_number;
        internal UInt16 T_rask_net_counter;
        internal UInt16 T_trac_3d_net_number;
        internal UInt16 T_trac_3d_net_counter;
        internal UInt16 T_trac_5d_net_number;
        internal UInt16 T_trac_5d_net_counter;
        internal UInt16 T_spr_net_number;
        internal UInt16 T_spr_net_counter;
        internal UInt16 T_trac_2d_net_number;
        internal UInt16 T_trac_2d_net_counter;
        internal UInt16 T_techno_net_number;
        internal UInt16 T_techno_net_counter;
        internal UInt16 T_flex_se_net_number;
        internal UInt16 T_flex_se_net_counter;
        internal UInt16 T_flex_an_net_number;
        internal UInt16 T_flex_an_net_counter;
        internal UInt16 T_geo_bas_net_number;
        internal UInt16 T_geo_bas_net_counter;
        internal UInt16 T_geo_dgm_net_number;
        internal UInt16 T_geo_dgm_net_counter;
        internal UInt16 T_geo_prf_net_number;
        internal UInt16 T_geo_prf_net_counter;
        internal UInt16 T_geo_trn_net_number;
        internal UInt16 T_geo_trn_net_counter;
        internal UInt16 T_geo_vol_net_number;
        internal UInt16 T_geo_vol_net_counter;
        internal UInt16 T_geo_glg_net_number;
        internal UInt16 T_geo_glg_net_counter;
        internal UInt16 T_cae_prep_net_number;
        internal UInt16 T_cae_prep_net_counter;
        internal UInt16 T_cae_post_net_number;
        internal UInt16 T_cae_post_net_counter;
        internal UInt16 T_cae_stat_net_number;
        internal UInt16 T_cae_stat_net_counter;
        internal UInt16 T_cae_freg_net_number;
        internal UInt16 T_cae_freg_net_counter;
        internal UInt16 T_cae_buck_net_number;
        internal UInt16 T_cae_buck_net_counter;
        internal UInt16 T_cae_ther_net_number;
        internal UInt16 T_cae_ther_net_counter;
    }
    #endregion

    #region HaspMainMemory
    /// <summary>
    /// Field order must match the offsets given beside each field. It is filled from the bytes that
    /// follow the licence table in extended memory.
    /// </summary>
    internal struct HaspMainMemory
    {
        /// <summary>
        /// The obsolete fields stay in place because removing one would shift every later offset.
        /// </summary>
        internal UInt32 CheckSumHL0; // offset 00h, length 04h
        internal UInt32 CheckSumHL2; // offset 04h, length 04h
        internal UInt32 CheckSumHL3; // offset 08h, length 04h
        internal UInt32 CheckSumHL4; // offset 0Ch, length 04h

        /// <summary>
        /// Окончание срока поддержки.
        /// </summary>
        [Obsolete]
        internal UInt16 SupportEnd9; // offset 10h, length 02h

        /// <summary>
        /// Флаги <seealso cref="HaspMainMemoryFlags"/>.
        /// </summary>
        internal UInt16 Flags; // offset 12h, length 02h

        /// <summary>
        /// Окончание срока поддержки.
        /// </summary>
        [Obsolete]
        internal UInt16 SupportEnd10; // offset 14h, length 02h
        /// <summary>
        /// Окончание тестового запуска.
        /// </summary>
        [Obsolete]
        internal UInt16 OperationTestingEnd10; // offset 16h, length 02h
        /// <summary>
        /// Окончание срока поддержки.
        /// </summary>
        [Obsolete]
        internal UInt16 SupportEnd11; // offset 18h, length 02h
        /// <summary>
        /// Окончание тестового запуска.
        /// </summary>
        [Obsolete]
        internal UInt16 OperationTestingEnd11; // offset 1Ah, length 02h
        /// <summary>
        /// Окончание срока поддержки.
        /// </summary>
        [Obsolete]
        internal UInt16 SupportEnd12; // offset 1Ch, length 02h
        /// <summary>
        /// Окончание тестового запуска.
        /// </summary>
        [Obsolete]
        internal UInt16 OperationTestingEnd12; // offset 1Eh, length 02h
        /// <summary>
        /// Окончание срока поддержки.
        /// </summary>
        internal UInt16 SupportEnd14; // offset 20h, length 02h
        /// <summary>
        /// Окончание тестового запуска.
        /// </summary>
        internal UInt16 OperationTestingEnd14; // offset 22h, length 02h
    }
    #endregion

    #region HaspMainMemoryFlags
    /// <summary>
    /// Флаги ключа.
    /// </summary>
    internal static class HaspMainMemoryFlags
    {
        /// <summary>
        /// Признак тестового запуска.
        /// </summary>
        [Obsolete]
        internal const ushort fOperationTesting = 0x0001;
        /// <summary>
        /// Дистрибьютор.
        /// </summary>
        [Obsolete]
        internal const ushort fDealer = 0x0002;
        /// <summary>
        /// Признак тестового запуска старого ключа.
        /// </summary>
        [Obsolete]
        internal const ushort fOperationTesting10 = 0x0004;
        /// <summary>
        /// Признак тестового запуска старого ключа.
        /// </summary>
        [Obsolete]
        internal const ushort fOperationTesting11 = 0x0008;
        /// <summary>
        /// Признак тестового запуска старого ключа.
        /// </summary>
        [Obsolete]
        internal const ushort fOperationTesting12 = 0x0010;
        /// <summary>
        /// Признак тестового запуска.
        /// </summary>
        internal const ushort fOperationTesting14 = 0x0020;
    }
    #endregion
}
