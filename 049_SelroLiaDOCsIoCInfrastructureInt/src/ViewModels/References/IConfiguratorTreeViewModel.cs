using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления дерева конфигуратора.
    /// </summary>
    public interface IConfiguratorTreeViewModel :
        ILayoutViewModel,
        IViewModelWithInitialization,
        IViewModel,
        IDialogOwnerWindowSource,
        ISupportDefaultCommand,
        ISupportReadOnly
    {
        /// <summary>
        /// Инициализирует дерево конфигуратора.
        /// </summary>
        /// <param name="configurator"> Конфигуратор, для которого строится дерево. </param>
        /// <param name="configurationSettings"> Настройки конфигурации. </param>
        /// <param name="configurationCriteriasToHide"> Типы критериев, которые не нужно отображать в дереве. </param>
        void Initialize
        (
            Configurator configurator,
            ConfigurationSettings configurationSettings,
            List<Type> configurationCriteriasToHide
        );

        /// <summary>
        /// Асинхронный метод инициализации дерева конфигуратора.
        /// </summary>
        /// <param name="configurator"> Конфигуратор, для которого строится дерево. </param>
        /// <param name="configurationSettings"> Настройки конфигурации. </param>
        /// <param name="configurationCriteriasToHide"> Типы критериев, которые не нужно отображать в дереве. </param>
        /// <param name="cancellationToken">Токен отмены.</param>
        Task InitializeAsync
        (
            Configurator configurator,
            ConfigurationSettings configurationSettings,
            List<Type> configurationCriteriasToHide,
            CancellationToken cancellationToken
        );
    }
}
