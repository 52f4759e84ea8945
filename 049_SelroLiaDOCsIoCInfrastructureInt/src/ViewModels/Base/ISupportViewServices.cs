using System;
using SelroLia.DOCs.IoC.Infrastructure.Delegates;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Сообщает о поддержке взаимодействия с частью интерфейса IView
    /// </summary>
    public interface ISupportViewServices : ILayoutViewModel
    {
        /// <summary>
        /// Выполняет получение сервиса и выполняет переданный <paramref name="action"/>
        /// </summary>
        /// <typeparam name="TView">Тип представления реализующего сервис.</typeparam>
        /// <param name="action">Действие.</param>
        void ExecuteViewService<TView>(Action<TView> action)
            where TView : class;
    }
}
