using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.References.Macros
{
    /// <summary>
    /// Объект типа "Макрос"
    /// </summary>
    public abstract class Macro : SpecialReferenceObject<MacroReference>, IEntryPointProvider
    {
        #region Константы

        /// <summary>
        /// Константы, соответствующие идентификаторам параметров объекта типа "Макрос"
        /// </summary>
        public static class FieldKeys
        {
            /// <summary>
            /// Идентификатор параметра "Имя"
            /// </summary>
            public static readonly Guid Name = new Guid("8334853D-8B04-4716-B3E2-19BC0A360384");
            /// <summary>
            /// Идентификатор параметра "Комментарий"
            /// </summary>
            public static readonly Guid Comment = new Guid("9cc3c14c-3078-45d7-8618-9b5f46570d18");
            /// <summary>
            /// Идентификатор параметра "Код"
            /// </summary>
            public static readonly Guid Code = new Guid("3d654359-8567-49b3-8060-516f5f2f2ad2");
            /// <summary>
            /// Идентификатор параметра "Ссылки на сборки в .NET"
            /// </summary>
            public static readonly Guid References = new Guid("d43afbd2-46e3-45a9-8f70-8910291e40c8");
            /// <summary>
            /// Идентификатор параметра "Вести журнал выполнения макроса"
            /// </summary>
            public static readonly Guid LogRunHistory = new Guid("8362279A-A470-481A-B161-FF4F3655C1FB");
            /// <summary>
            /// Идентификатор параметра "Режим отладки"
            /// </summary>
            public static readonly Guid DebugMode = new Guid("e8c61f8e-5a3a-4b02-879c-66a7c8fff518");
        }

        /// <summary>
        /// Константы, соответствующие идентификаторам связей объектов типа "Макрос"
        /// </summary>
        public static class RelationKeys
        {
            /// <summary>
            /// Идентификатор связи "Дополнительные файлы"
            /// </summary>
            public static readonly Guid AdditionalFiles = new Guid("84a75baa-1ccd-40ef-9618-61a012dde794");
        }

        #endregion

        #region Флаги

        /// <summary>
        /// Флаг используется только для отладки
        /// </summary>
        internal static bool SuppressMacroCompileException;

        /// <summary>
        /// Возвращает признак, что скомпилированная версия используема актуальна
        /// </summary>
        public virtual bool IsCompiled => (_compiledVersion == _baseObject.ObjectInfo.Version) && (_compiledEditDate == _baseObject.ObjectInfo.EditDate);

        /// <summary>
        /// Версия, на основе которой скомпилирован последний используемый скомпилированный код
        /// </summary>
        private int _compiledVersion = -1;

        /// <summary>
        /// Дата и время последнего изменения объекта, на основе которого скомпилирован последний используемый скомпилированный код 
        /// </summary>
        private DateTime _compiledEditDate;

        #endregion

        #region Макрос

        /// <summary>
        /// Возвращает признак, что у макроса есть ограничения на количество параметров запуска макроса
        /// </summary>
        public virtual bool IsLimitedCountEntryPointParameters => true;

        /// <summary>
        /// Возвращает признак, что тип макроса - метод расширения интерфейса
        /// </summary>
        public virtual bool IsMethod => false;

        #endregion

        /// <summary>
        /// Only the macro reference creates instances, through CreateReferenceObjectForClass, which
        /// picks the concrete subclass from the object's type.
        /// </summary>
        internal Macro(MacroReference reference)
            : base(reference)
        {
        }

        #region Свойства объекта
        
        /// <summary>
        /// Тип
        /// </summary>
        public new MacroType Class => (MacroType)base.Class;

        /// <summary>
        /// Имя
        /// </summary>
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>
        /// Комментарий
        /// </summary>
        public StringParameter Comment => (StringParameter)this[FieldKeys.Comment];

        /// <summary>
        /// Код
        /// </summary>
        public StringParameter Code => (StringParameter)this[FieldKeys.Code];

        /// <summary>
        /// Ссылки на сборки в .NET
        /// </summary>
        public StringParameter References => (StringParameter)this[FieldKeys.References];

        /// <summary>
        /// Вести журнал выполнения макроса
        /// </summary>
        public BooleanParameter LogRunHistory => (BooleanParameter)this[FieldKeys.LogRunHistory];

        /// <summary>
        /// Режим отладки
        /// </summary>
        public BooleanParameter DebugMode => (BooleanParameter)this[FieldKeys.DebugMode];

        /// <summary>
        /// Дополнительные файлы
        /// </summary>
        public List<FileObject> GetAdditionalFiles()
        {
            // Returns an empty list when the link is missing, so callers never get null. Linked
            // objects that are not FileObject are dropped.
            return !TryGetObjects(RelationKeys.AdditionalFiles, out var files) ? new List<FileObject>() : files.OfType<FileObject>().ToList();
        }

        /// <summary>
        /// Возвращает список дополнительных файлов макроса
        /// </summary>
        /// <param name="token">Токен отмены</param>
        public async ValueTask<List<FileObject>> GetAdditionalFilesAsync(CancellationToken token = default)
        {
            // The tuple keeps the found flag and the objects together. When the flag is false the
            // objects are not read.
            var (containsLink, resultFiles) = await TryGetObjectsAsync(RelationKeys.AdditionalFiles, token).ConfigureAwait(false);
            return containsLink ? resultFiles.OfType<FileObject>().ToList() : new List<FileObject>();
        }

        /// <summary>
        /// Обновление версии и даты скомпилированного кода
        /// </summary>
        protected void UpdateCompiledVersion()
        {
            // Both values are recorded, and IsCompiled needs both to match. If the edit date
            // changes while the version stays the same, the code still counts as stale.
            _compiledVersion = _baseObject.ObjectInfo.Version;
            _compiledEditDate = _baseObject.ObjectInfo.EditDate;
        }

        /// <summary>
        /// Очистка версии и даты скомпилированного кода
        /// </summary>
        protected void ResetCompiledVersion()
        {
            // Zero and the default date differ from any real version and edit date pair, so
            // IsCompiled reports false until UpdateCompiledVersion runs again.
            _compiledVersion = 0;
            _compiledEditDate = default;
        }

        #endregion

        #region Выполнение макроса

        /// <summary>
        /// Выполняет макрос с метод или событием по умолчанию
        /// </summary>
        /// <param name="context">Контекст макроса</param>
        public object Run(MacroContext context)
        {
            return Run(context, null);
        }

        /// <summary>
        /// Выполняет макрос с метод или событием по умолчанию
        /// </summary>
        /// <param name="context">Контекст макроса</param>
        /// <param name="token">Токен отмены</param>
        public Task<object> RunAsync(MacroContext context, CancellationToken token = default)
        {
            return RunAsync(context, null, null, token);
        }

        /// <summary>
        /// Выполняет макрос с указанным методом
        /// </summary>
        /// <param name="context">Контекст макроса</param>
        /// <param name="entryPoint">Название метода</param>
        /// <param name="parameters">Параметры метода</param>
        public object Run(MacroContext context, string entryPoint, params object[] parameters)
        {
            // Logging state is taken before the run starts, so the duration covers the whole
            // RunImplement call, including any compilation it does.
            var (logRecord, stopWatch) = StartLogRecord(entryPoint);
            try
            {
                return RunImplement(context, entryPoint, parameters);
            }
            catch (Exception exception)
            {
                // While the debug flag is set, a compile failure returns null and is not logged.
                // The finally block still finishes the log record.
                if (exception is MacroCompileException && SuppressMacroCompileException)
                    return null;

                if (logRecord != null)
                {
                    // Only the text is attached here. The record is sent in the finally block, so
                    // the error ends up in the same record as the timing.
                    logRecord.ErrorText = GetExceptionLog(exception);
                }
                throw;
            }
            finally
            {
                FinishLogRecord(logRecord, stopWatch);
            }
        }

        /// <summary>
        /// Выполняет макрос с указанным методом
        /// </summary>
        /// <param name="context">Контекст макроса</param>
        /// <param name="entryPoint">Название метода</param>
        /// <param name="parameters">Параметры метода</param>
        /// <param name="token">Токен отмены</param>
        public async Task<object> RunAsync(MacroContext context, string entryPoint, object[] parameters, CancellationToken token = default)
        {
            // Same contract as the synchronous Run. The record is finished only after the awaited
            // work completes or fails.
            var (logRecord, stopWatch) = StartLogRecord(entryPoint);
            try
            {
                return await RunImplementAsync(context, entryPoint, parameters, token).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                if (exception is MacroCompileException && SuppressMacroCompileException)
                    return null;

                if (logRecord != null)
                {
                    logRecord.ErrorText = GetExceptionLog(exception);
                }
                throw;
            }
            finally
            {
                FinishLogRecord(logRecord, stopWatch);
            }
        }

        private (MacroRunLogEventObject record, Stopwatch stopWatch) StartLogRecord(string entryPoint)
        {
            // When logging is off, both values are null. FinishLogRecord relies on a null record
            // to skip its work, and the stopwatch is never touched.
            if (!LogRunHistory.Value)
            {
                return (null, null);
            }

            var stopWatch = new Stopwatch();
            var logRecord = new MacroRunLogEventObject();
            stopWatch.Start();
            logRecord.EventType = MacroRunLogEventType.Run;
            logRecord.StartTime = DateTime.UtcNow;
            // Identity and version are read at start, so the record reflects the macro as it was
            // when the call began.
            logRecord.UserId = Reference.Connection.ClientView.UserId;
            logRecord.User = Reference.Connection.ClientView.UserName;
            logRecord.HostId = Reference.Connection.ClientView.HostId;
            logRecord.MacroId = Id;
            logRecord.MacroName = Name;
            logRecord.MacroVersion = SystemFields.Version;
            // An empty entry point means the default method, so it is logged as "Run".
            logRecord.MethodName = string.IsNullOrEmpty(entryPoint) ? "Run" : entryPoint;
            return (logRecord, stopWatch);
        }

        private void FinishLogRecord(MacroRunLogEventObject logRecord, Stopwatch stopWatch)
        {
            if (logRecord == null)
            {
                return;
            }

            stopWatch.Stop();
            logRecord.EndTime = DateTime.UtcNow;
            // The duration is stored as Stopwatch ticks of TimeSpan, which are 100 ns units. For
            // example, 1.5 s is stored as 15,000,000.
            logRecord.Duration = stopWatch.Elapsed.Ticks;

            // The record is saved on a thread-pool thread, so the macro call does not wait for the
            // log write.
            ThreadPool.QueueUserWorkItem(SaveLogRecord, logRecord);
        }

        /// <summary>
        /// Получает тип реализующий. На нем будет происходить выполнения макроса.
        /// Имеет смысл только для типовых макросов.
        /// Т.е. можно только у тех макросов, класс которого костюмизируемый.
        /// </summary>
        public virtual Type GetMacroProviderType()
        {
            return null;
        }

        private void SaveLogRecord(object state)
        {
            try
            {
                // Any exception from saving is swallowed here. An unhandled exception on a
                // thread-pool thread would end the process.
                var connection = Reference.Connection;

                var logEventObject = state as MacroRunLogEventObject;
                connection.Logging.MacroRunLog.LogRunEvent(logEventObject);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Основной метод макроса
        /// </summary>
        /// <param name="context">Контекст макроса</param>
        /// <param name="entryPoint">Название метода</param>
        /// <param name="parameters">Параметры метода</param>
        /// <returns>Результат метода</returns>
        protected abstract object RunImplement(MacroContext context, string entryPoint, object[] parameters);

        /// <summary>
        /// Основной метод макроса
        /// </summary>
        /// <param name="context">Контекст макроса</param>
        /// <param name="entryPoint">Название метода</param>
        /// <param name="parameters">Параметры метода</param>
        /// <param name="token">Токен отмены</param>
        /// <returns>Результат метода</returns>
        protected virtual Task<object> RunImplementAsync(MacroContext context, string entryPoint, object[] parameters, CancellationToken token)
        {
            // The default async path runs synchronously on the calling thread and ignores the
            // token. Subclasses override this to get real async behaviour.
            return Task.FromResult(RunImplement(context, entryPoint, parameters));
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Проверяет на корректность описание макроса
        /// </summary>
        /// <returns>Набор обнаруженных ошибок</returns>
        public abstract MacroValidationResults Validate();

        /// <inheritdoc />
        protected override string ToStringBase()
        {
            return Name;
        }

        /// <inheritdoc />
        protected override void OnReloadObject(bool throwOnError, bool lockObject)
        {
            // Reloading may bring in new code, so the cached compiled form is dropped.
            ClearMacroCache();
        }

        /// <inheritdoc />
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            var guid = p.ParameterInfo.Guid;
            // Only Code and References affect compilation. Changes to Name, Comment or the flags
            // keep the cache.
            if (guid == FieldKeys.Code || guid == FieldKeys.References)
            {
                ClearMacroCache();
            }
        }

        /// <inheritdoc />
        protected override void OnLinkChanged(SelroLia.DOCs.Model.References.Links.LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            // Additional files take part in compilation, so adding or removing one invalidates the
            // cache before the base handling runs.
            if (link.LinkGroup.Guid == RelationKeys.AdditionalFiles)
                ClearMacroCache();

            base.OnLinkChanged(link, addedObject, removedObject);
        }

        /// <inheritdoc />
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            // In stand-alone editing the changes live on a separate changing object, and that
            // object's cache is the one that must be cleared.
            if (ChangingObject.StandAloneChanging)
                ((Macro)ChangingObject).ClearMacroCache();

            // This raises the special saved event. MacroObjectSavedArgs refuses to be raised from
            // any other reference.
            Reference.RaiseObjectChanged(new MacroObjectSavedArgs(this));
        }
        
        /// <summary>
        /// Очистка кэша руками
        /// </summary>
        internal abstract void ClearMacroCache();

        private static string GetExceptionLog(Exception exception)
        {
            var sb = new StringBuilder();
            var isInner = false;

            try
            {
                // The loop walks the InnerException chain. Each inner exception after the first is
                // separated by a blank line and an "Inner: " prefix.
                while (exception != null)
                {
                    if (isInner)
                    {
                        sb.AppendLine().AppendLine().Append("Inner: ");
                    }

                    sb.AppendLine(exception.GetType().FullName);
                    sb.Append("Message: ").AppendLine(exception.Message);
                    sb.Append("Source: ").AppendLine(exception.Source);
                    sb.AppendLine("Stack trace: ").Append(exception.StackTrace);

                    exception = exception.InnerException;
                    isInner = true;
                }

                sb.AppendLine();

                return sb.ToString();
            }
            catch
            {
                // Building the log text must never replace the exception being rethrown, so any
                // failure here yields an empty string.
                return string.Empty;
            }
        }

        #endregion
        
        /// <summary>
        /// Возвращает точки входа макроса
        /// </summary>
        public abstract IEnumerable<IEntryPoint> GetEntryPoints();
    }
}
