using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    /// <summary>
    /// Runs the edit dialog commands for process dialogs.
    /// </summary>
    public interface IEditDialogCommandExecutor
    {
        /// <summary>
        /// Executes the command for the given view model; the result tells the caller whether the
        /// command was handled.
        /// </summary>
        bool ExecuteImplement(object viewModel);

        /// <summary>
        /// Запускает диалоговое редактирование диалога.
        /// </summary>
        /// <param name="dialogData"> Диалог, который необходимо отредактировать. </param>
        /// <param name="procedure">
        /// Процесс, к которому относится диалог.
        /// Если диалог создается для нового объекта типа данных "Элемент процесса", то указывается процесс, в который он добавляется.
        /// </param>
        /// <param name="ownerProcedure"> Процесс, которому принадлежит владелец диалога. Если диалог принадлежит моделирующему формуляру, то значение отличается от параметра procedure. </param>
        /// <param name="ownerWindowSource"> Источник окна, в котором отображается диалог. </param>
        /// <returns> true, если диалог был отредактирован. </returns>
        bool EditDialog(object dialogData, ReferenceObject procedure, ReferenceObject ownerProcedure, IDialogOwnerWindowSource ownerWindowSource);
    }
}
