/*
 * Tracks task notifications that are added and removed one by one, and waits for all of them;
 * cancel defaults to true.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Layout
{
    public interface ITaskContainer
    {
        void AddTask(INotifyTaskCompletion task);
        void RemoveTask(INotifyTaskCompletion task);

        Task WaitForAllTasks(bool cancel = true);

    }
}
