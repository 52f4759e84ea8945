/*
 * Lets bare integer element text, such as 42, load as an IndexParameter whose ParameterId is that
 * number.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

public class OldIndexParameter : IndexParameter
{
    public OldIndexParameter()
    {
    }

    [XmlText]
    public string Value
    {
        get => ParameterId.ToString();
        set => ParameterId = int.Parse(value);
    }
}
