#nullable enable

using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Logging.Search;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Информация о свойствах класса объекта, описанных в журнале структуры.
/// </summary>
public class ReferenceClassPropertiesLog
{
    /// <summary>
    /// Wraps one deserialized class-properties record; every property below reads through to it on
    /// each call, so values change if the underlying XML object is mutated.
    /// </summary>
    private readonly ReferenceClassPropertiesXml _referenceClassPropertiesXml;

    internal ReferenceClassPropertiesLog(ReferenceClassPropertiesXml referenceClassPropertiesXml)
    {
        // A null record is rejected here so that no property getter ever has to check for it.
        this._referenceClassPropertiesXml = referenceClassPropertiesXml ?? throw new ArgumentNullException(nameof(referenceClassPropertiesXml));
    }

    /// <summary>
    /// Уникальный идентификатор класса объекта.
    /// </summary>
    public Guid ClassGuid
    {
        get { return this._referenceClassPropertiesXml.ClassGuid; }
    }

    /// <summary>
    /// Полное имя класса объекта.
    /// </summary>
    public string? Name
    {
        get { return this._referenceClassPropertiesXml.Name; }
    }

    /// <summary>
    /// Описание класса объекта.
    /// </summary>
    public string? Description
    {
        get { return this._referenceClassPropertiesXml.Description; }
    }

    /// <summary>
    /// Код основного класса.
    /// </summary>
    public int BaseClassId
    {
        get { return this._referenceClassPropertiesXml.BaseClassId; }
    }

    /// <summary>
    /// Параметры объектов класса.
    /// </summary>
    public string? ClassObjectOptions
    {
        get { return this._referenceClassPropertiesXml.ClassObjectOptions; }
    }

    /// <summary>
    /// Код группы классов объектов.
    /// </summary>
    public int GroupId
    {
        get { return this._referenceClassPropertiesXml.GroupId; }
    }

    /// <summary>
    /// Системный тип объекта.
    /// </summary>
    public string? SystemType
    {
        get { return this._referenceClassPropertiesXml.SystemType; }
    }

    /// <summary>
    /// Имя пользовательского элемента управления для отображения.
    /// </summary>
    public string? PropertiesDisplayType
    {
        get { return this._referenceClassPropertiesXml.PropertiesDisplayType; }
    }

    /// <summary>
    /// Уникальный код последовательности для NextId.
    /// </summary>
    public int UniqueIndexId
    {
        get { return this._referenceClassPropertiesXml.UniqueIndexId; }
    }

    /// <summary>
    /// Код схемы.
    /// </summary>
    public int SchemeId
    {
        get { return this._referenceClassPropertiesXml.SchemeId; }
    }

    /// <summary>
    /// Код стадии жизненного цикла класса объекта по умолчанию.
    /// </summary>
    public int DefaultStageId
    {
        get { return this._referenceClassPropertiesXml.DefaultStageId; }
    }

    /// <summary>
    /// Код класса объекта, на который осуществляется ссылка.
    /// </summary>
    public int LinkedClassId
    {
        get { return this._referenceClassPropertiesXml.LinkedClassId; }
    }

    /// <summary>
    /// Атрибуты класса.
    /// </summary>
    public string? Attributes
    {
        get { return this._referenceClassPropertiesXml.Attributes; }
    }

    /// <summary>
    /// Возможность изменения класса.
    /// </summary>
    public string? CanChange
    {
        get { return this._referenceClassPropertiesXml.CanChange; }
    }

    /// <summary>
    /// Коллекция уникальных идентификаторов группы параметров.
    /// </summary>
    public List<Guid> ParameterGroups
    {
        // Returns the same list instance held by the XML object, not a copy; adding or removing
        // items here changes the wrapped record. It may be null when the element was absent from
        // the XML.
        get { return this._referenceClassPropertiesXml.ParameterGroups; }
    }

    /// <summary>
    /// Список классов для создания дочерних объектов.
    /// </summary>
    public List<Guid> ChildObjectClasses
    {
        get { return this._referenceClassPropertiesXml.ChildObjectClasses; }
    }

    /// <summary>
    /// Список классов для создания объектов-хозяев.
    /// </summary>
    public List<Guid> MasterObjectClasses
    {
        get { return this._referenceClassPropertiesXml.MasterObjectClasses; }
    }

    /// <summary>
    /// Формат отображения объекта.
    /// </summary>
    public string? ObjectFormat
    {
        get { return this._referenceClassPropertiesXml.ObjectFormat; }
    }

    /// <summary>
    /// Значок класса объекта.
    /// </summary>
    public byte[]? Icon
    {
        // The array is shared with the XML object, so writing into it alters the stored icon
        // bytes.
        get { return this._referenceClassPropertiesXml.Icon; }
    }
}
