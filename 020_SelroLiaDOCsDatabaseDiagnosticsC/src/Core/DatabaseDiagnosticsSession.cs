/*
 * Runs a list of database diagnostic procedures one after another in a shared context, while an
 * optional background task writes a "still running" note when the informer has been quiet for a
 * while. Execute starts that task unless the informer is in silent mode, opens a context, builds
 * the procedures once from the factory for the target platform, and runs each with begin, end or
 * fail notices plus per-procedure cleanup. A cancellation ends the loop without an error, after
 * which the informing task is cancelled and awaited. Dispose releases the DatabaseInfo at most
 * once.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Factory;

    using Microsoft.Extensions.Logging;
    using Other;

    using DatabaseToolkit;

    /// <summary>
    /// Предоставляет сессию работы с процедурами диагностики БД
    /// </summary>
    public abstract class DatabaseDiagnosticsSession : IDisposable
    {
        /// <summary>
        /// Guards Dispose so DatabaseInfo is disposed at most once, however many times Dispose is
        /// called.
        /// </summary>
        private bool _disposed;



        /// <summary>
        /// Chains to the four-argument constructor first, so the null checks run before the token
        /// is stored; sessions built with the other constructor keep a default token, which can
        /// never be cancelled.
        /// </summary>
        public DatabaseDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken) : this(databaseInfo, settings, logger, informer)
        {
            CancellationToken = cancellationToken;
        }



        public DatabaseDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer)
        {
            DatabaseInfo = databaseInfo ?? throw new ArgumentNullException(nameof(databaseInfo));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Informer = informer ?? throw new ArgumentNullException(nameof(informer));
        }

        #region Session parameters

        /// <summary>
        /// Предоставляет доступ к объекту <see cref="DatabaseInfo"/>
        /// </summary>
        protected DatabaseInfo DatabaseInfo { get; set; }



        /// <summary>
        /// Определяет настройки диагностики БД
        /// </summary>
        protected DatabaseDiagnosticsSessionSettings Settings { get; set; }



        /// <summary>
        /// Определяет журнал регистрации событий
        /// </summary>
        /// <value>Предоставляет доступ к объекту <see cref="ILogger"/></value>
        protected ILogger Logger { get; set; }



        /// <summary>
        /// Определяет компонент информирования о происходящем процессе работы приложения
        /// </summary>
        /// <value>Предоставляет доступ к объекту <see cref="IInformer"/></value>
        protected IInformer Informer { get; set; }

        #endregion Session parameters

        #region Helping parameters

        /// <summary>
        /// Предоставляет токен для отмены диагностики и закрытия сессии
        /// </summary>
        protected CancellationToken CancellationToken { get; set; }



        /// <summary>
        /// Определяет список используемых процедур диагностики
        /// </summary>
        protected List<DatabaseDiagnostics> DiagnosticProcedures { get; set; }

        #endregion Helping parameters



        /// <summary>
        /// Запускает сессию работы с процедурами диагностики БД
        /// </summary>
        public virtual void Execute()
        {
            // Both stay null in silent mode; the finally block below uses null-conditional calls
            // so it works either way.
            Task informingTask = null;
            CancellationTokenSource informingAboutRunningTaskCancellationTokenSource = null;

            if (!Informer.SilentMode)
            {
                informingAboutRunningTaskCancellationTokenSource = new CancellationTokenSource();
                informingTask = GetInformingAboutRunningTask(informingAboutRunningTaskCancellationTokenSource.Token);
                // Start is required because GetInformingAboutRunningTask builds the task with new
                // Task and does not start it.
                informingTask.Start();
            }

            using (var context = DatabaseDiagnosticsContext.Create())
            {
                context.InitContext(this, DatabaseInfo, Settings, Logger, Informer, CancellationToken);

                //Создаём процедуры диагностики
                CreateDiagnosticProcedures();

                // Запускаем нужную процедуру диагностики
                try
                {
                    // A DatabaseDiagnosticsException from one procedure is reported through
                    // InfoFail and the loop moves on to the next procedure; any other exception
                    // leaves ForEach and skips the remaining procedures.
                    DiagnosticProcedures.ForEach(diagnostics =>
                    {
                        try
                        {
                            diagnostics.InfoBegin(context);
                            diagnostics.Run(context);
                            diagnostics.InfoEnd(context);
                        }
                        catch (DatabaseDiagnosticsException)
                        {
                            diagnostics.InfoFail(context);
                        }
                        catch (AggregateException ae)
                        {
                            // When an AggregateException wraps a cancellation, the
                            // OperationCanceledException is thrown on its own so the outer catch
                            // below ends the whole run quietly; any other aggregate propagates out
                            // of Execute.
                            var innerEx = ae.InnerExceptions.Where(y => y is OperationCanceledException).FirstOrDefault();
                            if (innerEx != null)
                            {
                                throw innerEx;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            // Очищаем определённые процедурой диагностики в контексте параметры, но не закрываем текущую сессию диагностики
                            diagnostics.CleanUpContext(context);
                            // Because this sits in finally, the procedure's and the context's
                            // cleanup run after success, after a reported failure and while an
                            // exception is leaving the loop.
                            context.CleanUpContext();
                        }
                    });
                }
                catch (OperationCanceledException)
                { }
                
                finally
                {
                    //Выключает задачу информирования о выполнении
                    informingAboutRunningTaskCancellationTokenSource?.Cancel();
                    //ждем выполнения задачи информирования с проверкой исключения
                    try
                    {
                        // Wait rethrows the task's outcome wrapped in an AggregateException; a
                        // cancelled task yields a TaskCanceledException, which is an
                        // OperationCanceledException and is ignored, while any other failure of
                        // the informing task is rethrown.
                        informingTask?.Wait();
                    }
                    catch (AggregateException ae)
                    {
                        var operationCanceledInnerEx = ae.InnerExceptions.Where(y => y is OperationCanceledException).Any();
                        if (!operationCanceledInnerEx)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Disposed only after the wait, so the source is not disposed while the
                        // informing task may still be observing its token.
                        informingAboutRunningTaskCancellationTokenSource?.Dispose();
                    }
                }
            }
        }



        /// <summary>
        /// Builds the list only when it is still null, so repeated Execute calls reuse the same
        /// procedure instances.
        /// </summary>
        private void CreateDiagnosticProcedures()
        {
            if (DiagnosticProcedures == null)
            {
                DiagnosticProcedures = DatabaseDiagnosticsFactory
                    .CreateMany(Settings.TargetDatabase.Platform, Settings.DiagnosticProceduresSettings)
                    .ToList();
            }
        }



        /// <summary>
        /// Информирует о том, что процедура диагностики ещё выполняется
        /// </summary>
        /// <param name="softCancellationToken">Токер для отмены</param>
        private Task GetInformingAboutRunningTask(CancellationToken softCancellationToken)
        {
            int delay;
            // The linked token fires when either the soft token, cancelled by Execute's finally,
            // or the session token is cancelled; the session token is linked only when it can be
            // cancelled.
            var cancelTokenSource = CancellationToken.CanBeCanceled ? CancellationTokenSource.CreateLinkedTokenSource(softCancellationToken, CancellationToken) : CancellationTokenSource.CreateLinkedTokenSource(softCancellationToken);
            var cancelToken = cancelTokenSource.Token;

            Task informingTask = null;
            // Returns null in silent mode; Execute calls this method only when not silent.
            if (!Informer.SilentMode)
            {
                informingTask = new Task(() =>
                {
                    object lockObject = new object();
                    while (true)
                    {
                        // Throwing with the same token that was passed to the Task constructor
                        // makes the task end in the Canceled state rather than Faulted, which
                        // Execute's wait treats as normal.
                        if (cancelToken.IsCancellationRequested)
                        {
                            cancelToken.ThrowIfCancellationRequested();
                        }

                        // For example, if the informer's last output was 5 seconds ago, a running
                        // note is written and the next check follows after 1 second; if it was 1
                        // second ago, no note is written and the loop waits 2 seconds.
                        if (DateTime.Now.Subtract(Informer.LastWorkingOutputTimeStamp).TotalSeconds >= 3)
                        {
                            lock (lockObject)
                            {
                                Informer.WriteRunningNote();
                            }

                            delay = 1;
                        }
                        else
                        {
                            delay = 2;
                        }

                        delay *= 1000;
                        if (cancelToken.CanBeCanceled)
                        {
                            // WaitOne returns as soon as the token is cancelled, so the loop
                            // reacts to cancellation without sitting out the full delay.
                            cancelToken.WaitHandle.WaitOne(delay);
                        }
                        else
                        {
                            Thread.Sleep(delay);
                        }
                    }
                }, cancelToken);
            }

            return informingTask;
        }

        /// <summary>
        /// Runs the managed cleanup and tells the garbage collector that no finalization is needed
        /// for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }



        protected virtual void Dispose(Boolean disposing)
        {
            // A call with disposing false releases nothing, because the only resource released
            // here is the managed DatabaseInfo object.
            if (_disposed || !disposing)
            {
                return;
            }

            DatabaseInfo?.Dispose();

            _disposed = true;
        }
    }
}
