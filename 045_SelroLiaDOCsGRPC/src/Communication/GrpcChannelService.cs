/*
 * Runs gRPC server calls against session-bound server channels and turns every failure into an
 * RpcException for the client. The session handlers (S_IsAlive, S_Open, S_WindowsAuthentication,
 * S_Close) build a GrpcServerCallContext and go through the shared _instanceHolder to create,
 * refresh or close the session behind each call. S_GetSpn reports the target name a client uses
 * for Kerberos, taken from configuration or from the current host and domain. Derived classes pass
 * contract delegates, arguments and a GrpcServerCallContext to the protected Execute* helpers.
 * Each helper runs the delegate, wraps or streams its result, routes any exception through
 * BuildFault and disposes the context in a finally block. A lazily created MaxConcurrencyExecutor
 * queues AsyncExecute work and is released by S_Close and by Dispose.
 */
using System;
using System.Threading.Tasks;
using Grpc.Core;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services.Invocation;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.GRPC.Communication.DomainAuthentication;
using NSspi;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using System.Runtime.InteropServices;
using System.Net;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.GRPC.InstanceHolder;
using System.IO;
using ServerCallContext = SelroLia.DOCs.RPC.Server.ServerCallContext;

namespace SelroLia.DOCs.GRPC.Communication
{
    /// <summary>
    /// Покрытие методов управления сессией вызовов
    /// </summary>
    public abstract class GrpcChannelService<TChannel> : ChannelService, IGrpcChannelService, IDisposable
        where TChannel : ServiceServer
    {
        /// <summary>
        /// Активная ссылочная сессия соединения
        /// </summary>
        private readonly GrpcInstanceHolder<TChannel> _instanceHolder;
        /// <summary>
        /// Обработчик контрактов
        /// </summary>
        private MaxConcurrencyExecutor _threadExecutor;
        /// <summary>
        /// Базовое имя хоста для организации защищённого соединения
        /// </summary>
        private readonly string _spn;
        /// <summary>
        /// Строка подключения к домену для организации доменной аутентификации
        /// </summary>
        private readonly string _ldapUrl;
        /// <summary>
        /// Reads "Kerberos", "TargetNameForKerberos" and "LdapUri" when S_GetSpn or GetLdapUri
        /// runs, not once in the constructor, so each call uses the lookup result of that moment.
        /// </summary>
        private readonly ConfigurationManagerHelper _configurationManager;

        /// <summary>
        /// Инициализация оповещений сервера
        /// </summary>
        /// <param name="channel"></param>
        public abstract void SetupNotify(TChannel channel);

        /// <summary>
        /// Результат IDisposable
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Обработчик контрактов
        /// </summary>
        private MaxConcurrencyExecutor ThreadExecutor => _threadExecutor ?? (_threadExecutor = new MaxConcurrencyExecutor("GRPC server"));

        /// <summary>
        /// Конструктор сервиса
        /// </summary>
        /// <param name="sessions">Кэш сессий</param>
        /// <param name="settings">Сервисные настройки</param>
        protected GrpcChannelService(SessionCache sessions, SelroLia.DOCs.RPC.Server.ServerBuildSettings settings)
        {
            // The holder is built from the session cache and the build settings and is the single
            // owner of channel lookup, session initialisation and notify operations for every call
            // on this service. It is released in Dispose.
            _instanceHolder = GrpcInstanceHolder<TChannel>.Create(sessions, settings);

            // S_GetSpn returns this name only when the "Kerberos" setting is off. A null value is
            // returned there as an empty string.
            _spn = settings.SPN;
            // Built with a null argument and used only for the setting lookups in S_GetSpn and
            // GetLdapUri.
            _configurationManager = new ConfigurationManagerHelper(null);
            // Fallback for GetLdapUri, used only when the configured "LdapUri" value is null or
            // empty.
            _ldapUrl = settings.LdapUrl;
        }

        /// <summary>
        /// Выполнить действие на обработчике контрактов
        /// </summary>
        /// <param name="action">Действие</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AsyncExecute(Func<Task> action)
        {
            // Выполняем синхронно, чтобы случайно не изменить порядок вызовов асинхронного пула задач Grpc
            ThreadExecutor.Add(action);
        }

        /// <summary>
        /// Выполнить действие на обработчике контрактов
        /// </summary>
        /// <param name="action">Действие</param>
        /// <param name="state">Состояние действия</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AsyncExecute<TResponse>(Func<TResponse, Task> action, TResponse state)
        {
            // Выполняем синхронно, чтобы случайно не изменить порядок вызовов асинхронного пула задач Grpc
            ThreadExecutor.Add(() => action(state));
        }

        /// <summary>
        /// Получить канал и ВРЕМЕННО преобразовать для работы непосредственно в контрактах сервера и не использовать за пределами обработчиков контрактов
        /// </summary>
        /// <param name="context">Контекст вызова сервиса</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TChannel GetChannel(GrpcServerCallContext context)
        {
            // All lookup work happens in the holder. This service passes itself so the holder can
            // bind the channel to it. BuildFault instead calls GetExistingChannel, which takes
            // only the context.
            return _instanceHolder.GetChannel(this, context);
        }

        /// <summary>
        /// Обновить время последнего вызова
        /// </summary>
        /// <param name="context">Контекст вызова сервиса</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateSessionLastCallTime(GrpcServerCallContext context)
        {
            // The holder keeps the session timestamp. This service stores no call time of its own.
            _instanceHolder.UpdateSessionLastCallTime(context);
        }

        /// <summary>
        /// The override from ChannelService closes notify operations through the holder with no
        /// call context, so it covers the host as a whole. S_Close passes the context of the single
        /// closing call instead.
        /// </summary>
        protected override void OnHostStopping() => _instanceHolder.CloseNotifyOperations();

        /// <summary>
        /// Построить исключение для возврата клиенту из контрактов сервера
        /// </summary>
        /// <param name="context">Контекст вызова сервиса</param>
        private RpcException BuildFault(GrpcServerCallContext context, Exception exception)
        {
            // The fault is built from the channel already known for the context, the context
            // itself and the caught exception. Every Execute* helper and every session handler
            // except S_IsAlive and S_GetSpn throws this RpcException, so gRPC reports a status to
            // the client instead of an unhandled server error.
            return GrpcUtils.BuildFault(_instanceHolder.GetExistingChannel(context), context, exception);
        }

        /// <summary>
        /// Сброс ресурсов
        /// </summary>
        public void Dispose()
        {
            // A second Dispose returns here, so the holder and the executor are released at most
            // once per instance.
            if (Disposed)
                return;

            // The flag is set before any release, so a nested call to Dispose made during teardown
            // also stops at the guard.
            Disposed = true;

            // The holder is released first and the executor after it. Work still queued on the
            // executor may therefore run after the holder is already disposed.
            _instanceHolder.Dispose();
            // The backing field is used rather than the ThreadExecutor property, because the
            // property would create a new executor just to dispose it when none was ever used.
            _threadExecutor?.Dispose();
            // With the field cleared, any later access to ThreadExecutor (for example from
            // AsyncExecute) builds a fresh executor.
            _threadExecutor = null;
            // This is the standard dispose-pattern call. It changes behaviour only if the runtime
            // type of this instance declares a finalizer.
            GC.SuppressFinalize(this);
        }

        #region Управление сессией
        /// <summary>
        /// Обработать проверку связи
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public Task<ParametersWrapper> S_IsAlive(ParametersWrapper parameters, Grpc.Core.ServerCallContext context)
        {
            // The context carries the method name, the request parameters and the gRPC context. It
            // must be disposed on every path, which the finally block below does.
            var serverContext = new GrpcServerCallContext(nameof(S_IsAlive), parameters, context);
            try
            {
                // The two-argument overload lets the holder set up or refresh the session for this
                // caller. Any exception is swallowed, so the ping always completes successfully.
                _instanceHolder.InitializeSession(this, serverContext);
            }
            catch
            {
                // Она может быть не актуальной, но главное остаться живым
            }
            finally
            {
                // The context is disposed whether or not session initialisation threw.
                serverContext.Dispose();
            }
            // The shared static completed task is returned, so no new task is allocated for a
            // ping.
            return ParametersWrapper.TaskInstance;
        }

        /// <summary>
        /// Обработать открытие соединения
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public Task<ParametersWrapper> S_Open(ParametersWrapper parameters, Grpc.Core.ServerCallContext context)
        {
            // Same context setup as S_IsAlive, tagged with the S_Open method name.
            var serverContext = new GrpcServerCallContext(nameof(S_Open), parameters, context);
            try
            {
                // The third argument is true here, as in S_WindowsAuthentication. S_IsAlive uses
                // the two-argument form and S_Close passes false, false. Unlike S_IsAlive, a
                // failure is not swallowed and reaches the catch below.
                var session = _instanceHolder.InitializeSession(this, serverContext, true);
                // The URI is resolved on every open, so a configuration value present now
                // overrides the constructor fallback.
                string ldapUri = GetLdapUri();
                // An auth context is attached only when a URI exists and the session has none yet.
                // An existing context, such as one left by an earlier S_WindowsAuthentication
                // round, is kept. When both the configured value and the settings value are empty,
                // the session stays without one.
                if (!string.IsNullOrEmpty(ldapUri) && session.AuthServerContext == null)
                {
                    // The placeholder context stores only the resolved URI. Because
                    // S_WindowsAuthentication reuses a non-null session context, it will later
                    // call Accept on this object.
                    session.AuthServerContext = new EmptyAuthServerContext { LdapUrl = ldapUri };
                }
                // An open that succeeds returns the same shared completed task as S_IsAlive.
                return ParametersWrapper.TaskInstance;
            }
            catch (Exception exception)
            {
                // Any exception, including one from InitializeSession, is turned into an
                // RpcException before the finally block disposes the context.
                throw BuildFault(serverContext, exception);
            }
            finally
            {
                // The context is disposed after the fault is built, because BuildFault still reads
                // it.
                serverContext.Dispose();
            }
        }

        /// <summary>
        /// Взять основное имя хоста, на котором работает сервер
        /// </summary>
        /// <param name="parameters">Набор параметров</param>
        /// <param name="context">Контекст вызова сервиса</param>
        public Task<string> S_GetSpn(ParametersWrapper parameters, Grpc.Core.ServerCallContext context)
        {
            // With the "Kerberos" setting absent, the default is false and the method falls
            // through to the constructor SPN.
            if (_configurationManager.GetBoolSetting("Kerberos", false))
            {
                // An explicit target name from configuration takes priority over any computed
                // name.
                string defaultTargetName = _configurationManager.GetStringSetting("TargetNameForKerberos");
                // Without an explicit name, a non-Windows host cannot compute one, because
                // GetCurrentPrincipalName only works on Windows. That case fails here with a
                // clearer message.
                if (string.IsNullOrEmpty(defaultTargetName) && !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // No GrpcServerCallContext is built in this method, so this exception does not
                    // pass through BuildFault the way the session handlers' exceptions do.
                    throw new NotSupportedException("It is necessary to set the spn");
                }

                // On Windows with no configured name, the computed principal is used. It may be an
                // empty string if the host or domain lookup failed.
                defaultTargetName = string.IsNullOrEmpty(defaultTargetName) ? GetCurrentPrincipalName() : defaultTargetName;
                // The configured or computed name is returned as an already completed task.
                return Task.FromResult(defaultTargetName);
            }

            // With Kerberos off, the SPN from the build settings is returned, and null becomes an
            // empty string.
            return Task.FromResult(_spn ?? string.Empty);
        }

        /// <summary>
        /// Возвращает имя текущей учетной записи в системе.
        /// </summary>
        /// <returns>Имя текущей учетной записи</returns>
        /// <exception cref="NotSupportedException">Платформа не поддерживается</exception>
        private static string GetCurrentPrincipalName()
        {
            // Platform check for callers other than S_GetSpn, which already performs the same test
            // before reaching here.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Documented in the summary as the only exception this method lets out. All other
                // failures become an empty string below.
                throw new NotSupportedException("Support only Windows");
            }

            // Any failure in the DNS lookup or the domain query yields an empty string instead of
            // an exception.
            try
            {
                // The local host name is resolved through DNS to get the entry's HostName, which
                // can be a fully qualified name rather than the short machine name.
                string hostname = Dns.GetHostEntry(Dns.GetHostName()).HostName;
                // The domain comes from the account running the process, not from the host's DNS
                // suffix.
                string currentDomain = Environment.UserDomainName;
                // The name is built as host/, then the lower-cased host name, then @, then the
                // upper-cased domain. For example, host "Node1" and domain "lab" give
                // "host/node1@LAB".
                return "host/" + hostname.ToLower() + "@" + currentDomain.ToUpper();
            }
            catch
            {
                // Ошибка при определении текущей учетной записи
                return string.Empty;
            }
        }

