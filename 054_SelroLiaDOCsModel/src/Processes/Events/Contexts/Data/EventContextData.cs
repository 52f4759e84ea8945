/*
 * Holds the process and procedure an event context refers to, keeping each as a GUID plus a lazily
 * resolved object. On a system connection the process is loaded through the shared references
 * storage under a storage-wide lock; otherwise a new ProcessesReference on the same connection is
 * searched. Setting a GUID drops the cached object, and setting an object rewrites the GUID, so
 * the two never disagree. Subclasses hook loading, copying, cache clearing and disposal through
 * the virtual members. The instance is shared by remoting and is disconnected when disposed.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class EventContextData : MarshalByRefObject, IDisposable
	{
		public EventContextData()
		{
		}

		public EventContextData(ServerConnection connection)
		{
			// Connection must be set before Process or Procedure is read, since both getters
			// dereference Connection.IsSystem.
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public EventContextData(ProcessReferenceObject process)
		{
			this.Process = process ?? throw new ArgumentNullException(nameof(process));
			// Goes through the Procedure setter, so the procedure GUID is taken from the process's
			// storage procedure, or Guid.Empty if that is null.
			this.Procedure = process.StorageProcedure;
			this.Connection = process.Reference.Connection;
		}

		public EventContextData(EventContextData data)
		{
			// Copy is virtual, so an override runs here before the derived constructor body.
			this.Copy(data);
		}

		[XmlAttribute]
		public Guid ProcessGuid
		{
			get { return this._processGuid; }
			set
			{
				// Re-assigning the same GUID keeps the cached process; any other value clears it
				// so the getter reloads under the new GUID.
				if (this._processGuid == value)
					return;

				lock (this._processSync)
				{
					this._processGuid = value;
					this._process = null;
				}
			}
		}

		[XmlAttribute]
		public Guid ProcedureGuid
		{
			get { return this._procedureGuid; }
			set
			{
				// Unlike ProcessGuid there is no equality check or lock: every assignment, even of
				// the same value, drops the cached procedure.
				this._procedureGuid = value;
				this._procedure = null;
			}
		}

		[XmlIgnore]
		public ProcedureReferenceObject Procedure
		{
			get
			{
				if (this._procedure == null)
				{
					// A system connection or an empty GUID takes the procedure from the process; a
					// null result is not cached, so the next read tries again.
					if (this.Connection.IsSystem || this._procedureGuid == Guid.Empty)
					{
						this._procedure = this.Process?.StorageProcedure;
					}
					else
					{
						ProceduresReference reference = ProcessesReferencesStorage.GetProceduresIfSystem(this);
						this._procedure = reference.Find(this._procedureGuid);
					}
				}

				return this._procedure;
			}
			set
			{
				this._procedure = value;
				this._procedureGuid = value != null ? value.Guid : Guid.Empty;
			}
		}

		[XmlIgnore]
		public ServerConnection Connection { get; protected set; }

        [XmlIgnore]
		public ProcessReferenceObject Process
		{
			get
			{
				// A process marked not actual is discarded here so the code below reloads it.
				if (this._process?.IsNotActual == true)
				{
					this._process = null;
				}
				if (this._process == null && this._processGuid != Guid.Empty)
				{
					lock (this._processSync)
					{
						// Second check after taking the lock, so only one thread loads while the
						// others reuse its result.
						if (this._process == null)
						{
							if (this.Connection.IsSystem)
							{
								ReferencesStorage storage = ProcessesReferencesStorage.GetStorage(this);
								// The storage lock is taken inside _processSync; LoadProcess may
								// swap in a fresh storage if this one has been disposed.
								lock (ProcessStateLocker.GetLockObject(storage))
								{
									this.LoadProcess(ref storage);
								}
							}
							else
                            {
								ProcessesReference reference = new ProcessesReference(this.Connection);
								this.FindProcess(reference);
							}
						}
					}
				}

				return this._process;
			}
			set
			{
				if (this._process == value)
					return;

				lock (this._processSync)
				{
					this._process = value;
					this._processGuid = value != null ? value.Guid : Guid.Empty;
				}
			}
		}

		[XmlIgnore]
		public virtual ReferenceObject ReferenceObject
		{
			get { return this.Process; }
		}
		#region Методы

		/// <summary>
		/// Storage is passed by ref so that a replacement obtained for a disposed storage goes back
		/// to the caller.
		/// </summary>
		private void LoadProcess(ref ReferencesStorage storage)
		{
			if (storage.IsDisposed)
			{
				storage = ProcessesReferencesStorage.GetStorage(this);
			}

			ProcessesReference reference = storage.Get<ProcessesReference>(true);
			lock (reference)
			{
				// The shared reference is locked and its load settings are reset, so settings from
				// an earlier load don't carry into this one.
				reference.LoadSettings.Clear();
				this.FindProcess(reference, storage);
			}
		}

		/// <summary>
		/// Same load path as the Process getter, but reuses the caller's storage and does not take
		/// the storage lock.
		/// </summary>
		protected ProcedureReferenceObject GetStorageProcedure(ref ReferencesStorage storage)
		{
			if (this._process?.IsNotActual == true)
			{
				this._process = null;
			}

			if (this._process == null && this._processGuid != Guid.Empty)
			{
				lock (this._processSync)
				{
					if (this._process == null)
					{
						if (this.Connection.IsSystem)
						{
							this.LoadProcess(ref storage);
						}
						else
						{
							ProcessesReference reference = new ProcessesReference(this.Connection);
							this.FindProcess(reference);
						}
					}
				}
			}

			return this._process?.StorageProcedure;
		}

		internal virtual EventContextData GetRealData()
		{
			return this;
		}

		private void FindProcess(ProcessesReference reference, ReferencesStorage storage = null)
		{
			// The callback from SetProcessLoadSettings or ReloadProcess adjusts load settings
			// before the search.
			this._onProcessLoading?.Invoke(reference.LoadSettings);

			if (storage != null)
			{
				reference.LoadSettings.SetStaticReferences(storage);
			}

            // If nothing is found, _process stays null and OnProcessLoaded is not called.
            this._process = reference.Find(this._processGuid);
			if (this._process != null)
            {
				this.OnProcessLoaded(this._process);
            }
		}

		protected internal virtual void OnDeserialized(ServerConnection connection)
		{
			// Connection is not serialized, so it must be restored here before Process or
			// Procedure is read.
			this.Connection = connection;
		}

		protected internal virtual void ClearDataCache(bool unregisterData)
		{
			this.ReloadProcess(null, unregisterData);
			this._procedure = null;
		}

		protected bool IsProcessLoaded()
		{
			return this._process != null;
		}

		/// <summary>
		/// Never loads: it accepts the cached process, or on a system connection adopts an already
		/// loaded one with the same GUID, provided it is unlocked and still actual.
		/// </summary>
		internal bool CheckIsProcessLoadedAndTrySet()
        {
			if (CheckProcess(this._process))
            {
				return true;
            }

			if (this.Connection.IsSystem)
			{
				ProcessReferenceObject process = ProcessesReferencesStorage.Get<ProcessesReference>(this)
					.GetLoadedProcesses().FirstOrDefault(p => p.Guid == this._processGuid);

				if (CheckProcess(process))
				{
					this._process = process;
					this.OnProcessLoaded(this._process);
					return true;
				}
			}

			return false;
        }

		private static bool CheckProcess(ProcessReferenceObject process)
        {
			return process != null && process.LockState == ReferenceObjectLockState.None && !process.IsNotActual;
        }

		internal virtual bool IsDataCached()
        {
			return this._process != null;
        }

		internal void SetProcessLoadSettings(Action<LoadSettings> onProcessLoading)
		{
			this._onProcessLoading = onProcessLoading;
		}

		internal void ReloadProcess(Action<LoadSettings> onProcessLoading = null, bool unregisterData = true)
		{
			// Also replaces the load callback; the default null clears it.
			this._onProcessLoading = onProcessLoading;

			if (unregisterData)
			{
				if (this._process != null)
				{
					this._process.ClearExtendedDataAdapter();
				}
				else
				{
					// With no process loaded, the extended data manager is unregistered by GUID
					// instead.
					ExtendedDataManagerProvider.UnregisterExtendedDataManager(this.ProcessGuid, true);
				}
			}

			this._process = null;
		}

		protected virtual void OnProcessLoaded(ProcessReferenceObject process)
		{
		}

		protected virtual void Copy(EventContextData data)
		{
			// Fields are copied directly, bypassing the setters, so no locks are taken and the
			// cached objects are shared with the source.
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			this.Connection = data.Connection;

			this._processGuid = data._processGuid;
			this._process = data._process;

			this._procedureGuid = data._procedureGuid;
			this._procedure = data._procedure;

		}

		internal virtual User GetWorkflowAuthor()
		{
			// Null when there is no process or it is not a WorkflowReferenceObject.
			return (this.Process as WorkflowReferenceObject)?.GetAuthor();
		}

		internal UserObjectAccessor CreateWorkflowAuthorProxy(Func<User, EventContext, UserObjectAccessor> creator, EventContext context)
		{
			return creator(this.GetWorkflowAuthor(), context);
		}

		internal ProcessObjectAccessor CreateProcessProxy(Func<ProcessReferenceObject, EventContext, ProcessObjectAccessor> creator,
			EventContext processEventContext)
		{
			// Reading Process may trigger a load; the proxy is built only for a process that
			// resolves.
			if (this.Process != null)
				return creator(this.Process, processEventContext);
			return null;
		}
		#endregion

		#region IDisposable

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public override object InitializeLifetimeService()
		{
			// A null lease means remoting never expires this object; it lives until Dispose
			// disconnects it.
			return null;
		}

		void Dispose(bool disposing)
		{
			// Repeated calls, including the finalizer after Dispose, return here.
			if (this._disposed)
			{
				return;
			}

			System.Runtime.Remoting.RemotingServices.Disconnect(this);
			this.OnDisposing(disposing);
			this._disposed = true;
		}

		~EventContextData()
		{
			this.Dispose(false);
		}

		protected virtual void OnDisposing(bool disposing)
		{
			this._process?.ClearExtendedDataAdapter();
		}

		#endregion

		[NonSerialized]
		private Action<LoadSettings> _onProcessLoading;

		private readonly object _processSync = new object();
		private Guid _processGuid;
		private ProcessReferenceObject _process;

		private Guid _procedureGuid;
		private ProcedureReferenceObject _procedure;
		private bool _disposed;
	}
}
