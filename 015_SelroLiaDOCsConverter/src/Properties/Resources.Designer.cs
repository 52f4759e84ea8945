namespace SelroLia.DOCs.Converter.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.DOCs.Converter.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт типов доступа.
        /// </summary>
        internal static string AccessTypesImport {
            get {
                return ResourceManager.GetString("AccessTypesImport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка программы архиватора.
        /// </summary>
        internal static string ArchivatorPath {
            get {
                return ResourceManager.GetString("ArchivatorPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Прервано пользователем..
        /// </summary>
        internal static string CancelByUser {
            get {
                return ResourceManager.GetString("CancelByUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Прервать импорт?.
        /// </summary>
        internal static string CancelQuestion {
            get {
                return ResourceManager.GetString("CancelQuestion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Исправьте базу данных источника и повторите импорт..
        /// </summary>
        internal static string ChangeSourceDatabase {
            get {
                return ResourceManager.GetString("ChangeSourceDatabase", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Проверка параметров номенклатуры.
        /// </summary>
        internal static string CheckNomenclatureParameters {
            get {
                return ResourceManager.GetString("CheckNomenclatureParameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Проверка типов номенклатуры.
        /// </summary>
        internal static string CheckNomenclatureTypes {
            get {
                return ResourceManager.GetString("CheckNomenclatureTypes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Объекты номенклатуры с несовместимыми типами:.
        /// </summary>
        internal static string CheckNomenklatuteObjects {
            get {
                return ResourceManager.GetString("CheckNomenklatuteObjects", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Параметры типов справочника "{0}".
        /// </summary>
        internal static string CheckReferenceTypesParameters {
            get {
                return ResourceManager.GetString("CheckReferenceTypesParameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Проверка одинаковых объектов.
        /// </summary>
        internal static string CheckSimilarObjects {
            get {
                return ResourceManager.GetString("CheckSimilarObjects", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Справочники с одинаковыми объектами:.
        /// </summary>
        internal static string CheckSimilarObjectsInReference {
            get {
                return ResourceManager.GetString("CheckSimilarObjectsInReference", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Закрыть.
        /// </summary>
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт завершён..
        /// </summary>
        internal static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт успешно завершён..
        /// </summary>
        internal static string CompleteSuccessful {
            get {
                return ResourceManager.GetString("CompleteSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт завершён с ошибками..
        /// </summary>
        internal static string CompleteWithErrors {
            get {
                return ResourceManager.GetString("CompleteWithErrors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Файлы документа {0}.
        /// </summary>
        internal static string ComplexFileFolder {
            get {
                return ResourceManager.GetString("ComplexFileFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to  (осталось {1} из {0}).
        /// </summary>
        internal static string CountMessage {
            get {
                return ResourceManager.GetString("CountMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Создание иерархии справочника "{0}".
        /// </summary>
        internal static string CreateComplexHierarchy {
            get {
                return ResourceManager.GetString("CreateComplexHierarchy", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Создание фрагментов.
        /// </summary>
        internal static string CreateLegacyFragments {
            get {
                return ResourceManager.GetString("CreateLegacyFragments", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Создание объектов справочника "{0}".
        /// </summary>
        internal static string CreateObjectsMessage {
            get {
                return ResourceManager.GetString("CreateObjectsMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Схема стадий DOCs 11.
        /// </summary>
        internal static string DefaultOldStagesScheme {
            get {
                return ResourceManager.GetString("DefaultOldStagesScheme", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт базы данных DOCs 11.
        /// </summary>
        internal static string Docs11Import {
            get {
                return ResourceManager.GetString("Docs11Import", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Чертежи.
        /// </summary>
        internal static string Drafts {
            get {
                return ResourceManager.GetString("Drafts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка чертежей.
        /// </summary>
        internal static string DraftsFolder {
            get {
                return ResourceManager.GetString("DraftsFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to  - ошибка.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Не удалось подключиться к серверу: .
        /// </summary>
        internal static string ErrorConnectToServer {
            get {
                return ResourceManager.GetString("ErrorConnectToServer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Файл.
        /// </summary>
        internal static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка для временных файлов.
        /// </summary>
        internal static string FileStorageFolder {
            get {
                return ResourceManager.GetString("FileStorageFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка "{0}" не найдена..
        /// </summary>
        internal static string FolderNotFound {
            get {
                return ResourceManager.GetString("FolderNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to В папку "{0}" нельзя записать..
        /// </summary>
        internal static string FolderReadOnly {
            get {
                return ResourceManager.GetString("FolderReadOnly", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт объектов справочника "{0}".
        /// </summary>
        internal static string ImportObjectsMessage {
            get {
                return ResourceManager.GetString("ImportObjectsMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт стадий.
        /// </summary>
        internal static string ImportStages {
            get {
                return ResourceManager.GetString("ImportStages", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импортированные должности.
        /// </summary>
        internal static string ImportedPosts {
            get {
                return ResourceManager.GetString("ImportedPosts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импортированные роли.
        /// </summary>
        internal static string ImportedRoles {
            get {
                return ResourceManager.GetString("ImportedRoles", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Установленная версия.
        /// </summary>
        internal static string InstalledVersion {
            get {
                return ResourceManager.GetString("InstalledVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Версия базы данных назначения {0} не совпадает с версией программы {1}..
        /// </summary>
        internal static string InvalidDataBaseVersionError {
            get {
                return ResourceManager.GetString("InvalidDataBaseVersionError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт структуры справочника "{0}".
        /// </summary>
        internal static string LegacyStructures {
            get {
                return ResourceManager.GetString("LegacyStructures", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Docs11Import.log.
        /// </summary>
        internal static string LogFileName {
            get {
                return ResourceManager.GetString("LogFileName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Не выбран ни один справочник..
        /// </summary>
        internal static string NoReferenceSelected {
            get {
                return ResourceManager.GetString("NoReferenceSelected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка "{0}" не является хранилищем файлового сервера "{1}"..
        /// </summary>
        internal static string NotFileServerDirectory {
            get {
                return ResourceManager.GetString("NotFileServerDirectory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Справочники с неуникальными объектами:.
        /// </summary>
        internal static string NotUniqueObjectsExists {
            get {
                return ResourceManager.GetString("NotUniqueObjectsExists", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to В справочнике "{0}" есть объекты с одинаковыми идентификаторами..
        /// </summary>
        internal static string NotUniqueidentifierExists {
            get {
                return ResourceManager.GetString("NotUniqueidentifierExists", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Версия базы данных источника {0} не поддерживается..
        /// </summary>
        internal static string OldVersionCheck {
            get {
                return ResourceManager.GetString("OldVersionCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Чтение справочника "{0}".
        /// </summary>
        internal static string QueryExecution {
            get {
                return ResourceManager.GetString("QueryExecution", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Чтение объектов справочника "{0}".
        /// </summary>
        internal static string ReadObjectsMessage {
            get {
                return ResourceManager.GetString("ReadObjectsMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт доступа к справочникам.
        /// </summary>
        internal static string ReferenceAccessImport {
            get {
                return ResourceManager.GetString("ReferenceAccessImport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт справочников.
        /// </summary>
        internal static string ReferenceImport {
            get {
                return ResourceManager.GetString("ReferenceImport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт структуры справочника "{0}".
        /// </summary>
        internal static string ReferenceStructureImport {
            get {
                return ResourceManager.GetString("ReferenceStructureImport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Связи справочника "{0}" со справочником "{1}".
        /// </summary>
        internal static string RegisterObjectLiks {
            get {
                return ResourceManager.GetString("RegisterObjectLiks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Папка файлов раздела.
        /// </summary>
        internal static string SectionFilesPath {
            get {
                return ResourceManager.GetString("SectionFilesPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Подробности в журнале {0}.
        /// </summary>
        internal static string SeeAlso {
            get {
                return ResourceManager.GetString("SeeAlso", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Поддерживается Microsoft SQL Server 2005 и выше..
        /// </summary>
        internal static string SupportsSQL2005 {
            get {
                return ResourceManager.GetString("SupportsSQL2005", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Технологические процессы.
        /// </summary>
        internal static string TP {
            get {
                return ResourceManager.GetString("TP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Тип.
        /// </summary>
        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Импорт типов.
        /// </summary>
        internal static string TypesImpot {
            get {
                return ResourceManager.GetString("TypesImpot", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Обновление связей объектов.
        /// </summary>
        internal static string UpdateObjectLinks {
            get {
                return ResourceManager.GetString("UpdateObjectLinks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Обновление связей справочников.
        /// </summary>
        internal static string UpdateReferenceLinks {
            get {
                return ResourceManager.GetString("UpdateReferenceLinks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Справочник пользователей импортируется отдельно..
        /// </summary>
        internal static string UsersReferenceWillBeImported {
            get {
                return ResourceManager.GetString("UsersReferenceWillBeImported", resourceCulture);
            }
        }
    }
}
