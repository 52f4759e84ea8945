using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    /// <summary>
    /// Data-contract flags for what a CAD regeneration updates. All is its own bit, 16, not the
    /// union of the other bits, which would be 15.
    /// </summary>
    [Flags, DataContract]
    public enum RegenerateOption
    {
        [EnumMember]
        UpdateProductStructures = 1,
        [EnumMember]
        UpdateAllLinks = 2,
        [EnumMember]
        Projections = 4,
        [EnumMember]
        UpdateBillOfMaterials = 8,
        [EnumMember]
        All = 16
    }
}
