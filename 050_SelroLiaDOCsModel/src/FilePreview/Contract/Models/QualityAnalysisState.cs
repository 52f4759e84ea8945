using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models
{
    /// <summary>
    /// Data-contract result of a quality analysis: success, warning or error, serialized by member
    /// name.
    /// </summary>
    [DataContract]
    public enum QualityAnalysisState
    {
        [EnumMember]
        Success,
        [EnumMember]
        Warning,
        [EnumMember]
        Error
    }
}
