/*
 * Creates objects in a context reference from library elements, and first looks for an existing
 * object that matches. The constructor only stores the library, the target reference and the
 * connection. Initialize or InitializeAsync must run next, because it loads the usage rules that
 * every later call reads. GetClassSyncRule finds the class sync rule that matches an element's
 * class and stores the matched pair in _syncRuleRO. Validate and FindExistObject read that shared
 * pair, so a matching lookup has to run before them. CreateLibraryElementAsync creates the object
 * by running a workflow procedure. The BySystem methods, which serve only the system user, run a
 * master data binding directly and then copy characteristics, the underdetermined flag and the
 * owner onto the created object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Characteristics;
using SelroLia.DOCs.Model.References.Characteristics.Extensions;
using SelroLia.DOCs.Model.References.Libraries;
using SelroLia.DOCs.Model.References.Libraries.Resources;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.MasterDataBindings;
using SelroLia.DOCs.References.ReferenceSyncRules;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.References.ClassSyncRules;
using SelroLia.DOCs.Synchronization.SyncData;

namespace SelroLia.DOCs.Model.References.Libraries
{
    /// <summary>
    /// Менеджер для создания объектов библиотеки
    /// </summary>
    public class LibraryElementManager
    {
        /// <summary>
        /// Library whose Library value filters the usage rules; it is also passed to the workflow
        /// as the Library variable.
        /// </summary>
        private readonly LibraryReferenceObject _libraryObject;
        /// <summary>
        /// Target reference in which objects are looked up and created; its parameter group guid
        /// filters the usage rules.
        /// </summary>
        private readonly Reference _contextReference;
        private readonly ServerConnection _connection;

        /// <summary>
        /// Stays null until Initialize or InitializeAsync runs. UsageRuleObjects tolerates null,
        /// but the LINQ calls in GetClassSyncRuleForLibraryElement and the BySystem methods throw
        /// ArgumentNullException on a null source.
        /// </summary>
        private IEnumerable<LibraryElementsUsageRulesReferenceObject> _usageRules;
        /// <summary>
        /// Pair from the last successful match in GetClassSyncRule. It starts as (null, null) and
        /// is overwritten only when a match is found; a failed lookup leaves the previous element's
        /// pair in place.
        /// </summary>
        private (DatasetSyncRuleReferenceObject referenceSyncRule, ClassSyncRuleReferenceObject classSyncRule) _syncRuleRO = (null, null);
        /// <summary>
        /// Identifier of the procedure that CreateLibraryElementAsync looks up in the procedures
        /// reference and runs.
        /// </summary>
        private readonly Guid _procedureGuid = new Guid("96e311a7-d295-4339-985d-0605bb6ec81e");
        /// <summary>
        /// Statuses that WaitCompleteTask treats as still in progress; any other status ends the
        /// polling.
        /// </summary>
        private static readonly ProcessReferenceObject.StatusTypes[] _runningStatuses = new[] { ProcessReferenceObject.StatusTypes.Run, ProcessReferenceObject.StatusTypes.Running };

        /// <summary>
        /// Loads nothing; call Initialize or InitializeAsync before any creation method.
        /// </summary>
        public LibraryElementManager(LibraryReferenceObject libraryObject, Reference contextReference, ServerConnection connection)
        {
            _libraryObject = libraryObject;
            _contextReference = contextReference;
            this._connection = connection;
        }

        /// <summary>
        /// Группа параметров контекстного справочника для создания объектов библиотеки
        /// </summary>
        public ParameterGroup ContextParameterGroup => _contextReference.ParameterGroup;

        /// <summary>
        /// Справочник для создания объектов библиотеки
        /// </summary>
        public Reference ContextReference => _contextReference;

        /// <summary>
        /// Правила использования элементов библиотеки
        /// </summary>
        public IReadOnlyList<MasterDataBindingReferenceObject> UsageRuleObjects
        {
            get
            {
                // Maps each loaded usage rule to its linked master data binding, in load order,
                // and returns a fresh empty list before initialization.
                return _usageRules?.Select(ur => ur.UsageRuleLink)?.ToList() ?? new List<MasterDataBindingReferenceObject>();
            }
        }

        /// <summary>
        /// Replaces the whole rule set, so calling it again reflects rules added or removed on the
        /// server since the last load.
        /// </summary>
        public async Task InitializeAsync(CancellationToken token)
        {
            var rules = await GetAvailableRulesAsync(token).ConfigureAwait(false);
            _usageRules = rules;
        }

        public void Initialize()
        {
            _usageRules = GetAvailableRules();
        }

        /// <summary>
        /// Получить класс синхронизации для объекта библиотеки
        /// </summary>
        /// <param name="libraryElement">объект библиотеки</param>
        /// <returns>класс синхронизации объекта библиотеки</returns>
        public ClassSyncRuleReferenceObject GetClassSyncRuleForLibraryElement(ReferenceObject libraryElement)
        {
            // Only the first usage rule is consulted; with no rules the link is null and the
            // result is null. A match also refills _syncRuleRO as a side effect.
            return GetClassSyncRule(_usageRules.FirstOrDefault()?.UsageRuleLink, libraryElement);
        }

        /// <summary>
        /// Создать объект библиотеки в контекстном справочнике
        /// </summary>
        /// <param name="libraryElement">объект библиотеки</param>
        /// <param name="parentObject">объект-родитель. Оставьте ссылку пустой, если не требуется создавать связь с родителем</param>
        /// <param name="cancellationToken">токен отмены задачи</param>
        /// <returns>объект созданный в контекстном справочнике</returns>
        public async Task<ResultLibraryElementData> CreateLibraryElementAsync(ReferenceObject libraryElement, ReferenceObject parentObject, CancellationToken cancellationToken)
        {
            // The return value is not used here; the call is needed for its side effect of filling
            // _syncRuleRO, which Validate and FindExistObjectAsync read next.
            var syncRule = GetClassSyncRuleForLibraryElement(libraryElement);

            // Throws before any search when the element is locked, when no sync rules were
            // matched, or when the rule's master binding is checked out.
            Validate(libraryElement);
            // A found object with ResultObject ends the method at once. An UpdateExistObject
            // result without an object continues to the workflow and is remembered for the result
            // type on return.
            var resultData = await FindExistObjectAsync(_contextReference, libraryElement, cancellationToken).ConfigureAwait(false);
            if (resultData != null && resultData.ResultObject != null)
            {
                return resultData;
            }

            // A procedures reference is created on every call; if the procedure is not found,
            // InvalidOperationException names the guid.
            var contextReference = await _connection.CreateReferenceAsync<ProceduresReference>(cancellationToken).ConfigureAwait(false);
            var procedure = contextReference.Find(_procedureGuid) ?? throw new InvalidOperationException(string.Format(Model.References.Libraries.Resources.Strings.ProcedureNotFound, _procedureGuid));
            if (!procedure.CanUserRunProcess())
            {
                throw new InvalidOperationException(Model.References.Libraries.Resources.Strings.NoPermissionToRunProcedure);
            }

            // AutoCheckIn comes from the first usage rule's binding; with no rules or an unset
            // flag the default false is passed.
            var usageRule = UsageRuleObjects.FirstOrDefault();
            // The library element is the only object handed to the workflow context.
            var createContext = new CreateWorkflowContext(procedure, new[] { libraryElement }, null);
            // Variable names come from BPStrings. The procedure must declare each of them, because
            // the loop below writes through the collection indexer.
            Dictionary<string, object> bpVars = new Dictionary<string, object>
            {
                [BPStrings.Library] = _libraryObject,
                [BPStrings.ContextReference] = _contextReference.ParameterGroup.ReferenceInfo,
                [BPStrings.LibraryElement] = libraryElement,
                [BPStrings.ParentObject] = parentObject,
                [BPStrings.AutoCheckIn] = usageRule?.AutoCheckIn?.GetBoolean() ?? default
            };

            // Values are written into the procedure's variable collection before GenerateProcess,
            // so the generated process starts with them set.
            ProcessVariableCollection pagePathContext = createContext.Variables.GetRelatedCollection(procedure);
            foreach (var bpVar in bpVars)
            {
                pagePathContext[bpVar.Key].Value = bpVar.Value;
            }

            var process = procedure.GenerateProcess(createContext);
            using (var runProcessContextData = new RunProcessContextData(process, createContext.ObjectsRoutingTable))
            {
                // A false return from Start is turned into InvalidOperationException, so no later
                // step runs on a process that never started.
                if (!process.Start(runProcessContextData))
                {
                    throw new InvalidOperationException(string.Format(Model.References.Libraries.Resources.Strings.FailedToStartProcess, process));
                }

                // Waits at most about 30 seconds, so the process can still be in a running status
                // when the variables are read below.
                await WaitCompleteTask(process, cancellationToken).ConfigureAwait(false);

                // A non-empty Errors value from the process terminates it and returns an
                // error-only result; null or empty means success.
                var errorVariable = process.Variables.Find(BPStrings.Errors);

                var message = errorVariable.Value as string;
                if (!string.IsNullOrEmpty(message))
                {
                    await process.TerminateAsync(message, cancellationToken).ConfigureAwait(false);
                    return new ResultLibraryElementData {ErrorString = message };
                }

                // Output variables the process is expected to fill: object, link, result type and
                // the guids of object and link.
                var createdObjectVariable = process.Variables.Find(BPStrings.CreatedObject);
                var createdLinkVariable = process.Variables.Find(BPStrings.CreatedLink);
                var resultTypeVariable = process.Variables.Find(BPStrings.ResultType);
                var createdObjectGuidVariable = process.Variables.Find(BPStrings.CreatedObjectGuid);
                var createdLinkGuidVariable = process.Variables.Find(BPStrings.CreatedLinkGuid);

                // Both guid variables are unboxed directly; Guid.Empty means the process reported
                // no object or link.
                var resultObjectGuid = (Guid)createdObjectGuidVariable.Value;
                var createdLinkGuid = (Guid)createdLinkGuidVariable.Value;

                // The object variable is preferred. Otherwise the guid is looked up in the context
                // reference, and Guid.Empty skips that lookup.
                var createdObject = createdObjectVariable.Value as ReferenceObject ?? (resultObjectGuid != Guid.Empty ? _contextReference.Find(resultObjectGuid) : null);
                var createdLink = createdLinkVariable.Value as ComplexHierarchyLink;
                // The result type is stored as a boxed int, so it is unboxed to int first and then
                // converted to the enum.
                var resultType = (ResultType)(int)resultTypeVariable.Value;
                // Without a created object, a process still in Running status raises the not-run
                // message; any other status raises ArgumentNullException. The Run status is not
                // tested here.
                if (createdObject is null)
                {
                    if (process.StatusType == ProcessReferenceObject.StatusTypes.Running)
                    {
                        throw new InvalidOperationException(string.Format(Model.References.Libraries.Resources.Strings.ProcessNotRunException, process));
                    }

                    throw new ArgumentNullException(nameof(createdObject));
                }

                // When a parent was given but the process returned no link object, the link is
                // recovered from the created object's links to that parent by the reported guid.
                if (parentObject != null && createdLink == null)
                {
                    if (createdLinkGuid != Guid.Empty)
                    {

                        createdLink = createdObject.GetParentLinks(parentObject)?.FirstOrDefault(cl => cl.Guid == createdLinkGuid);
                    }
                }

                var resultObject = new ReferenceObjectWithLink(createdObject, createdLink);

                // An UpdateExistObject outcome from the earlier search takes precedence over
                // whatever result type the process reported.
                return new ResultLibraryElementData { ResultObject = resultObject, ResultType = resultData?.ResultType == ResultType.UpdateExistObject ? ResultType.UpdateExistObject : resultType };
            }
        }

        /// <summary>
        /// Preconditions for the workflow path. The element must be unlocked, GetClassSyncRule must
        /// already have filled both halves of _syncRuleRO, and the reference rule's master binding
        /// must not be checked out.
        /// </summary>
        private void Validate(ReferenceObject libraryElement)
        {
            if (libraryElement.LockState != ReferenceObjectLockState.None)
            {
                throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectIsLockedFormat, libraryElement), nameof(libraryElement));
            }

            if (_syncRuleRO.referenceSyncRule is null)
            {
                throw new ArgumentNullException(nameof(_syncRuleRO.referenceSyncRule), Strings.GetReferenceSyncRuleError);
            }

            if (_syncRuleRO.classSyncRule is null)
            {
                throw new ArgumentNullException(nameof(_syncRuleRO.classSyncRule), Strings.GetClassSyncRuleError);
            }

            var masterDataBinding = _syncRuleRO.referenceSyncRule.MasterObject;

            if (masterDataBinding.IsCheckedOut)
            {
                throw new ArgumentException(string.Format(Strings.DataRuleIsCheckedOutError, masterDataBinding));
            }
        }

        /// <summary>
        /// Polls every 5 seconds, reloading the process each time, and runs at least once. count
        /// adds 5 per pass, so it stops after the sixth pass at count 30 or earlier once the status
        /// leaves _runningStatuses. A timeout returns normally, while cancellation surfaces through
        /// Task.Delay as an exception.
        /// </summary>
        private async Task WaitCompleteTask(ProcessReferenceObject process, CancellationToken cancellationToken)
        {
            int count = 0;

            do
            {
                await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);

                await process.ReloadAsync(cancellationToken).ConfigureAwait(false);

                count += 5;
            }
            while (_runningStatuses.Contains(process.StatusType) && count < 30);
        }

        /// <summary>
        /// Создать объект библиотеки в контекстном справочнике с учетом ролей для пользователя, из под которого запущен метод
        /// </summary>
        /// <param name="libraryElement">объект библиотеки</param>
        /// <param name="parentObject">объект-родитель. Оставьте ссылку пустой, если не требуется создавать связь с родителем</param>
        /// <param name="token">токен отмены задачи</param>
        /// <returns>объект созданный в контекстном справочнике</returns>
        public async Task<ResultLibraryElementData> CreateLibraryElementBySystemAsync(ReferenceObject libraryElement, ReferenceObject parentObject, CancellationToken token)
        {
            // A null element returns null rather than throwing; the other guards below also return
            // null instead of raising.
            if (libraryElement is null)
            {
                return null;
            }

            // Доступно только для системного пользователя
            var user = await (await _connection.GetClientViewAsync(token).ConfigureAwait(false)).GetUserAsync(token).ConfigureAwait(false);
            // Any user other than User.EvreTro gets null, with no error message.
            if (user.Guid != User.EvreTro)
            {
                return null;
            }

            // Rules are kept when their Library value equals the guid of the element's own
            // parameter group. The query is lazy and is re-evaluated by Any and by the Where
            // below.
            var availableRules = _usageRules.Where(r => r.Library.Value == libraryElement.Reference.ParameterGroup.Guid);
            if (!availableRules.Any())
            {
                return null;
            }

            // Takes the first rule whose binding has a class sync rule for the element's class.
            // FirstOrDefault stops there, so _syncRuleRO holds exactly that rule's pair when the
            // search below runs. Validate is not called on this path.
            var usageRule = availableRules.Where(r => GetClassSyncRule(r.UsageRuleLink, libraryElement) != null).FirstOrDefault();
            if (usageRule is null)
            {
                return null;
            }

            var masterDataBinding = usageRule.UsageRuleLink;

            // The search depends on _syncRuleRO, which the rule selection above has just set.
            var resultData = await FindExistObjectAsync(_contextReference, libraryElement, token).ConfigureAwait(false);
            // A result without ResultObject (UpdateExistObject: an object linked to the element in a
            // reference without a complex hierarchy) goes on to run the rule, as the synchronous path does.
            if (resultData?.ResultObject != null)
            {
                var resultObject = resultData.ResultObject.ReferenceObject;
                // An existing object in the recycle bin is reported as an error. The message names
                // its locker when another user holds the lock, and otherwise says it is deleted.
                if (resultObject.IsInRecycleBin)
                {
                    if (resultObject.LockState == ReferenceObjectLockState.LockedByOtherUser)
                    {
                        return new ResultLibraryElementData { ErrorString = String.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectLockedByUserErrorFormat, resultObject, resultObject.SystemFields.ClientView) };
                    }
                    return new ResultLibraryElementData { ErrorString = String.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectDeletedOrInRecycleBinFormat, resultObject) };
                }

                // An existing object is reused. With a parent, only a parent link or parent
                // assignment is added to it, and nothing is created.
                if (parentObject is null)
                {
                    return resultData;
                }

                await CreateParentLinkAsync(resultData.ResultObject, parentObject, token).ConfigureAwait(false);
                return resultData;
            }
            else
            {
                // Binding run settings: invariant string exchange, the context reference's
                // configuration settings, the element as the source object and the parent, if any,
                // as the attach target.
                var dataExchangeSettings = new DataExchangeSettings
                {
                    ExchangeDataMode = ExchangeDataMode.StringInvariant,
                    AllowReferenceObjectProcessingList = true
                };
                dataExchangeSettings["ConfigurationSettings"] = _contextReference.ConfigurationSettings;
                dataExchangeSettings.AddObject(libraryElement);
                if (parentObject != null)
                {
                    dataExchangeSettings.AddAttachToObjects(parentObject);
                }

                // A null run result returns null; a result with errors returns its full error
                // message without touching any object.
                var result = await masterDataBinding.RunAsync(dataExchangeSettings, token).ConfigureAwait(false);

                if (result is null)
                {
                    return null;
                }

                if (result.HasErrors)
                {
                    return new ResultLibraryElementData { ErrorString = result.GetFullErrorMessage() };
                }

                // Object produced by the binding, which the steps below finish and check in.
                var createdObject = result.GetResultReferenceObject();
                ComplexHierarchyLink link = null;
                // Any exception inside this block cancels pending changes, undoes a checkout when
                // possible and returns the message as ErrorString instead of throwing.
                try
                {
                    if (parentObject != null)
                    {
                        // Without a parent the link stays null in the returned wrapper.
                        link = await createdObject.GetParentLinkAsync(parentObject, token).ConfigureAwait(false);
                    }
                    // Ends the object's edit session itself if one is open when it finishes.
                    await CreateVariableCharacteristicsAsync(masterDataBinding, libraryElement, createdObject, token).ConfigureAwait(false);
                    // Only references with a simple hierarchy open an edit session here; in others
                    // one is opened only when the underdetermined flag below must be set.
                    if (_contextReference.ParameterGroup.ReferenceInfo.HierarchyType == ReferenceHierarchyType.Simple)
                    {
                        await createdObject.BeginChangesAsync(token).ConfigureAwait(false);
                    }

                    // The flag is copied only when both references have the parameter and the
                    // source value is true; it is never set to false.
                    var underdeterminedSourceParameter = GetUnderdeterminedParam(libraryElement);
                    var underdeterminedTargetParameter = GetUnderdeterminedParam(createdObject);
                    if (underdeterminedSourceParameter != null && underdeterminedTargetParameter != null && libraryElement[underdeterminedSourceParameter].GetBoolean())
                    {
                        if (!createdObject.Changing)
                        {
                            await createdObject.BeginChangesAsync(token).ConfigureAwait(false);
                        }
                        createdObject[underdeterminedTargetParameter].Value = true;
                    }
                    await SetOwnerAsync(libraryElement, createdObject, token).ConfigureAwait(false);

                    // Closes the edit session opened above before check-in, because check-in runs
                    // on the saved object.
                    if (createdObject.Changing)
                    {
                        await createdObject.EndChangesAsync(token).ConfigureAwait(false);
                    }

                    if (createdObject.CanCheckIn)
                    {
                        // Checks in with a single-space comment, and only when the object allows
                        // check-in.
                        await createdObject.CheckInAsync(" ", false, token).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Cancels changes unconditionally, then undoes the checkout only if it is
                    // allowed.
                    await createdObject.CancelChangesAsync(token).ConfigureAwait(false);
                    if (createdObject.CanUndoCheckOut)
                    {
                        await createdObject.UndoCheckOutAsync(token).ConfigureAwait(false);
                    }
                    return new ResultLibraryElementData { ErrorString = ex.Message };
                }
                // Wraps the new object with its parent link, which is null when no parent was
                // given.
                var creareObjectWithLink = new ReferenceObjectWithLink(createdObject, link);
                return new ResultLibraryElementData { ResultObject = creareObjectWithLink, ResultType = ResultType.CreatedObject };
            }
        }

        /// <summary>
        /// Создать объект библиотеки в контекстном справочнике
        /// </summary>
        /// <param name="libraryElement">объект библиотеки</param>
        /// <param name="parentObject">объект-родитель. Оставьте ссылку пустой, если не требуется создавать связь с родителем</param>
        /// <returns>объект созданный в контекстном справочнике</returns>
        public ResultLibraryElementData CreateLibraryElementBySystem(ReferenceObject libraryElement, ReferenceObject parentObject)
        {
            // Synchronous counterpart of CreateLibraryElementBySystemAsync with the same guards in
            // the same order.
            if (libraryElement is null)
            {
                return null;
            }

            // Доступно только для системного пользователя
            if (_connection.ClientView.GetUser().Guid != User.EvreTro)
            {
                return null;
            }

            // Keeps the rules whose Library value equals the element reference's parameter group
            // guid.
            var availableRules = _usageRules.Where(r => r.Library.Value == libraryElement.Reference.ParameterGroup.Guid);
            if (!availableRules.Any())
            {
                return null;
            }

            // The first rule with a matching class sync rule wins, and that match leaves its pair
            // in _syncRuleRO for FindExistObject.
            var usageRule = availableRules.Where(r => GetClassSyncRule(r.UsageRuleLink, libraryElement) != null).FirstOrDefault();
            if (usageRule is null)
            {
                return null;
            }

            var masterDataBinding = usageRule.UsageRuleLink;

            // Every non-null result from FindExistObject carries a ResultObject, so testing
            // resultData alone is enough before dereferencing it.
            var resultData = FindExistObject(_contextReference, libraryElement);
            if (resultData != null)
            {
                var resultObject = resultData.ResultObject.ReferenceObject;
                if (resultObject.IsInRecycleBin)
                {
                    if (resultObject.LockState == ReferenceObjectLockState.LockedByOtherUser)
                    {
                        return new ResultLibraryElementData { ErrorString = String.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectLockedByUserErrorFormat, resultObject, resultObject.SystemFields.ClientView) };
                    }
                    return new ResultLibraryElementData { ErrorString = String.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectDeletedOrInRecycleBinFormat, resultObject) };
                }

                if (parentObject is null)
                {
                    return resultData;
                }

                // Adds the parent relation to the reused object; if the relation is not allowed,
                // nothing changes.
                CreateParentLink(resultData.ResultObject, parentObject);
                return resultData;
            }
            else
            {
                // Same exchange settings as the asynchronous path: invariant strings,
                // configuration settings, the source element and an optional attach target.
                var dataExchangeSettings = new DataExchangeSettings
                {
                    ExchangeDataMode = ExchangeDataMode.StringInvariant,
                    AllowReferenceObjectProcessingList = true
                };
                dataExchangeSettings["ConfigurationSettings"] = _contextReference.ConfigurationSettings;
                dataExchangeSettings.AddObject(libraryElement);
                if (parentObject != null)
                {
                    dataExchangeSettings.AddAttachToObjects(parentObject);
                }

                // Synchronous binding run; null and error results are handled exactly as in the
                // asynchronous version.
                var result = masterDataBinding.Run(dataExchangeSettings);

                if (result is null)
                {
                    return null;
                }

                if (result.HasErrors)
                {
                    return new ResultLibraryElementData { ErrorString = result.GetFullErrorMessage() };
                }

                var createdObject = result.GetResultReferenceObject();
                ComplexHierarchyLink link = null;

                // A failure in any finishing step rolls back edits and checkout, and the exception
                // message comes back as ErrorString.
                try
                {
                    if (parentObject != null)
                    {
                        link = createdObject.GetParentLink(parentObject);
                    }

                    // Closes any edit session it leaves open, so the Changing test below sees the
                    // state after the characteristics are written.
                    CreateVariableCharacteristics(masterDataBinding, libraryElement, createdObject);

                    if (_contextReference.ParameterGroup.ReferenceInfo.HierarchyType == ReferenceHierarchyType.Simple)
                    {
                        createdObject.BeginChanges(true);
                    }

                    var underdeterminedSourceParameter = GetUnderdeterminedParam(libraryElement);
                    var underdeterminedTargetParameter = GetUnderdeterminedParam(createdObject);
                    // Sets the target flag only to true, and only when the source element has it
                    // set and both references define the parameter.
                    if (underdeterminedSourceParameter != null && underdeterminedTargetParameter != null && libraryElement[underdeterminedSourceParameter].GetBoolean())
                    {
                        if (!createdObject.Changing)
                        {
                            createdObject.BeginChanges(true);
                        }
                        createdObject[underdeterminedTargetParameter].Value = true;
                    }
                    SetOwner(libraryElement, createdObject);

                    if (createdObject.Changing)
                    {
                        createdObject.EndChanges();
                    }

                    if (createdObject.CanCheckIn)
                    {
                        // Check-in with a single-space comment, and only when the object permits
                        // it.
                        createdObject.CheckIn(" ", false);
                    }
                }
                catch (Exception ex)
                {
                    createdObject.CancelChanges();
                    if (createdObject.CanUndoCheckOut)
                    {
                        createdObject.UndoCheckOut();
                    }
                    return new ResultLibraryElementData { ErrorString = ex.Message };
                }
                var creareObjectWithLink = new ReferenceObjectWithLink(createdObject, link);
                return new ResultLibraryElementData { ResultObject = creareObjectWithLink, ResultType = ResultType.CreatedObject };
            }
        }

        /// <summary>
        /// For a simple hierarchy, assigns the parent inside Modify when CanSetParent allows it.
        /// For a complex hierarchy, creates a parent link, saves it and stores it in the wrapper.
        /// Any other case, including a refused permission, returns without changes or errors.
        /// </summary>
        private void CreateParentLink(ReferenceObjectWithLink referenceObjectWithLink, ReferenceObject parentObject)
        {
            var createdObject = referenceObjectWithLink.ReferenceObject;
            var hierarchyType = createdObject.Reference.ParameterGroup.HierarchyType;
            if (hierarchyType == ReferenceHierarchyType.Simple && createdObject.CanSetParent(parentObject))
            {
                createdObject.Modify(o => o.SetParent(parentObject));
            }
            else if (hierarchyType == ReferenceHierarchyType.Complex && createdObject.CanCreateParentLink(parentObject))
            {
                var link = createdObject.CreateParentLink(parentObject);
                // A null link leaves the wrapper's existing link untouched.
                if (link is null)
                {
                    return;
                }
                link.EndChanges();
                referenceObjectWithLink.Link = link;
            }
        }

        /// <summary>
        /// Asynchronous counterpart of CreateParentLink. The link is stored in the wrapper before
        /// EndChangesAsync, so the wrapper already holds it if saving throws.
        /// </summary>
        private async Task CreateParentLinkAsync(ReferenceObjectWithLink referenceObjectWithLink, ReferenceObject parentObject, CancellationToken cancellationToken)
        {
            var createdObject = referenceObjectWithLink.ReferenceObject;
            var hierarchyType = createdObject.Reference.ParameterGroup.HierarchyType;
            if (hierarchyType == ReferenceHierarchyType.Simple && createdObject.CanSetParent(parentObject))
            {
                await createdObject.ModifyAsync(o => o.SetParent(parentObject), token: cancellationToken).ConfigureAwait(false);
            }
            else if (hierarchyType == ReferenceHierarchyType.Complex && createdObject.CanCreateParentLink(parentObject))
            {
                var link = createdObject.CreateParentLink(parentObject);
                if (link is null)
                {
                    return;
                }
                referenceObjectWithLink.Link = link;
                await link.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        #region Вспомогательные методы

        /// <summary>
        /// Установить владельца создаваемому объекту
        /// </summary>
        private async Task SetOwnerAsync(ReferenceObject libraryElement, ReferenceObject targetObject, CancellationToken cancellationToken)
        {
            // The caller must have the target open for editing when the simple-hierarchy path is
            // used, since the owner is set within the same edit session that is ended afterwards.
            var sourceReference = libraryElement.Reference;
            var targetReference = targetObject.Reference;
            var sourceSupportsOwner = sourceReference.ParameterGroup.SupportsOwner;
            var targetSupportsOwner = targetReference.ParameterGroup.SupportsOwner;

            // если оба справочника имеют поле владения, то мы просто ставим владельца у нового объекта, как и у существующего в библиотеке...
            if ((!sourceSupportsOwner && !targetSupportsOwner) || (sourceSupportsOwner && !targetSupportsOwner))
            {
                return;
            }
            // Both references have an owner field, so the library element's owner is copied as is.
            if (sourceSupportsOwner && targetSupportsOwner)
            {
                var user = libraryElement.SystemFields.Owner;
                await targetObject.SetOwnerUserAsync(user, cancellationToken).ConfigureAwait(false);
            }
            else if (!sourceSupportsOwner)
            {
                // А вот если у объекта в библиотеке владельца нет, а у нового объекта он есть, то нам нужно установить владельца пользователя SYSTEM в API 
                var evreTro = await (new UserReference(targetReference.Connection)).FindAsync(User.EvreTro, cancellationToken).ConfigureAwait(false);
                await targetObject.SetOwnerUserAsync(evreTro, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Установить владельца создаваемому объекту
        /// </summary>
        private void SetOwner(ReferenceObject libraryElement, ReferenceObject targetObject)
        {
            // Synchronous counterpart of SetOwnerAsync with the same three outcomes: no owner
            // field on the target, copied owner, or User.EvreTro as owner.
            var sourceReference = libraryElement.Reference;
            var targetReference = targetObject.Reference;
            var sourceSupportsOwner = sourceReference.ParameterGroup.SupportsOwner;
            var targetSupportsOwner = targetReference.ParameterGroup.SupportsOwner;

            // если оба справочника имеют поле владения, то мы просто ставим владельца у нового объекта, как и у существующего в библиотеке...
            if ((!sourceSupportsOwner && !targetSupportsOwner) || (sourceSupportsOwner && !targetSupportsOwner))
            {
                return;
            }
            if (sourceSupportsOwner && targetSupportsOwner)
            {
                var user = libraryElement.SystemFields.Owner;
                targetObject.SetOwnerUser(user);
            }
            else if (!sourceSupportsOwner)
            {
                // А вот если у объекта в библиотеке владельца нет, а у нового объекта он есть, то нам нужно установить владельца пользователя SYSTEM в API 
                var evreTro = (new UserReference(targetReference.Connection)).Find(User.EvreTro);
                targetObject.SetOwnerUser(evreTro);
            }
        }

        /// <summary>
        /// Получить доступные правила использования для конкретного справочника
        /// </summary>
        /// <param name="token">Токен отмены задачи</param>
        /// <returns>список правил использования</returns>
        private async Task<IEnumerable<LibraryElementsUsageRulesReferenceObject>> GetAvailableRulesAsync(CancellationToken token)
        {
            // Selects the rules whose Library equals the library's Library value and whose
            // TargetReference equals the context reference guid. It then loads the UsageRule
            // relation for all of them in one RelationTree pass, so UsageRuleLink is available
            // later without loading each rule separately.
            var contextReferenceGuid = _contextReference.ParameterGroup.ReferenceInfo.Guid;

            LibraryElementsUsageRulesReference libraryElementsUsageRulesReference = new LibraryElementsUsageRulesReference(_connection);
            using (var filter = new Filter(libraryElementsUsageRulesReference.ParameterGroup.ReferenceInfo))
            {
                filter.Terms.AddTerm(LibraryElementsUsageRulesReferenceObject.FieldKeys.Library, ComparisonOperator.Equal, _libraryObject.Library.Value);
                filter.Terms.AddTerm(LibraryElementsUsageRulesReferenceObject.FieldKeys.TargetReference, ComparisonOperator.Equal, contextReferenceGuid);
                // OfType is lazy over the found collection, so RelationTree and later callers each
                // re-filter the same result rather than querying again.
                var rules = (await libraryElementsUsageRulesReference.FindAsync(filter, null, token).ConfigureAwait(false)).OfType<LibraryElementsUsageRulesReferenceObject>();

                var settings = libraryElementsUsageRulesReference.LoadSettings.Clone();
                await settings.AddRelationAsync(LibraryElementsUsageRulesReferenceObject.RelationKeys.UsageRule, token).ConfigureAwait(false);
                await RelationTree.FillAsync(rules, settings, false, false, null, token).ConfigureAwait(false);

                return rules;
            }
        }

        /// <summary>
        /// Получить доступные правила использования для конкретного справочника
        /// </summary>
        /// <returns>список правил использования</returns>
        private IEnumerable<LibraryElementsUsageRulesReferenceObject> GetAvailableRules()
        {
            // Same filter as the asynchronous version: the library's Library value and the context
            // reference guid.
            var contextReferenceGuid = _contextReference.ParameterGroup.ReferenceInfo.Guid;

            LibraryElementsUsageRulesReference libraryElementsUsageRulesReference = _connection.CreateReference<LibraryElementsUsageRulesReference>();
            using (var filter = new Filter(libraryElementsUsageRulesReference.ParameterGroup.ReferenceInfo))
            {
                filter.Terms.AddTerm(LibraryElementsUsageRulesReferenceObject.FieldKeys.Library, ComparisonOperator.Equal, _libraryObject.Library.Value);
                filter.Terms.AddTerm(LibraryElementsUsageRulesReferenceObject.FieldKeys.TargetReference, ComparisonOperator.Equal, contextReferenceGuid);
                var rules = libraryElementsUsageRulesReference.Find(filter).OfType<LibraryElementsUsageRulesReferenceObject>();

                var settings = libraryElementsUsageRulesReference.LoadSettings.Clone();
                settings.AddRelationAsync(LibraryElementsUsageRulesReferenceObject.RelationKeys.UsageRule);
                // Loads the usage-rule relation for every found rule in a single pass.
                RelationTree.Fill(rules, settings);

                return rules;
            }
        }

        /// <summary>
        /// Получить класс синхронизации для элемента библиотеки
        /// </summary>
        /// <param name="masterDataBinding">шаблон обработки данных</param>
        /// <param name="libraryElement">объект библиотеки</param>
        /// <returns>класс синхронизации для элемента библиотеки</returns>
        private ClassSyncRuleReferenceObject GetClassSyncRule(MasterDataBindingReferenceObject masterDataBinding, ReferenceObject libraryElement)
        {
            // Reloads the binding on every call, so the sync rules come from the server. It walks
            // the reference sync rules in order and takes the first class sync rule whose
            // ClassPath guid equals the element's class guid. A match stores the pair in
            // _syncRuleRO; no match, no rules or a null binding returns null and leaves the cache
            // as it was.
            if (masterDataBinding == null)
            {
                return null;
            }
            masterDataBinding.Reload();

            var dataRules = masterDataBinding.ReferenceSyncRules.AsList;
            if (dataRules.Count == 0)
            {
                return null;
            }
            foreach (var dataRule in dataRules)
            {
                var classSync = dataRule.ClassSyncRules.AsList.FirstOrDefault(c =>
                {
                    // A ClassPath written as a guid in square brackets is compared after trimming;
                    // an unparsable path gives Guid.Empty.
                    var guid = GetGuidFromPath(c.ClassPath);
                    return guid == libraryElement.Class.Guid;
                });

                if (classSync != null)
                {
                    _syncRuleRO = (dataRule, classSync);
                    return _syncRuleRO.classSyncRule;
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes the context reference, then resolves the target class from the cached class
        /// rule's ExternalClassPath; a class that is not found returns null. It relies on
        /// _syncRuleRO having been filled earlier and dereferences both halves.
        /// </summary>
        private async Task<ResultLibraryElementData> FindExistObjectAsync(Reference contextReference, ReferenceObject libraryElement, CancellationToken token)
        {
            await contextReference.RefreshAsync(token).ConfigureAwait(false);
            var classGuid = GetGuidFromPath(_syncRuleRO.classSyncRule.ExternalClassPath);
            var classInTargetReference = contextReference.Classes.Find(classGuid);
            if (classInTargetReference is null)
            {
                return null;
            }

            // Only parameter rules whose source and target paths both parse and both end at a
            // parameter are used; the set drops identical pairs.
            HashSet<(ReferencePath sourceParamPath, ReferencePath targetParamPath)> paths = new HashSet<(ReferencePath sourceParamPath, ReferencePath targetParamPath)>();
            foreach (var parametersRule in _syncRuleRO.referenceSyncRule.ParameterElementsSyncRules)
            {
                if (ReferencePath.TryParse(parametersRule.Path.Value, libraryElement.Reference.ParameterGroup, out var sourceParamPath) && sourceParamPath.CurrentItem is ParameterPathItem)
                {
                    if (ReferencePath.TryParse(parametersRule.ExternalPath.Value, contextReference.ParameterGroup, out var targetParamPath) && targetParamPath.CurrentItem is ParameterPathItem)
                    {
                        paths.Add((sourceParamPath, targetParamPath));
                    }
                }
            }

            Dictionary<ReferencePath, object> parametersValues = new Dictionary<ReferencePath, object>();

            foreach (var rule in paths)
            {
                // The element's value for each source path, with a SchemeStage replaced by its
                // Stage, becomes the expected value at the target path.
                var sourceParamValue = libraryElement.GetObjectValue(rule.sourceParamPath, false).Value;
                if (sourceParamValue is SchemeStage schemeStage)
                {
                    parametersValues.Add(rule.targetParamPath, schemeStage.Stage);
                }
                else
                {
                    parametersValues.Add(rule.targetParamPath, sourceParamValue);
                }
            }

            // Without any mapped parameter there is nothing to compare, so no existing object is
            // reported.
            if (parametersValues.Count == 0)
            {
                return null;
            }

            {
                // The uniqueness check takes values keyed by target parameter guid, so each path
                // is reduced to its parameter's guid.
                var dictionary = new Dictionary<Guid, object>(parametersValues.Count);
                foreach (var pair in parametersValues)
                {
                    if (pair.Key.CurrentItem is ParameterPathItem parameterPathItem)
                    {
                        dictionary.Add(parameterPathItem.Parameter.Guid, pair.Value);
                    }
                }

                // Four outcomes follow from found and value. With found false and value set, an
                // object with these values exists and must belong to this element. With found true
                // and value null, an object may be created, but the element's own links and the
                // recycle bin are checked. With found false and value null, the result is null.
                // With found true and value set, the method falls through to null.
                var (found, value) = await ReferenceCheckUnique.CanCreateUniqueObjectWithExistingObjectAsync(contextReference, classInTargetReference, dictionary, token).ConfigureAwait(false);
                if (!found && value != null)
                {
                    // The existing object's library link is its to-one link whose table name
                    // starts with LibLinkPrefix and whose slave group is the element's group. A
                    // missing link throws, and a link to a different element throws a duplicate
                    // error; otherwise the object is returned as UseExistObject at the end.
                    var libLink = value.Links.ToOne.FirstOrDefault(r => r.LinkGroup.TableName.StartsWith(LibraryReferenceObject.LibLinkPrefix) && r.LinkGroup.SlaveGroup == libraryElement.Reference.ParameterGroup);

                    if (libLink is null)
                    {
                        throw new ArgumentNullException(nameof(libLink), Model.References.Libraries.Resources.Strings.NotFoundLibraryLink);
                    }

                    var valueLibraryElement = value.GetObject(libLink.LinkGroup);

                    if (valueLibraryElement != libraryElement)
                    {
                        throw new InvalidOperationException(string.Format(Model.References.Libraries.Resources.Strings.LibraryElementExistError, libraryElement, valueLibraryElement));
                    }
                }
                else if (found && value == null)
                {
                    // Each mapped value becomes a filter term: Equal when the parameter supports
                    // it, otherwise IsNull for a null value or IsNotNull for a non-null one. A
                    // parameter that supports none of these adds no term.
                    using (var filter = new Filter(contextReference.ParameterGroup))
                    {
                        parametersValues.ForEach(pv =>
                        {
                            if (pv.Key.CurrentItem.Operators.Contains(ComparisonOperator.Equal))
                            {
                                filter.Terms.AddTerm(pv.Key, ComparisonOperator.Equal, pv.Value);
                            }
                            else if (pv.Value is null && pv.Key.CurrentItem.Operators.Contains(ComparisonOperator.IsNull))
                            {
                                filter.Terms.AddTerm(pv.Key, ComparisonOperator.IsNull, pv.Value);
                            }
                            else if (pv.Value is object && pv.Key.CurrentItem.Operators.Contains(ComparisonOperator.IsNotNull))
                            {
                                filter.Terms.AddTerm(pv.Key, ComparisonOperator.IsNotNull, pv.Value);
                            }
                        });

                        // Restricts the search to the target class resolved above.
                        filter.Terms.AddTerm(contextReference.ParameterGroup[SystemParameterType.Class], ComparisonOperator.Equal, classInTargetReference);
                        // The element's to-many library link whose slave group is the context
                        // reference; a missing link is treated as a configuration error and
                        // throws.
                        var libLink = libraryElement.Links.ToMany.FirstOrDefault(r => r.LinkGroup.TableName.StartsWith(LibraryReferenceObject.LibLinkPrefix) && r.LinkGroup.SlaveGroup == contextReference.ParameterGroup);
                        if (libLink is null)
                        {
                            throw new ArgumentNullException(nameof(libLink), Model.References.Libraries.Resources.Strings.NotFoundLibraryLink);
                        }

                        var loadSettings = libraryElement.Reference.LoadSettings.Clone();
                        await loadSettings.AddRelationAsync(libLink.LinkGroup, token).ConfigureAwait(false);
                        // Loads the element's library-link relation so that GetObjectsAsync
                        // returns the current linked objects.
                        await RelationTree.FillAsync(libraryElement, loadSettings, true, false, token).ConfigureAwait(false);
                        var linkedObject = (await libraryElement.GetObjectsAsync(libLink.LinkGroup.Guid, token).ConfigureAwait(false)).Find(ro => ro.Reference.ParameterGroup == contextReference.ParameterGroup);
                        if (linkedObject != null)
                        {
                            // For a reference without a complex hierarchy, a linked object yields
                            // UpdateExistObject with no ResultObject, which makes the caller run
                            // creation anyway. For a complex hierarchy it is reused as
                            // UseExistObject.
                            if (contextReference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
                            {
                                return new ResultLibraryElementData { ResultType = ResultType.UpdateExistObject };
                            }
                            else
                            {
                                return new ResultLibraryElementData { ResultObject = new ReferenceObjectWithLink(linkedObject), ResultType = ResultType.UseExistObject, ErrorString = string.Empty };
                            }
                        }

                        // The Deleted term is added only when the reference supports a recycle
                        // bin; at most one deleted match is fetched.
                        if (contextReference.ParameterGroup.SupportsRecycleBin)
                        {
                            filter.Terms.AddTerm(contextReference.ParameterGroup[SystemParameterType.Deleted], ComparisonOperator.Equal, true);
                        }

                        var deletedObjects = await contextReference.GetDeletedObjectsAsync(filter, count: 1, token: token).ConfigureAwait(false);
                        value = deletedObjects.FirstOrDefault();
                        if (value != null)
                        {
                            // A deleted match is returned with both an error message and the
                            // object, and ResultType is left at its default.
                            return new ResultLibraryElementData { ErrorString = string.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectDeletedOrInRecycleBinFormat, value), ResultObject = new ReferenceObjectWithLink(value) };
                        }
                    }
                }
                else if (!found && value is null)
                {
                    return null;
                }

                // Reached after the conflict branch, returning UseExistObject for the element's
                // own object, or after an empty search, returning null.
                return !found ? new ResultLibraryElementData { ResultObject = new ReferenceObjectWithLink(value), ResultType = ResultType.UseExistObject } : null;
            }
        }

        /// <summary>
        /// Same algorithm as FindExistObjectAsync, without refreshing the reference first. A linked
        /// object in a reference without a complex hierarchy yields null here rather than an
        /// UpdateExistObject result.
        /// </summary>
        private ResultLibraryElementData FindExistObject(Reference contextReference, ReferenceObject libraryElement)
        {
            var classGuid = GetGuidFromPath(_syncRuleRO.classSyncRule.ExternalClassPath);

            var classInTargetReference = contextReference.Classes.Find(classGuid);
            if (classInTargetReference is null)
            {
                return null;
            }

            HashSet<(ReferencePath sourceParamPath, ReferencePath targetParamPath)> paths = new HashSet<(ReferencePath sourceParamPath, ReferencePath targetParamPath)>();
            foreach (var parametersRule in _syncRuleRO.referenceSyncRule.ParameterElementsSyncRules)
            {
                if (ReferencePath.TryParse(parametersRule.Path.Value, libraryElement.Reference.ParameterGroup, out var sourceParamPath) && sourceParamPath.CurrentItem is ParameterPathItem)
                {
                    if (ReferencePath.TryParse(parametersRule.ExternalPath.Value, contextReference.ParameterGroup, out var targetParamPath) && targetParamPath.CurrentItem is ParameterPathItem)
                    {
                        paths.Add((sourceParamPath, targetParamPath));
                    }
                }
            }

            Dictionary<ReferencePath, object> parametersValues = new Dictionary<ReferencePath, object>();

            foreach (var rule in paths)
            {
                var sourceParamValue = libraryElement.GetObjectValue(rule.sourceParamPath, false).Value;
                if (sourceParamValue is SchemeStage schemeStage)
                {
                    parametersValues.Add(rule.targetParamPath, schemeStage.Stage);
                }
                else
                {
                    parametersValues.Add(rule.targetParamPath, sourceParamValue);
                }
            }

            if (parametersValues.Count == 0)
            {
                return null;
            }

            var dictionary = new Dictionary<Guid, object>(parametersValues.Count);
            foreach (var pair in parametersValues)
            {
                if (pair.Key.CurrentItem is ParameterPathItem parameterPathItem)
                {
                    dictionary.Add(parameterPathItem.Parameter.Guid, pair.Value);
                }
            }

            // found and value follow the same four-way meaning as in the asynchronous version.
            var found = contextReference.CanCreateUniqueObject(classInTargetReference, dictionary, out var value);
            if (!found && value != null)
            {
                // The conflicting object must carry a library link back to this exact element, or
                // the method throws.
                var libLink = value.Links.ToOne.FirstOrDefault(r => r.LinkGroup.TableName.StartsWith(LibraryReferenceObject.LibLinkPrefix) && r.LinkGroup.SlaveGroup == libraryElement.Reference.ParameterGroup);

                if (libLink is null)
                {
                    throw new ArgumentNullException(nameof(libLink), Model.References.Libraries.Resources.Strings.NotFoundLibraryLink);
                }

                var valueLibraryElement = value.GetObject(libLink.LinkGroup);

                if (valueLibraryElement != libraryElement)
                {
                    throw new InvalidOperationException(string.Format(Model.References.Libraries.Resources.Strings.LibraryElementExistError, libraryElement, valueLibraryElement));
                }
            }
            else if (found && value == null)
            {
                using (var filter = new Filter(contextReference.ParameterGroup))
                {
                    // Equal is preferred, and IsNull or IsNotNull is used only when Equal is
                    // unsupported. An IsNotNull term matches any non-null value, not the specific
                    // one.
                    parametersValues.ForEach(pv =>
                    {
                        if (pv.Key.CurrentItem.Operators.Contains(ComparisonOperator.Equal))
                        {
                            filter.Terms.AddTerm(pv.Key, ComparisonOperator.Equal, pv.Value);
                        }
                        else if (pv.Value is null && pv.Key.CurrentItem.Operators.Contains(ComparisonOperator.IsNull))
                        {
                            filter.Terms.AddTerm(pv.Key, ComparisonOperator.IsNull, pv.Value);
                        }
                        else if (pv.Value is object && pv.Key.CurrentItem.Operators.Contains(ComparisonOperator.IsNotNull))
                        {
                            filter.Terms.AddTerm(pv.Key, ComparisonOperator.IsNotNull, pv.Value);
                        }
                    });

                    filter.Terms.AddTerm(contextReference.ParameterGroup[SystemParameterType.Class], ComparisonOperator.Equal, classInTargetReference);
                    var libLink = libraryElement.Links.ToMany.FirstOrDefault(r => r.LinkGroup.TableName.StartsWith(LibraryReferenceObject.LibLinkPrefix) && r.LinkGroup.SlaveGroup == contextReference.ParameterGroup);
                    if (libLink is null)
                    {
                        throw new ArgumentNullException(nameof(libLink), Model.References.Libraries.Resources.Strings.NotFoundLibraryLink);
                    }
                    // As in the async path, the library-link relation is loaded first: the element's
                    // linked objects read before may not hold an object linked to it since.
                    var loadSettings = libraryElement.Reference.LoadSettings.Clone();
                    loadSettings.AddRelation(libLink.LinkGroup);
                    RelationTree.Fill(libraryElement, loadSettings, true, false);
                    var linkedObject = libraryElement.GetObjects(libLink.LinkGroup.Guid).Find(ro => ro.Reference.ParameterGroup == contextReference.ParameterGroup);
                    if (linkedObject != null)
                    {
                        // Outside complex hierarchies the linked object is not reused, so null
                        // sends the caller on to run the binding.
                        if (contextReference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
                        {
                            return null;
                        }
                        else
                        {
                            return new ResultLibraryElementData { ResultObject = new ReferenceObjectWithLink(linkedObject), ResultType = ResultType.UseExistObject, ErrorString = string.Empty };
                        }
                    }

                    if (contextReference.ParameterGroup.SupportsRecycleBin)
                    {
                        filter.Terms.AddTerm(contextReference.ParameterGroup[SystemParameterType.Deleted], ComparisonOperator.Equal, true);
                    }
                    // Asks for at most one deleted object matching the same filter.
                    var deletedObjects = contextReference.GetDeletedObjects(filter, count: 1);
                    value = deletedObjects.FirstOrDefault();
                    if (value != null)
                    {
                        return new ResultLibraryElementData { ErrorString = string.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectDeletedOrInRecycleBinFormat, value), ResultObject = new ReferenceObjectWithLink(value) };
                    }
                }
            }
            else if (!found && value is null)
            {
                return null;
            }

            // Returns the element's own existing object as UseExistObject when a conflict passed
            // the ownership check, and null otherwise.
            return !found ? new ResultLibraryElementData { ResultObject = new ReferenceObjectWithLink(value), ResultType = ResultType.UseExistObject } : null;
        }

        /// <summary>
        /// Uses only the first reference sync rule of the binding. Characteristic-link parameter
        /// groups of the element's class serve as columns and those of the created object's class
        /// as rows. Each relation sync rule that yields rule info starts its creation task, and all
        /// of them run concurrently.
        /// </summary>
        private async Task CreateVariableCharacteristicsAsync(MasterDataBindingReferenceObject masterDataBinding, ReferenceObject libraryElement, ReferenceObject createdObject, CancellationToken token)
        {
            var dataRule = masterDataBinding.ReferenceSyncRules.AsList.FirstOrDefault();
            if (dataRule is null)
            {
                return;
            }

            var parameterGroupsForColumns = libraryElement.Class.ParameterGroups.Where(pg => pg.IsCharacteristicLink());
            var parameterGroupsForRows = createdObject.Class.ParameterGroups.Where(pg => pg.IsCharacteristicLink());
            var parametersSyncRules = dataRule.ParameterSyncRules.OfType<RelationSyncRuleReferenceObject>().ToArray();
            CharacteristicReference characteristicReference = new CharacteristicReference(_connection);
            // The capacity is an upper bound, since rules whose info is null add no task.
            List<Task> taskList = new List<Task>(parametersSyncRules.Length);

            foreach (var rule in parametersSyncRules)
            {
                var creationInfo = rule.GetCharacteristicsRuleInfo(parameterGroupsForColumns, parameterGroupsForRows);
                if (creationInfo != null)
                {
                    taskList.Add(creationInfo.CreateVariableCharacteristicsAsync(libraryElement, createdObject, characteristicReference, token));
                }
            }

            // WhenAll rethrows a failure from any task, which lands in the caller's catch block
            // and rolls the object back.
            await Task.WhenAll(taskList).ConfigureAwait(false);

            // Ends the object's edit session if the characteristic writes left one open.
            if( createdObject.Changing )
            {
                await createdObject.EndChangesAsync( token ).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sequential counterpart of CreateVariableCharacteristicsAsync; rules run one at a time,
        /// in array order.
        /// </summary>
        private void CreateVariableCharacteristics(MasterDataBindingReferenceObject masterDataBinding, ReferenceObject libraryElement, ReferenceObject createdObject)
        {
            var dataRule = masterDataBinding.ReferenceSyncRules.AsList.FirstOrDefault();
            if (dataRule is null)
            {
                return;
            }

            var parameterGroupsForColumns = libraryElement.Class.ParameterGroups.Where(pg => pg.IsCharacteristicLink());
            var parameterGroupsForRows = createdObject.Class.ParameterGroups.Where(pg => pg.IsCharacteristicLink());
            var parametersSyncRules = dataRule.ParameterSyncRules.OfType<RelationSyncRuleReferenceObject>().ToArray();
            CharacteristicReference characteristicReference = new CharacteristicReference(_connection);

            foreach (var rule in parametersSyncRules)
            {
                var ruleInfo = rule.GetCharacteristicsRuleInfo(parameterGroupsForColumns, parameterGroupsForRows);
                // Rules whose parameter groups do not match return null info and are skipped.
                ruleInfo?.CreateVariableCharacteristics(libraryElement, createdObject, characteristicReference);
            }

            // Closes an edit session left open by the characteristic writes, so the caller can
            // decide whether to open a new one.
            if (createdObject.Changing)
            {
                createdObject.EndChanges();
            }
        }

        /// <summary>
        /// Получить параметр Неопределенный объект
        /// </summary>
        /// <param name="referenceObject">объект, параметр которого нужно получить</param>
        /// <returns>параметр</returns>
        private ParameterInfo GetUnderdeterminedParam(ReferenceObject referenceObject)
        {
            // A parameter matches only if both its name and its field name equal the configured
            // strings; otherwise null, which turns off the flag copy.
            return referenceObject.Reference.ParameterGroup.Parameters.FirstOrDefault(p => p.Name == Strings.UnderdeterminedParamName && p.FieldName == Strings.UnderdeterminedParamTableName);
        }

        /// <summary>
        /// Получить Guid из строки пути с квардратными скобками
        /// </summary>
        /// <param name="path">строка пути содержащая guid в квардратных скобках</param>
        /// <returns>Guid</returns>
        private Guid GetGuidFromPath(string path)
        {
            // Trims every leading and trailing bracket, so a guid in square brackets parses; a
            // null path becomes empty and fails to parse.
            var normalizedPath = path?.Trim('[', ']') ?? string.Empty;

            // The TryParse result is ignored, so an invalid path returns Guid.Empty rather than
            // throwing.
            Guid.TryParse(normalizedPath, out var guid);
            return guid;
        }

        #endregion Вспомогательные методы
    }
}
