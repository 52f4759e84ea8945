/*
 * Outcome of a plugin REST call. Connection casts the contract status to this type by numeric
 * value, so member order matters.
 */
namespace SelroLia.CAD.Server.Model.Rest
{
    public enum ResponseStatus
    {
        Success,
        NoHandler,
        NotSupportedRequest,
        NotSupportedFormat,
        InvalidOperation,
        InvalidArgument,
        GeneralFailure
    }
}
