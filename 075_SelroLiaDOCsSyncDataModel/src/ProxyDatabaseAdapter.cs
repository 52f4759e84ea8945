/*
 * Runs database work in a separate helper process and reaches it over a named-pipe RPC client. The
 * helper is started on first use by GetServiceAsync, which passes it the settings as one quoted
 * argument, waits for it to be ready and opens a channel whose pipe name contains the process id.
 * Every query method first gets that client and then forwards its arguments to the matching remote
 * call. When the channel faults or closes and no longer exists, or when the adapter is disposed,
 * the helper process is killed so the next call starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model.Service;

namespace SelroLia.DOCs.SyncData.Model
{
	/// <summary>
	/// Db updater implementation using RPC service
	/// </summary>
	internal sealed class ProxyDatabaseAdapter : DatabaseAdapter
	{
		internal const string ServiceName = "SelroLiaDOCsSyncDataService";
		/// <summary>
		/// Operation timeout applied to every call on the opened channel.
		/// </summary>
		private static readonly TimeSpan _timeout = TimeSpan.FromHours(1);
		/// <summary>
		/// How long Windows startup may take before the helper is given up and killed.
		/// </summary>
		private static readonly TimeSpan _startProcessTimeout = TimeSpan.FromMinutes(2);
		/// <summary>
		/// Interval between exit checks while waiting for the startup event.
		/// </summary>
		private static readonly TimeSpan _checkExitedDelay = TimeSpan.FromSeconds(1);

		private readonly CommunicationMode _communication;
		private readonly DataSerializerAlgorithm _dataSerializer;

		/// <summary>
		/// Set by the first ExecuteModifyQueryAsync, so the schema is sent at most once per
		/// adapter.
		/// </summary>
		private bool _isSchemaTransferred;
		/// <summary>
		/// Process and client of the running helper; null until the first call and again after
		/// Dispose.
		/// </summary>
		private ServiceInfo _service;

		public ProxyDatabaseAdapter(CommunicationMode communication, DataSerializerAlgorithm dataSerializer, string connectionString, ProcessPlatforms platform, bool createNewDatabase, bool advancedLogging, bool isOnClientSide) : 
			base(connectionString, createNewDatabase, advancedLogging, isOnClientSide)
		{
			_communication = communication;
			_dataSerializer = dataSerializer;
			Platform = platform;
		}

		/// <summary>
		/// Chooses the helper executable: x32 or x64, and any other value throws
		/// NotSupportedException when connecting.
		/// </summary>
		public ProcessPlatforms Platform { get; }

		protected override async ValueTask<DatabaseInfo> ReadSchemaAsync(CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			var result = await client.GetSchemaAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			// A null schema from the service stays null instead of being converted.
			return result?.Convert();
		}

		public override async ValueTask ModifyTableAsync(Table table, int timeout, CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			await client.UpdateTableAsync(table, timeout, token).ConfigureAwait(continueOnCapturedContext: false);
		}

		public override async ValueTask<DynamicDataSet> ExecuteSelectQueryAsync(TableReadSettings settings, int timeout, CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			return await client.ExecuteSelectQueryAsync(settings, timeout, token).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Starts a duplex stream whose first request carries the settings and packet size. After
		/// each received part the callback runs, and only then is an empty ChunkSelectData request
		/// written, so one part is handled at a time; the loop ends when the response stream ends.
		/// </summary>
		public override async ValueTask ExecuteChunkSelectQueryAsync(TableReadSettings settings, Func<DynamicDataSet, ValueTask> onPartLoaded, int packetSize, int timeout, CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			using var call = client.ExecuteChunkSelectQuery(token);
			await call.Request.WriteAsync(new ChunkInitSelectData(settings, packetSize, timeout)).ConfigureAwait(continueOnCapturedContext: false);

			while (await call.Response.MoveNextAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				await onPartLoaded(call.Response.Current).ConfigureAwait(continueOnCapturedContext: false);
				await call.Request.WriteAsync(new ChunkSelectData()).ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		public override async ValueTask<int> ExecuteSelectScalarQueryAsync(SelectQueryOptions option, string idColumnName, int timeout, CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			return await client.ExecuteSelectScalarQueryAsync(option, idColumnName, timeout, token).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// The table info is not passed on; the call goes to the overload that takes only the
		/// options.
		/// </summary>
		public override ValueTask<int> ExecuteSelectScalarQueryAsync(TableInfo tableInfo, SelectQueryOptions option, string idColumnName, int timeout, CancellationToken token)
		{
			return ExecuteSelectScalarQueryAsync(option, idColumnName, timeout, token);
		}

		public override async ValueTask ExecuteModifyQueryAsync(DynamicDataSet data, int timeout, CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);

			if (!_isSchemaTransferred)
			{
				_isSchemaTransferred = true;

				// The schema is sent only for a new database; otherwise serviceData is null and
				// nothing is sent. The flag was already set above, so an exception here is not
				// followed by a second attempt.
				var serviceData = CreateNewDatabase ? (await GetSchemaAsync(token).ConfigureAwait(continueOnCapturedContext: false))?.ToServiceData() : null;
				if (serviceData != null)
				{
					await client.SetSchemaAsync(serviceData, token).ConfigureAwait(continueOnCapturedContext: false);
				}
			}

			// Builds per-table tags keyed by table name; two tables with the same name make Add
			// throw. Keys and Columns are copied only when they are non-empty HashSet<string>
			// values, otherwise left unset.
			var tables = new Dictionary<string, TableTags>(data.Tables.Count);
			foreach (var table in data.Tables)
			{
				var tags = new TableTags();
				tables.Add(table.Name, tags);
				var tableTags = table.Tags;

				if (tableTags.TryGetValue("Keys", out var list) && list is HashSet<string> keys && keys.Count > 0)
				{
					tags.Keys = keys;
				}

				if (tableTags.TryGetValue("Columns", out list) && list is HashSet<string> columns && columns.Count > 0)
				{
					tags.Columns = columns;
				}
			}

			await client.ExecuteModifyQueryAsync(data, tables, timeout, token).ConfigureAwait(continueOnCapturedContext: false);
		}

		public override async ValueTask ExecuteDeleteQueryAsync(DynamicDataSet data, int timeout, CancellationToken token)
		{
			var client = await GetServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			await client.ExecuteDeleteQueryAsync(data, timeout, token).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Kills the helper before disposing the base; a later call to GetServiceAsync starts a new
		/// helper.
		/// </summary>
		public override void Dispose()
		{
			if (_service != null)
			{
				CloseProcess(_service.Process);
				_service = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Computed once and cached; also used as the helper's working directory.
		/// </summary>
		private static string AssemblyDirectory => _assemblyDirectory ?? (_assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
		private static string _assemblyDirectory;

		private static Process StartProcess(string filePath, string args)
		{
			// Starts the helper hidden and without the shell so that no console window appears.
			return Process.Start(new ProcessStartInfo(filePath, args)
			{
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				UseShellExecute = false,
				WorkingDirectory = AssemblyDirectory
			});
		}

		private async ValueTask<SyncDataClient> GetServiceAsync(CancellationToken token)
		{
			// Connects lazily; a closed or faulted channel also leads to a new helper.
			if (!IsServiseOpened())
			{
				_service = await ConnectToServiceAsync(token).ConfigureAwait(continueOnCapturedContext: false);
			}

			return _service?.Client;
		}

		private async ValueTask<ServiceInfo> ConnectToServiceAsync(CancellationToken token)
		{
			Process process = null;

			try
			{
				var guid = Guid.NewGuid();
				var osPid = CurrentOperatingSystem.GetProcessId();

				var fileName = Platform switch
				{
					ProcessPlatforms.x32 => "SelroLia.DOCs.SyncData.Provider.exe",
					ProcessPlatforms.x64 => "SelroLia.DOCs.SyncData.Provider.x64.exe",
					_ => throw new NotSupportedException(Platform.EnumToString())
				};
				var filePath = Path.Combine(AssemblyDirectory, fileName);
				var connectionString = ConnectionString.Replace("\"", "\\\"").Replace("|", "\\|");
				// Backslashes at the end are doubled, so that they stay text before the closing quote.
				connectionString += new string('\\', connectionString.Length - connectionString.TrimEnd('\\').Length);
				// Packs the settings into one quoted, pipe-separated argument; the enums go as
				// integers and the booleans as True or False. For a connection string ending in
				// C:\db\ the trailing backslash is doubled, giving ...|True|False|False|C:\db\\"
				// at the end.
				var args = "\"" + string.Join("|", osPid, guid, (int) _communication, (int) _dataSerializer, CreateNewDatabase, AdvancedLogging, IsOnClientSide, connectionString) + "\"";

				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					// A manual-reset event named after the fresh guid, which also goes into the
					// arguments, marks that the helper is ready.
					using var waitHandle = new EventWaitHandle(initialState: false, EventResetMode.ManualReset, $"{ServiceName}_{guid}");
					waitHandle.Reset();
					var start = DateTime.Now;
					process = StartProcess(filePath, args);
					// Polls once a second: fails if the helper has exited or two minutes have
					// passed since start, and stops waiting as soon as the event is set.
					while (!waitHandle.WaitOne(_checkExitedDelay, exitContext: false))
					{
						if (process.HasExited)
						{
							throw new InvalidOperationException($"process has exited: {process.ExitCode}, file path: {filePath}");
						}

						if (DateTime.Now - start > _startProcessTimeout)
						{
							throw new InvalidOperationException($"timeout: {_startProcessTimeout}, file path: {filePath}");
						}
					}
				}
				else
				{
					process = StartProcess(filePath, args);

					// No named event is used here; the helper gets a fixed one-second delay before
					// the pipe is opened.
					await Task.Delay(1000, token).ConfigureAwait(continueOnCapturedContext: false);
				}

				// The pipe name is the service name followed by the helper's process id.
				var settings = ClientSettings.NamedPipe($"{ServiceName}{process.Id}", _communication, _dataSerializer);
				var client = ServiceManager.Create<SyncDataClient>(settings);
				// Closed and Faulted share one handler that tears the helper down.
				client.Channel.Faulted += ServiceFaulted;
				client.Channel.Closed += ServiceFaulted;
				client.Channel.OperationTimeout = _timeout;

				await client.Channel.OpenAsync().ConfigureAwait(continueOnCapturedContext: false);

				return new ServiceInfo(process, client);
			}
			catch
			{
				// Kills any helper already started when a timeout, early exit or failed open
				// occurs; process is still null if the failure came before the start.
				CloseProcess(process);
				throw;
			}
		}

		/// <summary>
		/// Disposes only when the channel no longer exists, so a Closed event for a channel that is
		/// still present does nothing.
		/// </summary>
		private void ServiceFaulted(object sender, EventArgs e)
		{
			if (!IsServiseOpened())
			{
				Dispose();
			}
		}

		/// <summary>
		/// True while the channel exists (any state up to Watchdog: opened, running); a closing,
		/// closed or faulted channel forces a fresh helper on the next call.
		/// </summary>
		private bool IsServiseOpened() => _service != null && _service.Client.IsServiceExists();

		/// <summary>
		/// Pairs the helper process with its client so both are kept and dropped together.
		/// </summary>
		private sealed class ServiceInfo
		{
			public readonly Process Process;
			public readonly SyncDataClient Client;

			public ServiceInfo(Process process, SyncDataClient client)
			{
				Process = process;
				Client = client;
			}
		}

		/// <summary>
		/// The debugger treats this method as non-user code, so stepping passes over it.
		/// </summary>
		[DebuggerNonUserCode]
		private static void CloseProcess(Process process)
		{
			if (process == null)
			{
				return;
			}

			try
			{
				// Disposes the Process object whether or not it was still running, after killing
				// it if needed.
				using (process)
				{
					if (!process.HasExited)
					{
						process.Kill();
					}
				}
			}
			catch (InvalidOperationException)
			{
				// ignored
			}
		}
	}
}
