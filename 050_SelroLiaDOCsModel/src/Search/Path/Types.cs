using System;
using SelroLia.DOCs.Common.Serialization;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Search.Path.Configuration;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.References;
using SelroLia.DOCs.Model.Undo;

namespace SelroLia.DOCs.Model.Search.Path
{
    [Serializable]
    public enum PathItemType
    {
        /// <summary>
        /// Задаёт ссылку к именованной группе параметров.
        /// </summary>
        [SerializationTag(0)]
        Group,

        /// <summary>
        /// Задаёт ссылку к именованной группе расширенных параметров в объекте.
        /// </summary>
        [SerializationTag(1)]
        ExtendedGroup,

        /// <summary>
        /// Задаёт ссылку к группе расширенных параметров в объекте. Группа не является именованной.
        /// </summary>
        [SerializationTag(2)]
        ExtendedParameters,

        /// <summary>
        /// Задаёт ссылку к связи.
        /// </summary>
        [SerializationTag(3)]
        Link,

        /// <summary>
        /// Задаёт ссылку к параметру.
        /// </summary>
        [SerializationTag(4)]
        Parameter,

        /// <summary>
        /// Задаёт ссылку к расширенному параметру в объекте.
        /// </summary>
        [SerializationTag(5)]
        ExtendedParameter,

        /// <summary>
        /// Задаёт ссылку к группе системных параметров в объекте. Группа не является именованной.
        /// </summary>
        [SerializationTag(6)]
        SystemParameters,

        /// <summary>
        /// Задаёт ссылка к подчинённым объектам. Ссылка может указываться только вначале пути.
        /// </summary>
        [SerializationTag(7)]
        ChildObjects,

        /// <summary>
        /// Задаёт ссылка к подписям у объекта.
        /// </summary>
        [SerializationTag(8)]
        Signature,

        /// <summary>
        /// Задаёт ссылку к типу подписи у объекта.
        /// </summary>
        [SerializationTag(9)]
        SignatureType,

        /// <summary>
        /// Задаёт ссылку к параметру подписи.
        /// </summary>
        [SerializationTag(10)]
        SignatureParameter,

        /// <summary>
        /// Устаревший тип, не используется.
        /// Задаёт ссылку к ведущему объекту номенклатуры для соответствующей настоящей ссылки.
        /// </summary>
        [SerializationTag(11)]
        [Obsolete("NomenclatureObject is not used anymore.")]
        NomenclatureObject,

        /// <summary>
        /// Устаревший тип, не используется.
        /// Задаёт ссылку к объектам, на которые ссылается настоящая ссылка.
        /// </summary>
        [SerializationTag(12)]
        [Obsolete("LinkedObject is not used anymore.")]
        LinkedObject,

        /// <summary>
        /// Задаёт ссылку к объекту, среди иерархических ассоциаций которого, текущий объект
        /// является дочерним.
        /// </summary>
        [SerializationTag(13)]
        MasterObject,

        /// <summary>
        /// Задаёт ссылку к родительскому объекту, среди иерархических ассоциаций которого
        /// текущий объект является дочерним.
        /// </summary>
        [SerializationTag(14)]
        ParentObject,

        /// <summary>
        /// Задаёт ссылку к объекту, среди иерархических ассоциаций которого текущий объект
        /// является дочерним, а так же к объектам-родителям которые находятся выше в иерархии
        /// ассоциаций.
        /// </summary>
        [SerializationTag(15)]
        RootObject,

        /// <summary>
        /// Задаёт ссылку к объектам по иерархическим ассоциациям, начиная с текущего объекта,
        /// включая подчинённые объекты и подчиннённые объекты подчинённых объектов.
        /// </summary>
        [SerializationTag(16)]
        DescendantObjects,

        /// <summary>
        /// Задаёт ссылку к превью изображению в объекте.
        /// </summary>
        [SerializationTag(17)]
        FilePreviewImage,

