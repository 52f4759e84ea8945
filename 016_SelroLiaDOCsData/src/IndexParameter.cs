using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
public class IndexParameter : ICloneable
{
    /// <summary>
    /// CheckDefaultValue starts true, matching its DefaultValue(true), so objects whose parameter
    /// has the default value are still checked.
    /// </summary>
    public IndexParameter()
    {
        CheckDefaultValue = true;
    }

    /// <summary>
    /// Copies only the two fields; a clone of an OldIndexParameter is a plain IndexParameter.
    /// </summary>
    protected IndexParameter(IndexParameter source)
    {
        ParameterId = source.ParameterId;
        CheckDefaultValue = source.CheckDefaultValue;
    }

	/// <summary>
	/// Параметр, входящий в состав индекса
	/// </summary>
	[DataMember(Order = 1, EmitDefaultValue = false)]
	[DefaultValue(0)]
	[XmlAttribute("Id")]
	public virtual int ParameterId { get; set; }

	/// <summary>
	/// Признак того, что проверка ключа индекса выполняется и для объекта, параметр которого равен значению по умолчанию
	/// </summary>
	[DataMember(Order = 2, EmitDefaultValue = false)]
    [DefaultValue(true)]
    [XmlAttribute]
    public virtual bool CheckDefaultValue { get; set; }

    #region ICloneable Members

    object ICloneable.Clone() => Clone();

    public IndexParameter Clone() => new(this);

    #endregion
}