        /// <summary>
        /// Обработать Windows-авторизацию
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="context"></param>
        public Task<ParametersWrapper<byte[]>> S_WindowsAuthentication(ParametersWrapper<byte[]> parameters, Grpc.Core.ServerCallContext context)
        {
            // Context for one round of the authentication handshake. Each round is a separate
            // unary call with its own context.
            var serverContext = new GrpcServerCallContext(nameof(S_WindowsAuthentication), parameters, context);
            // The client's security token for this round is read before the try block, from the
            // first item of the wrapper.
            byte[] clientToken = parameters.Item1;
            try
            {
                // The session is initialised the same way as in S_Open. It carries the server auth
                // context between handshake rounds.
                var session = _instanceHolder.InitializeSession(this, serverContext, true);                
                // The URI is resolved before the auth context is chosen. It is used only if a new
                // context must be created.
                string ldapUri = GetLdapUri();

                // The session's auth context is reused across rounds, and a new one is created
                // only when the session has none. A placeholder context stored earlier by S_Open
                // is therefore reused rather than replaced.
                var authServerContext = session.AuthServerContext ?? (session.AuthServerContext = AuthContexelreRio.CreateAuthServerContext(ldapUri));
                // The inner try maps one specific SSPI status to a readable error. Every other
                // failure goes to the outer handler.
                try
                {
                    // Accept consumes the client token and returns the server token to send back
                    // for this round.
                    var token = authServerContext.Accept(clientToken);
                    // A reply is sent when the handshake is complete or when there is a token for
                    // the client's next round. A first round that yields a 40-byte token with
                    // Completed false returns it. A final round that completes with an empty token
                    // also returns. Only an incomplete round with an empty token falls through to
                    // the error below.
                    if (authServerContext.Completed || token.Length > 0)
                        return Task.FromResult(ParametersWrapper.Create(token));
                }
                catch (SSPIException sspiException)
                {
                    // A denied logon becomes an InvalidOperationException with a combined message,
                    // and the SSPI exception is kept as the inner exception.
                    if (sspiException.ErrorCode == SecurityStatus.LogonDenied)
                    {
                        // The error text joins the general authorisation message and the
                        // logon-denied message, separated by ". ".
                        throw new InvalidOperationException(Messages.WindowsAuthorizationError + ". " + Messages.LogonDenied, sspiException);
                    }
                    // Every other SSPI error is rethrown with its original stack and is then
                    // turned into a fault by the outer catch.
                    throw;
                }

                // Reached only when the round neither completed nor produced a token to return.
                throw new InvalidOperationException(Messages.WindowsAuthorizationError);
            }
            catch (Exception exception)
            {
                // SSPI errors and the InvalidOperationException thrown above all become
                // RpcException faults here.
                throw BuildFault(serverContext, exception);
            }
            finally
            {
                // The context of this handshake round is disposed after the reply or the fault is
                // built. The session and its auth context stay alive for the next round.
                serverContext.Dispose();
            }
        }

