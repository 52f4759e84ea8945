/*
 * A request result exposing its error as an IRequestResultError.
 */
namespace SelroLia.DOCs.Common
{
    public interface IRequestResult
    {
        IRequestResultError Error { get; }
    }
}
