using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    /// <summary>
    /// Data-contract paper orientation; members are serialized by name, so renaming Horisonztal
    /// changes the contract.
    /// </summary>
    [DataContract]
    public enum PaperOrientation
    {
        [EnumMember]
        Vertical = 0,
        [EnumMember]
        Horisonztal = 1,
    }
}
