using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.DatabaseToolkit.Setup;

namespace SelroLia.DOCs.DatabaseToolkit.Converters
{
    /// <summary>
    /// Класс конвертер из одной базы данных в другую. Используется в утилите конвертирования БД SelroLia
    /// </summary>
    public abstract class DatabaseConverter : IDisposable
    {
        /// <summary>
        /// Конструктор объекта DatabaseConverter
        /// </summary>
        /// <param name="database">База данных в которую переносится конфигурация и данные</param>
        /// <param name="token">Токен прерывания конвертирования</param>
        /// <param name="options">Параметры конвертирования</param>
        /// <param name="progress">Делегат для передачи информации об общем прогрессе выполнения</param>
        /// <param name="localProgress">Делегат для передачи информации о локальном прогрессе выполнения</param>
        /// <param name="canConvertTable">Функция проверки существования таблицы в словаре</param>
        /// <param name="restoreFromTable">Таблица в словаре, из которой происходит перенос данных</param>
        /// <param name="skipRows">Количество строк, которые не следует переносить</param>
        /// <exception cref="ArgumentNullException">База данных в которую переносится конфигурация и данные не задана</exception>
        public DatabaseConverter(DatabaseGateway database, CancellationToken token, DatabaseConverterOptions options, Action<string, int, int> progress, Action<string, long, long> localProgress, Func<string, bool> canConvertTable, string restoreFromTable = null, long skipRows = 0)
        {
            // A null target is refused here, so every other member may assume Database is set
            // until Dispose clears it.
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            // Options and the delegates are kept as given; null progress delegates are tolerated
            // because the handlers invoke Progress with the null-conditional operator.
            this.Database = database;
            this.Token = token;
            this.Options = options;
            this.Progress = progress;
            this.LocalProgress = localProgress;
            this.CanConvertTable = canConvertTable;
            this.RestoreFromTable = restoreFromTable;
            this.SkipRows = skipRows;
        }

        #region Свойства
        /// <summary>
        /// База данных в которую переносится конфигурация и данные
        /// </summary>
        public virtual DatabaseGateway Database { get; private set; }
        /// <summary>
        /// Токен прерывания конвертирования
        /// </summary>
        public virtual CancellationToken Token { get; private set; }
        /// <summary>
        /// Параметры конвертирования
        /// </summary>
        public virtual DatabaseConverterOptions Options { get; private set; }
        /// <summary>
        /// Версия программы в которую происходит конвертирование
        /// </summary>
        public virtual string DatabaseVersion { get; set; }
        /// <summary>
        /// Версия программы базы данных
        /// </summary>
        public virtual string ProgramVersion { get; set; }
        /// <summary>
        /// Делегат для передачи информации об общем прогрессе выполнения
        /// </summary>
        protected virtual Action<string, int, int> Progress { get; private set; }
        /// <summary>
        /// Делегат для передачи информации о локальном прогрессе выполнения
        /// </summary>
        protected virtual Action<string, long, long> LocalProgress { get; private set; }
        /// <summary>
        /// Делегат функции проверки существования таблицы в словаре
        /// </summary>
        protected virtual Func<string, bool> CanConvertTable { get; private set; }
        /// <summary>
        /// Таблица в словаре, из которой происходит перенос данных
        /// </summary>
        protected virtual string RestoreFromTable { get; private set; }
        /// <summary>
        /// Количество строк, которые не следует переносить
        /// </summary>
        protected virtual long SkipRows { get; private set; }
        /// <summary>
        /// Upper bound on threads used when creating tables; defaults to 5 and can be changed
        /// before Convert is called.
        /// </summary>
        public virtual Int32 MaxDegreeOfParallelism { get; set; } = 5; // Количество потоков при создании таблиц
        #endregion

        #region Функции
        /// <summary>
        /// Конвертирует структуру данных из текущей базы в базу данных <paramref name="toDatabase"/>
        /// </summary>
        /// <param name="toDatabase">База данных в которую переносится конфигурация и данные</param>
        public abstract void Convert(DatabaseGateway toDatabase);

