using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
public class ClassGroupSettings
{
    public ClassGroupSettings()
    {
    }

	/// <summary>
	/// Идентификатор
	/// </summary>
	[DataMember(Order = 1, EmitDefaultValue = false)]
	[XmlAttribute]
	public virtual Guid Id { get; set; }

	/// <summary>
	/// Классификатор
	/// </summary>
	[DataMember(Order = 2, EmitDefaultValue = false)]
	[XmlAttribute]
	public virtual int ClassId { get; set; }

	/// <summary>
	/// Группа описаний, где был найден классификатор. Сортировка выполняется в соответствии с настройками в данной группе описаний.
	/// </summary>
	[DataMember(Order = 3, EmitDefaultValue = false)]
	[XmlAttribute]
	public virtual int GroupId { get; set; }

	/// <summary>
	/// Настройки в виде строки
	/// </summary>
	[DataMember(Order = 4, EmitDefaultValue = false)]
	[XmlIgnore]
	public virtual string Data { get; set; }

	/// <summary>
	/// Настройки в виде строки (для сериализации через XMLSerializer)
	/// </summary>
	[XmlElement(ElementName = "Data")]
    public XmlString SerializableData
    {
        // Data is XmlIgnore and reaches XML only through this wrapper, converted via the XmlString
        // cast operators.
        get => (XmlString)Data;
        set => Data = (string)value;
    }

    /// <summary>
    /// An unmapped class throws, but an unmapped group only returns false so the caller can skip
    /// these settings.
    /// </summary>
    public bool ReplaceImportedFirstStage(IImportContext context)
    {
        if (ClassId != 0)
        {
            int newClassId = context.FindNewObject(ClassId, ImportedObjectType.Class);
            if (newClassId == 0)
                throw new InvalidStructureException(string.Format(ServerResources.Strings.Texts.ImportedClassNotFound, ClassId));
            ClassId = newClassId;
        }

        if (GroupId != 0)
        {
            int newGroupId = context.FindNewObject(GroupId, ImportedObjectType.ParameterGroup);
            if (newGroupId == 0)
                return false;
            GroupId = newGroupId;
        }

        // Ids embedded as {{...digits}} tokens in the settings text are remapped to new ids. A
        // null Data stays null.
        if (Data != null)
            Data = Regex.Replace(Data, @"(\{\{)+([\$#]?d?-?)+(\d)+(}})", new ImportedIdEvaluator(context).ReplaceId);

        return true;
    }

    /// <summary>
    /// Builds class settings from file-link settings whose Context holds the class guid. Returns
    /// null when the class or group has no new id.
    /// </summary>
    public static ClassGroupSettings ConvertFileLinkSettings(Settings source, IImportContext context)
    {
        var result = new ClassGroupSettings
        {
            ClassId = context.FindNewObject(new Guid(source.Context))
        };

        if (result.ClassId == 0)
            return null;

        result.GroupId = context.FindNewObject(source.GroupId, ImportedObjectType.ParameterGroup);
        if (result.GroupId == 0)
            return null;

        // Every converted record gets this same fixed id.
        result.Id = new Guid("5BB9320D-2D44-4DA6-A5D2-91C78920346F");
        result.Data = source.Data;

        return result;
    }
}
