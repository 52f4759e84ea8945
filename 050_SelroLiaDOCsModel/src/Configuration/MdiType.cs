namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Values are set explicitly, so members can be added without renumbering the existing ones.
    /// NewCalendar is 100, which leaves 38 to 99 free for new members.
    /// </summary>
    public enum MdiType
    {
        /// <summary>
        /// Value held by an unset field.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Справочник
        /// </summary>
        Reference = 1,
        
        /// <summary>
        /// Структура подключения
        /// </summary>
        ReferenceManagement = 2,
        
        /// <summary>
        /// Рабочий стол
        /// </summary>
        Desktop = 3,
        
        /// <summary>
        /// Управление группами доступа
        /// </summary>
        AccessGroups = 4,
        
        /// <summary>
        /// История
        /// </summary>
        History = 5,

        UserMdiControl = 6,
        
        /// <summary>
        /// Процессы
        /// </summary>
        Workflow = 7,
        
        /// <summary>
        /// Корзина
        /// </summary>
        RecycleBin = 8,
        
        ReferencePrototype = 9,
        
        /// <summary>
        /// Рабочая область
        /// </summary>
        WorkingPage = 10,
        
        /// <summary>
        /// Список типов подписей
        /// </summary>
        SignatureTypes = 11,
        
        /// <summary>
        /// Поиск
        /// </summary>
        Search = 12,
        
        /// <summary>
        /// Список подключенных пользователей
        /// </summary>
        ConnectedUsers = 13,

        ReferenceObjectProperty = 14,

        ReferenceObjectPrototypeProperty = 15,

        Calendar = 16,

        /// <summary>
        /// Свойства состояния и этапа с окном для отображения письма.
        /// </summary>
        Stages = 17,

        NomenclatureComparing = 18,

        Mail = 19,
        
        ObjectsSearch = 20,

        ObjectRelations = 21,

        ServerTasks = 22,

        Configurations = 23,
        
        /// <summary>
        /// Задания
        /// </summary>
        Tasks = 24,
        
        WorkflowProgress = 25,
        
        /// <summary>
        /// Лицензии
        /// </summary>
        Licenses = 26,
        
        /// <summary>
        /// Напоминания
        /// </summary>
        Reminders = 27,

        /// <summary>
        /// Серверные обработчики событий
        /// </summary>
        ServerEventHandlers = 28,

        /// <summary>
        /// Почтовые Подлючения
        /// </summary>
        MailSettings = 29,

        MailAndTasks = 30,

        AssignmentsTree = 31,

        /// <summary>
        /// Серверные события
        /// </summary>
        ServerEventSubscriptions = 32,

        FilesHistory = 33,

        ProcessMonitor = 34,

        SystemLog = 35,

        FileServer = 36,

        DesignContextChanges = 37,

        /// <summary>
        /// Set well apart from the other members; 38 to 99 are unused.
        /// </summary>
        NewCalendar = 100
    }
}
