/*
 * Exposes whether the notification source is still running.
 */
namespace SelroLia.DOCs.GRPC.Communication;

public interface INotifyArgs
{
    bool Running { get; }
}
