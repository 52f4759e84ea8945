using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Gives a service type and its implementation type for IoC registration.
    /// </summary>
    public interface IUserItemControl
    {
        /// <summary>
        /// Предоставить пару 
        /// <code>
        /// (Тип <see cref="System.Type"/> интерфейса, который будет зарегистрирован, 
        /// Тип <see cref="System.Type"/> реализации данного интерфейса).
        ///
        /// Интерфейс обязательно должен наследоваться от <see cref="SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.IUserControlViewModel"/>
        /// </code>
        /// </summary>
        (Type serviceType, Type implementationType) GetRegisterDataView();
    }
}