        /// <summary>
        /// Взять строку подключения к контроллеру доменной аутентификации
        /// </summary>        
        private string GetLdapUri()
        {
            // The configuration value is checked first on every call, so it overrides the LdapUrl
            // from the build settings.
            string ldapUri = _configurationManager.GetStringSetting("LdapUri");

            // Null and empty configuration values are treated the same way.
            if (string.IsNullOrEmpty(ldapUri))
            {
                // The settings value is used, and null becomes an empty string, so callers get
                // either an empty string or a URI, never null.
                ldapUri = _ldapUrl ?? String.Empty;
            }

            // S_Open and S_WindowsAuthentication test this result with string.IsNullOrEmpty or
            // pass it on unchanged.
            return ldapUri;
        }
        /// <summary>
        /// Обработать закрытие соединения
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="context"></param>
        public Task<ParametersWrapper> S_Close(ParametersWrapper parameters, Grpc.Core.ServerCallContext context)
        {
            // Context for the call that tears the session down. It is disposed in the finally
            // block like the other handlers.
            var serverContext = new GrpcServerCallContext(nameof(S_Close), parameters, context);
            try
            {
                // Both flags are false here, and the result can be null, which the code below
                // allows for by skipping session.Close.
                var session = _instanceHolder.InitializeSession(this, serverContext, false, false);
                // The channel is taken from the context as a ServiceServer before the session and
                // executor are torn down, so it can be cleared last.
                var channel = serverContext.GetChannel<ServiceServer>();

                // Деактуализируем сессию и очищаем потоки
                if (session != null)
                    session.Close();
                // Only the notify operations tied to this call's gRPC context are closed.
                // OnHostStopping closes them without a context.
                _instanceHolder.CloseNotifyOperations(context);

                // Перестаём принимать вызовы
                _threadExecutor?.Dispose();
                // The field is cleared after disposal, so any later AsyncExecute on this service
                // creates a new executor through the lazy ThreadExecutor property.
                _threadExecutor = null;

                // Отключаем канал
                GrpcUtils.Clear(channel);

                // Unlike the other handlers, this one wraps the shared Instance in a new completed
                // task rather than returning TaskInstance.
                return Task.FromResult(ParametersWrapper.Instance);
            }
            catch (Exception exception)
            {
                // Failures anywhere in the teardown, including while clearing the channel, are
                // turned into an RpcException.
                throw BuildFault(serverContext, exception);
            }
            finally
            {
                // The context is disposed last, after the channel has been cleared or the fault
                // built.
                serverContext.Dispose();
            }
        }
        #endregion

