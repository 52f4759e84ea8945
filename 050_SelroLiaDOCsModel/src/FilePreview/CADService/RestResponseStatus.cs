using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    /// <summary>
    /// Data-contract status codes for a CAD service reply, with Success at 0 and failure kinds at 1
    /// to 6. Members are serialized by name, so renaming one changes the contract.
    /// </summary>
    [DataContract]
    public enum RestResponseStatus
    {
        [EnumMember]
        Success = 0,
        [EnumMember]
        NoHandler = 1,
        [EnumMember]
        NotSupportedRequest = 2,
        [EnumMember]
        NotSupportedFormat = 3,
        [EnumMember]
        InvalidOperation = 4,
        [EnumMember]
        InvalidArgument = 5,
        [EnumMember]
        GeneralFailure = 6,
    }
}
