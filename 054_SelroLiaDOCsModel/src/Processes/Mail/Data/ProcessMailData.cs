/*
 * ProcessMailData holds the identifiers and display names of a process, its state, active action
 * and process action, plus document lists and chosen next users, and writes them as XML attributes
 * and child elements. Referenced objects are resolved lazily through a private source set by one
 * of the Initialize overloads, which asks the mail task's references storage or the assignment
 * first and falls back to ProcessesReferencesStorage lookups. Resolved objects are cached in
 * private fields and dropped when they report IsNotActual, when the matching GUID setter changes
 * the GUID, or through ClearDataCache. Connection must be set, by the connection constructor,
 * ReadXml or Initialize, before the lazy getters run; without a source, Process and ActiveAction
 * load nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.Model.Processes.Mail.Data
{
 [Serializable]
 public class ProcessMailData : IXmlSerializable
 {
  /// <summary>
  /// Shared sentinel built through the private subclass so that IsEmpty is true; the same single
  /// instance is handed to every caller.
  /// </summary>
  [XmlIgnore] public static readonly ProcessMailData Empty = new EmptyProcessMailData();

  /// <summary>
  /// Set only by Initialize; stays null after the parameterless constructor or ReadXml, and then
  /// Process and ActiveAction only return what is already cached.
  /// </summary>
  private ProcessMailDataSource _source;
  private Guid _processGuid;
  private ProcessReferenceObject _process;
  private string _processName;
  private string _procedureName;
  /// <summary>
  /// Remembers a failed process lookup so Process does not query again for the same GUID;
  /// ProcessGuid and Process setters reset it.
  /// </summary>
  private bool _isProcessDeleted;

  private Guid _stateGuid;
  private StateObject _state;
  private string _stateName;
  /// <summary>
  /// Same role for the state lookup; it is reset only by the StateGuid and State setters, not by
  /// ClearDataCache.
  /// </summary>
  private bool _isStateDeleted;

  private ActiveActionReferenceObject _activeAction;
  private ProcessActionReferenceObject _processAction;
  private ObjectInfo[] _documents;
  /// <summary>
  /// Filled once by GetDocumentObjects; neither the Documents setter nor ClearDataCache resets it.
  /// </summary>
  private ReferenceObject[] _documentObjects;

  public ProcessMailData() { }

  /// <summary>
  /// Unlike the parameterless constructor, this one sets Connection, which the lazy getters and XML
  /// children rely on.
  /// </summary>
  public ProcessMailData(ServerConnection connection)
  {
   Connection = connection ?? throw new ArgumentNullException(nameof(connection));
  }

  /// <summary>
  /// Never returns null: a null field is replaced by an empty array on first read, and that array
  /// is stored.
  /// </summary>
  public ObjectInfo[] Documents { get => _documents ?? (_documents = Array.Empty<ObjectInfo>()); set => _documents = value; }

  [XmlAttribute]
  public Guid ActiveActionGuid { get; set; }

  [XmlAttribute]
  public Guid ProcessActionGuid { get; set; }

  [XmlAttribute]
  public Guid ProcessGuid
  {
   get => _processGuid;
   set
   {
    // Assigning the current GUID keeps both the cached object and the deleted flag.
    if (_processGuid == value)
    {
     return;
    }

    // The cached process is dropped only if it belongs to another GUID; clearing the deleted flag
    // lets the next Process read try a lookup again.
    if (!(_process is null) && _process.Guid != value)
    {
     _process = null;
    }

    _isProcessDeleted = false;
    _processGuid = value;
   }
  }

  [XmlAttribute]
  [DefaultValue("")]
  public string ProcessName
  {
   // Computed from Process on first read and cached, so reading the name can trigger the lazy
   // load; if no process is found, an empty string is cached and is not refreshed by a later load
   // until ClearDataCache.
   get => _processName ?? (_processName = Process?.ToString() ?? string.Empty);
   set => _processName = value;
  }

  [XmlIgnore]
  public ProcessReferenceObject Process
  {
   get
   {
    // An object marked not actual is discarded so the block below loads a fresh one.
    if (_process?.IsNotActual == true)
    {
     _process = null;
    }

    // A lookup runs only with a non-empty GUID, no earlier failed lookup and a source.
    if ((_process is null) && (_processGuid != Guid.Empty) && !_isProcessDeleted && !(_source is null))
    {
     var process = _source.GetProcess(_processGuid);
     // The source result is accepted only if it is actual and has the requested GUID; the
     // assignment source returns its own process whatever GUID is passed, so this check filters a
     // mismatch.
     if (process is not null && !process.IsNotActual && process.Guid == _processGuid)
     {
      _process = process;
     }
     else
     {
      // Fallback path: the procedure relation and procedure parameters are added to the
      // reference's load settings before Find, so the procedure is loaded with the process; a null
      // reference or relation raises ArgumentNullException.
      var current = ProcessesReferencesStorage.GetProcessesIfSystem(Connection, _processGuid, _source.Storage) ?? throw new ArgumentNullException("reference");
      var loadSettings = current.LoadSettings;
      var procedureSettings = loadSettings.AddRelation(ProcessReferenceObject.Relations.Procedure) ?? throw new ArgumentNullException("Procedure link");
      SetProcedureLoadSetting(procedureSettings);
      if (Connection.IsSystem)
      {
       ProcessesReferencesStorage.SetStaticReferences(Connection, _processGuid, loadSettings);
      }

      _process = current.Find(_processGuid);
      if (_process is null)
      {
       // A failed Find marks the process deleted, so later reads return null without a query until
       // the GUID is set again.
       _isProcessDeleted = true;
      }
     }
    }

    return _process;
   }
   set
   {
    if (_process == value)
    {
     return;
    }

    // GUID and names are taken from the new value so they stay in step with it; a null value
    // leaves an empty GUID and name and a null procedure name, which ProcedureName then
    // recomputes.
    _processGuid = value?.Guid ?? Guid.Empty;
    _processName = value?.ToString() ?? string.Empty;
    _procedureName = value?.StorageProcedure?.ToString();
    _isProcessDeleted = false;
    _process = value;
   }
  }

  [XmlAttribute]
  public string ProcedureName
  {
   // Cached the same way as ProcessName; reading it can load the process through Procedure.
   get => _procedureName ?? (_procedureName = Procedure?.ToString() ?? string.Empty);
   set => _procedureName = value;
  }

  [XmlIgnore]
  public ProcedureReferenceObject Procedure => Process?.StorageProcedure;

  [XmlIgnore]
  public bool IsProcessLoaded => !(_process is null);

  [XmlAttribute]
  public Guid StateGuid
  {
   get => _stateGuid;
   set
   {
    if (_stateGuid == value)
    {
     return;
    }

    // Keeps the cached state only if it already has the new GUID; the cleared flag allows one more
    // lookup.
    if (!(_state is null) && _state.Guid != value)
    {
     _state = null;
    }
    _isStateDeleted = false;
    _stateGuid = value;
   }
  }

  [XmlAttribute]
  [DefaultValue("")]
  public string StateName { get => _stateName ?? State?.ToString() ?? string.Empty; set => _stateName = value; }

  [XmlIgnore]
  public StateObject State
  {
   get
   {
    // Needs Process to resolve; if it does not, the block ends with the state marked deleted, and
    // it is not retried even if the process loads later, until StateGuid or State is set.
    if (_state is null && _stateGuid != Guid.Empty && !_isStateDeleted)
    {
     var process = Process;
     if (process is not null)
     {
      ProcedureReferenceObject procedure;
      // Holding the procedure reference's lock keeps the load-setting changes and the
      // StorageProcedure read together while other threads use the same reference.
      lock (process.ProcedureReference)
      {
       var processProcedureSettings = process.ProcedureReference.LoadSettings;
       SetProcedureLoadSetting(processProcedureSettings);
       if (Connection.IsSystem)
       {
        ProcessesReferencesStorage.SetStaticReferences(Connection, _processGuid, processProcedureSettings);
       }

       procedure = process.StorageProcedure;
      }

      if (procedure is not null)
      {
       // The per-procedure lock object guards both the states reference's load settings and
       // FindState.
       lock (ProcessStateLocker.GetLockObject(procedure))
       {
        var stateSettings = procedure.ProcedureStatesReference.LoadSettings;
        // Extra state fields depend on the source's task type: Work adds text and roles, and on
        // non-system connections also the cancel branch and many-solutions flags; Agreement adds
        // text and roles; Exception adds UseRoles; None adds nothing.
        switch (_source.TaskType)
        {
         // В задании загружаем текст, доступный для исполнения клиенту и роли
         case ProcessTaskType.Work:
          {
           stateSettings.AddParameters(WorkObject.Fields.Text, WorkObject.Fields.UsingRoles);
           if (!Connection.IsSystem)
           {
            stateSettings.AddParameters(WorkObject.Fields.CancelBranch, WorkObject.Fields.AllowManySolutions);
           }
          }
          break;

         // В согласовании загружаем текст, доступный для исполнения клиенту и роли
         case ProcessTaskType.Agreement:
          stateSettings.AddParameters(AgreementObject.Fields.Text, AgreementObject.Fields.UsingRoles);
          break;

         case ProcessTaskType.Exception:
          stateSettings.AddParameters(ExceptionObject.Fields.UseRoles);
          break;
        }

        _state = procedure.FindState(_stateGuid);
       }
      }
     }

     if (_state is null)
     {
      _isStateDeleted = true;
     }
    }

    return _state;
   }
   set
   {
    if (_state == value)
    {
     return;
    }

    // A null value leaves an empty GUID and name; clearing the deleted flag lets a later GUID
    // lookup run.
    _stateGuid = value?.Guid ?? Guid.Empty;
    _stateName = value?.ToString() ?? string.Empty;
    _isStateDeleted = false;
    _state = value;
   }
  }

  [XmlIgnore]
  public ActiveActionReferenceObject ActiveAction
  {
   get
   {
    if (_activeAction?.IsNotActual == true)
    {
     _activeAction = null;
    }

    // NeedLoadActiveAction decides whether to load and whether the found object must be reloaded.
    if ((ActiveActionGuid != Guid.Empty) && !(_source is null) && NeedLoadActiveAction(out var reload))
    {
     var activeAction = _source.GetActiveAction(ActiveActionGuid);
     if (activeAction is not null && !activeAction.IsNotActual && activeAction.Guid == ActiveActionGuid)
     {
      // When a reload is needed and succeeds, the reloaded object is cast and stored, giving null
      // if it is not an ActiveActionReferenceObject; if Reload fails, the found object is kept.
      _activeAction = reload && activeAction.Reload(out var actual)
       ? actual as ActiveActionReferenceObject
       : activeAction;
     }
     else
     {
      // Storage fallback; Find may return null, which is stored as is.
      var current = ProcessesReferencesStorage.GetActiveActionsIfSystem(Connection, _processGuid, _source.Storage);
      _activeAction = current.Find(ActiveActionGuid);
     }
    }

    return _activeAction;
   }
  }

  [XmlIgnore]
  public ProcessActionReferenceObject ProcessAction
  {
   get
   {
    if (_processAction?.IsNotActual == true)
    {
     _processAction = null;
    }

    // Relies on _source having been set by Initialize; loads when nothing is cached or the cache
    // holds another GUID.
    if (ProcessActionGuid != Guid.Empty)
    {
     if (_processAction is null || _processAction.Guid != ProcessActionGuid)
     {
      var current = _source.GetProcessAction(ProcessActionGuid);
      if (current is not null && !current.IsNotActual && current.Guid == ProcessActionGuid)
      {
       _processAction = current;
      }
      else
      {
       var actionsSystem = ProcessesReferencesStorage.GetActionsIfSystem(Connection, _processGuid, _source.Storage);
       _processAction = actionsSystem.Find(ProcessActionGuid);
      }
     }
    }

    return _processAction;
   }
  }

  [XmlIgnore]
  [DefaultValue(false)]
  public bool IsEmpty { get; private set; }

  public List<ObjectInfo> NextObjects { get; set; }

  [XmlAttribute]
  [DefaultValue(false)]
  public bool IsSetNextUser { get; set; }

  public List<NextUserInfo> NextUsers { get; set; }

  [XmlIgnore]
  public ServerConnection Connection { get; private set; }

  /// <summary>
  /// Asynchronous form of the ActiveAction getter. When a reload is needed, the reloaded object is
  /// returned without being stored, so _activeAction keeps its previous value and the next call
  /// reloads again.
  /// </summary>
  public async ValueTask<ActiveActionReferenceObject> GetActiveActionAsync(CancellationToken token = default)
  {
   if (_activeAction?.IsNotActual == true)
   {
    _activeAction = null;
   }

   if ((ActiveActionGuid != Guid.Empty) && !(_source is null) && NeedLoadActiveAction(out var reload))
   {
    var activeAction = await _source.GetActiveActionAsync(ActiveActionGuid, token).ConfigureAwait(false);
    if (activeAction is not null && !activeAction.IsNotActual && activeAction.Guid == ActiveActionGuid)
    {
     if (reload)
     {
      var (isReloadSuccessful, actual) = await activeAction.ReloadWithActualAsync(token).ConfigureAwait(false);
      return isReloadSuccessful
       ? actual as ActiveActionReferenceObject
       : activeAction;
     }

     _activeAction = activeAction;
    }
    else
    {
     var current = await ProcessesReferencesStorage.GetActiveActionsIfSystemAsync(Connection, _processGuid, _source.Storage, token).ConfigureAwait(false);
     _activeAction = await current.FindAsync(ActiveActionGuid, token).ConfigureAwait(false);
    }
   }

   return _activeAction;
  }

  /// <summary>
  /// Returns true with reload false when nothing is cached or the cache holds another GUID, and
  /// true with reload true when the cached action's step differs from StateGuid; for example,
  /// cached step X with StateGuid Y gives a reload. Otherwise it returns false.
  /// </summary>
  private bool NeedLoadActiveAction(out bool reload)
  {
   reload = false;

   var activeAction = _activeAction;
   if (activeAction is null || activeAction.Guid != ActiveActionGuid)
   {
    return true;
   }

   if (activeAction.StepGuid.Value != _stateGuid)
   {
    reload = true;
    return true;
   }

   return false;
  }

  internal void Initialize(ProcessMailTask mailTask, ReferencesStorage storage)
  {
   // Both overloads take Connection from the new source, replacing any connection from the
   // constructor or ReadXml.
   _source = new MailTaskProcessMailDataSource(mailTask, storage);
   Connection = _source.Connection;
  }

  internal void Initialize(ProcessAssignmentReferenceObject assignment)
  {
   _source = new AssignmentProcessMailDataSource(assignment);
   Connection = _source.Connection;
  }

  private void SetProcedureLoadSetting(LoadSettings procedureLoadSettings)
  {
   // VariablesData is always requested; non-system connections also get UsingRoles and an
   // Administrators link check.
   procedureLoadSettings.AddParameters(ProcedureReferenceObject.FieldKeys.VariablesData);
   if (Connection.IsSystem)
   {
    return;
   }

   procedureLoadSettings.AddParameters(ProcedureReferenceObject.FieldKeys.UsingRoles);
   procedureLoadSettings.CheckLink(ProcedureReferenceObject.RelationKeys.Administrators, false);
  }

  public BranchObject[] GetAvailableSolutions()
  {
   var state = State;
   var activeAction = ActiveAction;
   // Both the state and the active action must resolve, or the result is an empty array.
   if (state is null || activeAction is null)
   {
    return Array.Empty<BranchObject>();
   }

   return state.GetAvailableSolutions(activeAction);
  }

  public BranchObject GetCancelBranch()
  {
   // Returns null when the state is not a WorkObject; the active action is passed as a delegate,
   // so it is resolved only when invoked.
   return (State as WorkObject)?.GetCancelBranch(() => ActiveAction);
  }

  public Dictionary<StateObject, User[]> GetNextUsers(Guid branchGuid)
  {
   return GetNextUsers(new[] { branchGuid });
  }

  public Dictionary<StateObject, User[]> GetNextUsers(IEnumerable<Guid> branchGuids)
  {
   // Throws ArgumentNullException when the current state is not a WorkObject.
   return GetNextUsers(State as WorkObject, branchGuids);
  }

  /// <summary>
  /// Among the procedure's work states with CheckExecutorType equal to 2, this picks those that
  /// have no solutions and are the target of one of the given branches of work, or that list one of
  /// the given GUIDs as a solution. A state with ReUseExecutor set is skipped when the process
  /// already has a predefined executor for it, and each chosen state maps to the distinct users of
  /// its executors. Process must resolve.
  /// </summary>
  public Dictionary<StateObject, User[]> GetNextUsers(WorkObject work, IEnumerable<Guid> branchGuids)
  {
   if (work is null)
   {
    throw new ArgumentNullException(nameof(work));
   }

   if (branchGuids is null)
   {
    throw new ArgumentNullException(nameof(branchGuids));
   }

   var processExecutors = Process.PredefinedExecutors;
   return work.OwnerProcedure.ProcedureStatesReference
    .FindByClass<WorkObject>(StateTypes.Keys.Work)
    .Where(w => w.CheckExecutorType.Value == 2)
    .Where(w => ((w.Solutions.Length == 0
       && work.StateBranches.Where(b => branchGuids.Contains(b.Guid)).Select(b => b.TargetState.Value).Contains(w.Guid))
     || w.Solutions.Select(s => s.Solution.Value).Any(g => branchGuids.Contains(g)))
     && (!w.ReUseExecutor.Value || !processExecutors.Any(e => e.State.Value == w.Guid)))
    .ToDictionary<WorkObject, StateObject, User[]>(w => w, w => w.StorageExecutors.SelectMany(o => Process.GetUsers(o, w.UsingRoles.Value)).Distinct().ToArray());
  }

  /// <summary>
  /// Same filter as GetNextUsers, but every branch of work counts as selected; returns whether any
  /// state matches.
  /// </summary>
  public bool CheckIsSetNextUser(WorkObject work)
  {
   if (work is null)
   {
    throw new ArgumentNullException(nameof(work));
   }

   var processExecutors = Process.PredefinedExecutors;
   var branches = work.StateBranches;
   return work.OwnerProcedure.ProcedureStatesReference
    .FindByClass<WorkObject>(StateTypes.Keys.Work)
    .Where(w => w.CheckExecutorType.Value == 2)
    .Where(w => ((w.Solutions.Length == 0
       && branches.Select(b => b.TargetState.Value).Contains(w.Guid))
     || w.Solutions.Select(s => s.Solution.Value).Any(g => branches.Select(b => b.Guid).Contains(g)))
     && (!w.ReUseExecutor.Value || !processExecutors.Any(e => e.State.Value == w.Guid)))
    .Any();
  }

  public void SetNextUser(Dictionary<StateObject, User> usersMap)
  {
   // Replaces NextUsers entirely with the serialized map.
   NextUsers = TaskManager.SerializeNextUsers(usersMap);
  }

  public ActiveActionData GetData()
  {
   return ActiveAction?.GetData();
  }

  public ReferenceObject[] GetDocumentObjects()
  {
   if (_documentObjects == null)
   {
    // Null or empty Documents give an empty array without touching storage; otherwise the storage
    // comes from the loaded process and is null when no process resolves.
    if (_documents.IsNullOrEmpty())
    {
     _documentObjects = Array.Empty<ReferenceObject>();
    }
    else
    {
     var storage = Process?.Reference.Storage;
     _documentObjects = ObjectInfo.GetReferenceObjects(_documents, Connection, storage);
    }
   }

   return _documentObjects;
  }

  /// <summary>
  /// Forces the names and objects to be recomputed on next read; GUIDs, the deleted flags and the
  /// document caches are kept.
  /// </summary>
  public void ClearDataCache()
  {
   ReloadProcess();
   _processName = null;
   _procedureName = null;
   _state = null;
   _stateName = null;
   _activeAction = null;
   _processAction = null;
  }

  internal void ReloadProcess()
  {
   // With no cached process, the extended data manager for ProcessGuid is unregistered directly;
   // otherwise the process clears its own adapter before the cache is dropped.
   if (_process is null)
   {
    ExtendedDataManagerProvider.UnregisterExtendedDataManager(ProcessGuid, true);
   }
   else
   {
    _process.ClearExtendedDataAdapter();
    _process = null;
   }
  }

  XmlSchema IXmlSerializable.GetSchema() => null;

  void IXmlSerializable.ReadXml(XmlReader reader)
  {
   // A connection must be attached to the reader, otherwise ArgumentNullException is thrown.
   Connection = reader.GetConnection() ?? throw new ArgumentNullException(nameof(Connection));

   //XML Параметры
   ActiveActionGuid = reader.GetGuidAttribute(nameof(ActiveActionGuid));
   ProcessActionGuid = reader.GetGuidAttribute(nameof(ProcessActionGuid));
   // GUIDs go through their setters, so any cached objects and deleted flags are reset.
   ProcessGuid = reader.GetGuidAttribute(nameof(ProcessGuid));
   // XmlReader.GetAttribute returns null for a missing attribute, which leaves the name to be
   // computed from the object later.
   ProcessName = reader.GetAttribute(nameof(ProcessName));
   ProcedureName = reader.GetAttribute(nameof(ProcedureName));
   StateGuid = reader.GetGuidAttribute(nameof(StateGuid));
   StateName = reader.GetAttribute(nameof(StateName));
   IsEmpty = reader.GetBoolAttribute(nameof(IsEmpty), false);
   IsSetNextUser = reader.GetBoolAttribute(nameof(IsSetNextUser), false);

   // With no children, Documents still reads as an empty array while NextObjects and NextUsers
   // stay null.
   if (reader.IsEmptyElement)
   {
    return;
   }

   reader.Read();

   //XML Элементы
   if (reader.Name == nameof(Documents))
   {
    var documents = new List<ObjectInfo>();
    reader.ReadList(elementXml =>
    {
     var objectInfo = elementXml.Deserialize<ObjectInfo>(Connection);
     // Items that deserialize to null are skipped.
     if (objectInfo != null)
     {
      documents.Add(objectInfo);
     }
    });

    Documents = documents.ToArray();
   }

   if (reader.Name == nameof(NextObjects))
   {
    NextObjects = new List<ObjectInfo>();
    reader.ReadList(elementXml =>
    {
     var objectInfo = elementXml.Deserialize<ObjectInfo>(Connection);
     if (objectInfo != null)
     {
      NextObjects.Add(objectInfo);
     }
    });
   }

   if (reader.Name == nameof(NextUsers))
   {
    NextUsers = new List<NextUserInfo>();
    reader.ReadList(elementXml =>
    {
     var objectInfo = elementXml.Deserialize<NextUserInfo>(Connection);
     if (objectInfo != null)
     {
      NextUsers.Add(objectInfo);
     }
    });
   }
  }

  void IXmlSerializable.WriteXml(XmlWriter writer)
  {
   // The writer must carry a connection; it is used to serialize every child item.
   var connection = writer.GetConnection() ?? throw new ArgumentNullException(nameof(Connection));

   //XML Параметры
   writer.WriteAttribute(nameof(ActiveActionGuid), ActiveActionGuid);
   writer.WriteAttribute(nameof(ProcessActionGuid), ProcessActionGuid);
   writer.WriteAttribute(nameof(ProcessGuid), ProcessGuid);
   writer.WriteAttribute(nameof(ProcessName), ProcessName);
   writer.WriteAttribute(nameof(ProcedureName), ProcedureName);
   writer.WriteAttribute(nameof(StateGuid), StateGuid);
   writer.WriteAttribute(nameof(StateName), StateName);
   writer.WriteAttribute(nameof(IsEmpty), IsEmpty, false);
   writer.WriteAttribute(nameof(IsSetNextUser), IsSetNextUser, false);

   //XML Элементы
   writer.WriteList(nameof(Documents), Documents, oi => writer.WriteOuterXml(XmlSerializerManager.Serialize(oi, connection, true, true)));
   writer.WriteList(nameof(NextObjects), NextObjects, oi => writer.WriteOuterXml(XmlSerializerManager.Serialize(oi, connection, true, true)), true);
   writer.WriteList(nameof(NextUsers), NextUsers, i => writer.WriteOuterXml(XmlSerializerManager.Serialize(i, connection, true, true)));
  }

  /// <summary>
  /// Besides ReadXml, this subclass is the only place IsEmpty becomes true.
  /// </summary>
  private sealed class EmptyProcessMailData : ProcessMailData
  {
   public EmptyProcessMailData()
   {
    IsEmpty = true;
   }
  }

  /// <summary>
  /// Supplies the connection, storage and task type, and looks up the process, active action and
  /// process action for the lazy getters.
  /// </summary>
  private abstract class ProcessMailDataSource
  {
   public ProcessMailDataSource(ServerConnection connection, ReferencesStorage storage, ProcessTaskType taskType)
   {
    Connection = connection;
    Storage = storage;
    TaskType = taskType;
   }

   public ServerConnection Connection { get; }

   public ReferencesStorage Storage { get; }

   public ProcessTaskType TaskType { get; }

   public abstract ProcessReferenceObject GetProcess(Guid processGuid);

   public abstract ValueTask<ProcessReferenceObject> GetProcessAsync(Guid processGuid, CancellationToken token);

   public abstract ActiveActionReferenceObject GetActiveAction(Guid activeActionGuid);

   public abstract ValueTask<ActiveActionReferenceObject> GetActiveActionAsync(Guid activeActionGuid, CancellationToken token);

   public abstract ProcessActionReferenceObject GetProcessAction(Guid processActionGuid);

   public abstract ValueTask<ProcessActionReferenceObject> GetProcessActionAsync(Guid processActionGuid, CancellationToken token);
  }

  private sealed class MailTaskProcessMailDataSource : ProcessMailDataSource
  {
   /// <summary>
   /// Looks objects up by GUID in the given references storage; a null storage makes every lookup
   /// return null.
   /// </summary>
   public MailTaskProcessMailDataSource(ProcessMailTask mailTask, ReferencesStorage storage)
    : base(mailTask.Account.Connection, storage, GetTaskType(mailTask))
   {
   }

   /// <summary>
   /// The task type comes from the runtime type of the mail task; any other type gives None, for
   /// which State adds no extra fields.
   /// </summary>
   private static ProcessTaskType GetTaskType(ProcessMailTask mailTask)
   {
    if (mailTask is WorkMailTask)
    {
     return ProcessTaskType.Work;
    }

    if (mailTask is AgreementMailTask)
    {
     return ProcessTaskType.Agreement;
    }

    if (mailTask is ExceptionMailTask)
    {
     return ProcessTaskType.Exception;
    }

    return ProcessTaskType.None;
   }

   public override ProcessReferenceObject GetProcess(Guid processGuid)
   {
    return Storage?.Get<ProcessesReference>(true)?.Find(processGuid);
   }

   public override async ValueTask<ProcessReferenceObject> GetProcessAsync(Guid processGuid, CancellationToken token)
   {
    if (Storage is null)
    {
     return null;
    }

    var processesReference = await Storage.GetAsync<ProcessesReference>(true, token).ConfigureAwait(false);
    return processesReference is null
     ? null
     : await processesReference.FindAsync(processGuid, token).ConfigureAwait(false);
   }

   public override ActiveActionReferenceObject GetActiveAction(Guid activeActionGuid)
   {
    return Storage?.Get<ActiveActionsReference>(true)?.Find(activeActionGuid);
   }

   public override async ValueTask<ActiveActionReferenceObject> GetActiveActionAsync(Guid activeActionGuid, CancellationToken token)
   {
    if (Storage is null)
    {
     return null;
    }

    var activeActionsReference = await Storage.GetAsync<ActiveActionsReference>(true, token).ConfigureAwait(false);
    return activeActionsReference is null
     ? null
     : await activeActionsReference.FindAsync(activeActionGuid, token).ConfigureAwait(false);
   }

   public override ProcessActionReferenceObject GetProcessAction(Guid processActionGuid)
   {
    return Storage?.Get<ProcessActionsReference>(true)?.Find(processActionGuid);
   }

   public override async ValueTask<ProcessActionReferenceObject> GetProcessActionAsync(Guid processActionGuid, CancellationToken token)
   {
    if (Storage is null)
    {
     return null;
    }

    var processActionsReference = await Storage.GetAsync<ProcessActionsReference>(true, token).ConfigureAwait(false);
    return processActionsReference is null
     ? null
     : await processActionsReference.FindAsync(processActionGuid, token).ConfigureAwait(false);
   }
  }

  /// <summary>
  /// Ignores the GUID arguments and returns the assignment's own objects; the callers' GUID checks
  /// reject a mismatch and fall back to storage.
  /// </summary>
  private sealed class AssignmentProcessMailDataSource : ProcessMailDataSource
  {
   private readonly ProcessAssignmentReferenceObject _assignment;

   public AssignmentProcessMailDataSource(ProcessAssignmentReferenceObject assignment)
    : base(assignment.Reference.Connection, assignment.Reference.Storage, GetTaskType(assignment))
   {
    _assignment = assignment;
   }

   private static ProcessTaskType GetTaskType(ProcessAssignmentReferenceObject assignment)
   {
    if (assignment is WorkProcessAssignmentReferenceObject) return ProcessTaskType.Work;
    if (assignment is AgreementProcessAssignmentReferenceObject) return ProcessTaskType.Agreement;
    if (assignment is ExceptionProcessAssignmentReferenceObject) return ProcessTaskType.Exception;
    return ProcessTaskType.None;
   }

   public override ProcessReferenceObject GetProcess(Guid processGuid)
   {
    return _assignment.StorageProcess;
   }

   public override ValueTask<ProcessReferenceObject> GetProcessAsync(Guid processGuid, CancellationToken token)
   {
    return _assignment.GetStorageProcessAsync(token);
   }

   public override ActiveActionReferenceObject GetActiveAction(Guid activeActionGuid)
   {
    return _assignment.StorageActiveAction;
   }

   public override ValueTask<ActiveActionReferenceObject> GetActiveActionAsync(Guid activeActionGuid, CancellationToken token)
   {
    return _assignment.GetStorageActiveActionAsync(token);
   }

   public override ProcessActionReferenceObject GetProcessAction(Guid processActionGuid)
   {
    return _assignment.StorageProcessAction;
   }

   public override ValueTask<ProcessActionReferenceObject> GetProcessActionAsync(Guid processActionGuid, CancellationToken token)
   {
    return _assignment.GetStorageProcessActionAsync(token);
   }
  }

  internal enum ProcessTaskType
  {
   None,
   Work,
   Agreement,
   Exception,
  }
 }
}
