using System;
using System.Collections.ObjectModel;

namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Представлениe настроек элемента.
    /// </summary>
    public interface ISettingsView : IComparable<ISettingsView>
    {
        /// <summary>
        /// Guid представления.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Указывает, имеет ли текущее представление статус "по умолчанию".
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Указывает, находится ли данное представление в аспекте настроек.
        /// </summary>
        bool IsInSettingsContext { get; }

        /// <summary>
        /// Указывает, имеет ли текущее представление статус "разделяемое".
        /// </summary>
        bool IsShared { get; }

        /// <summary>
        /// Указывает, имеет ли текущее представление статус "по умолчанию для всех конфигураций".
        /// </summary>
        bool IsDefaultForAllConfigurations { get; }

        /// <summary>
        /// Использование представления для конфигураций:
        /// 0 - Представление не используется для конфигураций, указанных в списке.
        /// 1 - Представление используется только для конфигураций, указанных в списке.
        /// </summary>
        ConfigurationUseType ConfigurationUseType { get; }

        /// <summary>
        /// Конфигурации, для которых используется это представление.
        /// </summary>
        ReadOnlyCollection<Guid> Configurations { get; }

        /// <summary>
        /// Может ли представление использоваться в текущей конфигурации.
        /// </summary>
        bool CanUseInCurrentConfiguration();

        /// <summary>
        /// Тип доступа к представлению.
        /// </summary>
        SettingsViewAccessType AccessType { get; }

        /// <summary>
        /// Пользователи, для которых используется это представление.
        /// </summary>
        ReadOnlyCollection<Guid> Users { get; }

        /// <summary>
        /// Получает имя представления.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Получает описание представления.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Получает тип представления.
        /// </summary>
        SettingsViewType Type { get; }

        /// <summary>
        /// Указывает следует ли выводить отдельную команду «Открыть» для данного представления в списке представлений закладки сохраненных представлений.
        /// </summary>
        bool ShowOpenAsCommand { get; }

        /// <summary>
        /// Контейнер, к которому принадлежит данное представление.
        /// </summary>
        ISettingsContainer Owner { get; }

        /// <summary>
        /// Возвращает данные представления.
        /// </summary>
        string GetData();
    }
}