        /// <summary>
        /// Задаёт ссылку к дочерним объектам по иерархическим ассоциациям,
        /// включая дочерние изменения указанного объекта соответствующие указанному контексту проектирования
        /// </summary>
        [SerializationTag(18)]
        AllChildObjects,

        /// <summary>
        /// Задаёт ссылку к типам подписей у объекта.
        /// </summary>
        [SerializationTag(19)]
        SignatureTypes,

        /// <summary>
        /// Задаёт коллекцию родителских объектов, включая виртуальные.
        /// </summary>
        [SerializationTag(20)]
        AllParentObjects,

        /// <summary>
        /// Задаёт ссылку к содержимому файла в объекте.
        /// </summary>
        [SerializationTag(21)]
        FileContent,

        /// <summary>
        /// Задаёт ссылку к данным об этапах
        /// </summary>
        [SerializationTag(22)]
        ObjectStages,

        /// <summary>
        /// Задаёт ссылку к параметру данных об этапах
        /// </summary>
        [SerializationTag(23)]
        ObjectStageParameter,

        /// <summary>
        /// Задаёт ссылку к данным об иерархических связях, для которых текущий объект является родительским
        /// </summary>
        [SerializationTag(24)]
        ParentHierarchyLink,

        /// <summary>
        /// Задаёт ссылку к данным об иерархических связях, для которых текущий объект является дочерним
        /// </summary>
        [SerializationTag(25)]
        ChildHierarchyLink,

        /// <summary>
        /// Задаёт ссылку к примечаниям
        /// </summary>
        [SerializationTag(26)]
        ObjectRemarks,

        /// <summary>
        /// Задаёт ссылку к группе конфигурации структуры.
        /// </summary>
        [SerializationTag(27)]
        ConfigurationGroup,

        /// <summary>
        /// Задаёт ссылку к параметру конфигурации структуры.
        /// </summary>
        [SerializationTag(28)]
        ConfigurationParameter,

        /// <summary>
        /// Задаёт ссылку к коллекции применимостей.
        /// </summary>
        [SerializationTag(29)]
        Applicability,

        /// <summary>
        /// Задаёт ссылку к начальному продукту в применимости.
        /// </summary>
        [SerializationTag(30)]
        StartProduct,

        /// <summary>
        /// Задаёт ссылку к конечному продукту в применимости.
        /// </summary>
        [SerializationTag(31)]
        EndProduct,

        /// <summary>
        /// Задаёт ссылку к коллекции видов структур.
        /// </summary>
        [SerializationTag(32)]
        StructureTypes,

        /// <summary>
        /// Задаёт ссылку к группе параметров для загрузки структуры.
        /// </summary>
        [SerializationTag(33)]
        LoadOptionsGroup,

        /// <summary>
        /// Задаёт ссылку к параметру для загрузки структуры.
        /// </summary>
        [SerializationTag(34)]
        LoadOptionsParameter,

        /// <summary>
        /// Задаёт ссылку к объекту structureRootObject для загрузки структуры.
        /// </summary>
        [SerializationTag(35)]
        LoadOptionsRootObject,

        /// <summary>
        /// Задаёт ссылку к полю сортировки для загрузки структуры.
        /// </summary>
        [SerializationTag(36)]
        LoadOptionsSortField,

        /// <summary>
        /// Задаёт ссылку к коллекции типов характеристик.
        /// </summary>
        [SerializationTag(37)]
        CharacteristicsTypes,

        /// <summary>
        /// Задаёт ссылку к типу характеристики.
        /// </summary>
        [SerializationTag(38)]
        CharacteristicsType,

        /// <summary>
        /// Задаёт ссылку к объекту конкретного экземпляра
        /// </summary>
        [SerializationTag(39)]
        ObjectInstance,

        /// <summary>
        /// Задаёт ссылку к имени объекта.
        /// </summary>
        [SerializationTag(40)]
        Name,

