namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {
 
        /// <summary>
        ///   Looks up a localized string similar to На уровень не указана папка для дубликата файла. База данных не готова к работе..
        /// </summary>
        public static string FolderForDuplicateFileNotSet {
            get {
                return ResourceManager.GetString("FolderForDuplicateFileNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Импортирование папок.
        /// </summary>
        public static string FolderImportMessage {
            get {
                return ResourceManager.GetString("FolderImportMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Указанная папка {0} не найдена.
        /// </summary>
        public static string FolderIsNotFoundException {
            get {
                return ResourceManager.GetString("FolderIsNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Папка не указана..
        /// </summary>
        public static string FolderIsNotSpecified {
            get {
                return ResourceManager.GetString("FolderIsNotSpecified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Имя папки пусто!.
        /// </summary>
        public static string FolderNameIsEmptyError {
            get {
                return ResourceManager.GetString("FolderNameIsEmptyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Имя папки не может начинаться и заканчиваться пробелом!.
        /// </summary>
        public static string FolderNameStartsOrEndsWithWhiteSpace {
            get {
                return ResourceManager.GetString("FolderNameStartsOrEndsWithWhiteSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Папка не принадлежит текущей учетной записи.
        /// </summary>
        public static string FolderNotBelongToAccount {
            get {
                return ResourceManager.GetString("FolderNotBelongToAccount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка с системным номером {0} не существует или удалена!.
        /// </summary>
        public static string FolderNotExistOrDeletedError {
            get {
                return ResourceManager.GetString("FolderNotExistOrDeletedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Папка не выбрана.
        /// </summary>
        public static string FolderNotSelectedWarning {
            get {
                return ResourceManager.GetString("FolderNotSelectedWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выполнение указанных действий для каждого указанного объекта. Может быть только одним в бизнес-процессе..
        /// </summary>
        public static string ForActivityDescription {
            get {
                return ResourceManager.GetString("ForActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Пользователь не может применить изменения применимости в связи с наличием неподключенных связей/объектов..
        /// </summary>
        public static string ForbiddenApplyAplicabilityChangesWithoutConnectedHierarchyLinkOrObject {
            get {
                return ResourceManager.GetString("ForbiddenApplyAplicabilityChangesWithoutConnectedHierarchyLinkOrObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Пользователь не может применить изменения дочерних объектов без изменения родительских..
        /// </summary>
        public static string ForbiddenApplyChangesOfChildObjectsWithoutChangesOfParents {
            get {
                return ResourceManager.GetString("ForbiddenApplyChangesOfChildObjectsWithoutChangesOfParents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Пользователь не имеет достаточных прав на перемещение объекта в выбранную папку..
        /// </summary>
        public static string ForbiddenMoveChangesMessage {
            get {
                return ResourceManager.GetString("ForbiddenMoveChangesMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно изменить родительские объекты объекту контекста проектирования..
        /// </summary>
        public static string ForbiddenToChangeParentOfDesignContextObject {
            get {
                return ResourceManager.GetString("ForbiddenToChangeParentOfDesignContextObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Запрещено создавать объект контекста проектирования на корневых объектах справочников..
        /// </summary>
        public static string ForbiddenToCreateDesignContextObjectOnReferenceRoot {
            get {
                return ResourceManager.GetString("ForbiddenToCreateDesignContextObjectOnReferenceRoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Запретить вход с этим именем и паролем?.
        /// </summary>
        public static string ForbidServerAuthorizationQuestion {
            get {
                return ResourceManager.GetString("ForbidServerAuthorizationQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Принудительно отменить задание?.
        /// </summary>
        public static string ForcedTaskCancellationQuestion {
            get {
                return ResourceManager.GetString("ForcedTaskCancellationQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Переводит бизнес-процесс в окончательное состояние..
        /// </summary>
        public static string ForcedTaskCompletionQuestion {
            get {
                return ResourceManager.GetString("ForcedTaskCompletionQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выполнение указанных действий для всех указанных объектов..
        /// </summary>
        public static string ForEachActivityDescription {
            get {
                return ResourceManager.GetString("ForEachActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены ошибки ({0}) в:
        ///{1}.
        /// </summary>
        public static string ForElementsHaveErrorsDetectedFormat {
            get {
                return ResourceManager.GetString("ForElementsHaveErrorsDetectedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Строка форматирования не может быть пустой.
        /// </summary>
        public static string FormatStringNotSet {
            get {
                return ResourceManager.GetString("FormatStringNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Создание нового значения глобального параметра на основе существующего. Может быть только одним в бизнес-процессе..
        /// </summary>
        public static string FormulaActivityDescription {
            get {
                return ResourceManager.GetString("FormulaActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найден фрагмент {0}..
        /// </summary>
        public static string FragmentNotFound {
            get {
                return ResourceManager.GetString("FragmentNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Компонент Framework(x64) не установлен. 
        ///Обратитесь к администратору системы..
        /// </summary>
        public static string FrameworkNotInstalledWarning {
            get {
                return ResourceManager.GetString("FrameworkNotInstalledWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Общая ошибка при обращении к серверу:
        ///
        ///Код - {0}
        ///{1}.
        /// </summary>
        public static string GeneralNetworkExceptionText {
            get {
                return ResourceManager.GetString("GeneralNetworkExceptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найдена связь получения экземпляров объектов указанного класса!.
        /// </summary>
        public static string GetObjectInstancesLinkNotFoundExceptionText {
            get {
                return ResourceManager.GetString("GetObjectInstancesLinkNotFoundExceptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Глоб. календарь не задан!.
        /// </summary>
        public static string GlobalCalendarNotSetError {
            get {
                return ResourceManager.GetString("GlobalCalendarNotSetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Глобальный параметр &quot;{0}&quot; не найден..
        /// </summary>
        public static string GlobalParameterNotFoundError {
            get {
                return ResourceManager.GetString("GlobalParameterNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата начала не должна быть раньше чем дата конца..
        /// </summary>
        public static string GoToDateDialogCantShowEndValidationMessage {
            get {
                return ResourceManager.GetString("GoToDateDialogCantShowEndValidationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата конца не должна быть раньше чем дата начала..
        /// </summary>
        public static string GoToDateDialogCantShowStartValidationMessage {
            get {
                return ResourceManager.GetString("GoToDateDialogCantShowStartValidationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата не должна быть вне диапазона изменений!.
        /// </summary>
        public static string GoToDateDialogCantShowValidationMessage {
            get {
                return ResourceManager.GetString("GoToDateDialogCantShowValidationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Одна из дат не попадает в шаг!.
        /// </summary>
        public static string GoToDateDialogStartEndTickValidationMessage {
            get {
                return ResourceManager.GetString("GoToDateDialogStartEndTickValidationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обе даты должны попадать в один из видов отображения!.
        /// </summary>
        public static string GoToDateDialogStartEndValidationMessage {
            get {
                return ResourceManager.GetString("GoToDateDialogStartEndValidationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата должна попадать в один из видов отображения!.
        /// </summary>
        public static string GoToDateDialogTickCantShowValidationMessage {
            get {
                return ResourceManager.GetString("GoToDateDialogTickCantShowValidationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вернуться в исходное состояние.
        /// </summary>
        public static string GoToInitialStateText {
            get {
                return ResourceManager.GetString("GoToInitialStateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данная коллекция уже содержит выбранный объект.
        /// </summary>
        public static string GroupAlreadyContainsItemError {
            get {
                return ResourceManager.GetString("GroupAlreadyContainsItemError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Работа уже создана в созданном варианте задания. Изменение состава исполнителей запрещено!.
        /// </summary>
        public static string GroupAssignmentExecutorsChangeError {
            get {
                return ResourceManager.GetString("GroupAssignmentExecutorsChangeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Группировка объектов подключенного справочника, может привести к фрагментации иерархических связей данного справочника..
        /// </summary>
        public static string GroupingLinksWarning {
            get {
                return ResourceManager.GetString("GroupingLinksWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найдена группа &quot;{0}&quot; c одним параметром по умолчанию..
        /// </summary>
        public static string GroupNotFoundByNameError {
            get {
                return ResourceManager.GetString("GroupNotFoundByNameError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для связей один-ко-многим и группы один-ко-многим должен быть задан основной параметр!.
        /// </summary>
        public static string GroupOneToManyHasNoDefaultParameterError {
            get {
                return ResourceManager.GetString("GroupOneToManyHasNoDefaultParameterError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены конфликты данных в применимости данных новой версии в основном контексте.
        ///Выполнить действие невозможно!.
        /// </summary>
        public static string HasConflictApplicabilityWithMainContextMessage {
            get {
                return ResourceManager.GetString("HasConflictApplicabilityWithMainContextMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены конфликты данных применимости удаленного объекта в применимости данных в связанных контекстах проектирования.
        ///Выполнить действие невозможно!.
        /// </summary>
        public static string HasDeletedDesignContextConflictMessage {
            get {
                return ResourceManager.GetString("HasDeletedDesignContextConflictMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены конфликты данных применимости нового объекта в применимости данных в связанных контекстах проектирования.
        ///Выполнить действие невозможно!.
        /// </summary>
        public static string HasDesignContextConflictApplicabilityMessage {
            get {
                return ResourceManager.GetString("HasDesignContextConflictApplicabilityMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены конфликты данных в контексте проектирования: разные состояния данных объекта.
        ///Выполнить действие невозможно!.
        /// </summary>
        public static string HasDesignContextConflictMessage {
            get {
                return ResourceManager.GetString("HasDesignContextConflictMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связь {0} не содержит параметров.
        ///.
        /// </summary>
        public static string HasEmptyParametersWarning {
            get {
                return ResourceManager.GetString("HasEmptyParametersWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нет связи с родительским объектом!.
        /// </summary>
        public static string HierarchyGroupDoesNotContainLinkError {
            get {
                return ResourceManager.GetString("HierarchyGroupDoesNotContainLinkError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связь не является дочерней иерархической связью объекта из указанного контекста проектирования!.
        /// </summary>
        public static string HierarchyLinkNotBelongsToContextError {
            get {
                return ResourceManager.GetString("HierarchyLinkNotBelongsToContextError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Иерархическая связь не принадлежит основному контексту проектирования!.
        /// </summary>
        public static string HierarchyLinkNotBelongsToMainContext {
            get {
                return ResourceManager.GetString("HierarchyLinkNotBelongsToMainContext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Иерархическая связь не принадлежит справочнику объекта контекста проектирования!.
        /// </summary>
        public static string HierarchyLinkNotBelongToReferenceError {
            get {
                return ResourceManager.GetString("HierarchyLinkNotBelongToReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to При добавлении иерархической связи возникло зацикливание иерархических связей..
        /// </summary>
        public static string HierarchyLinkRecursionError {
            get {
                return ResourceManager.GetString("HierarchyLinkRecursionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Иерархическая связь не сохранена в БД!.
        /// </summary>
        public static string HierarchyLinksAreNewError {
            get {
                return ResourceManager.GetString("HierarchyLinksAreNewError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Иерархические связи не принадлежат вышестоящему контексту проектирования выбранного объекта!.
        /// </summary>
        public static string HierarchyLinksDoNotBelongToAncestorDesignContext {
            get {
                return ResourceManager.GetString("HierarchyLinksDoNotBelongToAncestorDesignContext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка сжатия изображения!.
        /// </summary>
        public static string IconResizeError {
            get {
                return ResourceManager.GetString("IconResizeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Полученый и отправленный объектом идентификаторы не совпадают: ID - {0}, ID объекта - {1}!.
        /// </summary>
        public static string IdDoesNotMatchErrorFormat {
            get {
                return ResourceManager.GetString("IdDoesNotMatchErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обработка файла по условию &quot;ЕСЛИ-ТО&quot;. Если указанное условие выполняется (т.е. равно 1 или &quot;истина&quot;), то выполняется указанный список действий..
        /// </summary>
        public static string IfActivityDescription {
            get {
                return ResourceManager.GetString("IfActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обработка файла по условию &quot;ЕСЛИ-ТО-ИНАЧЕ&quot;. Если указанное условие выполняется (т.е. равно 1 или &quot;истина&quot;), то выполняется указанный первый список действий, иначе - указанный второй список действий..
        /// </summary>
        public static string IfElseActivityDescription {
            get {
                return ResourceManager.GetString("IfElseActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно обратиться к параметру по заданному пути.
        ///Возможно указанный путь не верен, или указанный класс является классом верхнего уровня, а в этом случае путь к данному параметру может быть указан только с помощью макро-выражения..
        /// </summary>
        public static string IllegalParameterPath {
            get {
                return ResourceManager.GetString("IllegalParameterPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Установка недопустимого ссылочного значения на библиотеку проекта..
        /// </summary>
        public static string IllegalReferenceName {
            get {
                return ResourceManager.GetString("IllegalReferenceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка отправки сообщения на почте:
        ///
        ///{0}.
        /// </summary>
        public static string ImapAppendMessageError {
            get {
                return ResourceManager.GetString("ImapAppendMessageError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка получения данных почтового сервера:
        ///
        ///Код - {0}
        ///{1}.
        /// </summary>
        public static string ImapCommonError {
            get {
                return ResourceManager.GetString("ImapCommonError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Операция невозможна: компонент IMAP заблокирован!.
        /// </summary>
        public static string ImapComponentLockedError {
            get {
                return ResourceManager.GetString("ImapComponentLockedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Возникла ошибка при подключении к IMAP-серверу:
        ///
        ///{0}.
        /// </summary>
        public static string ImapConnectionFailedError {
            get {
                return ResourceManager.GetString("ImapConnectionFailedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка создания корневой папки почтового ящика:
        ///{0}.
        /// </summary>
        public static string ImapCreateRootFoolderError {
            get {
                return ResourceManager.GetString("ImapCreateRootFoolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка удаления папки почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapDeleteFolderError {
            get {
                return ResourceManager.GetString("ImapDeleteFolderError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Возникла ошибка при подключении к почтовому серверу: задано неверное имя пользователя или пароль.
        /// </summary>
        public static string ImapLoginFailedError {
            get {
                return ResourceManager.GetString("ImapLoginFailedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка перемещения сообщения почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapMoveMessageError {
            get {
                return ResourceManager.GetString("ImapMoveMessageError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка переименования папки почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapRenameFolderError {
            get {
                return ResourceManager.GetString("ImapRenameFolderError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка открытия папки почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapSelectMailBoxError {
            get {
                return ResourceManager.GetString("ImapSelectMailBoxError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка отправки сообщения почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapSendMessageError {
            get {
                return ResourceManager.GetString("ImapSendMessageError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для представления IMAP-сервера необходимо задать значение &quot;Учетная запись&quot;.
        /// </summary>
        public static string ImapServerLoginIsRequiredMessage {
            get {
                return ResourceManager.GetString("ImapServerLoginIsRequiredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для представления IMAP-сервера необходимо задать значение &quot;Сервер&quot;.
        /// </summary>
        public static string ImapServerNameIsRequiredMessage {
            get {
                return ResourceManager.GetString("ImapServerNameIsRequiredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для представления IMAP-сервера необходимо задать значение &quot;Пароль&quot;.
        /// </summary>
        public static string ImapServerPasswordIsRequiredMessage {
            get {
                return ResourceManager.GetString("ImapServerPasswordIsRequiredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для представления IMAP-сервера необходимо задать значение &quot;Порт&quot;.
        /// </summary>
        public static string ImapServerPortIsRequiredMessage {
            get {
                return ResourceManager.GetString("ImapServerPortIsRequiredMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка установки признака удаления сообщения почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapSetDeletedFlagError {
            get {
                return ResourceManager.GetString("ImapSetDeletedFlagError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка установки признака прочтения сообщения почтового ящика:
        ///
        ///{0}.
        /// </summary>
        public static string ImapSetSeenFlagError {
            get {
                return ResourceManager.GetString("ImapSetSeenFlagError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Импорт отменен!.
        /// </summary>
        public static string ImportCanceledExceptionMessage {
            get {
                return ResourceManager.GetString("ImportCanceledExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Файл {0} уже существует. Заменить его?.
        /// </summary>
        public static string ImportedFileExistsQuestion {
            get {
                return ResourceManager.GetString("ImportedFileExistsQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} записей.
        /// </summary>
        public static string ImportedRecordsCount {
            get {
                return ResourceManager.GetString("ImportedRecordsCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Файл: {0}{1}.
        /// </summary>
        public static string ImportErrorExceptionDetails {
            get {
                return ResourceManager.GetString("ImportErrorExceptionDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка импорта данных!.
        /// </summary>
        public static string ImportErrorExceptionMessage {
            get {
                return ResourceManager.GetString("ImportErrorExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Импорт успешно выполнен!.
        /// </summary>
        public static string ImportFinishedMessage {
            get {
                return ResourceManager.GetString("ImportFinishedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Необработанная ошибка при импортировании файла {0}: 
        ///{1}.
        /// </summary>
        public static string ImportWarning {
            get {
                return ResourceManager.GetString("ImportWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Справочник {0} не доступен по причине {1} или вы пытаетесь выгрузить недопустимый объект. Объект не выгружен!.
        /// </summary>
        public static string InaccessibleReferenceExportExceptionDetails {
            get {
                return ResourceManager.GetString("InaccessibleReferenceExportExceptionDetails", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to наиболее вероятно, в связи с тем, что справочник неактивен.
        /// </summary>
        public static string InactiveReferenceExportExceptionDetails {
            get {
                return ResourceManager.GetString("InactiveReferenceExportExceptionDetails", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Невозможно включить родительский объект в его дочерний.
        /// </summary>
        public static string IncludingParentIntoChildError {
            get {
                return ResourceManager.GetString("IncludingParentIntoChildError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Некорректное наименование параметра.
        /// </summary>
        public static string IncorrectParameterName {
            get {
                return ResourceManager.GetString("IncorrectParameterName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Указанный параметр не найден или имеет тип, недопустимый в данном контексте. 
        ///Значения с исходным типом параметра будут скопированы без установки связи..
        /// </summary>
        public static string IncorrectParameterWarning {
            get {
                return ResourceManager.GetString("IncorrectParameterWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Имя параметра должно состоять из буквенных, числовых и нижних подчеркиваний, например value_behind_dash_23.
        /// </summary>
        public static string IncorrectSymbolInTheName {
            get {
                return ResourceManager.GetString("IncorrectSymbolInTheName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не указаны параметры индексации!.
        /// </summary>
        public static string IndexParametersNotSet {
            get {
                return ResourceManager.GetString("IndexParametersNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данный элемент управления не поддерживает фильтрацию..
        /// </summary>
        public static string InputDialogElementNotSupportFilter {
            get {
                return ResourceManager.GetString("InputDialogElementNotSupportFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Из-за наличия ошибок отображение доп. параметров задано невозможным..
        /// </summary>
        public static string InputDialogPanelNotFound {
            get {
                return ResourceManager.GetString("InputDialogPanelNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Введите имя IMAP-сервера.
        /// </summary>
        public static string InputServerName {
            get {
                return ResourceManager.GetString("InputServerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Введите имя пользователя.
        /// </summary>
        public static string InputUserName {
            get {
                return ResourceManager.GetString("InputUserName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Попытка вставить задание в само себя!.
        /// </summary>
        public static string InsertAssignmentInInselfError {
            get {
                return ResourceManager.GetString("InsertAssignmentInInselfError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Попытка вставить папку в саму себя!.
        /// </summary>
        public static string InsertFolderInInselfError {
            get {
                return ResourceManager.GetString("InsertFolderInInselfError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найдена ссылка &quot;{0}&quot; на справочник &quot;{1}&quot;.
        /// </summary>
        public static string InstancesReferenceNotFoundError {
            get {
                return ResourceManager.GetString("InstancesReferenceNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Интерфейс {0} не может быть назначен от типа {1}..
        /// </summary>
        public static string InterfaceIsNotAssignableFromTypeError {
            get {
                return ResourceManager.GetString("InterfaceIsNotAssignableFromTypeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Внутренняя ошибка сервера.
        ///Пожалуйста обратитесь к администратору системы для получения дополнительной информации..
        /// </summary>
        public static string InternalServerErrorExceptionMessage {
            get {
                return ResourceManager.GetString("InternalServerErrorExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не верно задан интервал: начало должно быть не больше конца..
        /// </summary>
        public static string IntervalBeginMustBeLessThanEnd {
            get {
                return ResourceManager.GetString("IntervalBeginMustBeLessThanEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не верно задан интервал интервал задается в следующем виде: ...,-1,1,...!.
        /// </summary>
        public static string IntervalStringNotMatchTemplateMessage {
            get {
                return ResourceManager.GetString("IntervalStringNotMatchTemplateMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Наименование содержит недопустимые для загрузки свойств из MS Word и MS Excel символы: \,/,:,*,?,&quot;...
        ///
        ///Переименовать примененную копию?.
        /// </summary>
        public static string InvalidCaptionQuestion {
            get {
                return ResourceManager.GetString("InvalidCaptionQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Значение {0} не принадлежит типу {1}.
        /// </summary>
        public static string InvalidCastOfTermValueError {
            get {
                return ResourceManager.GetString("InvalidCastOfTermValueError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Некорректная строка подключения к базе данных. Не содержит информации о версии.
        /// </summary>
        public static string InvalidConnectionString {
            get {
                return ResourceManager.GetString("InvalidConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to При копировании ссылки на объект возникла ошибка. Неверный или несуществующий объект в таблице SelroLiaDocs.
        /// </summary>
        public static string InvalidCopyObjectReferenceError {
            get {
                return ResourceManager.GetString("InvalidCopyObjectReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to При копировании ссылок на объекты возникла ошибка. Неверный или несуществующий объект в таблице SelroLiaDocs.
        /// </summary>
        public static string InvalidCopyObjectsReferenceError {
            get {
                return ResourceManager.GetString("InvalidCopyObjectsReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Недопустимое значение по умолчанию для списка..
        /// </summary>
        public static string InvalidDefaultListValueError {
            get {
                return ResourceManager.GetString("InvalidDefaultListValueError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Сочетание клавиш содержит 2 одинаковых модификатора.
        /// </summary>
        public static string InvalidKeyCombinationError {
            get {
                return ResourceManager.GetString("InvalidKeyCombinationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сочетание клавиш содержит недопустимые символы.
        /// </summary>
        public static string InvalidKeyGestureError {
            get {
                return ResourceManager.GetString("InvalidKeyGestureError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Отсутствует или указан недопустимый идентификатор лицензии в конфигурационном файле..
        /// </summary>
        public static string InvalidLicenseIdInConfiguration {
            get {
                return ResourceManager.GetString("InvalidLicenseIdInConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выбор не корректен. Имя файла не может иметь следующие символы: \/:*?€|&lt;&gt;.
        /// </summary>
        public static string InvalidObjectSelectionWarning {
            get {
                return ResourceManager.GetString("InvalidObjectSelectionWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверный старый пароль.
        /// </summary>
        public static string InvalidOldPasswordError {
            get {
                return ResourceManager.GetString("InvalidOldPasswordError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверный путь к значку.
        /// </summary>
        public static string InvalidPathToIconColumnValueWarning {
            get {
                return ResourceManager.GetString("InvalidPathToIconColumnValueWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Недопустимый формат версионного номера.
        /// </summary>
        public static string InvalidProductNumberFormatError {
            get {
                return ResourceManager.GetString("InvalidProductNumberFormatError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Имя файла указано неверно!.
        /// </summary>
        public static string InvalidReportFileNameException {
            get {
                return ResourceManager.GetString("InvalidReportFileNameException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверный макрос в имени файла документа.
        /// </summary>
        public static string InvalidReportFileNameMacroError {
            get {
                return ResourceManager.GetString("InvalidReportFileNameMacroError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверное выражение для получения привязки к записям таблицы схемы.
        /// </summary>
        public static string InvalidSchemeBindingExpressionWarning {
            get {
                return ResourceManager.GetString("InvalidSchemeBindingExpressionWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выбор не корректен. Нельзя использовать выделенные папки.
        /// </summary>
        public static string InvalidSelectionDataWarning {
            get {
                return ResourceManager.GetString("InvalidSelectionDataWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверно указан версионный номер. Текущий номер версии больше версионного номера проекта..
        /// </summary>
        public static string InvalidVersionNumberFormatError {
            get {
                return ResourceManager.GetString("InvalidVersionNumberFormatError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Чтобы пометить задание, необходимо сначала захватить папку в архив.
        ///
        ///Захватить папку?.
        /// </summary>
        public static string IsNecessaryToCheckOutFolder {
            get {
                return ResourceManager.GetString("IsNecessaryToCheckOutFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Необходимо предварительно закончить внесение изменений в текущий почтовый ящик.
        ///
        ///Хотите завершить изменение почтового ящика?.
        /// </summary>
        public static string IsNecessaryToCompleteObjectChanging {
            get {
                return ResourceManager.GetString("IsNecessaryToCompleteObjectChanging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Параметр {0} не является справочном или списком объектов.
        /// </summary>
        public static string IsNotaReferenceOrObjectsList {
            get {
                return ResourceManager.GetString("IsNotaReferenceOrObjectsList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ссылочное значение не соответствует параметру!.
        /// </summary>
        public static string IsReferenceValidationError {
            get {
                return ResourceManager.GetString("IsReferenceValidationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данная коллекция не содержит выбранный объект.
        /// </summary>
        public static string ItemDoesNotContainItemError {
            get {
                return ResourceManager.GetString("ItemDoesNotContainItemError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данная иерархическая группа не поддерживает метод Search!.
        /// </summary>
        public static string ItemDoesNotSupportSearchError {
            get {
                return ResourceManager.GetString("ItemDoesNotSupportSearchError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Элемент помечен на удаление!.
        /// </summary>
        public static string ItemIsDeletedError {
            get {
                return ResourceManager.GetString("ItemIsDeletedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Элемент не является ведомой группой объектов нужной версии!.
        /// </summary>
        public static string ItemIsNotSlaveGroupError {
            get {
                return ResourceManager.GetString("ItemIsNotSlaveGroupError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Элемент не является версией объекта!.
        /// </summary>
        public static string ItemIsNotVersionError {
            get {
                return ResourceManager.GetString("ItemIsNotVersionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данная коллекция не содержит выбранный объект.
        /// </summary>
        public static string ItemNotContainItemError {
            get {
                return ResourceManager.GetString("ItemNotContainItemError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данный класс не поддерживает коллекции связей!.
        /// </summary>
        public static string ItemNotSupportedError {
            get {
                return ResourceManager.GetString("ItemNotSupportedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Класс элемента группы ({0}) не совпадает с классом делегата ({1}) !.
        /// </summary>
        public static string IvalidClassOfNewObjectError {
            get {
                return ResourceManager.GetString("IvalidClassOfNewObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Поле &quot;Наименование&quot; не может быть пустым. Укажите наименование!.
        /// </summary>
        public static string LabelEmptyWarning {
            get {
                return ResourceManager.GetString("LabelEmptyWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Длина категории и ее свойств не может равняться 0 (не установлен режим таблицы/колонок)!.
        /// </summary>
        public static string LengthCannotBe0 {
            get {
                return ResourceManager.GetString("LengthCannotBe0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Этот тип библиотеки несовместим с имеющимся типом данных..
        /// </summary>
        public static string LibraryExistsError {
            get {
                return ResourceManager.GetString("LibraryExistsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка получения лицензии!.
        /// </summary>
        public static string LicenseExceptionMessage {
            get {
                return ResourceManager.GetString("LicenseExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ваша лицензия истекла, необходимо обратиться к поставщику.
        ///Код - {0}.
        /// </summary>
        public static string LicenseExpiredExceptionDetail {
            get {
                return ResourceManager.GetString("LicenseExpiredExceptionDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Срок лицензии истёк.
        ///Код - {0}.
        /// </summary>
        public static string LicenseExpiredExceptionDetailFormat {
            get {
                return ResourceManager.GetString("LicenseExpiredExceptionDetailFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для работы с сервером в режиме &quot;Веб клиента&quot; необходимо предварительно освободить лицензионные идентификаторы на клиентской машине..
        /// </summary>
        public static string LicenseNotAvaliableExceptionDetails {
            get {
                return ResourceManager.GetString("LicenseNotAvaliableExceptionDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Лицензия не найдена.
        ///Код - {0}.
        /// </summary>
        public static string LicenseNotFoundExceptionDetailFormat {
            get {
                return ResourceManager.GetString("LicenseNotFoundExceptionDetailFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для работы необходима действующая лицензия. Пожалуйста, обратитесь к поставщику.
        ///Код - {0}.
        /// </summary>
        public static string LicenseNotFoundExceptionDetails {
            get {
                return ResourceManager.GetString("LicenseNotFoundExceptionDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Для работы необходима действующая лицензия!.
        /// </summary>
        public static string LicenseOccupiedByOtherUserExceptionDetails {
            get {
                return ResourceManager.GetString("LicenseOccupiedByOtherUserExceptionDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вы не можете сохранять созданные вами объекты, т.к. их количество привысило разрешенное по лицензии. Сократите количество.
        ///Обратитесь к представителю вашей компании для получения помощи.
        ///
        ///Вы можете внести новые объекты в таблицу, однако для пользования ими в полном объеме вам придется сохранить их в меньшем количестве или отменить все ваши изменения в данном сеансе..
        /// </summary>
        public static string LicenseQuotaUserNotSetSaveNotAllowed {
            get {
                return ResourceManager.GetString("LicenseQuotaUserNotSetSaveNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вход выполнен с правами только для чтения. Нет лицензии на внесение изменений!.
        /// </summary>
        public static string LinkCanNotBeDeletedMessage {
            get {
                return ResourceManager.GetString("LinkCanNotBeDeletedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Конструктор класса {0} не поддерживает доступ через LinkAttribute.
        /// </summary>
        public static string LinkDoesNotSupportAccessError {
            get {
                return ResourceManager.GetString("LinkDoesNotSupportAccessError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связанный класс «{0}» уже принадлежит другому справочнику «{1}»!.
        /// </summary>
        public static string LinkedClassBelongsToAnotherReference {
            get {
                return ResourceManager.GetString("LinkedClassBelongsToAnotherReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Установка кода связанного класса допустима только для параметра со ссылочным типом родительского справочника или для группы!.
        /// </summary>
        public static string LinkedClassChangingError {
            get {
                return ResourceManager.GetString("LinkedClassChangingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Класс не указан для таблиц.
        /// </summary>
        public static string LinkedClassIsNullError {
            get {
                return ResourceManager.GetString("LinkedClassIsNullError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя сохранить класс, у которого свойство «Поддерживать рабочий стол» установлено в нет, а у одного из его параметров - да!.
        /// </summary>
        public static string LinkedClassReferenceDoesNotSupportDesktopError {
            get {
                return ResourceManager.GetString("LinkedClassReferenceDoesNotSupportDesktopError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Восстановление объектов из истории для справочника {0} не поддерживается.
        /// </summary>
        public static string LinkedClassReferenceDoesNotSupportRevisionsError {
            get {
                return ResourceManager.GetString("LinkedClassReferenceDoesNotSupportRevisionsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя сохранить класс, у которого свойство «Поддерживать конфигурация» установлено в нет, а у одного из его параметров - да!.
        /// </summary>
        public static string LinkedClassReferenceSupportConfigurationSettingsError {
            get {
                return ResourceManager.GetString("LinkedClassReferenceSupportConfigurationSettingsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя соединить списки параметров, у которых ссылка на одноуровневый справочник не совпадает!.
        /// </summary>
        public static string LinkedListObjectMustHaveSameReferenceObjectError {
            get {
                return ResourceManager.GetString("LinkedListObjectMustHaveSameReferenceObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связанный объект не найден в справочнике номенклатуры: {0}!.
        /// </summary>
        public static string LinkedNomenclatureObjectIsNotFound {
            get {
                return ResourceManager.GetString("LinkedNomenclatureObjectIsNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to У группы HistoryRevisions не задан связанный класс!.
        /// </summary>
        public static string LinkedObjectLoadSettingsReferenceError {
            get {
                return ResourceManager.GetString("LinkedObjectLoadSettingsReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Отсутствует связанный объект!.
        /// </summary>
        public static string LinkedObjectNotFoundError {
            get {
                return ResourceManager.GetString("LinkedObjectNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удалить связанный объект «{0}» ({1}) и заменить его на новый созданный объект?.
        /// </summary>
        public static string LinkedObjectReplaceQuestion {
            get {
                return ResourceManager.GetString("LinkedObjectReplaceQuestion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Справочник номенклатуры не найден на сервере: {0}!.
        /// </summary>
        public static string LinkedReferenceObjectIsNotFound {
            get {
                return ResourceManager.GetString("LinkedReferenceObjectIsNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя экспортировать печатные шаблоны для отсутствующего документа!.
        /// </summary>
        public static string LinkedReportNotFound {
            get {
                return ResourceManager.GetString("LinkedReportNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя изменить тип параметра, если он используется в других контекстах проектирования (справочника или отчета)!.
        /// </summary>
        public static string LinkedTypeChangingError {
            get {
                return ResourceManager.GetString("LinkedTypeChangingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связанный тип объекта не найден!.
        /// </summary>
        public static string LinkedTypeNotFound {
            get {
                return ResourceManager.GetString("LinkedTypeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связь не поддерживается для типа данных параметра.
        /// </summary>
        public static string LinkIsNotSupportedError {
            get {
                return ResourceManager.GetString("LinkIsNotSupportedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данная связь не является связью со ссылочным параметром, ссылающимся на библиотеку, например, связь far_nom_link с параметром far_nom_ref уровня деталей класса nomenclature.
        /// </summary>
        public static string LinkIsNotToOneObjectError {
            get {
                return ResourceManager.GetString("LinkIsNotToOneObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найден параметр связи &quot;{0}&quot;..
        /// </summary>
        public static string LinkNotFoundByNameError {
            get {
                return ResourceManager.GetString("LinkNotFoundByNameError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найдена связь с другим объектом.
        /// </summary>
        public static string LinkNotFoundError {
            get {
                return ResourceManager.GetString("LinkNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не найден параметр связи &quot;{0}&quot;. Необходимо сохранить изменения в структуре справочника..
        /// </summary>
        public static string LinkNotFoundFormat {
            get {
                return ResourceManager.GetString("LinkNotFoundFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка загрузки объекта!.
        /// </summary>
        public static string LinkObjectsLoadingError {
            get {
                return ResourceManager.GetString("LinkObjectsLoadingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Попытка поместить связанный со ссылочном параметром объект в дочернюю папку не взятою в архив!.
        /// </summary>
        public static string LinkParentObjectNotCheckedOutError {
            get {
                return ResourceManager.GetString("LinkParentObjectNotCheckedOutError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Желаемое ссылочное значение не принадлежит объекту по заранее заданной ссылке!.
        /// </summary>
        public static string LinkReferenceIsNotInRequiredReferenceError {
            get {
                return ResourceManager.GetString("LinkReferenceIsNotInRequiredReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Часть подключений не может быть отключена, т.к. у пользователя нет прав на удаление одного или нескольких объектов в справочнике с параметрами подключения..
        /// </summary>
        public static string LinksCanNotBeDeletedMessage {
            get {
                return ResourceManager.GetString("LinksCanNotBeDeletedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно подключить объект к самому себе!.
        /// </summary>
        public static string LinkToItselfNotSupportedError {
            get {
                return ResourceManager.GetString("LinkToItselfNotSupportedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Параметр определения списка не найден!.
        /// </summary>
        public static string LinkToManyOrGroupToManyNotFoundError {
            get {
                return ResourceManager.GetString("LinkToManyOrGroupToManyNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно создать связь между объектами разных подключений!.
        /// </summary>
        public static string LinkToObjectsOfDifferentConnections {
            get {
                return ResourceManager.GetString("LinkToObjectsOfDifferentConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Связь невозможна для объектов различных справочников!.
        /// </summary>
        public static string LinkToObjectsOfDifferentReferences {
            get {
                return ResourceManager.GetString("LinkToObjectsOfDifferentReferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Параметр определения ссылки не найден!.
        /// </summary>
        public static string LinkToOneObjectNotFoundError {
            get {
                return ResourceManager.GetString("LinkToOneObjectNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Список идентификаторов справочника не должен быть пустым!.
        /// </summary>
        public static string ListOfReferenceIdsCannotBeEmpty {
            get {
                return ResourceManager.GetString("ListOfReferenceIdsCannotBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка загрузки параметров объектов!.
        /// </summary>
        public static string LoadingError {
            get {
                return ResourceManager.GetString("LoadingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка при загрузке информации о связи!.
        /// </summary>
        public static string LoadingLinkDataError {
            get {
                return ResourceManager.GetString("LoadingLinkDataError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка при загрузке шаблона расчеты схемы подключения соотв. составной позиции!.
        /// </summary>
        public static string LoadingSchemeCompositeItemTemplateError {
            get {
                return ResourceManager.GetString("LoadingSchemeCompositeItemTemplateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка при загрузке объекта!.
        /// </summary>
        public static string LoadObjectFromServerError {
            get {
                return ResourceManager.GetString("LoadObjectFromServerError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Локальное сравнение для полнотекстового поиска не поддерживается.
        /// </summary>
        public static string LocallyComparisonForFullTextSearchNotSupportedMessage {
            get {
                return ResourceManager.GetString("LocallyComparisonForFullTextSearchNotSupportedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя удалить захваченные объекты.
        /// </summary>
        public static string LockedObjectDeleteDenied {
            get {
                return ResourceManager.GetString("LockedObjectDeleteDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Нельзя переместить захваченные объекты в другую папку.
        /// </summary>
        public static string LockedObjectDetachDenied {
            get {
                return ResourceManager.GetString("LockedObjectDetachDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Захватить объект для исполнения роли {0}?.
        /// </summary>
        public static string LockStateOriginalsMessage {
            get {
                return ResourceManager.GetString("LockStateOriginalsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не удалось выполнить вход на сервер. Возможно, неправильное имя пользователя или пароль, или учетная запись заблокирована, или срок действия учетной записи истёк. Также может быть, что имеются проблемы с сервером балансировки обращений..
        /// </summary>
        public static string LoginFailedMessage {
            get {
                return ResourceManager.GetString("LoginFailedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не удалось выполнить вход с данными параметрами. Проблемы с &quot;бэк-офисами&quot; серверами..
        /// </summary>
        public static string LoginLimitMessage {
            get {
                return ResourceManager.GetString("LoginLimitMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Лог пуст!.
        /// </summary>
        public static string LogIsEmpty {
            get {
                return ResourceManager.GetString("LogIsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вход выполнен с правами только для чтения. Нет лицензии на внесение изменений..
        /// </summary>
        public static string LogonDenied {
            get {
                return ResourceManager.GetString("LogonDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Длина имени поля &amp; полного имени связанный класс не может превышать 64 символа!.
        /// </summary>
        public static string LongFieldNameError {
            get {
                return ResourceManager.GetString("LongFieldNameError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Длина системного имени не может быть больше 128 символов!.
        /// </summary>
        public static string LongTableNameError {
            get {
                return ResourceManager.GetString("LongTableNameError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обработка файла путем запуска заданной программы. Может быть только одним в бизнес-процессе..
        /// </summary>
        public static string MachineActivityDescription {
            get {
                return ResourceManager.GetString("MachineActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Использование макросов в различных контекстах. Может быть только одним в бизнес-процессе..
        /// </summary>
        public static string MacroContextActivityDescription {
            get {
                return ResourceManager.GetString("MacroContextActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Макровыражения не определены. Выбранные фильтры макровыражений не соответствуют ни одному макровыражению внутри вычисляемого параметра.
        ///Попробуйте выбрать &quot;Все макрофункции&quot;.
        ///
        ///Выполнение цели невозможно..
        /// </summary>
        public static string MacroContextNotDefined {
            get {
                return ResourceManager.GetString("MacroContextNotDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to В репутарне ошибок добавлено 50 критических ошибок.
        ///Отображение ошибок внутри репортария будет приостановлено..
        /// </summary>
        public static string MacroCriticalError {
            get {
                return ResourceManager.GetString("MacroCriticalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены ошибки в тексте макрофункций: {0}..
        /// </summary>
        public static string MacroErrors {
            get {
                return ResourceManager.GetString("MacroErrors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не определен макрос, который следует выполнить!.
        /// </summary>
        public static string MacroIsNotSpecified {
            get {
                return ResourceManager.GetString("MacroIsNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Макрос с указанным именем не найден.
        /// </summary>
        public static string MacroNotFound {
            get {
                return ResourceManager.GetString("MacroNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Запуск макроса невозможен, т.к. указанный макрос (объект Macro в базе данных) не найден. Возможно, макрос был удален администратором или у вас нет прав на его просмотра.
        ///
        ///Обратитесь к администратору системы (База данных / Макросы и обработчики) для получения дополнительной информации..
        /// </summary>
        public static string MacroNotFoundError {
            get {
                return ResourceManager.GetString("MacroNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены ошибки компилирования макросов:
        ///{0}.
        /// </summary>
        public static string MacrosCompileError {
            get {
                return ResourceManager.GetString("MacrosCompileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены ошибки и предупреждения компилирования макросов:
        ///{0}.
        /// </summary>
        public static string MacrosCompileErrorsAndWarnings {
            get {
                return ResourceManager.GetString("MacrosCompileErrorsAndWarnings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Обнаружены  предупреждения компилирования макросов:
        ///{0}.
        /// </summary>
        public static string MacrosCompileWarnings {
            get {
                return ResourceManager.GetString("MacrosCompileWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены ошибки обработки событий макросов:
        ///{0}.
        /// </summary>
        public static string MacrosEventHandlingError {
            get {
                return ResourceManager.GetString("MacrosEventHandlingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Обнаружены ошибки выполнения макросов:
        ///{0}.
        /// </summary>
        public static string MacrosExecuteError {
            get {
                return ResourceManager.GetString("MacrosExecuteError", resourceCulture);
            }
        }
    }
}