        #region Кэшированные контракты вызова процедур
        /// <summary>
        /// The delegate gets the wrapper context, whose Dispose runs in finally once the returned
        /// ValueTask has finished, even when that happens asynchronously. The ValueTask is consumed
        /// exactly once: either its Result is read after a successful synchronous completion, or it
        /// is awaited. Any exception, whether thrown while starting the delegate or from the
        /// awaited task, becomes an RpcException through BuildFault.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<TResponse>(Func<ServerCallContext, ValueTask<TResponse>> call, GrpcServerCallContext context)
        {
            try
            {
                // The delegate starts on the calling thread. An exception thrown before its first
                // await lands in the catch below like any asynchronous failure.
                var task = call(context);
                // When the delegate finished synchronously, its Result is read directly and the
                // await is skipped. A faulted or cancelled ValueTask takes the await path, which
                // rethrows its exception.
                if (task.IsCompletedSuccessfully)
                {
                    // Reading Result here does not block, because the success check above
                    // guarantees the value is already there.
                    return task.Result;
                }
                else
                {
                    // ConfigureAwait(false) lets the continuation run on any thread rather than a
                    // captured context. The finally block therefore may run on a different thread
                    // from the call's start.
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                // The context is disposed exactly once, after success or after the fault is built.
                // A delegate that kept the context beyond its own ValueTask would find it already
                // disposed.
                context.Dispose();
            }
        }
        /// <summary>
        /// Same flow as ExecuteUnary, for delegates that return no value. The client always gets
        /// the shared empty wrapper Instance on success.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction(Func<ServerCallContext, ValueTask> call, GrpcServerCallContext context)
        {
            try
            {
                // The delegate starts synchronously. Its returned ValueTask is either skipped or
                // awaited, never both.
                var task = call(context);
                // A ValueTask that already completed successfully needs no await. A faulted or
                // cancelled one is awaited so that its exception is rethrown into the catch.
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                // Nothing from the delegate is returned. The reply is the shared empty wrapper.
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                // Exceptions are turned into RpcException exactly as in the value-returning form.
                throw BuildFault(context, exception);
            }
            finally
            {
                // The context is disposed after the delegate's ValueTask has settled.
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<TResponse>(Func<ServerCallContext, ValueTask<TResponse>> call, GrpcServerCallContext context)
        {
            // The wrapper variant follows the ExecuteUnary steps and differs only in putting the
            // value into a ParametersWrapper<TResponse> for contracts whose reply must travel in
            // that wrapper.
            try
            {
                // The delegate starts synchronously, and any exception it throws before awaiting
                // is caught below.
                var task = call(context);
                TResponse result;
                // The same single-consumption rule applies. The result is taken from Result when
                // it is already available, otherwise through one await.
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                // A new wrapper is allocated for each reply around the delegate's value.
                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Failures here, as in the unwrapped forms, become an RpcException carrying the
                // existing channel and the context.
                throw BuildFault(context, exception);
            }
            finally
            {
                // The context is disposed after the wrapper has been built or the fault thrown.
                context.Dispose();
            }
        }


        /// <summary>
        /// One-argument form. item1 goes to the delegate ahead of the context, so for a contract
        /// taking a single id the call is call(id, context). The fast-path, fault and disposal
        /// steps match the context-only ExecuteUnary.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, TResponse>(Func<T1, ServerCallContext, ValueTask<TResponse>> call, T1 item1, GrpcServerCallContext context)
        {
            try
            {
                // Arguments are passed in the order given, followed by the context as the last
                // parameter.
                var task = call(item1, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                // Disposal happens after the argument-taking delegate has finished.
                context.Dispose();
            }
        }
        /// <summary>
        /// One-argument, no-result form. It returns the shared empty wrapper after the delegate's
        /// ValueTask settles.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1>(Func<T1, ServerCallContext, ValueTask> call, T1 item1, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, context);
                // A faulted ValueTask is awaited so its exception reaches the catch block.
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, TResponse>(Func<T1, ServerCallContext, ValueTask<TResponse>> call, T1 item1, GrpcServerCallContext context)
        {
            try
            {
                // item1 comes first and the context last, as in the other one-argument helpers.
                var task = call(item1, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Two-argument form. For arguments a and b the delegate is invoked as call(a, b, context).
        /// All other steps match the context-only ExecuteUnary.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, TResponse>(Func<T1, T2, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, GrpcServerCallContext context)
        {
            try
            {
                // The argument order is kept exactly as received. Swapping item1 and item2 at a
                // call site would only compile if their types match.
                var task = call(item1, item2, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Two-argument, no-result form, replying with the shared empty wrapper.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2>(Func<T1, T2, ServerCallContext, ValueTask> call, T1 item1, T2 item2, GrpcServerCallContext context)
        {
            try
            {
                // The delegate receives item1, item2 and then the context.
                var task = call(item1, item2, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, TResponse>(Func<T1, T2, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, GrpcServerCallContext context)
        {
            try
            {
                // Two-argument wrapper form, wrapping the awaited or synchronous value.
                var task = call(item1, item2, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Three-argument form, invoked as call(item1, item2, item3, context). The fast path, fault
        /// building and disposal are unchanged.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, TResponse>(Func<T1, T2, T3, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Three-argument, no-result form. A faulted ValueTask still reaches BuildFault through the
        /// await.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3>(Func<T1, T2, T3, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, TResponse>(Func<T1, T2, T3, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, GrpcServerCallContext context)
        {
            try
            {
                // Three-argument wrapper form. The value is taken once, either from Result or from
                // the await, then wrapped.
                var task = call(item1, item2, item3, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Four-argument form. Each arity keeps the same layout: arguments in order, context last,
        /// single consumption of the ValueTask, BuildFault on error, disposal in finally.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, TResponse>(Func<T1, T2, T3, T4, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Four-argument, no-result form, returning the shared empty wrapper.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, TResponse>(Func<T1, T2, T3, T4, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, GrpcServerCallContext context)
        {
            try
            {
                // Four-argument wrapper form.
                var task = call(item1, item2, item3, item4, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Five-argument form, invoked as call(item1, ..., item5, context).
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, TResponse>(Func<T1, T2, T3, T4, T5, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }       
        }
        /// <summary>
        /// Five-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, TResponse>(Func<T1, T2, T3, T4, T5, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, GrpcServerCallContext context)
        {
            try
            {
                // Five-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Six-argument form. The only difference from the smaller arities is the longer argument
        /// list passed before the context.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, TResponse>(Func<T1, T2, T3, T4, T5, T6, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Six-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, TResponse>(Func<T1, T2, T3, T4, T5, T6, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, GrpcServerCallContext context)
        {
            try
            {
                // Six-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Seven-argument form, with the context as the eighth delegate parameter.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Seven-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, GrpcServerCallContext context)
        {
            try
            {
                // Seven-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, item7, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Eight-argument form, with the context as the ninth delegate parameter.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Eight-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, GrpcServerCallContext context)
        {
            try
            {
                // Eight-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Nine-argument form.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Nine-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, GrpcServerCallContext context)
        {
            try
            {
                // Nine-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Ten-argument form.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Ten-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, GrpcServerCallContext context)
        {
            try
            {
                // Ten-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Eleven-argument form.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Eleven-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, GrpcServerCallContext context)
        {
            try
            {
                // Eleven-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Twelve-argument form, the largest unary arity here. A contract with more arguments has
        /// no matching helper among these overloads.
        /// </summary>
        protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, context);
                if (task.IsCompletedSuccessfully)
                {
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Twelve-argument, no-result form.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteUnaryAction<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, GrpcServerCallContext context)
        {
            try
            {
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return ParametersWrapper.Instance;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteUnaryWrapper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ServerCallContext, ValueTask<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, GrpcServerCallContext context)
        {
            try
            {
                // Twelve-argument wrapper form.
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }


        /// <summary>
        /// Client-streaming call. The delegate receives a reader over the incoming wrapped items
        /// and produces one reply. The reader is built over the request stream and the gRPC
        /// context, so it can see that context's state while reading. Its use ends when the
        /// delegate's ValueTask settles and the wrapper context is disposed.
        /// </summary>
        protected async Task<TResponse> ExecuteClientStream<TRequest, TResponse>(Func<RequestReader<TRequest>, ServerCallContext, ValueTask<TResponse>> call, IAsyncStreamReader<ParametersWrapper<TRequest>> requestStream, GrpcServerCallContext context)
        {
            try
            {
                // Each incoming item arrives as ParametersWrapper<TRequest>. The reader hands the
                // delegate RequestReader<TRequest> access, so contract code does not deal with the
                // wrapper type.
                var requestReader = new GrpcRequestReader<TRequest>(requestStream, context.GrpcContext);
                var task = call(requestReader, context);
                if (task.IsCompletedSuccessfully)
                {
                    // A delegate that finished synchronously, for example after the client sent no
                    // items and the reader ended at once, returns without an await.
                    return task.Result;
                }
                else
                {
                    return await task.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                // The context is disposed only after the delegate has finished reading, or after
                // the fault is built.
                context.Dispose();
            }
        }
        /// <summary>
        /// Упаковать результат в обертку
        /// </summary>
        protected async Task<ParametersWrapper<TResponse>> ExecuteClientStreamWrapper<TRequest, TResponse>(Func<RequestReader<TRequest>, ServerCallContext, ValueTask<TResponse>> call, IAsyncStreamReader<ParametersWrapper<TRequest>> requestStream, GrpcServerCallContext context)
        {
            try
            {
                // Wrapper variant of the client-streaming helper. It reads the same way and wraps
                // the single reply in a new ParametersWrapper<TResponse>.
                var requestReader = new GrpcRequestReader<TRequest>(requestStream, context.GrpcContext);
                var task = call(requestReader, context);
                TResponse result;
                if (task.IsCompletedSuccessfully)
                {
                    result = task.Result;
                }
                else
                {
                    result = await task.ConfigureAwait(false);
                }

                // The wrapped reply is the single unary response sent after the client's stream
                // has been consumed.
                return new ParametersWrapper<TResponse>(result);
            }
            catch (Exception exception)
            {
                // Формирование ошибки вызова контракта
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }


        /// <summary>
        /// Server-streaming call. The delegate writes any number of items through the response
        /// writer, and the gRPC call finishes when this method returns. The context is disposed
        /// once the delegate's ValueTask settles, so the writer should not be used after that.
        /// </summary>
        protected async Task ExecuteServerStream<TResponse>(Func<ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                // The writer wraps the gRPC response stream and gRPC context. Each item the
                // delegate writes goes out as ParametersWrapper<TResponse>.
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(responseWriter, context);
                // Only an incomplete or failed ValueTask is awaited. A successful synchronous
                // write loop ends the call immediately.
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                // An exception raised after some items were already written still ends the call
                // with an RpcException.
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// One-argument server-streaming form. item1 is followed by the writer and then the
        /// context, so the call is call(item1, writer, context).
        /// </summary>
        protected async Task ExecuteServerStream<T1, TResponse>(Func<T1, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                // Each overload builds its own writer for this single call.
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Two-argument server-streaming form, with the arguments ahead of the writer and the
        /// context.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, TResponse>(Func<T1, T2, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Three-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, TResponse>(Func<T1, T2, T3, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Four-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, TResponse>(Func<T1, T2, T3, T4, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Five-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, TResponse>(Func<T1, T2, T3, T4, T5, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Six-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, TResponse>(Func<T1, T2, T3, T4, T5, T6, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Seven-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, item7, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Eight-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Nine-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Ten-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Eleven-argument server-streaming form.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Twelve-argument server-streaming form, the largest arity offered for streamed replies.
        /// </summary>
        protected async Task ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                var task = call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }


        /// <summary>
        /// Duplex streaming. The delegate gets a reader and a writer over the two directions of one
        /// call and can read and write in any interleaving. The call ends when the delegate's
        /// ValueTask settles, after which the context is disposed.
        /// </summary>
        protected async Task ExecuteDuplexStream<TRequest, TResponse>(Func<RequestReader<TRequest>, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, IAsyncStreamReader<ParametersWrapper<TRequest>> requestStream, IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                // The reader and the writer share the same gRPC context, so cancellation of the
                // call affects both directions.
                var requestReader = new GrpcRequestReader<TRequest>(requestStream, context.GrpcContext);
                var responseWriter = new GrpcResponseWriter<TResponse>(responseStream, context.GrpcContext);
                // The delegate's parameter order is the reader, then the writer, then the context.
                var task = call(requestReader, responseWriter, context);
                if (!task.IsCompletedSuccessfully)
                {
                    await task.ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Long-lived notification call. The caller's writer is attached to this call's response
        /// stream, and the handler then waits until the holder reports that the session is no
        /// longer actual. While it waits, the stream stays open for notifications written through
        /// that writer. The writer passed in must be a GrpcNotifyWriter&lt;TRequest&gt;, because it
        /// is cast to that type both here and in finally.
        /// </summary>
        protected async Task ExecuteNotify<TRequest>(NotifyWriter<TRequest> writer, IServerStreamWriter<ParametersWrapper<TRequest>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                ((GrpcNotifyWriter<TRequest>)writer).SetCall(responseStream, context);
                // Отмена могла произойти в момент начала вызова
                if (context.GrpcContext.CancellationToken.IsCancellationRequested)
                    return;

                // The call stays open until the holder's wait for this context completes. When
                // this method returns, the gRPC call and its stream end.
                await _instanceHolder.WaitUntilActual(context).ConfigureAwait(false);
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                ((GrpcNotifyWriter<TRequest>)writer).Close();
                // The writer is closed before the context is disposed, so it is detached from the
                // stream even when the call was cancelled early or faulted.
                context.Dispose();
            }
        }
        /// <summary>
        /// Non-generic notification form for notifications without a payload type. The response
        /// stream carries plain ParametersWrapper items, and the writer must be a GrpcNotifyWriter.
        /// </summary>
        protected async Task ExecuteNotifyAction(NotifyWriter writer, IServerStreamWriter<ParametersWrapper> responseStream, GrpcServerCallContext context)
        {
            try
            {
                ((GrpcNotifyWriter)writer).SetCall(responseStream, context);
                // Отмена могла произойти в момент начала вызова
                if (context.GrpcContext.CancellationToken.IsCancellationRequested)
                    return;

                // As in the generic form, the call stays open until the holder's wait for this
                // session completes.
                await _instanceHolder.WaitUntilActual(context).ConfigureAwait(false);
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                ((GrpcNotifyWriter)writer).Close();
                // Disposal follows the writer Close, in the same order as the generic notification
                // helper.
                context.Dispose();
            }
        }


        /// <summary>
        /// Feedback channel. One call carries TRequest items from server to client on the response
        /// stream and TResponse items from client to server on the request stream. Both streams are
        /// attached to the writer, which must be a GrpcFeedbackWriter&lt;TRequest, TResponse&gt;,
        /// and the handler then holds the call open until the holder's wait completes.
        /// </summary>
        protected async Task ExecuteFeedback<TRequest, TResponse>(FeedbackWriter<TRequest, TResponse> writer, IAsyncStreamReader<ParametersWrapper<TResponse>> requestStream, IServerStreamWriter<ParametersWrapper<TRequest>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                ((GrpcFeedbackWriter<TRequest, TResponse>)writer).SetCall(requestStream, responseStream, context);
                // Отмена могла произойти в момент начала вызова
                if (context.GrpcContext.CancellationToken.IsCancellationRequested)
                    return;

                // Until this wait completes, both directions stay attached to the writer. If
                // cancellation was already requested, the check before this skips the wait
                // altogether.
                await _instanceHolder.WaitUntilActual(context).ConfigureAwait(false);
                return;
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                ((GrpcFeedbackWriter<TRequest, TResponse>)writer).Close();
                // The writer is closed first, then the context is disposed, the same order as the
                // notification helpers.
                context.Dispose();
            }
        }


        /// <summary>
        /// Byte-message upload. The incoming ArraySegment&lt;byte&gt; chunks are presented to the
        /// delegate as one readable Stream. The stream is disposed by the using block as soon as
        /// the delegate's ValueTask settles, and only after that is the context disposed, so the
        /// delegate has to finish reading within its own task.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteRequestMessage(Func<Stream, ServerCallContext, ValueTask> call, IAsyncStreamReader<ParametersWrapper<ArraySegment<byte>>> requestStream, GrpcServerCallContext context)
        {
            try
            {
                // This byte stream takes no cancellation token of its own, unlike the typed
                // RequestStream used by the overloads below.
                using (var dataStream = new ByteRequestStream(requestStream))
                {
                    var task = call(dataStream, context);
                    if (!task.IsCompletedSuccessfully)
                    {
                        await task.ConfigureAwait(false);
                    }
                    // After the upload is consumed, the reply is the shared empty wrapper.
                    return ParametersWrapper.Instance;
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Typed upload. The leading TRequest value is read from the stream first, and the delegate
        /// then receives that value together with the remaining content as a Stream. The stream
        /// observes the call's cancellation token.
        /// </summary>
        protected async Task<ParametersWrapper> ExecuteRequestMessage<TRequest>(Func<TRequest, Stream, ServerCallContext, ValueTask> call, IAsyncStreamReader<GrpcMessage<TRequest>> requestStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new RequestStream<TRequest>(requestStream, context.GrpcContext.CancellationToken))
                {
                    // The data must be fully obtained before the delegate runs, because the
                    // delegate signature takes the TRequest value as its first argument.
                    var taskData = dataStream.GetDataAsync();
                    TRequest data;
                    // Reading the leading value uses the same fast path as the delegate call:
                    // Result when it is already available, otherwise one await.
                    if (taskData.IsCompletedSuccessfully)
                    {
                        data = taskData.Result;
                    }
                    else
                    {
                        data = await taskData.ConfigureAwait(false);
                    }

                    // The delegate reads the rest of the content from dataStream, which stays open
                    // until its ValueTask settles.
                    var task = call(data, dataStream, context);
                    if (!task.IsCompletedSuccessfully)
                    {
                        await task.ConfigureAwait(false);
                    }
                    return ParametersWrapper.Instance;
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Byte-message upload that returns a typed result. The stream is disposed when the using
        /// block exits, after the result has been obtained.
        /// </summary>
        protected async Task<TResponse> ExecuteRequestMessage<TResponse>(Func<Stream, ServerCallContext, ValueTask<TResponse>> call, IAsyncStreamReader<ParametersWrapper<ArraySegment<byte>>> requestStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new ByteRequestStream(requestStream))
                {
                    // The returned value goes to the client unwrapped, unlike the
                    // ParametersWrapper reply of the no-result form.
                    var task = call(dataStream, context);

                    if (task.IsCompletedSuccessfully)
                    {
                        return task.Result;
                    }
                    else
                    {
                        return await task.ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Typed upload with a typed result. The leading data comes first, then the delegate with
        /// data, stream and context, and the result is returned as is.
        /// </summary>
        protected async Task<TResponse> ExecuteRequestMessage<TRequest, TResponse>(Func<TRequest, Stream, ServerCallContext, ValueTask<TResponse>> call, IAsyncStreamReader<GrpcMessage<TRequest>> requestStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new RequestStream<TRequest>(requestStream, context.GrpcContext.CancellationToken))
                {
                    // The same leading read as in the no-result typed upload, bound to the call's
                    // cancellation token.
                    var taskData = dataStream.GetDataAsync();
                    TRequest data;
                    if (taskData.IsCompletedSuccessfully)
                    {
                        data = taskData.Result;
                    }
                    else
                    {
                        data = await taskData.ConfigureAwait(false);
                    }

                    // The delegate's result is returned from inside the using block, so the stream
                    // is disposed only after the value has been obtained.
                    var task = call(data, dataStream, context);

                    if (task.IsCompletedSuccessfully)
                    {
                        return task.Result;
                    }
                    else
                    {
                        return await task.ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }


        /// <summary>
        /// Byte-message download. The delegate supplies a Stream, and ServerMessages.WriteAsync
        /// sends its content over the response stream as ArraySegment&lt;byte&gt; chunks under the
        /// call's cancellation token. Ownership of the stream passes to this helper, which disposes
        /// it after the write.
        /// </summary>
        protected async Task ExecuteResponseMessage(Func<ServerCallContext, ValueTask<Stream>> call, IServerStreamWriter<ParametersWrapper<ArraySegment<byte>>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var task = call(context);
                // The stream is obtained once, from Result or from a single await, before the
                // write begins.
                Stream dataStream;
                if (task.IsCompletedSuccessfully)
                {
                    dataStream = task.Result;
                }
                else
                {
                    dataStream = await task.ConfigureAwait(false);
                }

                // The using block disposes the delegate's stream after the write, whether the
                // write succeeds, fails or is cancelled.
                using (dataStream)
                {
                    // The method finishes only when every chunk has been written or the token is
                    // cancelled. A cancelled write reaches the catch and becomes a fault.
                    await ServerMessages.WriteAsync(responseStream, dataStream, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                    return;
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Typed message download. The delegate returns a Message&lt;TResponse&gt;, which is
        /// written to a stream of GrpcMessage&lt;TResponse&gt; and then disposed by this helper.
        /// </summary>
        protected async Task ExecuteResponseMessage<TResponse>(Func<ServerCallContext, ValueTask<Message<TResponse>>> call, IServerStreamWriter<GrpcMessage<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                var task = call(context);
                Message<TResponse> message;
                if (task.IsCompletedSuccessfully)
                {
                    message = task.Result;
                }
                else
                {
                    message = await task.ConfigureAwait(false);
                }

                // The message is disposed after the write completes or fails, so the delegate must
                // not reuse it after returning it.
                using (message)
                {
                    // The typed WriteAsync overload is used here, sending the message over the
                    // GrpcMessage<TResponse> stream under the same cancellation token.
                    await ServerMessages.WriteAsync(responseStream, message, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                    return;
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Download driven by a unary request. The request value is unwrapped from Item1 and given
        /// to the delegate, and the returned Stream is sent in byte chunks as in the parameterless
        /// form.
        /// </summary>
        protected async Task ExecuteResponseMessage<TRequest>(Func<TRequest, ServerCallContext, ValueTask<Stream>> call, ParametersWrapper<TRequest> request, IServerStreamWriter<ParametersWrapper<ArraySegment<byte>>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                // Only Item1 of the request wrapper reaches the delegate.
                var task = call(request.Item1, context);
                Stream dataStream;
                if (task.IsCompletedSuccessfully)
                {
                    dataStream = task.Result;
                }
                else
                {
                    dataStream = await task.ConfigureAwait(false);
                }

                using (dataStream)
                {
                    await ServerMessages.WriteAsync(responseStream, dataStream, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                    return;
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Typed download driven by a unary request. Item1 goes to the delegate, and the resulting
        /// Message&lt;TResponse&gt; is written and then disposed.
        /// </summary>
        protected async Task ExecuteResponseMessage<TRequest, TResponse>(Func<TRequest, ServerCallContext, ValueTask<Message<TResponse>>> call, ParametersWrapper<TRequest> request, IServerStreamWriter<GrpcMessage<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                // As in the byte form, the wrapper is unpacked to its first item before the
                // delegate is called.
                var task = call(request.Item1, context);
                Message<TResponse> message;
                if (task.IsCompletedSuccessfully)
                {
                    message = task.Result;
                }
                else
                {
                    message = await task.ConfigureAwait(false);
                }

                using (message)
                {
                    await ServerMessages.WriteAsync(responseStream, message, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                    return;
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }


        /// <summary>
        /// Byte stream in and byte stream out on one call. The delegate reads the uploaded Stream
        /// and returns a Stream to send back. The nested using blocks dispose the outgoing stream
        /// first and the incoming stream second, both before the context.
        /// </summary>
        protected async Task ExecuteDuplexMessage(Func<Stream, ServerCallContext, ValueTask<Stream>> call, IAsyncStreamReader<ParametersWrapper<ArraySegment<byte>>> requestStream, IServerStreamWriter<ParametersWrapper<ArraySegment<byte>>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new ByteRequestStream(requestStream))
                {
                    // The delegate may still be reading the incoming stream when it returns its
                    // reply stream. The incoming stream stays open until the reply has been
                    // written.
                    var task = call(dataStream, context);
                    Stream dataToSend;
                    if (task.IsCompletedSuccessfully)
                    {
                        dataToSend = task.Result;
                    }
                    else
                    {
                        dataToSend = await task.ConfigureAwait(false);
                    }

                    // The reply stream is written in chunks and then disposed, all while the
                    // incoming stream is still open.
                    using (dataToSend)
                        await ServerMessages.WriteAsync(responseStream, dataToSend, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Typed request with a streamed reply. The leading TRequest is read first, the delegate
        /// receives it with the remaining incoming content, and its returned Stream is sent back in
        /// byte chunks.
        /// </summary>
        protected async Task ExecuteDuplexMessage<TRequest>(Func<TRequest, Stream, ServerCallContext, ValueTask<Stream>> call, IAsyncStreamReader<GrpcMessage<TRequest>> requestStream, IServerStreamWriter<ParametersWrapper<ArraySegment<byte>>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new RequestStream<TRequest>(requestStream, context.GrpcContext.CancellationToken))
                {
                    // The leading value is awaited before the delegate runs, so a cancelled or
                    // faulted read skips the delegate entirely.
                    var taskData = dataStream.GetDataAsync();
                    TRequest data;
                    if (taskData.IsCompletedSuccessfully)
                    {
                        data = taskData.Result;
                    }
                    else
                    {
                        data = await taskData.ConfigureAwait(false);
                    }

                    // The delegate gets the parsed value, the stream holding the rest of the
                    // upload, and the context, in that order.
                    var task = call(data, dataStream, context);
                    Stream dataToSend;
                    if (task.IsCompletedSuccessfully)
                    {
                        dataToSend = task.Result;
                    }
                    else
                    {
                        dataToSend = await task.ConfigureAwait(false);
                    }

                    // The reply is written and disposed inside the request stream's using block,
                    // so both close before the context is disposed.
                    using (dataToSend)
                        await ServerMessages.WriteAsync(responseStream, dataToSend, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Byte upload with a typed reply. The delegate reads the raw Stream and returns a
        /// Message&lt;TResponse&gt;, which is written over a GrpcMessage&lt;TResponse&gt; stream
        /// and then disposed.
        /// </summary>
        protected async Task ExecuteDuplexMessage<TResponse>(Func<Stream, ServerCallContext, ValueTask<Message<TResponse>>> call, IAsyncStreamReader<ParametersWrapper<ArraySegment<byte>>> requestStream, IServerStreamWriter<GrpcMessage<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new ByteRequestStream(requestStream))
                {
                    // The reply message is obtained once, either synchronously or through a single
                    // await.
                    var task = call(dataStream, context);

                    Message<TResponse> dataToSend;
                    if (task.IsCompletedSuccessfully)
                    {
                        dataToSend = task.Result;
                    }
                    else
                    {
                        dataToSend = await task.ConfigureAwait(false);
                    }

                    // The message is disposed before the request stream, following the nesting of
                    // the two using blocks.
                    using (dataToSend)
                    {
                        await ServerMessages.WriteAsync(responseStream, dataToSend, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                context.Dispose();
            }
        }
        /// <summary>
        /// Typed in both directions. The leading TRequest is read, the delegate receives it with
        /// the remaining upload, and its Message&lt;TResponse&gt; is written back and disposed.
        /// </summary>
        protected async Task ExecuteDuplexMessage<TRequest, TResponse>(Func<TRequest, Stream, ServerCallContext, ValueTask<Message<TResponse>>> call, IAsyncStreamReader<GrpcMessage<TRequest>> requestStream, IServerStreamWriter<GrpcMessage<TResponse>> responseStream, GrpcServerCallContext context)
        {
            try
            {
                using (var dataStream = new RequestStream<TRequest>(requestStream, context.GrpcContext.CancellationToken))
                {
                    // The leading read runs under the call's cancellation token, passed when the
                    // stream is created.
                    var taskData = dataStream.GetDataAsync();
                    TRequest data;
                    if (taskData.IsCompletedSuccessfully)
                    {
                        data = taskData.Result;
                    }
                    else
                    {
                        data = await taskData.ConfigureAwait(false);
                    }

                    // The delegate runs only after the leading value has been read in full.
                    var task = call(data, dataStream, context);
                    Message<TResponse> dataToSend;
                    if (task.IsCompletedSuccessfully)
                    {
                        dataToSend = task.Result;
                    }
                    else
                    {
                        dataToSend = await task.ConfigureAwait(false);
                    }

                    // Disposal order is the reply message, then the request stream, then the
                    // context in finally.
                    using (dataToSend)
                    {
                        await ServerMessages.WriteAsync(responseStream, dataToSend, context.GrpcContext.CancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                throw BuildFault(context, exception);
            }
            finally
            {
                // Every helper ends with this disposal, so each GrpcServerCallContext handed to a
                // helper is released exactly once by that helper.
                context.Dispose();
            }
        }
        #endregion
    }
}
