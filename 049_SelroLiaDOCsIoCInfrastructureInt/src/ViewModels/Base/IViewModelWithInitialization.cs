using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Представляет модель представления.<c>ViewModel</c><para/>
    /// Обеспечивает возможность инициализации модели.
    /// <seealso cref="IViewModel" />
    /// <seealso cref="Initialize"/>
    /// <seealso cref="Close"/>
    /// </summary>
    public interface IViewModelWithInitialization : IViewModel
    {
        /// <summary>
        /// Была ли вызвана <see cref="Initialize"/>
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Была ли вызвана <see cref="Close"/>
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// Инициализирует объект
        /// </summary>
        void Initialize();
        /// <summary>
        /// Закрывает модель представления
        /// </summary>
        Task Close();
    }
}
