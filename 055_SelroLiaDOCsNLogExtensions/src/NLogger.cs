using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.NLog.Extensions.Properties;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace SelroLia.DOCs.NLog.Extensions
{
    /// <summary>
    /// Логгер на базе NLog, реализующий интерфейс <see cref="ILogger"/>
    /// </summary>
    public sealed class NLogger : ILogger
    {
        /// <summary>
        /// All instances share the logger named after this class, so NLog rules must match that
        /// name.
        /// </summary>
        private readonly global::NLog.Logger _nLog = LogManager.GetCurrentClassLogger();
        private bool _configured = false;
        private string _applicationName;
        private string _shortApplicationName;
        private Type _appCoreType;
        private bool _integrationTests;
        private string _appFolder;
        private string _logFolder;
        private string _configName;
        private bool _withAppName;


        /// <summary>
        /// Конфигурирование
        /// </summary>
        /// <param name="appName">Имя приложения, например "SelroLia DOCs Server"</param>
        /// <param name="shortAppName">Короткая версия имени приложения, например "WebServer"</param>
        /// <param name="appProjectAnyType">Любой тип из проекта основной сборки приложения (для определения директории)</param>
        /// <param name="integrationTests">Признак интеграционного тестирования</param>
        /// <param name="appFolder">Если <see langword="null"/>, то конфигурация применяется из ДЗ проекта, в котором объявлен тип <paramref name="appProjectAnyType" />, иначе конфигурация применяется из ДЗ по пути <paramref name="appFolder"/></param>
        /// <param name="logFolder">Если <see langword="null"/>, то файлы логов ищутся/создеются в папке "Logs" консольного приложения, иначе в <paramref name="logFolder"/></param>
        /// <param name="configName">Если <see langword="null"/>,  то имя секции секции логгера NLogger будет <c>*.ShortName.config</c> (здесь <c>ShortName</c> = <paramref name="shortAppName"/>)</param>
        /// <param name="withAppName">Если true, то корнем папки логов будет <paramref name="logFolder"/> + "/" + <see cref="appName"/></param>
        public void ConfigureLogging(string appName,
                                     string shortAppName,
                                     Type   appProjectAnyType,
                                     bool   integrationTests = false, string appFolder = null, 
                                     string logFolder = null, string configName = null, bool withAppName = true)
        {
            // Configuration happens once per instance; later calls with other arguments are
            // ignored.
            if (_configured)
                return;

            // сохраняем аргументы.
            _applicationName = appName;
            _shortApplicationName = shortAppName;
            _appCoreType = appProjectAnyType;
            _integrationTests = integrationTests;    
            _appFolder = appFolder;
            _logFolder = logFolder;
            _configName = configName;
            _withAppName = withAppName;
            
            // загружаем конфигурацию NLogger.Default.config
            var defaultConfig = BuildAppLoggingConfiguration();
            // и применяем её к NLog
            LogManager.Configuration = defaultConfig;
            // дополняем конфигурацию NLogHelper
            ConfigureNLogHelper(defaultConfig);
            _configured = true;
        }

        /// <summary>
        /// Вывод в лог сообщения о запуске приложения
        /// </summary>
        public void TraceAppStart()
        {
            this.LogInformation(string.Empty);
            this.LogInformation("**********************************************************************************");

            if (_integrationTests)
                this.LogInformation("* Integration tests mode *");

            // Uses the short name, whereas the event-log source uses the full name.
            this.LogInformation(Resources.appStarted, _shortApplicationName);
            this.LogInformation(Resources.logFolder, NLogHelper.ServerLogsFolder);
            this.LogInformation(Resources.netVersion, FrameworkInfoManager.LastInstalledVersion);
            this.LogInformation(Environment.NewLine);

            this.LogInformation(Resources.logSettings);
            this.LogInformation(" IsTraceEnabled        = {0}", BoolHelper.AsCheckable(IsEnabled(LogLevel.Trace)));
            this.LogInformation(" IsDebugEnabled        = {0}", BoolHelper.AsCheckable(IsEnabled(LogLevel.Debug)));
            this.LogInformation(" IsInformationEnabled  = {0}", BoolHelper.AsCheckable(IsEnabled(LogLevel.Information)));
            this.LogInformation(" IsWarningEnabled      = {0}", BoolHelper.AsCheckable(IsEnabled(LogLevel.Warning)));
            this.LogInformation(" IsErrorEnabled        = {0}", BoolHelper.AsCheckable(IsEnabled(LogLevel.Error)));
            this.LogInformation(" IsCriticalEnabled     = {0}", BoolHelper.AsCheckable(IsEnabled(LogLevel.Critical)));
            this.LogInformation(Environment.NewLine);
        }

        /// <summary>
        /// Записать в лог, что приложение завершило работу.
        /// </summary>
        public void TraceAppFinished()
        {
            // The separator is Debug while the finish line is Info, so with Info as the minimum
            // only the finish line appears.
            this.LogDebug(Environment.NewLine);
            this.LogInformation(Resources.appFinished);
        }


        private XmlLoggingConfiguration BuildAppLoggingConfiguration()
        {
            // путь к папке клиентского приложения. По умолчанию, папка основной сборки.
            string appFolder = this._appFolder ?? Path.GetDirectoryName(Assembly.GetAssembly(this._appCoreType).Location);

            // загружается конфиг библиотеки
            var   logNLogAssm    = Assembly.GetAssembly(typeof(NLogger));
            // The embedded resource name is the module name without extension plus
            // ".Config.NLogger.Default.config"; renaming the assembly or moving the file breaks
            // the lookup and the stream is null.
            var   defautlConfigName = $"{Path.GetFileNameWithoutExtension(logNLogAssm.ManifestModule.Name)}{(@".Config.NLogger.Default.config")}";
            var   xmlConfig      = new XmlDocument();
            using (var fileStream = logNLogAssm.GetManifestResourceStream(defautlConfigName))
            using (var streamReader = new StreamReader(fileStream))
            {
                // The placeholders are substituted with the NLog and XSI namespace URIs before
                // parsing so the XPath queries below can bind the "nlg" prefix.
                var  configElemByDef= streamReader.ReadToEnd()
                                            .Replace("@$NsDef$@",    @"http://www.nlog-project.org/schemas/NLog.xsd")
                                            .Replace("@$NsXsiDef$@", @"http://www.w3.org/2001/XMLSchema-instance");

                xmlConfig.LoadXml(configElemByDef);
            }

            var xmlNamspaceManager = new XmlNamespaceManager(xmlConfig.NameTable);
            xmlNamspaceManager.AddNamespace(@"nlg", "http://www.nlog-project.org/schemas/NLog.xsd");

            // применение пользовательской конфигурации если есть
            ApplyAppConfiguration(xmlConfig, appFolder);

            // The default file must contain an appName variable, otherwise SelectSingleNode
            // returns null and this line throws.
            var     xmlAttr = xmlConfig.DocumentElement.SelectSingleNode(string.Format(NLogger._nodeByNameSelector, @"nlg", @"variable", @"appName"), xmlNamspaceManager).Attributes[@"value"];
            if (xmlAttr?.Value == "UnknownApp")
                xmlAttr.Value = _shortApplicationName;

            // A missing logDir variable is reported as InvalidOperationException.
            var     xmlLogDir = (xmlConfig.SelectSingleNode(string.Format(NLogger._nodeByNameSelector, @"nlg", @"variable", @"logDir"), xmlNamspaceManager) ?? throw new InvalidOperationException()).Attributes[@"value"];
            var     logDir    = xmlLogDir.Value;
            // если лог по дефолту задан в папке приложения, то контролируем где он будет.
            if (logDir.StartsWith(@"./Logs/"))
            {
                // если задано, что файл лога будет в папке <см. _withAppName>, то <см. _withAppName> формируем путь с переменной окружения ${appName}
                string logDefPath = _withAppName ? @"./Logs/" : @"./Logs/${appName}/";
                // если папка лога задана, то её используем, иначе папка "Logs" в дз библитечного приложения
                string logFolder = this._logFolder ?? Path.Combine(appFolder, @"Logs");
                // гарантируем наличие файлового разделителя в конце папки лога
                if (logFolder[logFolder.Length - 1] != Path.DirectorySeparatorChar)
                    logFolder += Path.DirectorySeparatorChar;
                // переформировываем xml ДЗ под наш путь
                xmlLogDir.Value = logDir.Replace(logDefPath, logFolder)
                                        .Replace('/', Path.DirectorySeparatorChar);
            }

            // The reader is disposed after NLog has parsed it, since XmlLoggingConfiguration reads
            // it fully in its constructor.
            var reader = new XmlNodeReader(xmlConfig);
            try
            {
                return new XmlLoggingConfiguration(reader);
            }
            finally
            {
                reader.Dispose();
            }
        }
        
        /// <summary>
        /// Конфигурирование NLogHelper
        /// </summary>
        /// <param name="config"></param>
        private void ConfigureNLogHelper(XmlLoggingConfiguration config)
        {
            // Without an explicit folder the logs root is the directory part of the resolved
            // logDir variable, made absolute.
            NLogHelper.ServerLogsFolder = this._logFolder ?? new DirectoryInfo(Path.GetDirectoryName(config.Variables[@"logDir"].ToString())).FullName;
            NLogHelper.ConfigureGlobalDiagnosticsContext();

            // In integration tests logs go under the machine name, so runs on different hosts do
            // not mix.
            if (this._integrationTests)
                NLogHelper.AppNamelogFolder = Environment.MachineName;
            else
                NLogHelper.AppNamelogFolder = this._shortApplicationName;

            NLogConstants.EventLogSources.SourceName = this._applicationName;
        }

        private void ApplyAppConfiguration(XmlDocument xmlConfig, string appFolder)
        {
            const string SelectorDef = "//{0}:{1}";
            var          elemToMerge = new[] { @"variable", @"target", @"logger" };

            // The default mask "*.<short name>" is a file-system wildcard, so any "NLog.X.<short
            // name>.config" matches; only the first file found is used.
            var mask = this._configName ?? @"*." + this._shortApplicationName;
            // формируем путь к файлу
            var configName = "NLog." + mask + (this._integrationTests ? ".Tests" : string.Empty) + ".config";
            var filePath = Directory.GetFiles(appFolder, configName)
                                    .FirstOrDefault();

            // если файл конфигурации есть, то загружаем его
            if (!string.IsNullOrEmpty(filePath))
            {
                using (var fileStream = new StreamReader(filePath))
                {
                    var configElemByApp = fileStream.ReadToEnd()
                                                    .Replace("@$NsDef$@",    @"http://www.nlog-project.org/schemas/NLog.xsd")
                                                    .Replace("@$NsXsiDef$@", @"http://www.w3.org/2001/XMLSchema-instance");

                    var userXmlConfig      = new XmlDocument();
                    userXmlConfig.LoadXml(configElemByApp);

                    var userXmlNamspaceManager = new XmlNamespaceManager(userXmlConfig.NameTable);
                    userXmlNamspaceManager.AddNamespace(@"nlg", "http://www.nlog-project.org/schemas/NLog.xsd");

                    // перезаписываем перечисленные узлы
                    foreach (var name in elemToMerge)
                    {
                        // Cached per element kind; new nodes are inserted after the last node of
                        // that kind present when first looked up, then each after the previous
                        // inserted one, keeping their order.
                        XmlNode lastNodeWithoutUID = null;

                        var nodes = userXmlConfig.SelectNodes(string.Format(SelectorDef, @"nlg", name), userXmlNamspaceManager)
                                                 .OfType<XmlNode>();

                        foreach (var userNode in nodes)
                        {
                            var inportUserNode = xmlConfig.ImportNode(userNode, true);

                            // User nodes without a UID are ignored entirely; only nodes carrying a
                            // UID are merged.
                            var uid = userNode.Attributes[@"UID"]?.Value;

                            // если у переносимого узла есть UID, то ищем существующий узел по UID
                            if (!string.IsNullOrEmpty(uid))
                            {
                                var selector = string.Format(NLogger._nodeByUidSelector, @"nlg", name, uid);
                                // The user document's namespace manager is used against the
                                // default document; both map "nlg" to the same URI.
                                var node = xmlConfig.SelectSingleNode(selector, userXmlNamspaceManager);
                                if (node != null)
                                {
                                    // A matching UID replaces the whole default node, including
                                    // its children.
                                    node.ParentNode
                                        .ReplaceChild(inportUserNode, node);
                                }
                                else
                                {
                                    if (lastNodeWithoutUID == null)
                                    {
                                        var format = NLogger._lastNodeByNameSelector;
                                        var elementSelector = string.Format(format, @"nlg", name);
                                        // If the default document has no node of this kind, this
                                        // is null and the insert below throws.
                                        lastNodeWithoutUID = xmlConfig.SelectSingleNode(elementSelector, userXmlNamspaceManager);
                                    }

                                    lastNodeWithoutUID.ParentNode.InsertAfter(inportUserNode, lastNodeWithoutUID);
                                    lastNodeWithoutUID = inportUserNode;
                                }
                            }

                        } // foreach (nlg:name nodes)
                    }

                }
            }
        }

        #region ILogger


        public IDisposable BeginScope<TState>(TState state)
        {
            // Scopes are pushed onto NLog's nested diagnostics context and removed when the
            // returned object is disposed.
            return _nLog.PushScopeNested(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                    return _nLog.IsTraceEnabled;
                case LogLevel.Debug:
                    return _nLog.IsDebugEnabled;
                case LogLevel.Information:
                    return _nLog.IsInfoEnabled;
                case LogLevel.Warning:
                    return _nLog.IsWarnEnabled;
                case LogLevel.Error:
                    return _nLog.IsErrorEnabled;
                case LogLevel.Critical:
                    return _nLog.IsFatalEnabled;
                // LogLevel.None and unknown values throw instead of returning false.
                default:
                    throw new NotSupportedException(logLevel.EnumToString());
            }
        }

        /// <summary>
        /// Добавление сообщения в протокол
        /// </summary>
        /// <param name="logLevel">Уровень узла трассировки</param>
        /// <param name="eventId">Идентификатор события</param>
        /// <param name="state">Сообщение</param>
        /// <param name="exception">Исключение</param>
        /// <param name="formatter">Форматтер сообщения</param>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // A null state is dropped silently, even with an exception.
            if (state == null)
                return;

            switch (logLevel)
            {
                case LogLevel.Trace:
                    if (exception == null)
                        _nLog.Trace(state);
                    else
                        _nLog.Trace(exception, state.ToString);
                    break;
                case LogLevel.Debug:
                    if (exception == null)
                        _nLog.Debug(state);
                    else
                        _nLog.Debug(exception, state.ToString);
                    break;
                case LogLevel.Information:
                    if (exception == null)
                        _nLog.Info(state);
                    else
                        _nLog.Info(exception, state.ToString);
                    break;
                case LogLevel.Warning:
                    if (exception == null)
                        _nLog.Warn(state);
                    else
                        _nLog.Warn(exception, state.ToString);
                    break;
                case LogLevel.Error:
                    if (exception == null)
                        _nLog.Error(state);
                    else
                        _nLog.Error(exception, state.ToString);
                    break;
                case LogLevel.Critical:
                    if (exception == null)
                        _nLog.Fatal(state);
                    else
                        _nLog.Fatal(exception, state.ToString);
                    break;
                default:
                    throw new NotSupportedException(logLevel.EnumToString());
            }
        }

        #endregion

        #region ICommonLogger

        /// <summary>
        /// Запись трассировочного сообщения.
        /// </summary>
        public void Trace(string message)
        {
            _nLog.Trace(message);
        }

        /// <summary>
        /// Запись отладочного сообщения.
        /// </summary>
        public void Debug(string message)
        {
            _nLog.Debug(message);
        }

        /// <summary>
        /// Запись информационного сообщения.
        /// </summary>
        public void Info(string message)
        {
            _nLog.Info(message);
        }

        /// <summary>
        /// Запись сообщения предупреждения.
        /// </summary>
        public void Warn(string message)
        {
            _nLog.Warn(message);
        }

        /// <summary>
        /// Запись одного сообщения об ошибке со станд. параметрами.
        /// </summary>
        public void Error(string message)
        {
            _nLog.Error(message);
        }

        /// <summary>
        /// Запись одного сообщения о критической (фатальной) ошибке.
        /// </summary>
        public void Fatal(string message)
        {
            _nLog.Fatal(message);
        }

        #endregion 

        #region Node _nodeSelector
        private const string _nodeSelector          = @"//{0}:{1}";
        private const string _nodeByNameSelector    = @"//{0}:{1}[@name='{2}']";
        private const string _nodeByUidSelector     = @"//{0}:{1}[@UID='{2}']";
        private const string _lastNodeByNameSelector= @"//{0}:{1}[last()]";
        #endregion
    }
}
