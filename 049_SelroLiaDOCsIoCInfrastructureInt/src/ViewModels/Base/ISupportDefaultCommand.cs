using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Default command, for example for a double click or Enter.
    /// </summary>
    public interface ISupportDefaultCommand
    {
        void SetDefaultCommand(IBaseCommand defaultCommand);

        /// <summary>
        /// Команда выполняемая по умолчанию (например, двойной щелчок мыши или нажатие ввода)
        /// </summary>
        IBaseCommand DefaultCommand { get; }
    }
}
