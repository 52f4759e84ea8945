/*
 * Describes an index of a parameter group: a key, a name, a uniqueness flag and the parameters it
 * covers. ReplaceImported rewrites the group and parameter ids through an IImportContext, and
 * Clone gives a copy whose parameter list holds a clone of each item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
public class Index : ICloneable
{
    public Index()
    {
        Key = new GuidKey();
        Parameters = [];
        Name = string.Empty;
    }

    protected Index(Index source)
    {
        Key = new GuidKey(source.Key);
        GroupId = source.GroupId;
        Name = source.Name;
        UniqueKey = source.UniqueKey;
        // A null or empty source list yields a new empty list. Otherwise each IndexParameter is
        // cloned, so the copy's items are separate objects.
        Parameters = source.Parameters.IsNullOrEmpty() ? [] : [.. source.Parameters.Select(p => p.Clone())];
    }

	/// <summary>
	/// Ключ
	/// </summary>
	[DataMember(Order = 1, EmitDefaultValue = false)] 
	public virtual GuidKey Key { get; set; }

	/// <summary>
	/// Идентификатор группы, к которой относится индекс
	/// </summary>
	[DataMember(Order = 2, EmitDefaultValue = false)]
	[XmlAttribute]
	public virtual int GroupId { get; set; }

	/// <summary>
	/// Имя индекса
	/// </summary>
	[DataMember(Order = 3, EmitDefaultValue = false)]
	[DefaultValue("")]
    [XmlAttribute]
    public virtual string Name { get; set; }

	/// <summary>
	/// Указывает, является ли ключ индекса уникальным
	/// </summary>
	[DataMember(Order = 4, EmitDefaultValue = false)]
	[XmlAttribute]
	public virtual bool UniqueKey { get; set; }

	/// <summary>
	/// Параметры, входящие в индекс
	/// </summary>
	[DataMember(Order = 5, EmitDefaultValue = false)]
	[XmlArrayItem("Parameter", typeof(IndexParameter))]
	[XmlArrayItem("int", typeof(OldIndexParameter))]
	public virtual List<IndexParameter> Parameters { get; set; }

	/// <summary>
	/// Returns the key's Id as it was before being cleared to 0, and a key with an empty Guid gets
	/// a new one. Changes are made in order, so an exception from a group or parameter lookup
	/// leaves the key already reset and earlier parameters already remapped.
	/// </summary>
	public int ReplaceImported(IImportContext context)
	{
		var oldKeyId = Key.Id;

		if (Key.Guid == Guid.Empty)
			Key.Guid = Guid.NewGuid();

		Key.Id = 0;

		if (GroupId != 0)
		{
			int newGroupId = context.FindNewObject(GroupId, ImportedObjectType.ParameterGroup);
			if (newGroupId == 0)
				throw new InvalidStructureException(string.Format(ServerResources.Strings.Texts.ImportedParameterGroupNotFound, GroupId));
			GroupId = newGroupId;
		}

		foreach (var parameter in Parameters)
		{
			// Negative ids are kept as they are. Every other id, zero included, goes through the
			// lookup and throws when the result is 0.
			if (parameter.ParameterId < 0) continue;

			var newParameterId = context.FindNewObject(parameter.ParameterId, ImportedObjectType.Parameter);
			if (newParameterId == 0)
				throw new InvalidStructureException(string.Format(ServerResources.Strings.Texts.ImportedParameterNotFound, parameter.ParameterId));
			parameter.ParameterId = newParameterId;
		}

		return oldKeyId;
	}

    #region ICloneable Members

    object ICloneable.Clone() => Clone();

    public Index Clone() => new(this);

    #endregion
}
