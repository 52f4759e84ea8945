namespace SelroLia.DOCs.Model.Licensing
{
    /// <summary>
    /// Values are implicit and sequential from None = 0, so inserting or reordering members shifts
    /// every later value; append new functions at the end of their group.
    /// </summary>
    public enum LicenseFunction
    {
        /// <summary>
        /// Zero value, so an unset or default field of this type reads as None.
        /// </summary>
        None,
        Connect, // Подключение
        EditReferenceObjects,
        EditFiles,
        SendMailItem, // Отправка почты
        RunProcesses, // Запуск процессов
        EditChancelleryObjects, // Работа с канцелярией
        EditNomenclature, // Работа с номенклатурой
        EditModificationNotices, // Работа с извещениями об изменении
        EditMaterials, // Работа с материалами
        EditProjects, // Работа с проектами
        EditCRM, // Работа с CRM
        EditProcedures, // Работа с процедурными процессами
        EditLinearProcedures, // Работа с линейными процессами
        Configuration, // Доступ к окну конфигурации

        /// <summary>
        /// Development, rationing, technology and module functions follow the basic editing group.
        /// </summary>
        SystemReferenceDevelopment, // Разработка системных справочников
        UserReferenceDevelopment, // Разработка пользовательских справочников
        MacroDevelopment, // Разработка макросов
        Rationing, // Нормирование
        RationingWelding, // Нормирование сварки
        RationingCoating, // Нормирование покрытий
        Technology, // Работа с технологией
        GenerateTechReports, // Формирование технологических отчетов
        GenerateBOM, // Формирование спецификации BOM
        CreateReports, // Формирование отчетов
        EditAssignments, // Работа с заданиями
        StructuredDocuments, // Работа со структурированными документами
        RequirementsManagement, // Управление требованиями
        Metrology, // Метрология
        EditTasks, // Работа с задачами
        Mdm, // Работа с MDM DK17
        RisksManagement, // Управление рисками DK17
        EditCodifier, // Работа с кодификатором (DK 18)
        ElectronicManuals, // Работа с электрон. руководствами (DK18)
        KanbanBoards, // Работа с канбан-досками (DK18)

        /// <summary>
        /// CAD and office integration functions are kept together after the module functions.
        /// </summary>
        MSOfficeIntegration, // Интеграция с MS Office
        SelroLiaCADIntegration, // Интеграция с T-FLEX CAD
        CreoIntegration, // Интеграция с Creo
        SolidWorksIntegration, // Интеграция с SolidWorks
        DeltaDesignIntegration, // Интеграция с DeltaDesign
        InventorIntegration, // Интеграция с Inventor
        AutoCADIntegration, // Интеграция с AutoCAD
        KompasIntegration, // Интеграция с Компас 3D
        NxIntegration, // Интеграция с NX
        MentorGraphicsIntegration, // Интеграция с Mentor Graphics
        SolidEdgeIntegration, // Интеграция с Solid Edge
        CatiaIntegration, // Интеграция с Catia
    }
}