        /// <summary>
        /// Задаёт ссылку к контейнеру ревизий.
        /// </summary>
        [SerializationTag(41)]
        Revisions,

        // The members below were named by their callers only (ReferencePathExtensions,
        // ReferencePathCache, PathPerformerSettings); their tags follow the last known one.

        /// <summary>
        /// Задаёт ссылку к группе параметров; то же, что <see cref="Group"/>.
        /// </summary>
        ParameterGroup = Group,

        /// <summary>
        /// Задаёт ссылку к любому справочнику (группа справочника без указания конкретного).
        /// </summary>
        [SerializationTag(42)]
        AnyReference = 42,

        /// <summary>
        /// Устаревший тип: параметр сравнения состава. Пути с ним считаются устаревшими.
        /// </summary>
        [SerializationTag(43)]
        ComponentComparisonParameter,

        /// <summary>
        /// Устаревший тип: параметр сравнения состава объекта. Пути с ним считаются устаревшими.
        /// </summary>
        [SerializationTag(44)]
        ObjectComponentComparisonParameter,

        /// <summary>
        /// Задаёт ссылку к таблице родительских объектов (корень пути публикации).
        /// </summary>
        [SerializationTag(45)]
        ParentObjectsTable,

        /// <summary>
        /// Задаёт ссылку к таблице дочерних объектов (корень пути публикации).
        /// </summary>
        [SerializationTag(46)]
        ChildObjectsTable
    }

    /// <summary>
    /// Тип значения указывающий как ведут себя элементы пути поиска при наличии
	/// или отсутствии объявленного функционала ссылок и параметров.
    /// </summary>
    /// <remarks>
    /// Такое поведение объясняется тем, что для эффективного поиска необходимо проверять только те ссылки и параметры, которые используются всеми объектами в выборке.
    /// Проверять необходимо для того, что бы исключить ошибки при поиске в случае, если какая-либо ссылка или параметр позднее будет удален.
    /// В противном случае проверка не потребуется.
    /// Данное поведение можно измененить с помощью указания одного из следующих значений для одного или нескольких элементов запросов.
    /// </remarks>
    [Serializable, SerializationTag(0)]
    public enum SupportSearchTypes
    {
        /// <summary>
        /// Элемент должен быть определен для всех объектов.
		/// При объявлении сортировки по параметру или выполнении конкатенации запроса ссылка на параметр должна встречаться во всех путях всех элементов на всех уровнях во всех запросах.
        /// </summary>
        /// <remarks>
        /// Например.
        /// Все объекты 1 уровня (элементы) должны содержать ссылку на параметр. Каждый объект 2 уровня должен содержать ссылку на параметр.
        /// Каждый объект 3 уровня должен содержать ссылку на параметр. Объекты 4 уровня параметр содержать не обязаны.
        /// </remarks>
        [SerializationTag(0)]
        Supported,

        /// <summary>
        /// Потомок элемента должен быть определен для всех объектов.
		/// При объявлении сортировки по параметру или выполнении конкатенации запроса ссылка на параметр должна встречаться во всех путях ссылок на дочерние объекты всех элементов на всех уровнях во всех запросах.
        /// </summary>
        /// <remarks>
        /// Например.
        /// Каждый объект 1 уровня (элементы) должен содержать ссылку на параметр, потомки элементов (2 уровень и др.) параметр содержать не обязаны.
        /// </remarks>
        [SerializationTag(1)]
        SupportedByChildren,

        /// <summary>
        /// Элементы и их потомки могут быть определены не для всех объектов.
		/// При объявлении сортировки по параметру или выполнении конкатенации запроса ссылка на параметр не проверяется и объекты, которых не определены, будут отфильтрованы.
        /// </summary>
        /// <remarks>
        /// Например, если сортировку по параметру провести нельзя, то результат операций NotSupported будет как будто бы вызовы не выполнялись.
        /// </remarks>
        [SerializationTag(2)]
        NotSupported
    }
}