        /// <summary>
        /// When throwIfNotExists is false, an implementation may report a missing table instead of
        /// throwing.
        /// </summary>
        internal abstract TableInfo GetTableInfo(DatabaseGateway database, string tableName, bool throwIfNotExists);
        internal abstract void CopyTable(DatabaseGateway toDatabase, TableInfo sourceTable);
        /// <summary>
        /// Receives the whole list of tables at once, so it can run after every table has been
        /// copied and all referenced tables exist.
        /// </summary>
        internal abstract void CreateForeignKeys(DatabaseGateway toDatabase, List<TableInfo> tables);

        internal abstract void CreateStoredProcs(DatabaseGateway toDatabase);

        internal abstract void CreateAutoFunctions(DatabaseGateway toDatabase);

        internal abstract void PerformMaintenanceActions(DatabaseGateway toDatabase);

        /// <summary>
        /// Disposing twice is harmless: the gateway is released once and then set to null, and the
        /// null check returns early on later calls.
        /// </summary>
        public virtual void Dispose()
        {
            if (Database == null)
                return;

            Database.Dispose();
            Database = null;
        }

        #region Конвертация Actions
        /// <summary>
        /// Выполняет действия настройки
        /// </summary>
        /// <param name="actions">Перечень действий</param>
        /// <param name="toDatabase"></param>
        protected virtual void ExecuteActions(SetupActionGroup actions, DatabaseGateway toDatabase)
        {
            // Both switches are static, so they stay changed for the whole process after this call
            // and are not restored here.
            AccessRightsCacheGateway.Enabled = false;
            // With pooling off, probing a database that does not exist yet does not end in an
            // exception.
            PostgreSqlDatabaseGateway.AllowUsePooling = false;//разрешим опрашивать несуществующую базу данных, без вывалона в исключение
            // The handlers are attached before Run so that the first action is already logged and
            // reported.
            actions.Running += OnActionRunning;
            actions.Completed += OnActionCompleted;
            actions.Failed += OnActionFailed;
            try
            {
                // Чтобы после выполнения конвертирования вернуть правильные региональные настройки
                ProductConfiguration.SetCurrentThreadCulture();

                // Any exception from the actions is passed on to the caller after the Failed
                // event and the log have recorded it.
                actions.Run();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so the connection is never left open by a
                // failed action.
                actions.CloseConnection();
            }
        }

        /// <summary>
        /// Обработка события ошибки выполнения действия
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnActionFailed(ActionEventArgs args)
        {
            // Hidden actions fail without writing to the log.
            if (args.Action.Visible)
                ToolkitLogger.NLog.Error($"   {Properties.Resources.ErrorSuffix}: {args.Action}");
        }

        /// <summary>
        /// Обработка события завершения выполнения действия
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnActionCompleted(ActionEventArgs args)
        {
            // Actions whose ToString is null or empty are not reported to the progress delegate;
            // both counters are always 0.
            if (!string.IsNullOrEmpty(args.Action.ToString()))
                Progress?.Invoke(args.Action.ToString(), 0, 0);
        }

        /// <summary>
        /// Обработка события начала выполнения действия
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnActionRunning(ActionEventArgs args)
        {
            // Visible actions log at Info level and hidden ones at Trace, so hidden steps appear
            // only at verbose logging.
            if (args.Action.Visible)
            {
                if (!string.IsNullOrEmpty(args.Action.ToString()))
                    ToolkitLogger.NLog.Info(args.Action.ToString());
            }
            else
                ToolkitLogger.NLog.Trace(args.Action.ToString());

            // Extra messages are indented by four spaces under the action line and are logged
            // whether or not the action is visible.
            if (args.Messages != null && args.Messages.Any())
                args.Messages.ForEach(m => ToolkitLogger.NLog.Info("    " + m));

            if (!string.IsNullOrEmpty(args.Action.ToString()))
                Progress?.Invoke(args.Action.ToString(), 0, 0);
        }
        #endregion
        #endregion
    }
}
