using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    /// <summary>
    /// Flat, serializable snapshot of a class definition. Enum-like source values are stored as
    /// strings, so the XML keeps their names rather than numbers.
    /// </summary>
    [Serializable]
    [XmlRoot( "ReferenceProperties" )]
    public class ReferenceClassPropertiesXML
    {
        #region Guid групп параметров класса

        /// <summary>
        /// Guid групп параметров класса
        /// </summary>
        public List<Guid> ParameterGroups { get; set; } = new List<Guid>();

        /// <summary>
        /// Guid групп параметров объекта взаимозаменяемого класса,
        /// для которых объекту назначена ссылка на самого себя (вместо GUID используется идентификатор через знак "_" с GUID основного (добавленного) объекта)
        /// </summary>
        public List<Guid> SwappedToSelfParameterGroups { get; set; } = new List<Guid>();

        #endregion

        #region Guid дочерних и главных классов

        /// <summary>
        /// Дочерние классы
        /// </summary>
        public List<Guid> ChildObjectClasses { get; set; } = new List<Guid>();

        /// <summary>
        /// Главные классы
        /// </summary>
        public List<Guid> MasterObjectClasses { get; set; } = new List<Guid>();

        #endregion

        /// <summary>
        /// Required by XmlSerializer. The lists start empty instead of null.
        /// </summary>
        public ReferenceClassPropertiesXML()
        {
        }

        /// <summary>
        /// Copies the source class at this moment. The lists are appended with AddRange, so later
        /// changes to the list contents in the source class do not reach the snapshot.
        /// </summary>
        internal ReferenceClassPropertiesXML( StructureLogReferenceClass referenceClass )
        {
            ClassGuid = referenceClass.SourceClass.Key.Guid;
            Name = referenceClass.SourceClass.Name;
            Description = referenceClass.SourceClass.Description;
            BaseClassId = referenceClass.SourceClass.BaseClassId;
            // Stored as the name produced by ToString, for example a flags combination such as "A,
            // B", instead of an integer value.
            ClassObjectOptions = referenceClass.SourceClass.Options.ToString( );
            GroupId = referenceClass.SourceClass.GroupId;
            SystemType = referenceClass.SourceClass.SystemType.ToString( );
            PropertiesDisplayType = referenceClass.SourceClass.PropertiesDisplayType.ToString( );
            UniqueIndexId = referenceClass.SourceClass.UniqueIndexId;
            SchemeId = referenceClass.SourceClass.SchemeId;
            DefaultStageId = referenceClass.SourceClass.DefaultStageId;
            Attributes = referenceClass.SourceClass.Attributes;
            CanChange = referenceClass.SourceClass.CanChange.ToString( );
            // AddRange adds to the lists created by the initializers, so calling this constructor
            // once yields no duplicates.
            ParameterGroups.AddRange( referenceClass.SourceClass.ParameterGroups );
            SwappedToSelfParameterGroups.AddRange( referenceClass.SourceClass.SwappedToSelfParameterGroups );
            ChildObjectClasses.AddRange( referenceClass.SourceClass.ChildObjectClasses );
            MasterObjectClasses.AddRange( referenceClass.SourceClass.MasterObjectClasses );
            ObjectFormat = referenceClass.SourceClass.ObjectFormat;
            // The icon array is assigned by reference, not cloned, so it shares the source class's
            // array.
            Icon = referenceClass.SourceClass.Icon;
        }

        /// <summary>
        /// Guid класса
        /// </summary>
        public Guid ClassGuid { get; set; }

        /// <summary>
        /// Имя класса
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Описание класса
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Идентификатор класса-прототипа
        /// </summary>
        public Int32 BaseClassId { get; set; }

        /// <summary>
        /// Свойства объекта класса
        /// </summary>
        public String ClassObjectOptions { get; set; }

        /// <summary>
        /// Идентификатор хранителя групп параметров завершенных документов данного класса
        /// </summary>
        public Int32 GroupId { get; set; }

        /// <summary>
        /// Система, в которой создан класс
        /// </summary>
        public String SystemType { get; set; }

        /// <summary>
        /// Тип отображения характеристик объекта
        /// </summary>
        public String PropertiesDisplayType { get; set; }

        /// <summary>
        /// Уникальный идентификатор индекса
        /// </summary>
        public Int32 UniqueIndexId { get; set; }

        /// <summary>
        /// Уникальный идентификатор схемы жизненного цикла
        /// </summary>
        public Int32 SchemeId { get; set; }

        /// <summary>
        /// Начальное состояние жизненного цикла
        /// </summary>
        public Int32 DefaultStageId { get; set; }

        /// <summary>
        /// Идентифкатор класса связанного объекта
        /// </summary>
        public Int32 LinkedClassId { get; set; }

        /// <summary>
        /// Атрибуты класса
        /// </summary>
        public String Attributes { get; set; }

        /// <summary>
        /// Показывает, что объекты класса могут изменяться
        /// </summary>
        public String CanChange { get; set; }

        /// <summary>
        /// Формат объекта
        /// </summary>
        public String ObjectFormat { get; set; }

        /// <summary>
        /// Иконка для объектов класса
        /// </summary>
        public Byte [] Icon { get; set; }
    }
}
