/*
 * Checks whether the read state can change, then sets it to read or unread asynchronously with a
 * bool result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail
{
    public interface ISupportChangeReadState
    {
        bool CanChangeReadState();
        Task<bool> ChangeReadState(bool read, CancellationToken token);
    }
}
