using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    /// <summary>
    /// Интерфейс команды по выбору и созданию линейного технологического процесса от прототипа в зависимости от выбранного сценария.
    /// Базируется на стандартном отображении в виде модулей регистрации и выбора классификаторов.
    /// </summary>
    public interface ISelectAndCreateLinearProcessFromPrototypeCommand : IBaseCommand
    {
        /// <summary>
        /// Must be called before the command runs; the provider supplies the connection, the
        /// process reference and the owner.
        /// </summary>
        void Initialize(IProcessCommandProvider provider);
    }
}
