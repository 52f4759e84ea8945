using System;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Информация о свойствах объекта, описанных в журнале структуры.
    /// </summary>
    public class ReferencePropertiesLog
    {
        /// <summary>
        /// Every property below reads straight from this record, with no caching or conversion.
        /// </summary>
        private readonly ReferencePropertiesXml _parameterPropertiesXml;

        internal ReferencePropertiesLog(ReferencePropertiesXml parameterPropertiesXml)
        {
            // Null is rejected so that the getters never need to check for it; ReferenceCreate,
            // Create-link and Delete descriptions all rely on this.
            _parameterPropertiesXml = parameterPropertiesXml ?? throw new ArgumentNullException(nameof(parameterPropertiesXml));
        }

        /// <summary>
        /// Полное имя таблицы для хранения данных объекта.
        /// </summary>
        public string Name
        {
            get { return _parameterPropertiesXml.Name; }
        }

        /// <summary>
        /// Имя таблицы для хранения данных объекта.
        /// </summary>
        public string TableName
        {
            get { return _parameterPropertiesXml.TableName; }
        }

        /// <summary>
        /// Признак хранения истории изменения данных объекта.
        /// </summary>
        public bool LogData
        {
            get { return _parameterPropertiesXml.LogData; }
        }

        /// <summary>
        /// Имя таблицы для хранения данных истории объекта.
        /// </summary>
        public string LogDataTableName
        {
            get { return _parameterPropertiesXml.LogDataTableName; }
        }

        /// <summary>
        /// Признак существования представления для работы через DOCs Desktop.
        /// </summary>
        public bool SupportsDesktop
        {
            get { return _parameterPropertiesXml.SupportsDesktop; }
        }

        /// <summary>
        /// Примечание.
        /// </summary>
        public string Comment
        {
            get { return _parameterPropertiesXml.Comment; }
        }

        /// <summary>
        /// Тип объекта.
        /// </summary>
        public string Type
        {
            get { return _parameterPropertiesXml.Type; }
        }

        /// <summary>
        /// Код хозяйской группы.
        /// </summary>
        public int MasterGroupID
        {
            get { return _parameterPropertiesXml.MasterGroupID; }
        }

        /// <summary>
        /// Код дочерней группы.
        /// </summary>
        public int SlaveGroupID
        {
            get { return _parameterPropertiesXml.SlaveGroupID; }
        }

        /// <summary>
        /// Вид связи групп.
        /// </summary>
        public LinkType LinkType
        {
            // The enum value comes straight from deserialization; an unknown value in the XML
            // makes deserialization fail before this point.
            get { return _parameterPropertiesXml.LinkType; }
        }

        /// <summary>
        /// Способ отображения объекта в связи.
        /// </summary>
        public LinkVisibility LinkVisibility
        {
            get { return _parameterPropertiesXml.LinkVisibility; }
        }

        /// <summary>
        /// Формат отображения объекта.
        /// </summary>
        public string ObjectFormat
        {
            get { return _parameterPropertiesXml.ObjectFormat; }
        }

        /// <summary>
        /// Видимость объекта.
        /// </summary>
        public ParameterGroupVisibility Visibility
        {
            get { return _parameterPropertiesXml.Visibility; }
        }

        /// <summary>
        /// Вид группы.
        /// </summary>
        public ParameterGroupHierarchyType HierarchyType
        {
            get { return _parameterPropertiesXml.HierarchyType; }
        }

        /// <summary>
        /// Статус активности объекта.
        /// </summary>
        public GroupActivityStatus ActivityStatus
        {
            get { return _parameterPropertiesXml.ActivityStatus; }
        }

        /// <summary>
        /// Проверять права доступа к объекту.
        /// </summary>
        public int CheckAccess
        {
            // Kept as an int rather than a bool, so values other than 0 and 1 pass through
            // unchanged.
            get { return _parameterPropertiesXml.CheckAccess; }
        }

        /// <summary>
        /// Поддержка классов объекта.
        /// </summary>
        public bool SupportsClasses
        {
            get { return _parameterPropertiesXml.SupportsClasses; }
        }

        /// <summary>
        /// Поддержка корзины.
        /// </summary>
        public bool SupportsRecycleBin
        {
            get { return _parameterPropertiesXml.SupportsRecycleBin; }
        }

        /// <summary>
        /// Поддержка объектов системы.
        /// </summary>
        public bool SupportsSystemObjects
        {
            get { return _parameterPropertiesXml.SupportsSystemObjects; }
        }

        /// <summary>
        /// Поддержка прототипов.
        /// </summary>
        public bool SupportsPrototype
        {
            get { return _parameterPropertiesXml.SupportsPrototype; }
        }

        /// <summary>
        /// Поддержка владельца.
        /// </summary>
        public bool SupportsOwner
        {
            get { return _parameterPropertiesXml.SupportsOwner; }
        }

        /// <summary>
        /// Поддержка ревизий.
        /// </summary>
        public bool SupportsRevisions
        {
            get { return _parameterPropertiesXml.SupportsRevisions; }
        }

        /// <summary>
        /// Поддержка расширенных свойств объекта.
        /// </summary>
        public bool SupportsExtendedParameters
        {
            get { return _parameterPropertiesXml.SupportsExtendedParameters; }
        }

        /// <summary>
        /// Поддержка порядка для объекта.
        /// </summary>
        public bool SupportsOrder
        {
            get { return _parameterPropertiesXml.SupportsOrder; }
        }

        /// <summary>
        /// Поддержка спецификации.
        /// </summary>
        public bool SupportsNomenclature
        {
            get { return _parameterPropertiesXml.SupportsNomenclature; }
        }

        /// <summary>
        /// Системный object тип.
        /// </summary>
        public SystemObjectType SystemType
        {
            get { return _parameterPropertiesXml.SystemType; }
        }

        /// <summary>
        /// Поддержка подписей.
        /// </summary>
        public bool SupportsSignature
        {
            get { return _parameterPropertiesXml.SupportsSignature; }
        }

        /// <summary>
        /// Использовать все типы подписей.
        /// </summary>
        public bool UseAllSignatureTypes
        {
            get { return _parameterPropertiesXml.UseAllSignatureTypes; }
        }

        /// <summary>
        /// Поддержка жизненного цикла.
        /// </summary>
        public bool SupportsStages
        {
            get { return _parameterPropertiesXml.SupportsStages; }
        }

        /// <summary>
        /// Уникальный код последовательности для NextId.
        /// </summary>
        public int UniqueIndexId
        {
            get { return _parameterPropertiesXml.UniqueIndexId; }
        }

        /// <summary>
        /// Код схемы.
        /// </summary>
        public int SchemeId
        {
            get { return _parameterPropertiesXml.SchemeId; }
        }

        /// <summary>
        /// Код стадии жизненного цикла объекта по умолчанию.
        /// </summary>
        public int DefaultStageId
        {
            get { return _parameterPropertiesXml.DefaultStageId; }
        }

        /// <summary>
        /// Код прототипа частной папки объекта.
        /// </summary>
        public int PrivateFolderPrototypeId
        {
            get { return _parameterPropertiesXml.PrivateFolderPrototypeId; }
        }

        /// <summary>
        /// Признак двунаправленной связи.
        /// </summary>
        public bool DoubleDirectionLink
        {
            get { return _parameterPropertiesXml.DoubleDirectionLink; }
        }

        /// <summary>
        /// Имя пользовательского элемента управления для выбора объекта.
        /// </summary>
        public string UserControl
        {
            get { return _parameterPropertiesXml.UserControl; }
        }

        /// <summary>
        /// Путь для выбора объекта.
        /// </summary>
        public string SelectionPath
        {
            get { return _parameterPropertiesXml.SelectionPath; }
        }

        /// <summary>
        /// Разрешить изменение класса у объектов.
        /// </summary>
        public bool CanChangeClass
        {
            get { return _parameterPropertiesXml.CanChangeClass; }
        }

        /// <summary>
        /// Тип обязательного заполнения связи.
        /// </summary>
        public LinkRequired LinkRequired
        {
            get { return _parameterPropertiesXml.LinkRequired; }
        }
    }
}
