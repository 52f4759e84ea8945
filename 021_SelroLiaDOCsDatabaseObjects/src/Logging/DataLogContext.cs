using System;
using System.Reflection;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Описывает контекст записи в журнал событий данных.
    /// </summary>
    public sealed class DataLogContext
    {
        /// <summary>
        /// Инициализировать новый экземпляр класса <see cref="DataLogContext"/>.
        /// </summary>
        public DataLogContext(DataLogParameterGroup parameterGroup, LogClassObject classObject, LogSession session, IDateTimeProvider dateTimeProvider, IEventGuidProvider eventGuidProvider)
        {
            // Fails fast: a context always has a group with logging on and a non-blank table name,
            // so loggers can write without further checks.
            if (parameterGroup == null) { throw new NullReferenceException("parameterGroup"); }
            // A context is never built for a group with data logging disabled.
            if (!parameterGroup.LogData) { throw new ArgumentException("LogData"); }
            // A blank or whitespace table name is rejected as well as null.
            if (String.IsNullOrWhiteSpace(parameterGroup.LogDataTableName)) { throw new ArgumentException("LogDataTableName"); }

            ParameterGroup = parameterGroup;
            // Every dependency is required; a null one throws here rather than later when a record
            // is written.
            ClassObject = classObject ?? throw new NullReferenceException("classObject");
            Session = session ?? throw new NullReferenceException("session");
            DateTimeProvider = dateTimeProvider ?? throw new NullReferenceException("dateTimeProvider");
            EventGuidProvider = eventGuidProvider ?? throw new NullReferenceException("eventGuidProvider");
        }

        /// <summary>
        /// Возвращает группу параметров журнала событий данных.
        /// </summary>
        public DataLogParameterGroup ParameterGroup { get; }

        /// <summary>
        /// Возвращает класс журнала событий данных.
        /// </summary>
        public LogClassObject ClassObject { get; }

        /// <summary>
        /// Возвращает сессию журнала событий.
        /// </summary>
        public LogSession Session { get; }
        
        /// <summary>
        /// Возвращает провайдр даты и времени.
        /// </summary>
        public IDateTimeProvider DateTimeProvider { get; }

        /// <summary>
        /// Возвращает провайдр идентификаторов событий.
        /// </summary>
        public IEventGuidProvider EventGuidProvider { get; }

        /// <summary>
        /// Возвращает признак, который указывает на то, что для параметров будут записаны полные значения.<br />
        /// false — записывается только идентификатор параметра;<br />
        /// true — помимо идентификатора параметра, записывается полное значение параметра.
        /// </summary>
        public static bool WriteFullParameterValueToDataLog { get; private set; }

        /// <summary>
        /// Загружает значения переменных из настроек приложения.
        /// </summary>
        /// <param name="assembly">Сборка приложения.</param>
        public static void LoadAppConfiguration(Assembly assembly)
        {
            // Static and process-wide: once loaded, the setting applies to every context.
            ConfigurationManagerHelper config = new ConfigurationManagerHelper(assembly);
            // Defaults to false, logging only parameter ids, when the setting is missing.
            DataLogContext.WriteFullParameterValueToDataLog = config.GetBoolSetting("WriteFullParameterValueToDataLog", false);
        }
    }
}
