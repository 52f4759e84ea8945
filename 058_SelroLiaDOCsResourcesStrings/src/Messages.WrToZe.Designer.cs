namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    public partial class Messages {
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переход по невалидной гиперссылке.
        /// </summary>
        public static string WrongGoToHyperLinkWarning {
            get {
                return ResourceManager.GetString("WrongGoToHyperLinkWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задан неверный диапазон индекса в токене текста параметра.
        /// </summary>
        public static string WrongIndexSettingsInTextParameterToken {
            get {
                return ResourceManager.GetString("WrongIndexSettingsInTextParameterToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не задана связь!.
        /// </summary>
        public static string WrongLinkIsNotSetWarning {
            get {
                return ResourceManager.GetString("WrongLinkIsNotSetWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось загрузить объекты справочного объекта..
        /// </summary>
        public static string WrongLoadReferenceObjectsException {
            get {
                return ResourceManager.GetString("WrongLoadReferenceObjectsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не указано или неверно указано наименование!.
        /// </summary>
        public static string WrongNamesWarning {
            get {
                return ResourceManager.GetString("WrongNamesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Данная версия объекта {0} является устаревшей (текущей версией является: {1}).
        ///Продолжить выполнение операции?.
        /// </summary>
        public static string WrongNotActualObjectVersionQuestion {
            get {
                return ResourceManager.GetString("WrongNotActualObjectVersionQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный диапазон значений номера записи в параметре \&quot;Номер записи\&quot; реестра счетчиков.
        /// </summary>
        public static string WrongNumberRangesInputError {
            get {
                return ResourceManager.GetString("WrongNumberRangesInputError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось открыть окно, в котором отображался выделенный объект (его запись была удалена в справочнике).
        /// </summary>
        public static string WrongOpeningWindowWhereObjectNotFoundWarning {
            get {
                return ResourceManager.GetString("WrongOpeningWindowWhereObjectNotFoundWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось открыть окно!.
        /// </summary>
        public static string WrongOpenWindowWarning {
            get {
                return ResourceManager.GetString("WrongOpenWindowWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задано неверное имя, маска или условие фильтра для параметра \&quot;{0}\&quot;.
        /// </summary>
        public static string WrongParameterInFilterExpression {
            get {
                return ResourceManager.GetString("WrongParameterInFilterExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задан неверный оператор фильтра для параметра \&quot;{0}\&quot;.
        /// </summary>
        public static string WrongParameterOperatorInFilterExpression {
            get {
                return ResourceManager.GetString("WrongParameterOperatorInFilterExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задано неверное значение фильтра для параметра \&quot;{0}\&quot;.
        /// </summary>
        public static string WrongParameterValueInFilterExpression {
            get {
                return ResourceManager.GetString("WrongParameterValueInFilterExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно построить полярную диаграмму, указанный аргумент не содержит значений выбранных типов!.
        /// </summary>
        public static string WrongParseFilterWarning {
            get {
                return ResourceManager.GetString("WrongParseFilterWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно построить полярную диаграмму, выбранный аргумент не является таблицей или его тип определен неверно!.
        /// </summary>
        public static string WrongPolarDiagramArgumentParameterTypeWarning {
            get {
                return ResourceManager.GetString("WrongPolarDiagramArgumentParameterTypeWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно построить полярную диаграмму, выбранное значение не является таблицей или его тип определен неверно!.
        /// </summary>
        public static string WrongPolarDiagramValueParameterTypeWarning {
            get {
                return ResourceManager.GetString("WrongPolarDiagramValueParameterTypeWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество записей определенных в маске нумерации больше чем количество записей в таблице реестра счетчиков.
        /// </summary>
        public static string WrongRecordsCountInCounterRegistryReference {
            get {
                return ResourceManager.GetString("WrongRecordsCountInCounterRegistryReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нарушение владения. Невозможно выполнить операцию. Данная запись является заимствованной.
        /// </summary>
        public static string WrongRefreshCurrentObjectByAnotherObject {
            get {
                return ResourceManager.GetString("WrongRefreshCurrentObjectByAnotherObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нарушение владения. Невозможно выполнить операцию. Данная запись закреплена за другим пользователем..
        /// </summary>
        public static string WrongRefreshNotEditingObjectByEditingObject {
            get {
                return ResourceManager.GetString("WrongRefreshNotEditingObjectByEditingObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаление выделенных событий может привести к ошибкам при открытии данной задачи!.
        /// </summary>
        public static string WrongRemoveEventTypeWarning {
            get {
                return ResourceManager.GetString("WrongRemoveEventTypeWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при переименовании переменной.
        ///Убедитесь, что в выражениях, содержащих обращение к переименованной переменной, указано новое имя переменной или нужно проверить обращения к переменной в выражениях вручную..
        /// </summary>
        public static string WrongRenameVariableException {
            get {
                return ResourceManager.GetString("WrongRenameVariableException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно добавить указанного владельца объекту, так как целевой объект должен реализовывать интерфейс IOwnObjects или его коллекция владельцев должна быть фиксированной (IReadOnlyList) .
        /// </summary>
        public static string WrongRoleForOwner {
            get {
                return ResourceManager.GetString("WrongRoleForOwner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переход по невалидному маршруту.
        /// </summary>
        public static string WrongRouteWarning {
            get {
                return ResourceManager.GetString("WrongRouteWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выделите объект на основании которого будет создана ссылка!.
        /// </summary>
        public static string WrongrSelectObjectFromSelectLinkWarning {
            get {
                return ResourceManager.GetString("WrongrSelectObjectFromSelectLinkWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выделите объект для просмотра связанных объектов!.
        /// </summary>
        public static string WrongrSelectObjectToShowObjectListWarning {
            get {
                return ResourceManager.GetString("WrongrSelectObjectToShowObjectListWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не указан или неверно указан номер, код, системный номер, тема или владелец !.
        /// </summary>
        public static string WrongSearchNameWarning {
            get {
                return ResourceManager.GetString("WrongSearchNameWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите вычисляемую величину!.
        /// </summary>
        public static string WrongSelectEIWarning {
            get {
                return ResourceManager.GetString("WrongSelectEIWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбранная папка находится в справочнике!.
        /// </summary>
        public static string WrongSelectFolderInReferenceWarning {
            get {
                return ResourceManager.GetString("WrongSelectFolderInReferenceWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите группу пользователей!.
        /// </summary>
        public static string WrongSelectGroupWarning {
            get {
                return ResourceManager.GetString("WrongSelectGroupWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите параметр!.
        /// </summary>
        public static string WrongSelectParameterWarning {
            get {
                return ResourceManager.GetString("WrongSelectParameterWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно заимствовать данный объект!.
        /// </summary>
        public static string WrongSelectParentForBorrowObjectWarning {
            get {
                return ResourceManager.GetString("WrongSelectParentForBorrowObjectWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Объект доступен только для чтения!.
        /// </summary>
        public static string WrongSelectParentForBorrowObjectWarning2 {
            get {
                return ResourceManager.GetString("WrongSelectParentForBorrowObjectWarning2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите подчиненный объект!.
        /// </summary>
        public static string WrongSelectStructureTypesWarning {
            get {
                return ResourceManager.GetString("WrongSelectStructureTypesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выделите интересующего Вас пользователя.
        ///Для выбора нескольких пользователей удерживайте клавишу Ctrl..
        /// </summary>
        public static string WrongSelectUserWarning {
            get {
                return ResourceManager.GetString("WrongSelectUserWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операция невозможна при использовании простого списка.
        ///Настройте список на использование списка со множественным выбором..
        /// </summary>
        public static string WrongSimpleListNotBeUsedManyList {
            get {
                return ResourceManager.GetString("WrongSimpleListNotBeUsedManyList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установленные параметром Даты ограничения не входят в диапазон дат, установленный в шаблоне операций с задачей!.
        /// </summary>
        public static string WrongTaskDatesWarning {
            get {
                return ResourceManager.GetString("WrongTaskDatesWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущее состояние задачи не позволяет перевести ее в выбранную операцией категорию состояний!.
        /// </summary>
        public static string WrongTaskStateWarning {
            get {
                return ResourceManager.GetString("WrongTaskStateWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка авторизации. 
        ///Некорректный тип учетной записи: незарегистрированный пользователь или гость. Пожалуйста, поменяйте пользователя в настройках клиента..
        /// </summary>
        public static string WrongTokenType {
            get {
                return ResourceManager.GetString("WrongTokenType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Положение добавляемой кнопки вне длины или высоты строки!.
        /// </summary>
        public static string WrongUserEventButtonPosition {
            get {
                return ResourceManager.GetString("WrongUserEventButtonPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректный ввод в маске названия объекта!.
        /// </summary>
        public static string WrongValidateInputValuesException {
            get {
                return ResourceManager.GetString("WrongValidateInputValuesException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выделенный компонент не предназначен для работы в данном типе рабочей области!.
        /// </summary>
        public static string WrongWorkingPageTypeWarning {
            get {
                return ResourceManager.GetString("WrongWorkingPageTypeWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Год даты регистрации должен быть меньше, чем год, указанный в фильтре для диапазона дат регистрации.
        /// </summary>
        public static string WrongYearOfRegisteredDate {
            get {
                return ResourceManager.GetString("WrongYearOfRegisteredDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск клиентского приложения в 64-битном режиме невозможен. Вместо этого будет запущен 32-битный клиент..
        /// </summary>
        public static string x64ProcessRunningError {
            get {
                return ResourceManager.GetString("x64ProcessRunningError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  Не найден обязательный атрибут &quot;{0}&quot; элемента &quot;{1}&quot;!.
        /// </summary>
        public static string XmlAttributeNotFoundMessage {
            get {
                return ResourceManager.GetString("XmlAttributeNotFoundMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  Не найден ни один дочерний элемент &quot;состояния рабочей области&quot; у элемента &quot;{0}&quot;!.
        /// </summary>
        public static string XmlChildrenElementsNotFoundMessage {
            get {
                return ResourceManager.GetString("XmlChildrenElementsNotFoundMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  Не найден элемент &quot;{0}&quot;!.
        /// </summary>
        public static string XmlElementNotFoundMessage {
            get {
                return ResourceManager.GetString("XmlElementNotFoundMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы не можете удалить объект, не завершив его внутреннее редактирование!.
        /// </summary>
        public static string YouNeedEndInternalObjectEditing {
            get {
                return ResourceManager.GetString("YouNeedEndInternalObjectEditing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаг числовой последовательности меньше или равен нулю.
        ///Изменить шаг..
        /// </summary>
        public static string ZeroOrNegativeNumerationStepError {
            get {
                return ResourceManager.GetString("ZeroOrNegativeNumerationStepError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось найти экземпляр загруженного объекта в среде. Внутренняя ошибка программы..
        /// </summary>
        public static string СouldNotFindExistingInstanceOfReferenceObject {
            get {
                return ResourceManager.GetString("СouldNotFindExistingInstanceOfReferenceObject", resourceCulture);
            }
        }
    }
}
