/*
 * Imports a reference-catalog structure and its data into the database: parameter groups,
 * parameters, classes, signature types, events and handlers, reference objects and complex
 * hierarchy links, followed by later passes that fix up group links, object links, instance data
 * and the state of newly created objects. Every step shares one ImportContext, which maps old ids
 * and guids to new ones and records existing, skipped, failed and changed objects, the import mode
 * and the pending event handlers. The passes depend on one another: UpdateEvents registers
 * handlers that ImportClasses later saves through UpdateEventHandlers. CreateParameterGroups
 * collects the instance data that UpdateInstancesData resolves, and UpdateParameterGroups supplies
 * the master-group ids that UpdateParameterGroupsLinks walks. Progress goes to callers through the
 * Process and ObjectsProcess events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Configuration;
using ParameterActivityStatus = SelroLia.DOCs.Model.Structure.ParameterActivityStatus;
using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
  /// <summary>
  /// Gateway that performs the import steps on the database and session of its base Gateway, using
  /// child gateways built on itself so that every write goes through the same connection and
  /// session.
  /// </summary>
  public class ImportGateway : Gateway
  {
    #region Константы

    /// <summary>
    /// Protected batch-size constant that derived importers can use.
    /// </summary>
    protected const int ImportStepSize = 25000;

    #endregion

    #region Закрытые поля

    private static readonly Logger _logger;
    /// <summary>
    /// Base for generated logins: FindFreeLogin yields "ExternalUser", then "ExternalUser2",
    /// "ExternalUser3" and so on, and GetLastName recognises logins that start with it.
    /// </summary>
    private const string _loginPreffix = "ExternalUser";
    /// <summary>
    /// References whose objects AppendMasterServer never stamps with a master server id: the Users
    /// group and the master data servers group itself.
    /// </summary>
    private static readonly Guid[] _masterServerIgnoreReferences;
    /// <summary>
    /// Guid of the parameter group that GetMasterSchema uses as the link target when it reads the
    /// schema bound to the master server.
    /// </summary>
    private static readonly Guid _schema;
    /// <summary>
    /// Guid of the parameter group that GetMasterServerUsers uses as the link target when it reads
    /// users from the schema's tasks.
    /// </summary>
    private static readonly Guid _userAccesses;

    /// <summary>
    /// Access records for master server users, built on first use in SetAccessInMasterDataObjects
    /// and reused for every later reference that this gateway instance imports.
    /// </summary>
    private List<AccessObject> _accesses;
    /// <summary>
    /// Packet of objects queued for check-in by PrepareCheckInDataObjects across all ImportObjects
    /// calls; CheckInDataObjects sends it in one call and does nothing while it is null or empty.
    /// </summary>
    private PacketOperationInfo _desktopObjects;

    #endregion


    #region Конструкторы

    /// <summary>
    /// Type initializer: caches the shared logger, fills the static lookup values and calls
    /// Serialization.Register once, before the first ImportGateway is used.
    /// </summary>
    static ImportGateway()
    {
      _logger = NLogHelper.Log;

      _masterServerIgnoreReferences = new[] { SystemParameterGroups.Users, SystemParameterGroups.MasterDataServers };
      _schema = new Guid("45da9000-19f2-464e-b523-ad210c0b2aad");
      _userAccesses = new Guid("5389303b-af4f-4fa2-8d18-fe6502cf5ef7");

      Serialization.Register();
    }

    /// <summary>
    /// Both constructors start in Decrypted mode and build the group, parameter, extended-parameter
    /// and class gateways on this instance, so those gateways share its database, session and
    /// settings.
    /// </summary>
    public ImportGateway(DatabaseGateway database, ClientSessionData session)
      : base(database, session)
    {
      EncryptionMode = ImportEncryptionMode.Decrypted;

      ParameterGroupsGateway = new ParameterGroupsGateway(this);
      ParametersGateway = new ParametersGateway(this);
      ExtendedParametersGateway = new ExtendedParametersGateway(this);
      ClassesGateway = new ClassesGateway(this);
    }

    public ImportGateway(Gateway gateway)
      : base(gateway)
    {
      EncryptionMode = ImportEncryptionMode.Decrypted;

      ParameterGroupsGateway = new ParameterGroupsGateway(this);
      ParametersGateway = new ParametersGateway(this);
      ExtendedParametersGateway = new ExtendedParametersGateway(this);
      ClassesGateway = new ClassesGateway(this);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Only the Encrypted value turns on EncryptionSupported for the gateways created in
    /// ImportComplexHierarchyLinks and UpdateObjectsLinks; Decrypted is the value set in the
    /// constructors.
    /// </summary>
    public ImportEncryptionMode EncryptionMode { get; set; }

    public ParameterGroupsGateway ParameterGroupsGateway { get; }

    public ParametersGateway ParametersGateway { get; }

    public ExtendedParametersGateway ExtendedParametersGateway { get; }

    public ClassesGateway ClassesGateway { get; }

    /// <summary>
    /// Running count of processed objects, reset at the start of ImportObjects and
    /// UpdateObjectsLinks and raised by whole packets or segments before each one is written, so it
    /// counts filtered and skipped objects too.
    /// </summary>
    public int ObjectsImportedCount { get; private set; }

    /// <summary>
    /// Всего объектов в пакете, готовых к обработке.
    /// </summary>
    public int ObjectsTotal { get; private set; }

    public bool SendImportedObjects { get; protected set; }

    #endregion

    #region Public Events

    /// <summary>
    /// Raised by every OnProcess overload with whichever of failed objects, names or imported ids
    /// that step produced; the other arguments are null.
    /// </summary>
    public event ProcessCallback Process;

    /// <summary>
    /// Raised with the total and running counts each time a packet of objects or a segment of links
    /// starts.
    /// </summary>
    public event ObjectsProcessCallback ObjectsProcess;

    #endregion

    #region Protected Methods

    /// <summary>
    /// Convenience overloads that all route to the virtual OnProcess, passing null for the parts
    /// they do not report and a matching ImportPartObjectNames value.
    /// </summary>
    protected Task OnProcess()
    {
      return OnProcess(null, null, null, ImportPartObjectNames.Undefined, null);
    }

    protected Task OnProcess(Dictionary<int, List<int>> importedObjects)
    {
      return OnProcess(null, null, null, ImportPartObjectNames.ImportedObjects, importedObjects);
    }

    protected Task OnProcess(ObjectNameCollection objectNames, ImportPartObjectNames objectNamesType)
    {
      return OnProcess(null, null, objectNames, objectNamesType, null);
    }

    /// <summary>
    /// Base implementation raises Process synchronously and returns a completed task; it returns a
    /// Task so that overrides can report asynchronously, and callers await it.
    /// </summary>
    protected virtual Task OnProcess(Dictionary<object, FailedObjectDescription> failedObjects, ReferenceGateway referenceGateway, ObjectNameCollection objectNames, ImportPartObjectNames objectNamesType, Dictionary<int, List<int>> importedObjects)
    {
      Process?.Invoke(failedObjects, referenceGateway, objectNames, objectNamesType, importedObjects);
      return Task.CompletedTask;
    }

    protected virtual void OnObjectsProcess(int TotalCount, int Counter)
    {
      ObjectsProcess?.Invoke(TotalCount, Counter);
    }

    #endregion

    #region Закрытые методы

    /// <summary>
    /// In merge mode, calls SetReferenceActivityStatus on every reference group that already exists
    /// in the database before it is overwritten; UpdateParameterGroupsLinks sets the status on
    /// master groups again in its finally block. Otherwise it only marks the incoming groups
    /// NeedRegenerate and their parameters AccessDenied. In merge mode, groups that are not of type
    /// Reference are left as they are.
    /// </summary>
    private void Deactivate(ParameterGroupCollection sourceGroups, ImportContext context)
    {
      foreach (var sourceGroup in sourceGroups)
      {
        if (context.IsMergeMode)
        {
          if (sourceGroup.GroupType == ParameterGroupType.Reference)
          {
            var targetGroup = ParameterGroupsGateway.GetParameterGroup(sourceGroup.Key.Guid, false);
            if (targetGroup != null)
              ParameterGroupsGateway.SetReferenceActivityStatus(targetGroup, context, false, true);
          }
        }
        else
        {
          sourceGroup.ActivityStatus = GroupActivityStatus.NeedRegenerate;

          foreach (var parameter in sourceGroup.Parameters)
            parameter.ActivityStatus = ParameterActivityStatus.AccessDenied;
        }
      }
    }

    /// <summary>
    /// Walks parentFolders as a path through the context's cached folder tree. At each level it
    /// reuses a folder with the same name or saves a new one under the current parent, then
    /// descends into it. Example: ["A","B"] finds or creates A under the root folder and B under A,
    /// then registers B's id for the group. An empty list registers the root folder itself.
    /// SingleOrDefault throws if two sibling folders share a name.
    /// </summary>
    public void CreateGroupCatalog(Guid groupGuid, List<string> parentFolders, ImportContext context)
    {
      // для файл-серверов каталог не создается, операция более не требуется
      if (context.IsSetupMode && groupGuid == SystemParameterGroups.FileServers)
        return;

      var catalogGateway = new ReferenceCatalogGateway(this);

      // The root comes from CreateRootFolder, so the whole path hangs under the one import folder
      // of this context.
      int parentId = CreateRootFolder(context);

      var folders = context.ReferenceFolders;

      foreach (string name in parentFolders)
      {
        ReferenceFolder folder = folders.SingleOrDefault(f => f.Name == name);
        if (folder == null)
        {
          var reference = new ReferenceCatalogFolder { Name = name, ParentId = parentId };
          var key = catalogGateway.SaveFolder(reference);
          folder = new ReferenceFolder { Id = key.Id, Name = name };
          folders.Add(folder);
        }

        parentId = folder.Id;
        folders = folder.Folders;
      }

      context.RegisterGroupFolder(groupGuid, parentId);
    }

    /// <summary>
    /// Resolves the import root folder once per context and caches it in context.FolderID. Setup,
    /// sync-data and override-user-data imports use folder id 1 directly. Any other import saves
    /// one new folder under folder 1, named with the import folder caption and the current local
    /// time, and every later call returns that same id.
    /// </summary>
    private int CreateRootFolder(ImportContext context)
    {
      if (context.FolderID.HasValue)
        return context.FolderID.Value;

      if (context.IsSetupMode || IsSyncData || context.IsOverrideUserData)
      {
        context.FolderID = 1;
      }
      else
      {
        var catalogGateway = new ReferenceCatalogGateway(this);
        var root = new ReferenceCatalogFolder
        {
          Name = Strings.Texts.ImportCatalogFolderName + " " + DateTime.Now,
          ParentId = 1,
        };
        var reference = catalogGateway.SaveFolder(root);
        context.FolderID = reference.Id;
      }

      return context.FolderID.Value;
    }

    /// <summary>
    /// Imports the signature types of each group in turn. In by-settings mode it keeps only the
    /// types listed in that group's settings; a null list keeps them all, and a group without
    /// settings keeps all its types. When the filter drops any type, UseAllSignatureTypes is
    /// cleared and the group's list is replaced, so the group is saved later with only the kept
    /// types.
    /// </summary>
    public async Task ImportGroupsSignatureTypes(ParameterGroupCollection sourceGroups, ImportContext context)
    {
      foreach (var sourceGroup in sourceGroups)
      {
        var signatureTypes = sourceGroup.SignatureTypes;

        // Фильтруем типы подписей если нужно
        if (context.IsBySettingsMode)
        {
          var settings = context.Settings
            .FirstOrDefault(s => s.ReferenceGuid == sourceGroup.Key.Guid);

          if (settings != null)
          {
            var filtered = new List<SignatureType>();

            foreach (var st in signatureTypes)
            {
              if (settings.SignatureTypes == null || settings.SignatureTypes.Contains(st.Key.Guid))
                filtered.Add(st);
            }

            signatureTypes = filtered; 
            if (sourceGroup.SignatureTypes.Count != signatureTypes.Count)
              sourceGroup.UseAllSignatureTypes = false;

            sourceGroup.SignatureTypes = signatureTypes;
          }
        }


        // Groups whose list is null or empty trigger no ImportSignatureTypes call, and so no
        // Process event for that group.
        if (!signatureTypes.IsNullOrEmpty<SignatureType>())
          await ImportSignatureTypes(signatureTypes, context).ConfigureAwait(false);
      }
    }

    public void CreateParameterGroups(ParameterGroupCollection sourceGroups, ImportContext context) =>
      CreateParameterGroups(sourceGroups, context, null);

    /// <summary>
    /// Saves the imported groups in three fixed steps: sort the tree, run Deactivate, then save
    /// each group after first-stage id replacement. Convert mode initialises the access cache on
    /// the database before anything is saved. The optional captions collection receives the import
    /// type of each existing reference group for later reporting.
    /// </summary>
    protected void CreateParameterGroups(ParameterGroupCollection sourceGroups, ImportContext context, ObjectNameCollection captions)
    {
      if (context.IsConvertMode)
      {
        AccessCache.Instance.Initialize(Database);
      }

      sourceGroups.SortGroupTree();

      Deactivate(sourceGroups, context);

      foreach (var sourceGroup in sourceGroups)
      {
        // Instance data is collected once per MasterReferenceID; UpdateInstancesData later
        // resolves the new ids for every entry collected here.
        if (sourceGroup.ObjectsInstancesData != null && !context.ImportedInstancesData.Any(x => sourceGroup.ObjectsInstancesData.MasterReferenceID == x.MasterReferenceID))
          context.ImportedInstancesData.Add(sourceGroup.ObjectsInstancesData);

        ParameterGroup destinationGroup = null;

        // Only merge mode looks up an existing group by guid, and registering it lets later steps
        // such as UpdateParameterGroupsLinks and UpdateInstancesData find it in
        // context.ExistingGroups.
        if (context.IsMergeMode)
        {
          destinationGroup = ParameterGroupsGateway.GetParameterGroup(sourceGroup.Key.Guid, false);
          if (destinationGroup != null)
          {
            context.RegisterExistingGroup(sourceGroup.Key.Guid, destinationGroup);
          }
        }

        // First-stage replacement has to run on the group and on each of its parameters before the
        // save, so that the saved rows carry ids that are already remapped.
        sourceGroup.ReplaceImportedFirstStage(context, destinationGroup);

        foreach (var parameter in sourceGroup.Parameters)
          ParameterInfoValidator.ReplaceImportedFirstStage(parameter, context);

        if (sourceGroup.GroupType == ParameterGroupType.Reference && destinationGroup != null && captions != null)
        {
          // Outside the second setup loop, an existing reference is always reported as Update; in
          // the second loop the context decides per group.
          captions.SetType(sourceGroup.Key.Guid, context.LoopMode != SetupLoopMode.SecondStage ? ReferenceImportType.Update : context.GetLoopGroupImportType(destinationGroup.Key.Guid));
        }

        // In append mode an existing group is skipped and registered as skipped, except in the
        // second setup loop for a group that the context marks as updated.
        if (context.IsAppendMode(AppendModeOverride.ParameterGroups) && destinationGroup != null) // Справочник уже существует
        {
          if (context.LoopMode != SetupLoopMode.SecondStage || !context.IsParameterGroupUpdated(destinationGroup.Key.Guid))
          {
            context.RegisterSkippedImportedObject(destinationGroup.Key, ImportedObjectType.ParameterGroup);
            continue;
          }
        }

        // A folder registered by CreateGroupCatalog wins. If none is registered, only a new group
        // outside setup mode is placed in the root import folder; an existing group gets a null
        // parent.
        int? activeParentId = null;
        if (sourceGroup.GroupType == ParameterGroupType.Reference)
        {
          int catalogId = context.FindGroupFolder(sourceGroup.Key.Guid);
          if (catalogId != 0)
          {
            activeParentId = catalogId;
          }
          else
          {
            if (!context.IsSetupMode && destinationGroup == null)
              activeParentId = CreateRootFolder(context);
          }
        }

        sourceGroup.ActivityStatus = GroupActivityStatus.NeedRegenerate;

        // Для агрегаторов нужно использовать права из базы (точки расширения могли изменить права доступа)
        int checkAccess = destinationGroup != null && destinationGroup.CheckAccess > 0 ? destinationGroup.CheckAccess : sourceGroup.CheckAccess;
        bool supportsStages = destinationGroup?.SupportsStages == true ? destinationGroup.SupportsStages : sourceGroup.SupportsStages;

        // Value 8 is taken out of checkAccess when that bit is set, and stages stay on only if
        // something remains. Example: 9 becomes 1 and stages are kept when supported; 8 becomes 0
        // and SupportsStages is switched off.
        const int bitFlag = 8;
        if ((checkAccess & bitFlag) > 0)
          checkAccess -= bitFlag;

        sourceGroup.SupportsStages = checkAccess != 0 && supportsStages; 

        // Design-context support forces activity-date support, and configuration-settings support
        // forces applicability, before the group is saved.
        if (sourceGroup.SupportsDesignContexts)
          sourceGroup.SupportsActivityDates = true;

        if (sourceGroup.SupportsConfigurationSettings)
          sourceGroup.SupportsApplicability = true;

        ParameterGroupsGateway.SaveParameterGroup(sourceGroup, null, activeParentId, context);

        // In append mode the master group of each saved group is registered as changed through
        // RegisterChangedReference.
        if (context.IsAppendMode(AppendModeOverride.ParameterGroups))
        {
          ParameterGroup masterGroup = ParameterGroupsGateway.GetMasterGroup(sourceGroup, context);
          if (masterGroup != null)
            context.RegisterChangedReference(masterGroup.Key.Id);
        }

        // EVENT
        context.OnGroupSaved(sourceGroup, destinationGroup == null ? ReferenceImportType.Create : ReferenceImportType.Update);
      }
    }

    public void UpdateParameters(ParameterGroupCollection sourceGroups, ImportContext context)
    {
      // The deleted-state cache of parameter infos is reset before any parameter is looked up or
      // saved.
      ParameterInfoCache.ResetIsDeletedCache();

      foreach (var sourceGroup in sourceGroups)
      {
        bool atLeastOneParameterWasAppended = false;
        ParameterInfoCollection destinationParameters = null;

        // In merge mode the database parameters of the group are loaded once and matched by guid
        // below.
        if (context.IsMergeMode)
          destinationParameters = ParametersGateway.GetGroupParameters(sourceGroup.Key.Id);

        foreach (var parameter in sourceGroup.Parameters)
        {
          var parameterGuid = parameter.Key.Guid;

          if (context.IsBySettingsMode)
          {
            bool skip = false;
            var settings = context.Settings;

            ImportDataReferenceSettings groupSettings = null;

            // A Link group has no settings of its own and uses the settings of its master group,
            // which must be in the same collection; otherwise the structure is treated as invalid
            // and an exception is thrown.
            if (sourceGroup.GroupType == ParameterGroupType.Link)
            {
              ParameterGroup masterGroup = sourceGroups.FirstOrDefault(gr => gr.Key.Id == sourceGroup.MasterGroupId);
              if (masterGroup != null)
                groupSettings = settings.FirstOrDefault(s => s.ReferenceGuid == masterGroup.Key.Guid);
              else
                throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterGroupNotFound, sourceGroup.MasterGroupId));
            }
            else
              groupSettings = settings.FirstOrDefault(s => s.ReferenceGuid == sourceGroup.Key.Guid);


            // A parameter is marked for skipping when the group has no settings or its settings
            // list other parameters. It is actually dropped only when settings exist and
            // ObjectLists is an empty array. A group without settings, or with a null or non-empty
            // ObjectLists, still gets the parameter imported.
            if (groupSettings == null || (groupSettings != null && groupSettings.Parameters != null && !groupSettings.Parameters.Any(param => param.ParameterGuid == parameterGuid)))
              skip = true;

            if (skip && groupSettings != null && groupSettings.ObjectLists?.Length == 0)
              continue;
          }

          if (context.IsConvertMode)
          {
            // Параметры, созданные во время конвертации (из REF конвертируются внутри RefConvert)
            int oldParameterId = context.FindOldObject(parameterGuid);
            // In convert mode, parameters created during conversion have no old id yet and get
            // their first-stage replacement here; the others received it in CreateParameterGroups.
            if (oldParameterId == 0)
              ParameterInfoValidator.ReplaceImportedFirstStage(parameter, context);
          }

          ParameterInfoValidator.ReplaceImportedSecondStage(parameter, context);

          // A parameter already mapped in the context keeps that id. Otherwise merge mode falls
          // back to the database parameter with the same guid, which append mode skips instead of
          // updating, and a zero id makes the save create a new parameter.
          int parameterId = context.FindNewObject(parameterGuid);

          ParameterInfo destinationParameter = null;
          if (parameterId == 0 && context.IsMergeMode)
          {
            destinationParameter = destinationParameters.Find(parameterGuid);
            if (destinationParameter != null)
            {
              if (context.IsAppendMode(AppendModeOverride.Parameters))
              {
                context.RegisterSkippedImportedObject(destinationParameter.Key, ImportedObjectType.Parameter);
                continue;
              }
              parameterId = destinationParameter.Key.Id;
            }
          }

          parameter.Key.Id = parameterId;

          if (parameter is ExtendedParameterInfo extendedParameter)
          {
            // An extended parameter with an alias bound to a class adds its group to
            // GroupsToRefresh in the context.
            if (extendedParameter.Aliases.Any(a => !a.ClassKey.IsEmpty))
              context.GroupsToRefresh.Add(sourceGroup.Key.Id);
            ExtendedParametersGateway.SaveParameterInfo(extendedParameter, context, destinationParameter as ExtendedParameterInfo);
          }
          else
            ParametersGateway.SaveParameterInfo(parameter, context, destinationParameter, true);

          atLeastOneParameterWasAppended = true;
        }

        // In append mode the master group is registered as changed only when at least one
        // parameter of this group was actually saved.
        if (context.IsAppendMode(AppendModeOverride.Parameters) && atLeastOneParameterWasAppended)
        {
          ParameterGroup masterGroup = ParameterGroupsGateway.GetMasterGroup(sourceGroup, context);
          if (masterGroup != null)
            context.RegisterChangedReference(masterGroup.Key.Id);
        }
      }
    }

    public void UpdateParameterGroups(ParameterGroupCollection sourceGroups, ImportContext context)
    {
      foreach (var sourceGroup in sourceGroups)
      {
        var sourceGroupGuid = sourceGroup.Key.Guid;
        // Clone mode saved the groups under new guids, so the group is reloaded under the guid
        // that the context maps to.
        if (context.Mode == ImportMode.Clone)
          sourceGroupGuid = context.FindNewGuid(sourceGroupGuid);

        var group = ParameterGroupsGateway.GetParameterGroup(sourceGroupGuid, true, true, true, true);

        // Only groups that the context marks as updated get second-stage replacement and a
        // re-save; indexes and events are applied to every group.
        if (context.IsObjectUpdated(sourceGroupGuid))
        {
          group.ReplaceImportedSecondStage(context);
          ParameterGroupsGateway.SaveParameterGroup(group, 0, 0, context);
        }

        // Indexes and events are taken from the imported group, because the copy just reloaded
        // from the database does not carry the imported definitions.
        group.Indexes = sourceGroup.Indexes;
        group.EventHandlers = sourceGroup.EventHandlers;
        group.UserEvents = sourceGroup.UserEvents;

        if (group.Indexes?.Count > 0)
          SaveParameterGroupIndexes(context, group);

        UpdateEvents(context, group);

        // Reference groups are recorded through RegisterMasterGroup; UpdateParameterGroupsLinks
        // walks context.MasterGroups.
        if (sourceGroup.GroupType == ParameterGroupType.Reference)
          context.RegisterMasterGroup(group.Key.Id);
      }
    }

    /// <summary>
    /// Saves a group's user events and prepares its handlers. In by-settings mode, events and
    /// handlers not listed in the group's settings are removed; a null list keeps them all. Each
    /// saved event maps its old id to the new one, and the handlers are then first-stage remapped
    /// with that map and registered in the context. They are saved later by UpdateEventHandlers,
    /// which ImportClasses calls.
    /// </summary>
    private void UpdateEvents(ImportContext context, ParameterGroup group)
    {
      if ((group.UserEvents == null || group.UserEvents.Count == 0) && (group.EventHandlers == null || group.EventHandlers.Count == 0))
        return;

      group.UserEvents?.ForEach(userEvent => userEvent.ReplaceImported(context));

      var eventsGateway = new EventHandlersGateway(this);
      Dictionary<int, int> eventIDMap = null;

      ImportDataReferenceSettings settings = null;

      if (context.IsBySettingsMode)
        settings = context.Settings.FirstOrDefault(s => s.ReferenceGuid == group.Key.Guid);

      if (group.UserEvents?.Count > 0)
      {
        eventIDMap = new Dictionary<int, int>(group.UserEvents.Count);

        // Both loops iterate over a copy, because filtered items are removed from the live list
        // inside the loop.
        foreach (var userEvent in group.UserEvents.ToArray())
        {
          int oldEventId = userEvent.Key.Id;
          int newEventId = 0;

          if (settings?.Events != null && !settings.Events.Any(evt => evt == userEvent.Key.Guid))
          {
            group.UserEvents.Remove(userEvent);
            continue;
          }

          // Append mode reuses an event that already exists under the same guid; any other case,
          // or a missing event, saves it as new with id 0.
          if (context.IsAppendMode(AppendModeOverride.Events))
            newEventId = eventsGateway.GetEventId(userEvent.Key.Guid);

          if (newEventId <= 0)
          {
            userEvent.Key.Id = 0;
            newEventId = eventsGateway.SaveEvent(userEvent, false);
          }

          // A non-positive id after saving aborts the import, because handlers could not be
          // remapped to the event.
          if (newEventId <= 0)
            throw new InvalidOperationException("Error saving Event");

          eventIDMap[oldEventId] = newEventId;
        }
      }

      if (group.EventHandlers?.Count > 0)
      {
        var handlers = new List<ParameterGroupEventHandler>(group.EventHandlers.Count);

        foreach (var handler in group.EventHandlers.ToArray())
        {
          if (settings?.EventHandlers != null && !settings.EventHandlers.Any(evth => evth == handler.HandlerId))
          {
            group.EventHandlers.Remove(handler);
            continue;
          }

          // Only handlers whose first-stage replacement succeeds are registered; the others are
          // left out of the set that UpdateEventHandlers will save.
          if (handler.ReplaceImportedFirstStage(context, eventIDMap))
            handlers.Add(handler);
        }

        context.RegisterEventHandlers(group.Key.Id, handlers);
      }
    }

    /// <summary>
    /// Устанавливает новые идентификаторы обработчиков событий и перезаписывает существующие.
    /// </summary>
    private void UpdateEventHandlers(ImportContext context, int groupId)
    {
      // Takes the handlers that UpdateEvents registered for the group, so it must run after
      // UpdateParameterGroups has processed that group.
      var importedHandlers = context.GetEventHandlers(groupId, true);
      if (importedHandlers.IsNullOrEmpty())
        return;

      var handlersGateway = new EventHandlersGateway(this);
      var existingHandlers = handlersGateway.GetEventHandlers(groupId);
      bool updated = false;

      foreach (var importedHandler in importedHandlers)
      {
        // Handlers whose second-stage replacement fails are not saved. A new handler is saved as
        // new, while a match found through Equals only takes Disabled and RunOnlyOnClient from the
        // import before it is saved.
        if (importedHandler.ReplaceImportedSecondStage(context))
        {
          var existingHandler = existingHandlers.FirstOrDefault(importedHandler.Equals);
          updated = true;
          if (existingHandler == null)
          {
            handlersGateway.SaveEventHandler(importedHandler, true, false);
          }
          else
          {
            // Для обновляемых объектов id и handlerid должны быть неизменными, в ином случае создается новый объект
            bool isUpdateMode = !context.IsSetupMode;
            existingHandler.Disabled = importedHandler.Disabled;
            existingHandler.RunOnlyOnClient = importedHandler.RunOnlyOnClient;
            handlersGateway.SaveEventHandler(existingHandler, isUpdateMode, false);
          }
        }
      }

      // EVENT
      if (updated)
        NotificationManager.Notify(NotificationType.ReferenceCatalog, groupId, ChangeType.Changed, ClientViewId, true);
    }

    /// <summary>
    /// Saves each imported index through an IndexesGateway; it is virtual so derived importers can
    /// change how indexes are written.
    /// </summary>
    protected virtual void SaveParameterGroupIndexes(ImportContext context, ParameterGroup group)
    {
      var indexesGateway = new IndexesGateway(this);
      foreach (var index in group.Indexes)
        indexesGateway.SaveIndex(index, context);
    }

    /// <summary>
    /// Third-stage pass over every registered master group. Inside a ContextModeSwitch for that
    /// group, each tree member that has an old-id mapping and is marked updated is remapped against
    /// its existing copy and saved when the remap asks for it. The finally block resets the
    /// reference activity status even when a save throws. The names of groups updated outside the
    /// first setup loop that have a valid localization guid are reported once, after all groups.
    /// </summary>
    public async Task UpdateParameterGroupsLinks(ImportContext context)
    {
      var objectNames = new ObjectNameCollection();

      foreach (var masterGroupId in context.MasterGroups)
      {
        var groups = ParameterGroupsGateway.GetParameterGroupTree(
          new GuidKey(masterGroupId, Guid.Empty),
          LoadChildParameterGroupsMode.None,
          true,
          true);

        var masterGroup = groups.GetMasterGroup();
        using (new ContextModeSwitch(context, masterGroup))
        {
          try
          {
            foreach (var group in groups)
            {
              // Groups without an old id were not part of this import and are left untouched.
              if (context.FindOldObject(group.Key.Guid) != GuidKey.EmptyId)
              {
                if (context.IsParameterGroupUpdated(group.Key.Guid))
                {
                  context.ExistingGroups.TryGetValue(group.Key.Guid, out var destinationGroup);
                  if (group.ReplaceImportedThirdStage(context, destinationGroup, out var updated))
                    ParameterGroupsGateway.SaveParameterGroup(group, 0, 0, context);

                  updated = updated && context.LoopMode != SetupLoopMode.FirstStage;

                  if (updated && LocalizationExceptionsHelper.IsValidGuid(group.Key.Guid))
                    objectNames.Add(group.Key.Guid, group.Caption, ReferenceImportType.Create);
                }
              }
            }
          }
          finally
          {
            ParameterGroupsGateway.SetReferenceActivityStatus(masterGroupId, true, context);
          }
        }
      }

      await OnProcess(objectNames, ImportPartObjectNames.References).ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves the instance data collected in CreateParameterGroups against the new ids. A clone
    /// of each entry gets its master reference and every generated entity (main group, object and
    /// hierarchy links, main class) mapped through the context; a missing mapping throws. For
    /// existing master groups it creates mapping and alternative-representation link data that
    /// cannot be found. Only entries that changed are written, in one UpdateInstancesData call, and
    /// master groups whose main instance group was newly created get their instance object tree
    /// rebuilt.
    /// </summary>
    protected void UpdateInstancesData(ImportContext context)
    {
      if (context.ImportedInstancesData.IsNullOrEmpty())
        return;

      var instanceDataCollection = new List<ObjectsInstancesData>();
      var updateAltRepGroups = new List<ParameterGroup>();

      var parameterGroupsGateway = new ParameterGroupsGateway(this);
      InstancesGateway instancesGateway = null;
      var extendDesignUpdateInstanceGroups = new List<ParameterGroup>();

      foreach (ObjectsInstancesData instancesData in context.ImportedInstancesData)
      {
        var localData = instancesData.Clone() as ObjectsInstancesData;

        // masterGroup
        int newMasterReferenceId = context.FindNewObject(localData.MasterReferenceID, ImportedObjectType.ParameterGroup);
        if (newMasterReferenceId < 1)
          throw new InvalidOperationException(string.Format("Cannot find {0}. Not found {1}, oldId: {2}, instanceData: {3}", nameof(localData.MasterReferenceID), nameof(newMasterReferenceId), localData.MasterReferenceID, localData.ToLogString()));

        // The master group counts as existing when its new id belongs to a group registered in
        // merge mode; only such groups go through the link-creation and tree-rebuild branches
        // below.
        var isExistingMasterGroup = context.ExistingGroups.Any(x => x.Value.Key.Id == newMasterReferenceId);

        localData.MasterReferenceID = newMasterReferenceId;
        var masterGroup = parameterGroupsGateway.GetParameterGroup(newMasterReferenceId, true);

        if (masterGroup == null)
          throw new InvalidOperationException(nameof(masterGroup));


        // new generated guids
        var generatedGuids = InstancesGateway.GetGeneratedGuidsMap(masterGroup);

        // InstancesReferenceID
        localData.InstancesReferenceID = FindEntityId(generatedGuids[InstancesGeneratedGuidEntityType.MainGroup], out var exists, nameof(localData.InstancesReferenceID), localData);

        // LinkToObject
        localData.LinkToObjectID = FindEntityId(generatedGuids[InstancesGeneratedGuidEntityType.LinkToObject], out _, nameof(localData.LinkToObjectID), localData);

        // LinkToHierarchy
        localData.LinkToHierarchyID = FindEntityId(generatedGuids[InstancesGeneratedGuidEntityType.LinkToHierarchy], out _, nameof(localData.LinkToHierarchyID), localData);

        // InstanceMainClass
        localData.InstanceMainClassID = FindEntityId(generatedGuids[InstancesGeneratedGuidEntityType.MainClass], out _, nameof(localData.InstanceMainClassID), localData, ImportedObjectType.Class);

        // LinkToInstancesMapping
        ParameterGroup generatedInstanceGroup = null;
        // For an existing master group with structure types, the mapping link is looked up without
        // throwing and falls back to the database; when it is still 0, the entry is persisted and
        // the mapping link data is created for the reloaded instance group.
        if (isExistingMasterGroup && masterGroup.SupportsStructureTypes)
        {
          localData.LinkToInstancesMappingID = FindEntityId(generatedGuids[InstancesGeneratedGuidEntityType.LinkToInstancesMapping], out _, nameof(localData.LinkToInstancesMappingID), localData, throwOnFail: false, checkExistingClasses: true);
          if (localData.LinkToInstancesMappingID == 0)
          {
            generatedInstanceGroup = UpdateAndLoadInstanceGroup(localData);
            InstancesGateway.CreateInstancesMappingLinkData(parameterGroupsGateway, generatedInstanceGroup, context);
          }
        }

        // LinkToAltRep
        if (InstancesGateway.SupportsAltReps(masterGroup))
        {
          localData.LinkToAltRepID = FindEntityId(generatedGuids[InstancesGeneratedGuidEntityType.LinkToAltRep], out _, nameof(localData.LinkToAltRepID), localData, throwOnFail: false, checkExistingClasses: true);
          if (localData.LinkToAltRepID == 0)
          {
            generatedInstanceGroup = UpdateAndLoadInstanceGroup(localData);
            InstancesGateway.CreateAltRepLinkData(parameterGroupsGateway, generatedInstanceGroup, context);
          }
        }

        // Unchanged entries are not rewritten; Equals compares the clone with the collected
        // original.
        if (!localData.Equals(instancesData))
          instanceDataCollection.Add(localData);

        // exists comes from the main-group lookup, so a main instance group that is not an
        // existing group marks the master group for an object-tree rebuild.
        if (isExistingMasterGroup && !exists)
          updateAltRepGroups.Add(masterGroup);
      }

      InstancesGateway.UpdateInstancesData(instanceDataCollection, this.Database);

      var instancesIds = instanceDataCollection.Select(data => data.InstancesReferenceID).Union(instanceDataCollection.Select(data => data.MasterReferenceID));
      extendDesignUpdateInstanceGroups.AddRange(parameterGroupsGateway.GetParameterGroups(instancesIds, false, true, true, false));

      foreach (ParameterGroup group in extendDesignUpdateInstanceGroups)
      {
        var instanceData = instanceDataCollection.FirstOrDefault(inst => inst.InstancesReferenceID == group.Key.Id || inst.MasterReferenceID == group.Key.Id);
        if (instanceData != null)
          group.ObjectsInstancesData = instanceData;
      }

      if (!updateAltRepGroups.IsNullOrEmpty())
      {
        foreach (ParameterGroup extendedParameterGroup in updateAltRepGroups)
        {
          // One InstancesGateway is created for the first group and switched to each following one
          // with ChangeSourceGroup.
          if (instancesGateway == null)
            instancesGateway = new InstancesGateway(extendedParameterGroup, this);
          else
            instancesGateway.ChangeSourceGroup(extendedParameterGroup);

          instancesGateway.CreateInstancesObjectsTree();
        }
      }

      // A positive context mapping is returned at once, with exists telling whether that id
      // belongs to a pre-existing class (for ImportedObjectType.Class) or group. Without a mapping
      // it throws when throwOnFail is set. With checkExistingClasses off it returns the
      // non-positive lookup result and exists false. Otherwise it looks the guid up in the
      // database and returns that group's id, or 0 when there is none.
      int FindEntityId(Guid entityGuid, out bool exists, string entityName, ObjectsInstancesData instancesData, ImportedObjectType objectType = ImportedObjectType.ParameterGroup, bool throwOnFail = true, bool checkExistingClasses = false)
      {
        int newId = context.FindNewObject(entityGuid);

        if (newId > 0)
        {
          // Compare table Id and object Id
          exists = objectType == ImportedObjectType.Class ?
            context.ExistingClasses.Any(x => x.Value.Key.Id == newId) :
            context.ExistingGroups.Any(x => x.Value.Key.Id == newId);

          return newId; // return cached and validated entity Id
        }

        var failMessage = string.Format("Cannot find {0}. Not found {1}, guid: {2}, instanceData: {3}", entityName, nameof(newId), entityGuid, instancesData.ToLogString());
        if (throwOnFail)
          throw new InvalidOperationException(failMessage);
        if (!checkExistingClasses)
        {
          exists = false;
          return newId;
        }

        ParameterGroup entityGroup = parameterGroupsGateway.GetParameterGroup(entityGuid, true);
        exists = entityGroup != null;
        if (!exists)
          return 0;

        return entityGroup.Key.Id;
      }

      // Writes the single entry first so that the instance group it points to can be reloaded by
      // InstancesReferenceID with current data, then attaches the entry to the loaded group.
      ParameterGroup UpdateAndLoadInstanceGroup(ObjectsInstancesData data)
      {
        // update instanceData
        InstancesGateway.UpdateInstancesData(new[] { data }, Database);
        ParameterGroup generatedGroup = parameterGroupsGateway.GetParameterGroup(data.InstancesReferenceID, true);
        generatedGroup.ObjectsInstancesData = data;
        return generatedGroup;
      }
    }

    /// <summary>
    /// Convenience overload that passes eight empty sorted maps as the external maps.
    /// </summary>
    public void ImportClasses(GuidKey key, ReferenceClassesInfo classes, ImportContext context)
    {
      var externalMaps = new IDictionary<int, int>[8];
      for (int i = 0; i < externalMaps.Length; i++)
        externalMaps[i] = new SortedList<int, int>();

      ImportClasses(key, classes, context, externalMaps);
    }
    /// <summary>
    /// Saves the classes of one reference. Merge mode loads the database classes of the group by
    /// guid and, for file references, also indexes them by file extension. Each imported class is
    /// then filtered, matched to an existing id, remapped and saved either in full or as additive
    /// changes only. Merge mode outside by-settings requires a non-zero group id.
    /// </summary>
    public void ImportClasses(GuidKey key, ReferenceClassesInfo classes, ImportContext context, IDictionary<int, int>[] external, bool isFileReference = false)
    {
      int newGroupId = key.Id;

      if (context.IsMergeMode && !context.IsBySettingsMode && newGroupId == 0)
        throw new ArgumentException("newGroupId must be not null in update mode");

      var destinationClasses = new Dictionary<Guid, ClassObject>();
      Dictionary<string, List<ClassObject>> fileTypeMap = new Dictionary<string, List<ClassObject>>();

      if (context.IsMergeMode)
      {
        var destinationClassInfo = ClassesGateway.GetReferenceClasses(newGroupId);

        // ToDictionary throws if two database classes share a guid.
        destinationClasses = destinationClassInfo.Classes.ToDictionary(h => h.Key.Guid, val => val);

        if (isFileReference)
         FillExistingClassesMapByFileExtension(fileTypeMap, destinationClassInfo);
      }

      classes.SortClassesByDepthLevel();

      foreach (var sourceClass in classes.Classes)
      {
        int classId = 0;
        int baseClassId = 0;
        bool replaceGuid = false;
        ClassObject destinationClass = null;
        var guid = sourceClass.Key.Guid;

        if (context.IsBySettingsMode)
        {
          bool skip = false;
          var settings = context.Settings;

          var groupSettings = settings.FirstOrDefault(s => s.ReferenceGuid == key.Guid);

          // A class is dropped when the reference has no settings or its settings list other
          // classes, except that inner classes (with master object classes) and derived classes
          // (non-zero BaseClassId) are always kept.
          if (groupSettings == null || (groupSettings != null && groupSettings.Classes != null && !groupSettings.Classes.Any(c => c.ClassGuid == guid)))
            skip = true;

          if ((sourceClass.MasterObjectClasses != null && sourceClass.MasterObjectClasses.Count > 0) || sourceClass.BaseClassId != 0)
            skip = false; // Внутренний класс или производный класс

          if (skip)
            continue;
        }

        if (context.IsMergeMode)
        {
          // A guid match supplies the database id and base class id and registers the existing
          // class; for file references an extension match can supply them when there is no guid
          // match.
          if (destinationClasses.TryGetValue(guid, out destinationClass))
          {
            classId = destinationClass.Key.Id;
            baseClassId = destinationClass.BaseClassId;

            context.RegisterExistingClass(destinationClass);
          }

          if (isFileReference)
            FindClassIdByFileExtension(fileTypeMap, sourceClass, ref classId, ref baseClassId, ref replaceGuid);
        }

        sourceClass.ReplaceImported(context, external, destinationClass);

        // After ReplaceImported, the key id is overwritten with the matched database id, or 0 for
        // a class that is new.
        sourceClass.Key.Id = classId;

        ClassObjectChanges changes = null;

        // When the class id equals its BaseClassId and the database class has a positive base id,
        // the database base id is used. Example: matched id 12 with BaseClassId 12 takes the
        // database BaseClassId.
        if ((sourceClass.Key.Id == sourceClass.BaseClassId) && (baseClassId > 0))
          sourceClass.BaseClassId = baseClassId;

        // In append mode an existing class is registered as skipped and only gets its child
        // classes, parameter groups and swapped-to-self groups added; with none of those, nothing
        // is saved for it.
        if (context.IsAppendMode(AppendModeOverride.Classes) && classId != 0)
        {
          context.RegisterSkippedImportedObject(new GuidKey(classId, guid), sourceClass.GroupId, ImportedObjectType.Class);

          if (sourceClass.ChildObjectClasses?.Count > 0)
          {
            if (changes == null)
              changes = new ClassObjectChanges();
            changes.AddedChildObjectClasses.AddRange(sourceClass.ChildObjectClasses);
          }

          if (sourceClass.ParameterGroups?.Count > 0)
          {
            if (changes == null)
              changes = new ClassObjectChanges();
            changes.AddedParameterGroups.AddRange(sourceClass.ParameterGroups);
          }

          if (sourceClass.SwappedToSelfParameterGroups?.Count > 0)
          {
            if (changes == null)
              changes = new ClassObjectChanges();
            changes.AddedSwappedToSelfParameterGroups.AddRange(sourceClass.SwappedToSelfParameterGroups);
          }
        }
        else
        {
          changes = new ClassObjectChanges(sourceClass);
        }

        if (changes != null)
        {
          // For existing classes, append-mode overrides null out Attributes and ObjectFormat
          // before the save.
          if (classId != 0)
          {
            if (context.IsAppendMode(AppendModeOverride.ClassesAttributes))
              sourceClass.Attributes = null;
            if (context.IsAppendMode(AppendModeOverride.ObjectFormat))
              sourceClass.ObjectFormat = null;
          }

          ClassesGateway.SaveClassObject(sourceClass, changes, context, replaceGuid);
        }
      }

      // Обработчики событий для классов тоже нужно настроить
      UpdateEventHandlers(context, newGroupId);
    }

    /// <summary>
    /// Groups the existing classes by file extension, keeping database order within each list;
    /// classes without an extension are left out.
    /// </summary>
    private static void FillExistingClassesMapByFileExtension(Dictionary<string, List<ClassObject>> existingClassesMapByFileExtension, ReferenceClassesInfo existingClasses)
    {
      foreach (var existingClass in existingClasses.Classes)
      {
        string extension = existingClass.GetFileExtension();
        if (!string.IsNullOrEmpty(extension))
        {
          if (!existingClassesMapByFileExtension.TryGetValue(extension, out var orderedList))
            existingClassesMapByFileExtension.Add(extension, orderedList = new List<ClassObject>());
          orderedList.Add(existingClass);
        }
      }
    }

    /// <summary>
    /// Picks the existing class for the same extension: the only one, or else the one with the same
    /// guid, then the same name, then the first. The pick is removed, and an emptied list is
    /// dropped, so each database class is matched at most once. The id is taken only when no guid
    /// match already set it, and replaceGuid is set when the guids differ. Example: classes A and B
    /// for "pdf" and an import named B with a new guid choose B and set replaceGuid.
    /// </summary>
    private static void FindClassIdByFileExtension(Dictionary<string, List<ClassObject>> existingClassesMapByFileExtension, ClassObject classObject, ref int newId, ref int newBaseClassId, ref bool replaceGuid)
    {
      var extension = classObject.GetFileExtension();
      if (string.IsNullOrEmpty(extension) || !existingClassesMapByFileExtension.TryGetValue(extension, out var orderedList))
        return;

      ClassObject matchExistingClass;
      if (orderedList.Count == 1)
      {
        matchExistingClass = orderedList[0];
      }
      else
      {
        matchExistingClass = orderedList.FirstOrDefault(c => c.Key.Guid == classObject.Key.Guid) ??
          orderedList.FirstOrDefault(c => c.Name == classObject.Name) ??
          orderedList[0];
      }

      orderedList.Remove(matchExistingClass);
      if (orderedList.Count == 0)
        existingClassesMapByFileExtension.Remove(extension);

      if (newId == 0)
      {
        newId = matchExistingClass.Key.Id;
        newBaseClassId = matchExistingClass.BaseClassId;
      }

      replaceGuid = classObject.Key.Guid != matchExistingClass.Key.Guid;
    }

    public async Task ImportSignatureTypes(IEnumerable<SignatureType> newSignatureTypes, ImportContext context)
    {
      try
      {
        // ModeSwitched is raised for the whole loop and lowered in finally, so an exception cannot
        // leave it raised.
        ++context.ModeSwitched;

        var gateway = new SignatureTypeGateway(this);
        List<SignatureType> destinationSignatureTypes = gateway.GetSignatureTypes();

        foreach (var newSignatureType in newSignatureTypes)
        {
          // Every incoming type is registered as an existing imported object before matching,
          // including those that are later skipped.
          context.RegisterExistingImportedObject(newSignatureType.Key, ImportedObjectType.SignatureType);

          var destinationSignatureType = destinationSignatureTypes.FirstOrDefault(signatuteType => signatuteType.Key.Guid == newSignatureType.Key.Guid);

          // In append mode a type that already exists under the same guid is registered as skipped
          // and not edited.
          bool skip = context.IsAppendMode(AppendModeOverride.Signatures) && destinationSignatureType != null;
          if (skip)
          {
            context.RegisterSkippedImportedObject(destinationSignatureType.Key, ImportedObjectType.SignatureType);
            continue;
          }

          // New types are added with id 0; a null key from AddSignatureType drops the type without
          // registering it as new, and a match is edited under the database id.
          if (destinationSignatureType == null)
          {
            newSignatureType.Key.Id = 0;
            var key = gateway.AddSignatureType(newSignatureType);
            if (key == null)
              continue;
            newSignatureType.Key.Id = key.Id;
          }
          else
          {
            newSignatureType.Key.Id = destinationSignatureType.Key.Id;
            gateway.EditSignatureType(newSignatureType);
          }

          context.RegisterNewImportedObject(newSignatureType.Key, ImportedObjectType.SignatureType);
        }
      }
      finally
      {
        --context.ModeSwitched;
      }

      await OnProcess().ConfigureAwait(false);
    }

    /// <summary>
    /// Async hook that derived importers can override to supply their own action; the base version
    /// wraps the synchronous choice below.
    /// </summary>
    protected virtual Task<ImportObjectAction> CreateObjectAction(ReferenceGateway referenceGateway, ImportContext context, ReferenceClassesInfo classes)
    {
      return Task.FromResult(CreateObjectActionCore(referenceGateway, context, classes));
    }

    /// <summary>
    /// Chooses the per-reference import action by group guid, and the first matching check wins.
    /// File servers return null, so ImportObjects stops without writing objects. Global parameters
    /// get a special action only in setup mode, and files only when classes are supplied. Instance
    /// implementations get their own action, and anything else gets the generic ImportObjectAction.
    /// </summary>
    private ImportObjectAction CreateObjectActionCore(ReferenceGateway referenceGateway, ImportContext context, ReferenceClassesInfo classes)
    {
      var referenceGroupGuid = referenceGateway.Group.Key.Guid;
      if (referenceGroupGuid == SystemParameterGroups.FileServers)
        return null; // Для справочника файл-серверов объекты не создаем, а используем данные через IdResolver

      if (referenceGroupGuid == SystemParameterGroups.Users)
        return new ImportUserAction(context, referenceGateway, this);

      if (referenceGroupGuid == SystemParameterGroups.GlobalParameters && context.IsSetupMode)
        return new ImportGlobalParameterAction(context, referenceGateway, this);

      if (referenceGroupGuid == SystemParameterGroups.Files && classes != null)
        return new ImportFileAction(context, referenceGateway, this, classes);

      if (referenceGroupGuid == SystemParameterGroups.Resources)
        return new ImportProjectResourceAction(context, referenceGateway, this);

      if (referenceGroupGuid == SystemParameterGroups.Nomenclature)
        return new ImportPdmObjectAction(context, referenceGateway, this);

      if (referenceGroupGuid == SystemParameterGroups.StructureTypes)
        return new ImportStructureTypesObjectAction(context, referenceGateway, this);

      if (referenceGateway.Group.IsObjectsInstancesImpl)
        return new ImportInstanceObjectAction(context, referenceGateway, this);

      return new ImportObjectAction(context, referenceGateway, this);
    }

    /// <summary>
    /// Создает объекты ссылочных данных в БД на основании импортированных данных.
    /// </summary>
    public async Task ImportObjects(List<ReferenceDataObject> importedObjects, ReferenceGateway referenceGateway, ImportContext context, ReferenceDataCache dataCache = null, ReferenceClassesInfo classes = null)
    {
      // Flow: validate the batch, choose the action, read existing database rows and failures in
      // merge mode, resolve design-context parents, and split the batch into level packets. Each
      // packet then has its configuration ids checked and is imported, after which master server
      // objects are updated, check-in is prepared and failures are reported. Finally the context
      // is marked when the design-context or structure-type reference itself was imported.
      _logger.Trace("ImportGateway.ImportObjects() ...");

      ObjectsImportedCount = 0;
      ObjectsTotal = importedObjects.Count;

      _logger.Trace("... importedObjects.Count = {0}", importedObjects.Count);

      // Take(2) is enough to detect a mixed batch without grouping every object. The list must not
      // be empty, because First() on an empty grouping throws.
      var groupsCount = importedObjects.GroupBy(importedObject => importedObject.GroupId).Take(2).ToList();
      if (groupsCount.Count > 1)
        throw new NotSupportedException("Import objects from different references not supported");

      // The source group id of the batch must map to the gateway's group; a batch meant for
      // another reference is rejected.
      int groupId = context.FindNewObject(groupsCount.First().Key, ImportedObjectType.ParameterGroup);
      if (groupId != referenceGateway.Group.Key.Id)
        throw new ArgumentException("Incorrect GroupID", "objects");

      Guid groupGuid = referenceGateway.Group.Key.Guid;

      var groups = ParameterGroupsGateway.GetParameterGroupTree(
        new GuidKey(groupId, Guid.Empty),
        LoadChildParameterGroupsMode.None,
        true);

      if (dataCache == null)
      {
        var parameterGroupsProvider = new ImportObjectParameterGroupsProvider(context, referenceGateway, this);
        dataCache = new ReferenceDataCache(parameterGroupsProvider);
      }

      // A null action, which the base choice returns for file servers, ends the import before
      // anything is written.
      var action = await CreateObjectAction(referenceGateway, context, classes);
      if (action == null)
      {
        _logger.Trace("... CreateObjectAction() == null");
        _logger.Trace("ImportGateway.ImportObjects() DONE");
        return;
      }

      context.OptimizeIdentify();

      var existingDbObjects = new Dictionary<object, ReferenceDataObjectDbInfo>(importedObjects.Count);

      bool atLeastOneObjectExists = false;

      // Only merge mode reads existing rows, and failures are computed only when at least one
      // imported object already exists; otherwise the failure map starts empty.
      if (context.IsMergeMode)
      {
        // Запрещаем замену пользователей по точкам расширения
        if (groupGuid == SystemParameterGroups.Users)
        {
          CheckNotReplaceUsers(referenceGateway, importedObjects);
        }

        atLeastOneObjectExists = GetExistingDBObjectsInfo(referenceGateway, importedObjects, action, existingDbObjects, context);
      }
      if (groupGuid == SystemParameterGroups.DesignContexts)
        SetMainDesignContextAsParentForRootCustomDesignContexts(importedObjects, referenceGateway, context);

      var failedObjects = atLeastOneObjectExists ? GetFailedObjectDescriptions(referenceGateway, groupId, context, action, importedObjects, existingDbObjects) : new Dictionary<object, FailedObjectDescription>();

      // In append mode existing objects are updated only if an earlier step registered the
      // reference as changed.
      var skipUpdateExistingObjects = context.IsAppendMode(AppendModeOverride.Objects) && !context.IsReferenceChanged(referenceGateway.Group.Key.Id);

      ReferenceDataObject privateFolder = null;

      // The user's private folder is the fallback parent for objects whose parent is missing,
      // except in setup, clone and convert imports.
      if (!context.IsSetupMode && !context.IsCloneMode && !context.IsConvertMode)
        privateFolder = referenceGateway.GetPrivateFolder(UserId, new DataLoadSettings(groups));

      // Master server processing runs only when MasterServer is set; AppendMasterServer stamps the
      // objects and returns the ones to grant access on.
      List<ReferenceDataObject> masterServerObjects = (MasterServer == null) ? null : AppendMasterServer(referenceGateway.Group, importedObjects, context);

      var dataPackets = BuildLevelPackets(importedObjects, referenceGateway.Group);

      foreach (var packet in dataPackets)
      {
        CheckObjectsConfigurationData(packet, referenceGateway, context);

        if (referenceGateway.Group.SupportsDesignContexts)
          await ImportObjectsInDesignContextsAsync(packet, referenceGateway, context, dataCache, action, privateFolder, skipUpdateExistingObjects, failedObjects, existingDbObjects);
        else
          await ImportObjectsCoreAsync(packet, referenceGateway.Group, context, dataCache, action, privateFolder, skipUpdateExistingObjects, failedObjects, existingDbObjects);
      }


      if (!masterServerObjects.IsNullOrEmpty())
      {
        ModifyMasterDataObjects(referenceGateway.Group, masterServerObjects, context);
      }

      // With AutoCheckIn every imported object is queued for check-in; without it only master
      // server objects are queued, through ModifyMasterDataObjects.
      if (AutoCheckIn)
      {
        PrepareCheckInDataObjects(referenceGateway.Group, importedObjects);
      }

      _logger.Trace("... OnProcess()");
      await OnProcess(failedObjects, referenceGateway, null, ImportPartObjectNames.Undefined, null).ConfigureAwait(false);

      // Once these references are imported, CheckObjectsConfigurationData and
      // CheckComplexHierarchyLinksConfigurationData stop recording missing structure-type and
      // design-context ids for later batches and simply clear them.
      if (groupGuid == SystemParameterGroups.DesignContexts)
        context.DesignContextReferenceImported = true;

      if (groupGuid == SystemParameterGroups.StructureTypes)
        context.StructureTypesReferenceImported = true;

      _logger.Trace("ImportGateway.ImportObjects() DONE");

      GarbageCollectorRunner.Collect();
    }

    /// <summary>
    /// Если родительский объект Id не указан (Id = 0), подставляем в качестве родителя для корневых контекстных объектов контекст по умолчанию
    /// </summary>
    private static void SetMainDesignContextAsParentForRootCustomDesignContexts(List<ReferenceDataObject> importedObjects, ReferenceGateway referenceGateway, ImportContext context)
    {
      // Returns at once when every object other than the default context already has a parent.
      if (importedObjects.All(o => o.ParentId != GuidKey.EmptyId || o.Key.Guid == DesignContextsGateway.DefaultContextGuid))
        return;

      var defaultDesignContext = importedObjects.FirstOrDefault(o => o.Key.Guid == DesignContextsGateway.DefaultContextGuid);

      int parentDesignContextId;
      // When the default context is not in the batch, it is read from the database and registered
      // under an unused old id one above the largest in the batch. Example: batch ids 3 and 7
      // register old id 8 for the database default context, and orphans get parent 8.
      if (defaultDesignContext == null)
      {
        var settings = new DataLoadSettings();
        ReferenceDataObject designContext = referenceGateway.GetRecord(DesignContextsGateway.DefaultContextGuid,
                                  settings, false, AccessRightsMode.CheckRights) ?? throw new InvalidOperationException(Strings.Texts.MainDesignContextNotFoundError);

        parentDesignContextId = importedObjects.Max(o => o.Key.Id) + 1; // safe, cuz objects with id == 0 && o.ParentId == GuidKey.EmptyId already processed above
        int groupId = importedObjects[0].GroupId; // DesignContexts grp has no replicas, so we can safely take first imported object groupId
        context.RegisterExistingObject(parentDesignContextId, groupId, new GuidKey(designContext.Key));
      }
      else
        parentDesignContextId = defaultDesignContext.Key.Id;

      foreach (var designContext in importedObjects)
      {
        if (!(designContext.Key.Guid == DesignContextsGateway.DefaultContextGuid) && designContext.ParentId == GuidKey.EmptyId)
          designContext.ParentId = parentDesignContextId;
      }
    }

    /// <summary>
    /// Проверяет и исправляет проставленное в объектах StructureTypeId и DesignContextId
    /// </summary>
    private static void CheckObjectsConfigurationData(IReadOnlyCollection<ReferenceDataObject> objects, ReferenceGateway referenceGateway, ImportContext context)
    {
      ParameterGroup masterGroup = referenceGateway.Group;
      bool supportsStructureTypes = masterGroup.SupportsStructureTypes && masterGroup.HierarchyType != ParameterGroupHierarchyType.Complex;
      bool supportsDesignContexts = masterGroup.SupportsDesignContexts && masterGroup.HierarchyType != ParameterGroupHierarchyType.Complex;
      if (!supportsStructureTypes && !supportsDesignContexts)
        return;

      var parameterGroupsGateway = new ParameterGroupsGateway(referenceGateway);
      var structureTypeHierarchyReference = supportsStructureTypes
        ? parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, false, false, true, true)
          ?? throw new InvalidOperationException(Strings.Texts.StructureTypesReferenceNotFound)
        : null;
      var designContextHierarchyReference = supportsDesignContexts
        ? parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, false, false, true, true)
          ?? throw new InvalidOperationException(Strings.Texts.DesignContextReferenceWasNotFound)
        : null;
      var structureTypeMap = supportsStructureTypes ? new Dictionary<int, int>() : null;
      var designContextMap = supportsDesignContexts ? new Dictionary<int, int>() : null;

      foreach (var obj in objects)
      {
        ImportContext.ObjectWithMissingConfigurationData missingDataObject = null;
        if (supportsStructureTypes)
        {
          int oldStructureTypeId = obj.StructureTypeId;
          // An object with no structure type is passed over entirely, including its design-context
          // check.
          if (oldStructureTypeId == GuidKey.EmptyId)
            continue;

          int newStructureTypeId = FindNewConfigurationDataId(oldStructureTypeId, structureTypeMap, structureTypeHierarchyReference, context);
          if (newStructureTypeId == GuidKey.EmptyId)
          {
            if (!context.StructureTypesReferenceImported)
            {
              var importDataMissingSignatures = context.ObjectsWithMissingConfigurationData.GetOrAdd(masterGroup.Key.Guid, () => new List<ImportContext.ObjectWithMissingConfigurationData>());
              missingDataObject = new ImportContext.ObjectWithMissingConfigurationData
              {
                Guid = obj.Key.Guid,
                StructureTypeId = obj.StructureTypeId,
                DataType = ImportContext.MissingConfigurationDataType.StructureTypes,
              };
              importDataMissingSignatures.Add(missingDataObject);
            }
            obj.StructureTypeId = GuidKey.EmptyId;
          }
          else
            obj.StructureTypeId = newStructureTypeId;
        }
        if (supportsDesignContexts)
        {
          int oldDesignContextId = obj.DesignContextId;
          if (oldDesignContextId != GuidKey.EmptyId)
          {
            int newDesignContextId = FindNewConfigurationDataId(oldDesignContextId, designContextMap, designContextHierarchyReference, context);
            if (newDesignContextId == GuidKey.EmptyId)
            {
              if (!context.DesignContextReferenceImported)
              {
                // When the same object already has a structure-type record, the design-context
                // data is added to that record and its DataType gains the DesignContext flag.
                if (missingDataObject != null)
                {
                  missingDataObject.DesignContextId = obj.DesignContextId;
                  missingDataObject.DeletedInDesignContext = obj.DeletedInDesignContext;
                  missingDataObject.DataType |= ImportContext.MissingConfigurationDataType.DesignContext;
                }
                else
                {
                  var importDataMissingSignatures = context.ObjectsWithMissingConfigurationData.GetOrAdd(masterGroup.Key.Guid, () => new List<ImportContext.ObjectWithMissingConfigurationData>());
                  missingDataObject = new ImportContext.ObjectWithMissingConfigurationData
                  {
                    Guid = obj.Key.Guid,
                    DesignContextId = obj.DesignContextId,
                    DeletedInDesignContext = obj.DeletedInDesignContext,
                    DataType = ImportContext.MissingConfigurationDataType.DesignContext,
                  };
                  importDataMissingSignatures.Add(missingDataObject);
                }
              }
              // Clearing the id also clears DeletedInDesignContext, so the object is stored as a
              // plain object in the main context.
              obj.DesignContextId = GuidKey.EmptyId;
              obj.DeletedInDesignContext = false;
            }
            else
              obj.DesignContextId = newDesignContextId;
          }
        }
      }
    }

    /// <summary>
    /// Проверяет и исправляет проставленное в легаси-связях StructureTypeId и DesignContextId
    /// </summary>
    private static void CheckComplexHierarchyLinksConfigurationData(List<HierarchyLinkData> hierarchyLinks, ComplexHierarchyReferenceGateway complexGateway, ImportContext context)
    {
      ParameterGroup masterGroup = complexGateway.MasterGroup;
      bool supportsStructureTypes = masterGroup.SupportsStructureTypes;
      bool supportsDesignContexts = masterGroup.SupportsDesignContexts;
      if (!supportsStructureTypes && !supportsDesignContexts)
        return;

      var parameterGroupsGateway = new ParameterGroupsGateway(complexGateway);
      var hierarchyReference = complexGateway.HierarchyGroup;
      var structureTypeHierarchyReference = supportsStructureTypes
        ? parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, false, false, true, true)
          ?? throw new InvalidOperationException(Strings.Texts.StructureTypesReferenceNotFound)
        : null;
      var designContextHierarchyReference = supportsDesignContexts
        ? parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, false, false, true, true)
          ?? throw new InvalidOperationException(Strings.Texts.DesignContextReferenceWasNotFound)
        : null;
      var structureTypeMap = supportsStructureTypes ? new Dictionary<int, int>() : null;
      var designContextMap = supportsDesignContexts ? new Dictionary<int, int>() : null;

      context.SkipStructureTypesCheckHierarchyLinksDataMap.TryGetValue(masterGroup.Key.Guid, out var skipMaps);

      foreach (var link in hierarchyLinks)
      {
        ImportContext.ObjectWithMissingConfigurationData missingDataObject = null;
        if (supportsStructureTypes)
        {
          int oldStructureTypeId = link.StructureTypeId;
          if (oldStructureTypeId == GuidKey.EmptyId)
            continue;

          int newStructureTypeId = skipMaps != null && skipMaps.Contains(link.Guid)
            ? oldStructureTypeId
            : FindNewConfigurationDataId(oldStructureTypeId, structureTypeMap, structureTypeHierarchyReference, context);
          if (newStructureTypeId == GuidKey.EmptyId)
          {
            if (!context.StructureTypesReferenceImported)
            {
              var importDataMissingSignatures = context.ObjectsWithMissingConfigurationData.GetOrAdd(hierarchyReference.Key.Guid, () => new List<ImportContext.ObjectWithMissingConfigurationData>());
              missingDataObject = new ImportContext.ObjectWithMissingConfigurationData
              {
                Guid = link.Guid,
                StructureTypeId = link.StructureTypeId,
                DataType = ImportContext.MissingConfigurationDataType.StructureTypes,
              };
              importDataMissingSignatures.Add(missingDataObject);
            }
            link.StructureTypeId = GuidKey.EmptyId;
          }
          else
            link.StructureTypeId = newStructureTypeId;
        }
        if (supportsDesignContexts)
        {
          int oldDesignContextId = link.DesignContextId;
          if (oldDesignContextId != GuidKey.EmptyId)
          {
            int newDesignContextId = FindNewConfigurationDataId(oldDesignContextId, designContextMap, designContextHierarchyReference, context);
            if (newDesignContextId == GuidKey.EmptyId)
            {
              if (!context.DesignContextReferenceImported)
              {
                if (missingDataObject != null)
                {
                  missingDataObject.DesignContextId = link.DesignContextId;
                  missingDataObject.OriginalLinkId = link.SubstitutedLinkId;
                  missingDataObject.ConflictWithSubstitutedLink = link.ConflictWithSubstitutedLink;
                  missingDataObject.DeletedInDesignContext = link.DeletedInDesignContext;
                  missingDataObject.DataType |= ImportContext.MissingConfigurationDataType.DesignContext;
                }
                else
                {
                  var importDataMissingSignatures = context.ObjectsWithMissingConfigurationData.GetOrAdd(hierarchyReference.Key.Guid, () => new List<ImportContext.ObjectWithMissingConfigurationData>());
                  missingDataObject = new ImportContext.ObjectWithMissingConfigurationData
                  {
                    Guid = link.Guid,
                    DesignContextId = link.DesignContextId,
                    OriginalLinkId = link.SubstitutedLinkId,
                    ConflictWithSubstitutedLink = link.ConflictWithSubstitutedLink,
                    DeletedInDesignContext = link.DeletedInDesignContext,
                    DataType = ImportContext.MissingConfigurationDataType.DesignContext,
                  };
                  importDataMissingSignatures.Add(missingDataObject);
                }
              }
              // An unmapped design context also clears the substituted link and conflict ids,
              // which refer to links in that context.
              link.DesignContextId = GuidKey.EmptyId;
              link.SubstitutedLinkId = GuidKey.EmptyId;
              link.ConflictWithSubstitutedLink = GuidKey.EmptyId;
              link.DeletedInDesignContext = false;
            }
            else
              link.DesignContextId = newDesignContextId;
          }
        }
      }
    }

    /// <summary>
    /// Maps an old configuration object id to its new id within the given system reference, and
    /// caches the result per old id, including a zero result, so each id is looked up once per
    /// call.
    /// </summary>
    private static int FindNewConfigurationDataId(int oldDataId, Dictionary<int, int> oldToNewDataMap, ParameterGroup configurationGroup, ImportContext context)
    {
      if (!oldToNewDataMap.TryGetValue(oldDataId, out int newDataId))
      {
        int oldConfigurationGroupId = context.FindOldObject(configurationGroup.Key.Guid);
        newDataId = context.FindNewObject(oldDataId, oldConfigurationGroupId, ImportedObjectType.Object);
        oldToNewDataMap.Add(oldDataId, newDataId);
      }

      return newDataId;
    }

    /// <summary>
    /// Imports objects in design-context order, breadth first. Objects with no original go first.
    /// After each import, objects whose OriginalId equals an imported original's old id are queued
    /// with that original's current Key.Id, and their OriginalId is rewritten before their own
    /// import. Example: A with old id 10 imported as 55 queues B with OriginalId 10, which is then
    /// imported with OriginalId 55. Objects whose original never appears are imported last in the
    /// main context.
    /// </summary>
    private async ValueTask ImportObjectsInDesignContextsAsync(IReadOnlyCollection<ReferenceDataObject> objects, ReferenceGateway referenceGateway,
      ImportContext context, ReferenceDataCache dataCache, ImportObjectAction action, ReferenceDataObject privateFolder, bool skipUpdateExistingObjects,
      Dictionary<object, FailedObjectDescription> failedObjects, Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects)
    {
      ParameterGroup parameterGroup = referenceGateway.Group;

      var importingObjects = new List<ReferenceDataObject>(objects);
      var stack = new Queue<(int importedOriginal, ReferenceDataObject[] originals)>();

      int importedOriginal = GuidKey.EmptyId;
      var originals = importingObjects.Where(o => o.OriginalId == importedOriginal).ToArray();
      if (originals.Length > 0)
        stack.Enqueue((importedOriginal, originals));

      while (stack.Count != 0)
      {
        (importedOriginal, originals) = stack.Dequeue();
        foreach (var original in originals)
          original.OriginalId = importedOriginal;

        await ImportObjectsCoreAsync(originals, parameterGroup, context, dataCache, action, privateFolder, skipUpdateExistingObjects, failedObjects, existingDbObjects);
        foreach (var original in originals)
          importingObjects.Remove(original);

        foreach (var original in originals)
        {
          int oldOriginal = context.FindOldObject(original.Key.Guid);
          // An imported original without an old-id mapping throws, since its copies could not be
          // linked.
          if (oldOriginal == GuidKey.EmptyId)
            throw new InvalidOperationException();

          var items = importingObjects.Where(o => o.OriginalId == oldOriginal).ToArray();

          if (items.Length != 0)
            stack.Enqueue((original.Key.Id, items));
        }
      }

      // Между контекстами связей по объектам нет, но объекты без указания находящегося в контексте original'а всё равно лучше сохранить в главном контексте
      var main = importingObjects;
      if (main.Count != 0)
      {
        foreach (var obj in main)
          obj.OriginalId = GuidKey.EmptyId;

        await ImportObjectsCoreAsync(main, parameterGroup, context, dataCache, action, privateFolder, skipUpdateExistingObjects, failedObjects, existingDbObjects);
      }
    }

    private async ValueTask ImportObjectsCoreAsync(IReadOnlyCollection<ReferenceDataObject> importedObjects, ParameterGroup parameterGroup, ImportContext context, ReferenceDataCache dataCache, ImportObjectAction action,
      ReferenceDataObject privateFolder, bool skipUpdateExistingObjects, Dictionary<object, FailedObjectDescription> failedObjects,
      Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects)
    {
      // Progress counts the whole packet before filtering, so skipped objects are included.
      ObjectsImportedCount += importedObjects.Count;
      OnObjectsProcess(ObjectsTotal, ObjectsImportedCount);

      var tempImportObjects = new List<TempImportObject>(importedObjects.Count);

      foreach (var importedObject in importedObjects)
      {
        if (context.IsBySettingsMode)
        {
          bool skip = false;
          var settings = context.Settings;

          var groupSettings = settings.FirstOrDefault(s => s.ReferenceGuid == parameterGroup.Key.Guid);

          // In by-settings mode, an object is dropped when its reference's settings list classes
          // and none of them maps back to the object's class id.
          if (groupSettings != null && groupSettings.Classes != null && !groupSettings.Classes.Any(cl => context.FindOldObject(cl.ClassGuid) == importedObject.ClassId))
            skip = true;

          if (skip)
            continue;
        }

        object key = action.GetObjectKey(importedObject);
        ReferenceDataObjectDbInfo dbInfo = null;

        if (context.IsMergeMode)
          existingDbObjects.TryGetValue(key, out dbInfo);

        int existingDatabaseId = dbInfo?.DatabaseId ?? 0;

        // Existing objects already recorded as failed (locked or outdated) are not imported.
        if (dbInfo != null && failedObjects.ContainsKey(key))
          continue;

        // System objects that already exist are only registered under their database id; new ones
        // are imported as ordinary objects. Default-context objects are never imported and are
        // registered only when they exist. Master data server objects are imported as ordinary
        // objects.
        if (importedObject.SystemType == SystemObjectType.System)
        {
          if (existingDatabaseId > 0)
          {
            RegisterSkippingObject(importedObject, existingDatabaseId, context);
            continue;
          }
          importedObject.SystemType = SystemObjectType.None;
        }
        else if (importedObject.SystemType == SystemObjectType.DefaultContext)
        {
          if (existingDatabaseId <= 0) // skip after import if not exists
            continue;
          else
          {
            RegisterSkippingObject(importedObject, existingDatabaseId, context);
            continue;
          }
        }
        else if (importedObject.SystemType == SystemObjectType.MasterDataServer)
        {
          importedObject.SystemType = SystemObjectType.None;
        }

        // Objects whose parent cannot be resolved are either re-parented or recorded as failed, in
        // IsParentObjectFailed.
        if (importedObject.ParentId != GuidKey.EmptyId && IsParentObjectFailed(parameterGroup, context, importedObject, privateFolder, failedObjects, key))
          continue;

        int clientViewId = dbInfo?.ClientViewId ?? 0;

        tempImportObjects.Add(new TempImportObject(importedObject, existingDatabaseId, clientViewId));
      }

      if (tempImportObjects.Count == 0)
        return;

      // The database certificates are pushed into the context for the duration of the action and
      // popped in finally, even when the action throws.
      try
      {
        // Если в БД уже есть сертификат с таким идентификатором, то нам нужно испольовать его, а не добавлять новый
        context.PushCertificateSessionItems(Database.Certificates);
        await action.ImportObjectsAsync(tempImportObjects, skipUpdateExistingObjects, existingDbObjects, failedObjects, dataCache);
      }
      finally
      {
        context.PopCertificateSessionItems();
      }
    }

    /// <summary>
    /// Registers an object that is not written under its database id after first-stage replacement,
    /// so references to it in other objects still resolve.
    /// </summary>
    private static void RegisterSkippingObject(ReferenceDataObject importedObject, int existingDatabaseId, ImportContext context)
    {
      importedObject.ReplaceImportedFirstStage(context, true, false);
      importedObject.Key.Id = existingDatabaseId;
      context.RegisterNewImportedObject(importedObject, existingDatabaseId);
    }

    /// <summary>
    /// Single-packet wrapper used for references without a hierarchy: it yields the whole
    /// collection once and reports a count of 1.
    /// </summary>
    private class LevelPacketEnumerable : IReadOnlyCollection<IReadOnlyCollection<ReferenceDataObject>>
    {
      private readonly IReadOnlyCollection<ReferenceDataObject> _dataObjects;

      public LevelPacketEnumerable(IReadOnlyCollection<ReferenceDataObject> dataObjects)
      {
        _dataObjects = dataObjects;
      }

      public IEnumerator<IReadOnlyCollection<ReferenceDataObject>> GetEnumerator()
      {
        yield return _dataObjects;
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      int IReadOnlyCollection<IReadOnlyCollection<ReferenceDataObject>>.Count => 1;
    }

    /// <summary>
    /// A reference without a hierarchy is imported as one packet; any other is split by
    /// ListToHierarchyLevelsUnwrapper using Key.Id and ParentId.
    /// </summary>
    private static IEnumerable<IReadOnlyCollection<ReferenceDataObject>> BuildLevelPackets(
      IReadOnlyCollection<ReferenceDataObject> dataObjects, ParameterGroup parameterGroup)
    {
      if (parameterGroup.HierarchyType == ParameterGroupHierarchyType.None)
        return new LevelPacketEnumerable(dataObjects);

      return ListToHierarchyLevelsUnwrapper.Build(
        dataObjects, obj => obj.Key.Id, obj => obj.ParentId);
    }

    /// <summary>
    /// Returns false when the parent maps to a new id. Otherwise the object is moved to the user's
    /// private folder, stored with a negated folder id, or made a root object in convert mode, and
    /// the method still returns false. In any other case a failure is recorded with the value of
    /// the group's default parameter and the method returns true.
    /// </summary>
    private static bool IsParentObjectFailed(ParameterGroup parameterGroup, ImportContext context,
      ReferenceDataObject importedObject, ReferenceDataObject privateFolder, Dictionary<object, FailedObjectDescription> failedObjects, object key)
    {
      if (parameterGroup == null)
        throw new ArgumentNullException(nameof(parameterGroup));
      if (context == null)
        throw new ArgumentNullException(nameof(context));
      if (importedObject == null)
        throw new ArgumentNullException(nameof(importedObject));
      if (failedObjects == null)
        throw new ArgumentNullException(nameof(failedObjects));

      int parentId = context.FindNewObject(importedObject.ParentId, importedObject.GroupId, ImportedObjectType.Object);
      if (parentId != GuidKey.EmptyId)
        return false;

      if (privateFolder != null) // Родитель несуществующий, но есть привтаная папка пользователя
        importedObject.ParentId = -privateFolder.Key.Id;
      else if (context.IsConvertMode) // Во время конвертации ставим как корневой объект
        importedObject.ParentId = GuidKey.EmptyId;
      else
      {
        var defaultParameter = importedObject.Parameters.SingleOrDefault(p => p.ParameterId == parameterGroup.DefaultParameterId);
        string parameterValue = string.Empty;

        if (defaultParameter?.Value != null)
          parameterValue = defaultParameter.Value.ToString();

        var failObject = new FailedObjectDescription(parameterGroup.Caption, parameterValue,
          importedObject.Key.Id, importedObject.ParentId, Strings.Texts.ImportObjectFailParentNotFound);

        failedObjects.Add(key, failObject);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Seeds one ReferenceDataObjectDbInfo per object, keyed by the action's object key, and lets
    /// the action fill in the database state. Duplicate keys make Add throw. The action's return
    /// value reports whether any object exists.
    /// </summary>
    private static bool GetExistingDBObjectsInfo(ReferenceGateway referenceGateway, List<ReferenceDataObject> importedObjects, ImportObjectAction action, Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects, ImportContext context)
    {
      _logger.Trace("... context.IsMergeMode");

      foreach (var referenceDataObject in importedObjects)
      {
        var objectKey = action.GetObjectKey(referenceDataObject);
        var dbInfo = new ReferenceDataObjectDbInfo(referenceDataObject);
        existingDbObjects.Add(objectKey, dbInfo);
      }

      return action.ReadExistingDBObjectsInfo(importedObjects, existingDbObjects);
    }

    /// <summary>
    /// Builds the failure map for existing objects in three stages. First, version checks or
    /// automatic unlocks, depending on the context. Then locking: desktop references check out what
    /// they can outside setup and convert, and others fail anything locked. Finally, every failed
    /// object is registered under its database id and file server, so references to it still
    /// resolve even though it is not written.
    /// </summary>
    private Dictionary<object, FailedObjectDescription> GetFailedObjectDescriptions(ReferenceGateway referenceGateway, int groupId, ImportContext context, ImportObjectAction action, List<ReferenceDataObject> importedObjects, Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects)
    {
      var failedObjects = new Dictionary<object, FailedObjectDescription>();

      if (context.SendVersionAndDates) // Если импорт по ревизиям, то нужно проверить версии
      {
        var toDeleteKeys = new List<object>();
        var toDeleteIndexes = new List<int>();

        for (int i = 0; i < importedObjects.Count; i++)
        {
          var importedObject = importedObjects[i];
          // Only objects with a positive version are checked. A lock held by another client view
          // counts as one extra version. Example: imported 3 against database 3 locked elsewhere
          // becomes 3 against 4 and fails; imported 3 against unlocked 3 just disables checkout;
          // imported 5 against 3 passes.
          if (importedObject.Version <= 0)
            continue;

          if (action.TryGetExistingObject(importedObject, existingDbObjects, out var key, out ReferenceDataObjectDbInfo dbInfo))
          {
            int actualExistingVersion = dbInfo.Version;

            bool activeLockInOtherPlace = context.SendVersionAndDates && referenceGateway.SupportsDesktop && dbInfo.ClientViewId > 0 && referenceGateway.ClientViewId != dbInfo.ClientViewId;
            if (activeLockInOtherPlace)
              actualExistingVersion++;

            if (importedObject.SystemType == SystemObjectType.System || importedObject.Version == actualExistingVersion && !activeLockInOtherPlace)
            {
              dbInfo.CanCheckOut = false;
            }
            else if (importedObject.Version < actualExistingVersion)
            {
              context.RegisterNewImportedObject(importedObject, dbInfo.DatabaseId);
              var failObject = new FailedObjectDescription(referenceGateway.Group.Caption, dbInfo, Strings.Texts.ImportObjectFailObjectVersion);
              failedObjects.Add(key, failObject);

              toDeleteKeys.Add(key);
              toDeleteIndexes.Add(i);
            }
          }
        }

        if (toDeleteKeys.Count > 0)
        {
          foreach (var key in toDeleteKeys)
            existingDbObjects.Remove(key);
        }
        if (toDeleteIndexes.Count > 0)
        {
          // Indexes are removed from the highest down, so the earlier indexes stay valid.
          toDeleteIndexes.Reverse();
          foreach (var index in toDeleteIndexes)
            importedObjects.RemoveAt(index);
        }
      }
      else if (AutoUnlock)
      {
        // В случае автоматического захвата необходимо отменить установку объекту
        // если вызвавший импорт сервер не захватил ранее объекты, но они были захвачены кем-то
        var packet = new PacketOperationInfo();
        var getExtendedInfoDbInfoMap = new Dictionary<int, ReferenceDataObjectDbInfo>();

        for (int i = 0; i < importedObjects.Count; i++)
        {
          var importedObject = importedObjects[i];
          if (action.TryGetExistingObject(importedObject, existingDbObjects, out var key, out ReferenceDataObjectDbInfo dbInfo) && dbInfo.ClientViewId != 0)
          {
            packet.AddObject(groupId, dbInfo.DatabaseId, false);
            getExtendedInfoDbInfoMap.Add(dbInfo.DatabaseId, dbInfo);
          }
        }

        if (packet.Objects.Count > 0)
        {
          var gateway = new DesktopUndoCheckOutGateway(Database, Session);
          var groupedObjects = gateway.UndoCheckOut(packet);

          var objects = groupedObjects?.FirstOrDefault(obj => obj.GroupId == groupId)?.Objects;
          if (objects != null)
          {
            foreach (var obj in objects)
            {
              if (getExtendedInfoDbInfoMap.TryGetValue(obj.Key.Id, out var dbInfo))
                dbInfo.ClientViewId = obj.ClientViewId;
            }
          }
        }
      }

      if (referenceGateway.SupportsDesktop && !context.IsSetupMode && !context.IsConvertMode)
      {
        // В панели управления также может быть включена возможность захвата объектов импортируемого справочника при начале его импорта. Для этого справочник должен поддерживать возможность захвата объектов.
        // В случае отсутствия такой возможности, в результате импорта должна быть возвращена ошибка. В остальных случаях объекты будут захвачены перед импортом.

        if (existingDbObjects.Count == 0)
          return failedObjects;

        _logger.Trace($"... referenceGateway.SupportsDesktop = {referenceGateway.SupportsDesktop}");
        _logger.Trace($"... context.IsSetupMode = {context.IsSetupMode}");
        _logger.Trace($"... context.IsConvertMode = {context.IsConvertMode}");

        referenceGateway.UpdateActualVersion = context.UpdateActualVersion;

        // Only unlocked, checkout-capable, non-system objects that exist in the database are
        // checked out; deleted rows are included when any existing object is deleted.
        var checkedObjectIds = existingDbObjects
          .Where(v => v.Value.DatabaseId != GuidKey.EmptyId && v.Value.ClientViewId == 0 && v.Value.CanCheckOut && v.Value.SystemType != SystemObjectType.System)
          .Select(v => v.Value.DatabaseId)
          .ToHashSet();

        ILookup<int, ReferenceDataObject> unpickedObjects = null;
        if (checkedObjectIds.Count > 0)
        {
          var packet = new PacketOperationInfo();
          packet.Objects.Add(groupId, checkedObjectIds);

          bool getDeleted = existingDbObjects.Any(existsObject => existsObject.Value.Deleted);
          var gateway = new DesktopCheckOutGateway(this);
          var checkoutParams = CheckOutParameters.CreateCheckouDeleted(getDeleted);
          var checkedObjects = gateway.CheckOut(packet, checkoutParams).Find(go => go.GroupId == groupId);
          unpickedObjects = checkedObjects?.Objects.ToLookup(obj => obj.Key.Id);
        }

        foreach (var objectDbInfo in existingDbObjects)
        {
          var dbInfo = objectDbInfo.Value;

          // An object fails as locked unless checkout does not apply to it, it is already held by
          // this client view, or the checkout just returned it.
          if (!dbInfo.CanCheckOut || (dbInfo.SystemType == SystemObjectType.System) || dbInfo.DatabaseId == GuidKey.EmptyId || (dbInfo.ClientViewId == ClientViewId))
            continue;

          if (unpickedObjects != null && unpickedObjects.Contains(dbInfo.DatabaseId))
            continue;

          var failObject = new FailedObjectDescription(referenceGateway.Group.Caption, dbInfo, Strings.Texts.ImportObjectFailObjectLocked);
          failedObjects.Add(objectDbInfo.Key, failObject);
        }
      }
      else
      {
        if (referenceGateway.SupportsDesktop)
          referenceGateway.UpdateActualVersion = context.UpdateActualVersion;

        if (existingDbObjects.Count == 0)
          return failedObjects;

        foreach (var objectDbInfo in existingDbObjects)
        {
          var dbInfo = objectDbInfo.Value;

          // Without desktop support, any existing, non-deleted object that a client view holds
          // fails as locked.
          if (dbInfo.Deleted || dbInfo.DatabaseId == GuidKey.EmptyId || dbInfo.ClientViewId == 0)
            continue;

          var failObject = new FailedObjectDescription(referenceGateway.Group.Caption, dbInfo, Strings.Texts.ImportObjectFailObjectLocked);
          failedObjects.Add(objectDbInfo.Key, failObject);
        }
      }

      var oldGroupId = context.FindOldObject(referenceGateway.Group.Key.Guid);

      foreach (var keyValue in existingDbObjects)
      {
        if (failedObjects.ContainsKey(keyValue.Key))
        {
          try
          {
            context.RegisterCompleteImportedObject(new GuidKey(keyValue.Value.SourceId, keyValue.Value.ObjectGuid), oldGroupId, keyValue.Value.DatabaseId, ImportedObjectType.Object);
            context.RegisterFileServer(keyValue.Value.DatabaseId, keyValue.Value.FileStorage);
          }

          catch (Exception exception)
          {
            // A registration failure is rethrown with the object's database id, its text, the
            // reference caption and its table name.
            var importObject = importedObjects.FirstOrDefault(ro => Equals(keyValue.Key, action.GetObjectKey(ro)))?.ToString() ?? keyValue.ToString();

            throw new InvalidOperationException(string.Format(Strings.Texts.ImportObjectError, keyValue.Value.DatabaseId, importObject, referenceGateway.Group.Caption, referenceGateway.Group.TableName, exception.Message), exception);
          }
        }
      }

      return failedObjects;
    }

    /// <summary>
    /// Imports complex hierarchy links of a group. Links that fail ReplaceImported are dropped.
    /// Outside duplicate mode, authors and editors are mapped to new users. Configuration ids are
    /// checked next, and then the links are saved in design-context order or in one pass.
    /// </summary>
    public void ImportComplexHierarchyLinks(ParameterGroup group, List<HierarchyLinkData> links, ImportContext context)
    {
      if (links.Count == 0)
        return;

      var complexGateway = new ComplexHierarchyReferenceGateway(this, group)
      {
        EncryptionSupported = EncryptionMode == ImportEncryptionMode.Encrypted,
      };
      var hierarchyGroup = complexGateway.HierarchyGroup;

      // Convert mode uses the negated current ids as old group ids instead of looking them up.
      int oldGroupId = context.IsConvertMode ? -group.Key.Id : context.FindOldObject(group.Key.Guid);
      int oldHierarchyGroupId = context.IsConvertMode ? -hierarchyGroup.Key.Id : context.FindOldObject(hierarchyGroup.Key.Guid);

      links.RemoveAll(link => !link.ReplaceImported(context, oldGroupId));
      if (links.Count == 0)
        return;

      if (!context.IsDuplicateMode)
      {
        foreach (var hierarchyLink in links)
        {
          hierarchyLink.AuthorId = context.FindNewUser(hierarchyLink.AuthorId);
          hierarchyLink.EditorId = context.FindNewUser(hierarchyLink.EditorId);
        }
      }

      CheckComplexHierarchyLinksConfigurationData(links, complexGateway, context);

      if (group.SupportsDesignContexts)
      {
        ImportComplexHierarchyLinksInDesignContext(group, links, context, complexGateway, oldHierarchyGroupId);
        return;
      }

      SaveLinks(group, links, context, complexGateway, oldHierarchyGroupId);
    }

    /// <summary>
    /// Breadth-first save of links by SubstitutedLinkId, mirroring
    /// ImportObjectsInDesignContextsAsync: unsubstituted links first, then links whose substituted
    /// id matches a saved link's old id, re-pointed to its new Id. Links whose substitute never
    /// appears are saved last in the main context.
    /// </summary>
    private static void ImportComplexHierarchyLinksInDesignContext(ParameterGroup group, List<HierarchyLinkData> links, ImportContext context,
      ComplexHierarchyReferenceGateway complexHierarchyReferenceGateway, int oldHierarchyGroupId)
    {
      var importingLinks = new List<HierarchyLinkData>(links);
      var queue = new Queue<(int importedOriginal, List<HierarchyLinkData> originals)>();

      int importedOriginal = GuidKey.EmptyId;
      var originals = importingLinks.Where(o => o.SubstitutedLinkId == importedOriginal).ToList();
      if (originals.Count > 0)
        queue.Enqueue((importedOriginal, originals));

      while (queue.Count != 0)
      {
        (importedOriginal, originals) = queue.Dequeue();
        foreach (var original in originals)
          original.SubstitutedLinkId = importedOriginal;

        SaveLinks(group, originals, context, complexHierarchyReferenceGateway, oldHierarchyGroupId);
        foreach (var original in originals)
          importingLinks.Remove(original);

        foreach (var original in originals)
        {
          int oldOriginal = context.FindOldObject(original.Guid);
          if (oldOriginal == GuidKey.EmptyId)
            throw new InvalidOperationException();

          var items = importingLinks.Where(o => o.SubstitutedLinkId == oldOriginal).ToList();

          if (items.Count != 0)
            queue.Enqueue((original.Id, items));
        }
      }

      var main = importingLinks;
      if (main.Count != 0)
      {
        foreach (var link in main)
          link.SubstitutedLinkId = GuidKey.EmptyId;

        SaveLinks(group, main, context, complexHierarchyReferenceGateway, oldHierarchyGroupId);
      }
    }

    /// <summary>
    /// Saves the links, reloads them, and for every link that got a non-zero Id copies its nested
    /// links, structure types and ImportedId onto the saved copy. It then adds the copy to the
    /// context per group and registers the old-to-new mapping. Links flagged IsMain become primary,
    /// keyed by ObjectId, so the last main link of an object wins.
    /// </summary>
    private static void SaveLinks(ParameterGroup group, List<HierarchyLinkData> links, ImportContext context,
      ComplexHierarchyReferenceGateway complexHierarchyReferenceGateway, int oldHierarchyGroupId)
    {
      complexHierarchyReferenceGateway.SaveLinks(links, true, false, context, null, null);
      var savedLinks = complexHierarchyReferenceGateway.GetLinks(links, true);

      var importedLinks = new Dictionary<Guid, HierarchyLinkData>(links.Count);
      foreach (var link in links)
      {
        if (link.Id != 0)
          importedLinks[link.Guid] = link;
      }

      foreach (var savedLink in savedLinks)
      {
        if (importedLinks.TryGetValue(savedLink.Guid, out var importedLink))
        {
          savedLink.SetLinks(importedLink.Links);
          savedLink.StructureTypes = importedLink.StructureTypes;
          savedLink.ImportedId = importedLink.ImportedId;
          context.ImportedHierarchyLinks.GetOrAdd(group.Key.Id, () => new List<HierarchyLinkData>()).Add(savedLink);
          context.RegisterCompleteImportedObject(new GuidKey(importedLink.ImportedId, importedLink.Guid), oldHierarchyGroupId, savedLink.Id, ImportedObjectType.Object);
        }
      }

      var mainLinks = new Dictionary<int, HierarchyLinkData>(links.Count);
      foreach (var link in links)
      {
        if (link.IsMain)
          mainLinks[link.ObjectId] = link;
      }

      if (mainLinks.Count > 0)
        complexHierarchyReferenceGateway.ChangePrimaryLinks(mainLinks, true);
    }

    /// <summary>
    /// Second pass over objects that the context recorded as having links. For each reference,
    /// inside a ContextModeSwitch, it loads the recorded objects in segments of at most
    /// MaxRowsPerInsert ids, sorted by level. The link action fills each object, and the objects it
    /// changed are updated. Progress is reported per segment, and once more as complete after the
    /// registered file servers are cleared.
    /// </summary>
    public async Task UpdateObjectsLinks(ImportContext context)
    {
      if (context.IsConvertMode)
        RegisterLegacyObjectsWithLinks(context);

      ObjectsImportedCount = 0;
      ObjectsTotal = 0;

      foreach (var groupObjects in context.ObjectsWithLinks)
        ObjectsTotal += groupObjects.Value.Count;

      foreach (var groupObjects in context.ObjectsWithLinks)
      {
        var groups = ParameterGroupsGateway.GetParameterGroupTree(
          new GuidKey(groupObjects.Key, Guid.Empty),
          LoadChildParameterGroupsMode.ReferencesOnly,
          true,
          true);

        var reference = groups.GetMasterGroup();
        var parameterGroupsProvider = new ImportProxyObjectParameterGroupsProvider(groups);
        var dataCache = new ReferenceDataCache(parameterGroupsProvider);

        using (new ContextModeSwitch(context, reference))
        {
          var referenceGateway = new ReferenceGateway(this, reference)
          {
            EncryptionSupported = EncryptionMode == ImportEncryptionMode.Encrypted,
            UpdateSystemFieldsMode = UpdateSystemFieldsMode.None,
            UpdateActualVersion = context.UpdateActualVersion,
          };

          // Desktop references in setup or convert imports always update the actual version.
          if (referenceGateway.SupportsDesktop && (context.IsSetupMode || context.IsConvertMode))
            referenceGateway.UpdateActualVersion = true;

          var loadSettings = new DataLoadSettings { Sorting = new Sorting { SortByLevel = true } };
          var action = CreateUpdateObjectLinksAction(referenceGateway, context);
          action.InitDataLoadSettings(loadSettings, groups);

          var objectIds = groupObjects.Value.ToHashSet();
          foreach (var segment in objectIds.SplitBySegments(Database.Features.MaxRowsPerInsert))
          {
            loadSettings.SearchTerms = new TermGroup(TermGroupItemType.Default);
            loadSettings.SearchTerms.AddTerm(reference.Key.Id, SystemFields.Id, OperationType.IsOneOf, segment);

            var loadedObjects = referenceGateway.GetReferenceData(loadSettings, -1, 0, true).ToDictionary(obj => obj.Key.Id);
            var objectsToUpdate = new ReferenceDataObjectCollection(segment.Count);

            foreach (int objectId in segment)
            {
              // Ids that are no longer loadable, or that the action leaves unchanged, are not
              // updated.
              if (loadedObjects.TryGetValue(objectId, out var dataObject) && action.FillObject(dataObject))
                objectsToUpdate.Add(dataObject);
            }

            if (objectsToUpdate.Count > 0)
              referenceGateway.UpdateRecords(objectsToUpdate, AutoUnlock, context, dataCache);

            ObjectsImportedCount += segment.Count;
            OnObjectsProcess(ObjectsTotal, ObjectsImportedCount);
            await OnProcess().ConfigureAwait(false);
          }
        }
      }

      context.ClearFileServers();
      ObjectsImportedCount = ObjectsTotal;
      await OnProcess().ConfigureAwait(false);
    }

    private UpdateObjectLinksAction CreateUpdateObjectLinksAction(ReferenceGateway referenceGateway, ImportContext context)
    {
      if (referenceGateway.Group.Key.Guid == SystemParameterGroups.Nomenclature)
        return new UpdateNomenclatureLinksAction(referenceGateway, this, context);

      if (referenceGateway.Group.Key.Guid == SystemParameterGroups.Files)
        return new UpdateFileLinksAction(referenceGateway, this, context);

      return new UpdateObjectLinksAction(referenceGateway, this, context);
    }

    /// <summary>
    /// Registers legacy objects with links for the link pass, but only those that map to a new
    /// object in a Reference group; the group type is looked up once per group.
    /// </summary>
    private void RegisterLegacyObjectsWithLinks(ImportContext context)
    {
      var referenceGroups = new Dictionary<int, bool>();

      foreach (Guid objectGuid in context.LegacyLinks.GetObjectsWithLinks())
      {
        int objectId = context.FindNewObject(objectGuid, out int groupId);
        if (objectId == 0 || groupId == 0)
          continue;

        if (!referenceGroups.TryGetValue(groupId, out bool isReference))
        {
          var group = ParameterGroupsGateway.GetParameterGroup(groupId, true);
          referenceGroups.Add(groupId, isReference = group.GroupType == ParameterGroupType.Reference);
        }

        if (isReference)
          context.RegisterObjectWithLinks(objectId, groupId);
      }
    }

    /// <summary>
    /// Takes the context's new objects with DetachNewObjectsOrderedBySource and passes them to
    /// ResetIncompleteObjectsState with delete off.
    /// </summary>
    public void ClearObjectsIncompleteFlag(ImportContext context)
    {
      var importedObjects = context.DetachNewObjectsOrderedBySource();
      ResetIncompleteObjectsState(importedObjects, false);
    }

    /// <summary>
    /// Passes GetNewObjectsOrderedBySource(true) to ResetIncompleteObjectsState with delete off.
    /// </summary>
    public void ResetObjectsStateExistingInDb(ImportContext context)
    {
      var importedObjects = context.GetNewObjectsOrderedBySource(true);
      ResetIncompleteObjectsState(importedObjects, false);
    }

    /// <summary>
    /// Passes GetNewObjectsOrderedBySource(false) to ResetIncompleteObjectsState with delete on.
    /// </summary>
    public void DeleteObjectsNotExistingInDb(ImportContext context)
    {
      var importedObjects = context.GetNewObjectsOrderedBySource(false);
      ResetIncompleteObjectsState(importedObjects, true);
    }

    /// <summary>
    /// Runs every group's update or delete inside one DatabaseSession; a group that cannot be
    /// loaded throws.
    /// </summary>
    private void ResetIncompleteObjectsState(Dictionary<int, List<List<GuidKey>>> importedObjects, bool delete = false)
    {
      if (importedObjects.Count == 0)
        return;

      using (new DatabaseSession(Database))
      {
        foreach (var groupObjects in importedObjects)
        {
          int groupId = groupObjects.Key;
          var group = ParameterGroupsGateway.GetParameterGroup(groupId, true, true, true)
            ?? throw new InvalidOperationException(string.Format(Strings.Texts.ParameterGroupNotFound, groupId));
          var gateway = new ReferenceGateway(this, group);

          foreach (var objects in groupObjects.Value)
            ResetIncompleteObjectsCore(group, gateway, objects, delete);
        }
      }
    }

    private void ResetIncompleteObjectsCore(ParameterGroup currentGroup, ReferenceGateway currentGateway, List<GuidKey> currentObjects, bool delete)
    {
      // Empty lists, null groups and link groups are skipped.
      if (currentObjects.Count == 0 || currentGroup == null || currentGroup.IsLink)
        return;

      if (!delete)
      {
        ClearObjectsIncompleteFlag(currentGroup, currentGateway, currentObjects);
        return;
      }

      DeleteIncompleteObjects(currentGroup, currentGateway, currentObjects);
    }

    /// <summary>
    /// Removes value 4 from the Flags field of the given ids, adding the gateway's extra terms with
    /// no rights check and with deleted rows included.
    /// </summary>
    private void ClearObjectsIncompleteFlag(ParameterGroup currentGroup, ReferenceGateway currentGateway, IReadOnlyList<GuidKey> currentObjects)
    {
      var query = UpdateQueryBuilder.Create(currentGroup, Database);
      query.RemoveFieldFlag(SystemFields.Flags, 4);
      query.Where.AddOneOfTerm(SystemFields.Id, currentObjects.Select(o => o.Id));
      currentGateway.AddAdditionalTerms(currentGroup, null, null, query.Where, currentGroup.SupportsDesktop, AccessRightsMode.None, DeletedLoadSettings.Load, null, 0);
      query.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
    }

    /// <summary>
    /// Deletes only the given rows whose Flags equal 4 exactly, so a row that has any other flag
    /// set is kept.
    /// </summary>
    private void DeleteIncompleteObjects(ParameterGroup currentGroup, ReferenceGateway currentGateway, IReadOnlyList<GuidKey> currentObjects)
    {
      var query = DeleteQueryBuilder.Create(currentGroup, Database);
      query.Where.AddOneOfTerm(SystemFields.Id, currentObjects.Select(o => o.Id));
      query.Where.AddTerm(SystemFields.Flags, "=", 4);
      currentGateway.AddAdditionalTerms(currentGroup, null, null, query.Where, currentGroup.SupportsDesktop, AccessRightsMode.None, DeletedLoadSettings.Load, null, 0);
      query.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
    }

    #region Points of Extensibility

    /// <summary>
    /// When set, CreateRootFolder uses folder 1 instead of creating a dated import folder.
    /// </summary>
    public bool IsSyncData { get; protected set; }

    /// <summary>
    /// С какого сервера будут захвачены объекты
    /// </summary>
    public GuidKey MasterServer { get; protected set; }

    /// <summary>
    /// When set, it is prefixed to generated user full names and quoted in their description.
    /// </summary>
    public string MasterServerDescription { get; protected set; }

    /// <summary>
    /// Когда <c>true</c>, то <see cref="MasterServerReferences"/> - перечень ссылочных данных, которые НЕ будет захватываться.
    /// Когда <c>false</c>, то это - перечень ссылочных данных, которые БУДУТ захватываться.
    /// </summary>
    public bool UseMasterServerWhiteList { get; protected set; }

    /// <summary>
    /// A null list means no reference is excluded in white-list mode and none is taken from the
    /// master server otherwise.
    /// </summary>
    public IReadOnlyCollection<Guid> MasterServerReferences { get; protected set; }

    /// <summary>
    /// Следует ли сразу выкладывать созданные объекты
    /// </summary>
    public bool AutoCheckIn { get; protected set; }

    /// <summary>
    /// Comment passed to CheckInDataObjects when it checks in the queued packet.
    /// </summary>
    public string CheckInComment { get; protected set; }

    /// <summary>
    /// Выполнять ли проверки версий и параметров изменения объекта,
    /// записывать ли информацию для видов синхронизации по ревизиям
    /// </summary>
    public bool SendVersionAndDates { get; protected set; }

    /// <summary>
    /// Выполнять ли проверки версий и параметров изменения объекта,
    /// записывать ли информацию для видов синхронизации по стадиям жизненного цикла
    /// </summary>
    public bool SendStages { get; protected set; }

    /// <summary>
    /// Раскрывать ли захваты по версиям и параметрам изменения (для серверов с активным документооборотом)
    /// </summary>
    public bool AutoUnlock { get; protected set; }

    /// <summary>
    /// Заполняет и маркирует объекты для импорта дополнительной информацией,
    /// сохраненной в настройках выбранного мастер-сервера
    /// </summary>
    /// <param name="referenceGroup">Описание группы импортируемых данных</param>
    /// <param name="dataObjects">Перечень объектов для импорта</param>
    /// <param name="context">Контекст импорта</param>
    private List<ReferenceDataObject> AppendMasterServer(ParameterGroup referenceGroup, List<ReferenceDataObject> dataObjects,
      ImportContext context)
    {
      // Returns null, and processes nothing, for ignored references, for an unresolvable server or
      // when the list excludes the reference. Otherwise every object except master data server
      // records is stamped with the server id, and the list of stamped objects is returned.
      // MasterServer is assumed to be non-null here.
      Guid guid = referenceGroup.Key.Guid;

      if (_masterServerIgnoreReferences.Contains(guid))
        return null;

      if (MasterServer.Id == GuidKey.EmptyId && (MasterServer.Guid == default || !TryLoadMasterServerId(context)))
      {
        MasterServer = null;
        return null;
      }

      if (UseMasterServerWhiteList)
      {
        // Данные справочника должны быть захвачены ТОЛЬКО с текущего мастер-сервера
        if (MasterServerReferences?.Contains(guid) ?? false)
          return null;
      }
      else
      {
        // Данные справочника должны быть захвачены с одного выбранного мастер-сервера
        if (MasterServerReferences == null || !MasterServerReferences.Contains(guid))
          return null;
      }

      var importObjects = new List<ReferenceDataObject>(dataObjects.Count);
      foreach (var obj in dataObjects)
      {
        if (obj.SystemType != SystemObjectType.MasterDataServer)
        {
          obj.MasterServerId = MasterServer.Id;
          importObjects.Add(obj);
        }
      }

      return importObjects;
    }

    /// <summary>
    /// Builds one own, default-direction view access record per master server user on the
    /// reference-object view access group, which must exist.
    /// </summary>
    private List<AccessObject> GetMasterServerAccesses(AccessGateway gateway)
    {
      AccessGroup group = gateway.GetGroup(new GuidKey(SystemAccessGroups.ReferenceObject.View))
        ?? throw new InvalidOperationException(Resources.Strings.Texts.AccessCommandObjectRead);
      List<int> users = GetMasterServerUsers();
      var accesses = new List<AccessObject>(users.Count);
      foreach (int userId in users)
      {
        accesses.Add(new AccessObject
        {
          AccessDirection = AccessDirection.Default,
          AccessTypeID = AccessTypeID.Reference,
          GroupGuid = group.Key.Guid,
          GroupId = group.Key.Id,
          InheritedFrom = AccessInheritedFrom.Own,
          UserId = userId,
        });
      }

      return accesses;
    }

    /// <summary>
    /// Reads the users linked to the master server's schema through the tasks group, taking the
    /// second column of each row and keeping positive ids.
    /// </summary>
    private List<int> GetMasterServerUsers()
    {
      var users = new List<int>();
      int schemaId = GetMasterSchema();
      if (schemaId > 0)
      {
        var tasksGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.MasterDataTasks, true);
        var tasksGateway = new ReferenceGateway(this, tasksGroup);
        var userAccessesGroup = ParameterGroupsGateway.GetParameterGroup(_userAccesses, true);

        var usersGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true);
        var sourceGroups = new ParameterGroupCollection(new[] { usersGroup });
        using (var reader = DataObjectReader.CreateLinkQuery(tasksGateway, tasksGroup, userAccessesGroup, sourceGroups, new[] { schemaId }).ExecuteReader())
        {
          while (reader.Read())
          {
            int userId = reader.GetInt32(1);
            if (userId > 0)
              users.Add(userId);
          }
        }
      }

      if (users.Count == 0)
        users.Add(0); // Администратор - нет захвата
      return users;
    }

    /// <summary>
    /// Reads the second column of the first row linking the master server record to the schema
    /// group through the tasks group, or returns 0 when there is no row.
    /// </summary>
    private int GetMasterSchema()
    {
      var serversGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.MasterDataServers, true);
      var serversGateway = new ReferenceGateway(this, serversGroup);
      var schemaGroup = ParameterGroupsGateway.GetParameterGroup(_schema, true);

      var tasksGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.MasterDataTasks, true);
      var sourceGroups = new ParameterGroupCollection(new[] { tasksGroup });
      using (var reader = DataObjectReader.CreateLinkQuery(serversGateway, serversGroup, schemaGroup, sourceGroups,
        new[] { MasterServer.Id }).ExecuteReader())
      {
        return reader.Read() ? reader.GetInt32(1) : 0;
      }
    }

    /// <summary>
    /// Grants access on master server objects and, when AutoCheckIn is off, queues them for
    /// check-in.
    /// </summary>
    private void ModifyMasterDataObjects(ParameterGroup referenceGroup, List<ReferenceDataObject> dataObjects, ImportContext context)
    {
      SetAccessInMasterDataObjects(referenceGroup, dataObjects, context);
      if (!AutoCheckIn)
      {
        PrepareCheckInDataObjects(referenceGroup, dataObjects);
      }
    }

    /// <summary>
    /// Queues objects for check-in only for desktop-capable references, leaving out default-context
    /// objects; the packet persists across calls until CheckInDataObjects sends it.
    /// </summary>
    private void PrepareCheckInDataObjects(ParameterGroup referenceGroup, List<ReferenceDataObject> dataObjects)
    {
      if (dataObjects.Count == 0 || !referenceGroup.SupportsDesktop)
        return;

      int referenceId = referenceGroup.Key.Id;
      var packet = _desktopObjects ?? (_desktopObjects = new PacketOperationInfo());
      foreach (var obj in dataObjects)
      {
        if (obj.SystemType != SystemObjectType.DefaultContext)
          packet.AddObject(referenceId, obj.Key.Id, false);
      }
    }

    protected void CheckInDataObjects(ImportContext context)
    {
      var packet = _desktopObjects;
      if (packet == null || packet.IsEmpty)
        return;

      var checkInParameters = new CheckInParameters(CheckInComment);
      // The check-in runs on a cloned database connection, which is disposed as soon as it
      // finishes.
      using (var database = Database.Clone())
      {
        var desktopGateway = new DesktopCheckInGateway(database, Session);
        desktopGateway.CheckIn(packet, checkInParameters, false, context);
      }
    }

    private void SetAccessInMasterDataObjects(ParameterGroup referenceGroup, List<ReferenceDataObject> dataObjects, ImportContext context)
    {
      int referenceId = referenceGroup.Key.Id;

      var accessGateway = new AccessGateway(Database, Session);
      // Accesses are built once per gateway and reused; only objects that already have a positive
      // id are included.
      var accesses = _accesses ?? (_accesses = GetMasterServerAccesses(accessGateway));

      var objectIds = new List<int>(dataObjects.Count);
      foreach (var obj in dataObjects)
      {
        int objectId = obj.Key.Id;
        if (objectId > 0)
          objectIds.Add(objectId);
      }

      accessGateway.SetAccess(referenceId, objectIds, 0, accesses, null, false, true);
    }

    /// <summary>
    /// Resolves MasterServer.Id from its guid, looking first at master data server objects already
    /// imported in this run and then at the database, and fails when the servers group or the
    /// record is missing.
    /// </summary>
    private bool TryLoadMasterServerId(ImportContext context)
    {
      ReferenceDataObject obj = null;

      var serversGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.MasterDataServers, true);
      if (serversGroup == null)
        return false;

      if (context.ImportedObjects.TryGetValue(serversGroup.Key.Id, out var objects))
        obj = objects.FirstOrDefault(o => o.Key.Guid == MasterServer.Guid);

      if (obj == null)
      {
        var gateway = new ReferenceGateway(this, serversGroup);
        var settings = new DataLoadSettings(serversGroup);
        obj = gateway.GetRecord(MasterServer.Guid, settings, false, AccessRightsMode.CheckRights);
        if (obj == null)
          return false;
      }

      MasterServer.Id = obj.Key.Id;
      return true;
    }

    /// <summary>
    /// Указанные пользователи не должны заменяться, поэтому все параметры обрабатываемых пользователей обнуляем и выставляем заново как для новых.
    /// </summary>
    private void CheckNotReplaceUsers(ReferenceGateway referenceGateway, List<ReferenceDataObject> importedObjects)
    {
      ParameterGroup usersGroup = referenceGateway.Group;
      // Only NotReplace objects of the external user class are considered. Users already present
      // in the database by guid are removed from the list, and each remaining user gets generated
      // fields. The shared number counter keeps generated logins distinct within the batch.
      int externalUserClassId = ClassesCache.GetOrAdd(SystemObjects.ExternalUserClass)?.Key.Id ?? GuidKey.EmptyId;
      var usersToCheck = importedObjects.Where(obj => obj.SystemType == SystemObjectType.NotReplace && obj.ClassId == externalUserClassId).ToList();
      if (usersToCheck.Count == 0)
        return;

      var settings = new DataLoadSettings(usersGroup);
      foreach (var user in referenceGateway.GetRecords(usersToCheck.Select(obj => obj.Key.Guid).ToList(), settings, false, AccessRightsMode.CheckRights).GetObjects())
      {
        var userGuid = user.Key.Guid;
        int index = usersToCheck.FindIndex(obj => obj.Key.Guid == userGuid);
        if (index >= 0)
          usersToCheck.RemoveAt(index);
      }

      if (usersToCheck.Count == 0)
        return;

      var userParametersGroup = ParameterGroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true, true, true)
          ?? throw Fault.Build(FaultType.ObjectNotFound, nameof(SystemObjects.UserParameters));
      int fullNameParameterId = usersGroup.Parameters.Find(UsersFields.FullName).Key.Id;
      int descriptionParameterId = usersGroup.Parameters.Find(UsersFields.Description).Key.Id;
      int lastNameParameterId = userParametersGroup.Parameters.Find(UsersFields.LastName).Key.Id;
      int shortNameParameterId = userParametersGroup.Parameters.Find(UsersFields.ShortName).Key.Id;
      var loginParameter = userParametersGroup.Parameters.Find(UsersFields.Login);
      int loginParameterId = loginParameter.Key.Id;
      int number = 0;
      foreach (var user in usersToCheck)
        FillNotReplaceUser(user, referenceGateway, usersGroup, userParametersGroup, fullNameParameterId, descriptionParameterId, lastNameParameterId, shortNameParameterId, loginParameter, loginParameterId, ref number);
    }

    /// <summary>
    /// Дополняет перечень параметров указанного пользователя всеми пустыми параметрами, участвующими в аутентификации и отображении пользователя.
    /// </summary>
    private void FillNotReplaceUser(ReferenceDataObject dataObject, ReferenceGateway referenceGateway, ParameterGroup usersGroup,
      ParameterGroup userParametersGroup,
      int fullNameParameterId, int descriptionParameterId, int lastNameParameterId, int shortNameParameterId,
      ParameterInfo loginParameter, int loginParameterId, ref int number)
    {
      string login = null;
      string lastName = null;

      if (!dataObject.Parameters.Any(p => p.ParameterId == loginParameterId))
      {
        login = FindFreeLogin(referenceGateway, usersGroup, userParametersGroup, loginParameter, ref number);
        dataObject.Parameters.Add(new Parameter(loginParameterId, login));
      }
      if (!dataObject.Parameters.Any(p => p.ParameterId == fullNameParameterId))
      {
        lastName = GetLastName(login);
        // Example: description "S1" and generated login "ExternalUser2" give full name "S1."
        // followed by the last name built from that login.
        string fullName = MasterServerDescription != null ? MasterServerDescription + '.' + lastName : lastName;
        dataObject.Parameters.Add(new Parameter(fullNameParameterId, fullName));
      }
      if (!dataObject.Parameters.Any(p => p.ParameterId == lastNameParameterId))
      {
        lastName ??= GetLastName(login);
        dataObject.Parameters.Add(new Parameter(lastNameParameterId, lastName));
      }
      if (!dataObject.Parameters.Any(p => p.ParameterId == shortNameParameterId))
      {
        string shortName = lastName ?? (login ?? (login = FindFreeLogin(referenceGateway, usersGroup, userParametersGroup, loginParameter, ref number)));
        dataObject.Parameters.Add(new Parameter(shortNameParameterId, shortName));
      }

      if (MasterServerDescription != null)
      {
        var descriptionParameter = dataObject.Parameters.FirstOrDefault(p => p.ParameterId == descriptionParameterId);
        if (descriptionParameter == null)
        {
          descriptionParameter = new Parameter { ParameterId = descriptionParameterId };
          dataObject.Parameters.Add(descriptionParameter);
        }
        string comment = string.Format(Strings.Texts.ImportedFromServerFormat, MasterServerDescription);
        string currentValue = descriptionParameter.Value as string;
        descriptionParameter.Value = string.IsNullOrWhiteSpace(currentValue) ? comment : currentValue + Environment.NewLine + comment;
      }
    }

    /// <summary>
    /// For a login longer than the prefix that starts with it, SubstringWithConcat joins the
    /// external-user text with the part after the prefix. Example: "ExternalUser2" yields the text
    /// combined with "2", while "ExternalUser" alone yields the plain text.
    /// </summary>
    private static string GetLastName(string login)
    {
      if (login != null && login.Length > _loginPreffix.Length && login.StartsWith(_loginPreffix))
        return Resources.Strings.Texts.ExternalUser.SubstringWithConcat(" ", login, _loginPreffix.Length, login.Length - _loginPreffix.Length); // Добавляем номер логина с перфиксом в фиксированной части поля
      return Resources.Strings.Texts.ExternalUser;
    }

    /// <summary>
    /// Tries candidates in order, raising the shared counter first: 1 gives "ExternalUser", 2 gives
    /// "ExternalUser2", and so on. The loop continues while a top-1 query finds a user with that
    /// escaped login. The counter persists through ref, so later calls start past every login
    /// already tried.
    /// </summary>
    private static string FindFreeLogin(ReferenceGateway referenceGateway, ParameterGroup usersGroup, ParameterGroup userParametersGroup, ParameterInfo loginParameter, ref int number)
    {
      var info = new ReferenceLoadInfo();
      var sourceGroups = new ParameterGroupCollection(new[] { usersGroup, userParametersGroup });
      var settings = new DataLoadSettings(sourceGroups) { LoadMode = DataLoadSettings.LoadingMode.Select };
      string login;
      do
      {
        ++number;
        login = (number > 1) ? _loginPreffix + number : _loginPreffix;
      }
      while (
        ReferenceDataQueryBuilder.Build(referenceGateway, usersGroup, settings, info, sourceGroups, 0, AccessRightsMode.CheckRights, true)
          .SetTop(1)
          .WithTerm(loginParameter, OperationType.Equal, referenceGateway.Database.ValuesManager.Escape(login))
        .ExecuteInt() != 0);

      return login;
    }

    #endregion

    #endregion
  }
}
