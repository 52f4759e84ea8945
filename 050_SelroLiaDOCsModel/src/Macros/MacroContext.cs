/*
 * Gives a running macro its view of what started it and its way into the model and the client. The
 * context holds the reference, object, hierarchy link, event arguments and filter the run started
 * from. It sends every user-interface request to an optional IMacroContextUserInteraction, and it
 * builds accessor wrappers around model objects. Accessors report edits through OnStartChanging
 * and OnEndChanging, so the context knows which objects and copy sets still have pending changes.
 * OnMacroRunning pushes a frame for registered remoting objects and OnMacroComplete pops it. When
 * the outermost frame ends, leftover changes are cancelled, remoting objects are released and the
 * context disconnects itself. References looked up by name are cached for the life of the context,
 * and a string-keyed property bag can be carried into other contexts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration.WorkingPages;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange;
using SelroLia.DOCs.Model.Macros.ObjectModel.Layout;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Catalogs;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Icons;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.References.RecordControlCards.Mail;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Model.Macros
{
    /// <summary>
    /// Derives from MarshalByRefObject, so code in another application domain reaches it by
    /// reference through a proxy. Because InitializeLifetimeService returns null, it stays
    /// reachable until OnMacroComplete disconnects it.
    /// </summary>
    public class MacroContext : MarshalByRefObject
    {
        /// <summary>
        /// GetReferenceNameByAlias compares a requested name against this alias without regard to
        /// case and swaps in the current name of the nomenclature special reference.
        /// </summary>
        private const string _nomenclatureReferenceAlias = "Номенклатура и изделия";

        /// <summary>
        /// Holds one list per macro run in progress: OnMacroRunning pushes an empty list, Register
        /// adds to the top list, and OnMacroComplete pops it. Its Count is therefore the number of
        /// runs currently open on this context.
        /// </summary>
        private readonly ConcurrentStack<List<MarshalByRefObject>> _marshalByRefObjects = new ConcurrentStack<List<MarshalByRefObject>>();

        private Reference _reference;
        private ReferenceObject _referenceObject;
        /// <summary>
        /// Accessors with pending edits, in the order they started changing. The copy constructor
        /// hands this same list instance to the new context, so while it is non-null both contexts
        /// add to and remove from one list.
        /// </summary>
        private List<ObjectAccessor> _changingObjects;
        /// <summary>
        /// Copy sets created by CopyObject that may still hold unsaved copies. The copy constructor
        /// does not copy them, so each context keeps its own.
        /// </summary>
        private List<CopySetAccessor> _copySets;
        /// <summary>
        /// Stays null until the first non-null value is stored through the indexer,
        /// CopyPropertiesTo or SetProperties.
        /// </summary>
        private Dictionary<string, object> _properties;
        /// <summary>
        /// Cache from reference name to Reference, created lazily in GetReference. Its creation and
        /// its insertions are done under _syncObject, and its lookups are not.
        /// </summary>
        private Dictionary<string, Reference> _referenceMap;
        private readonly object _syncObject = new object();
        /// <summary>
        /// The dialog last returned by CreateWaitingDialog or CreateWaitingDialogForAccessor.
        /// OnMacroComplete hides it once no run frames remain.
        /// </summary>
        private IWaitingDialog _waitingDialog;

        /// <summary>
        /// When false, OnMacroComplete returns at once, leaving tracked changes and the run frames
        /// in place. ClearResources sets it back to true before completing.
        /// </summary>
        protected bool CanComplete { get; set; } = true;

        /// <summary>
        /// When false, CancelObjectsChanges leaves everything alone if every tracked accessor wraps
        /// the current ReferenceObject.
        /// </summary>
        internal bool CheckCurrentObjectIsChanging { get; set; } = true;

        public MacroContext(ServerConnection connection)
        {
            // Leaves the object, group and filter unset, so the accessor factories fall back to
            // nothing unless explicit objects are passed.
            Connection = connection;
        }

        public MacroContext(ParameterGroup group)
        {
            // The group's connection becomes the context's connection, and no current object is
            // set.
            Group = group ?? throw new ArgumentNullException(nameof(group));
            Connection = group.Connection;
        }

        public MacroContext(ReferenceObject obj)
        {
            // Assigning through the ReferenceObject property also fills _reference and Group from
            // the object.
            ReferenceObject = obj ?? throw new ArgumentNullException(nameof(obj));
            Connection = obj.Reference.Connection;
        }

        public MacroContext(ReferenceObject obj, ComplexHierarchyLink link)
            : this(obj)
        {
            HierarchyLink = link;
        }

        /// <summary>
        /// Chains through the (obj, args) constructor, so the object, connection and event
        /// arguments are set before the link is stored.
        /// </summary>
        public MacroContext(ReferenceObject obj, ComplexHierarchyLink link, ModelEventArgs args)
            : this(obj, args)
        {
            HierarchyLink = link;
        }

        public MacroContext(ComplexHierarchyLink link)
            : this(link.ChildObject)
        {
            HierarchyLink = link ?? throw new ArgumentNullException(nameof(link));
        }

        public MacroContext(ReferenceObject obj, ModelEventArgs args)
            : this(obj)
        {
            ModelChangedArgs = args;
        }

        public MacroContext(ServerConnection connection, ModelEventArgs args)
            : this(connection)
        {
            ModelChangedArgs = args;
        }

        public MacroContext(Filter filter)
        {
            // Only the filter is set. Connection stays null, so RunMacro reports every macro as
            // not found, and members that read Connection directly need a derived class to supply
            // it.
            Filter = filter;
        }

        /// <summary>
        /// Builds a context for a nested or derived run. Fields are copied directly rather than
        /// through the property setters, so Group is kept exactly as in the source.
        /// ReferenceObjectInstance, CancellationToken, copy sets, the reference cache, the waiting
        /// dialog and UserInteraction are not carried over. A null source yields a context holding
        /// only the connection.
        /// </summary>
        protected MacroContext(MacroContext source, ServerConnection connection)
        {
            Connection = connection;

            if (source is null)
                return;

            Group = source.Group;
            _reference = source._reference;
            _referenceObject = source._referenceObject;
            HierarchyLink = source.HierarchyLink;
            _changingObjects = source._changingObjects;
            RefreshCollectionControls = source.RefreshCollectionControls;
            ModelChangedArgs = source.ModelChangedArgs;
            Handler = source.Handler;

            // Properties go into a fresh dictionary, so later additions on either context stay
            // separate. The stored values themselves are shared.
            if (!(source._properties is null) && source._properties.Count > 0)
            {
                var properties = new Dictionary<string, object>();
                foreach (var property in source._properties)
                {
                    properties.Add(property);
                }
                _properties = properties;
            }

            Filter = source.Filter;
        }

        public ServerConnection Connection { get; }

        public ParameterGroup Group { get; private set; }

        public Reference Reference
        {
            get { return _reference; }
            protected set
            {
                // While a current object is set, assignments are ignored, because the object's own
                // reference always takes precedence. Assigning null with no object set clears both
                // the reference and Group.
                if (_referenceObject is null)
                {
                    _reference = value;
                    Group = _reference?.ParameterGroup;
                }
            }
        }

        /// <summary>
        /// Reads through Reference, so a reference or a current object must be set before this is
        /// used.
        /// </summary>
        public ConfigurationSettings ConfigurationSettings => Reference.ConfigurationSettings;

        public ReferenceObject ReferenceObject
        {
            get { return _referenceObject; }
            protected set
            {
                // Assigning null clears only the object and leaves the previous reference and
                // Group in place.
                _referenceObject = value;

                if (value != null)
                {
                    _reference = value.Reference;
                    Group = _reference.ParameterGroup;
                }
            }
        }

        public ReferenceObjectInstance ReferenceObjectInstance { get; protected set; }

        /// <summary>
        /// Токен отмены для переданного макросу <see cref="CancellationToken"/>.
        /// </summary>
        public CancellationToken CancellationToken { get; protected internal set; }

        /// <summary>
        /// Returns selected ReferenceObjects in active DOCs window.
        /// If no object is selected, returns currently opened ReferenceObject.
        /// Returns null if there is no selected ReferenceObject and no ReferenceObject opened in card window. 
        /// </summary>
        public virtual ReferenceObject[] GetSelectedObjects()
        {
            // When there is no UserInteraction, or it returns null, the result comes from
            // ReferenceObject.AsArray().
            return UserInteraction?.GetSelectedObjects() ?? ReferenceObject.AsArray();
        }

        /// <summary>
        /// Returns selected ReferenceObjects in layout item specified.
        /// </summary>
        public virtual ReferenceObject[] GetSelectedObjects(ILayoutItem layoutItem)
        {
            // Unlike the parameterless overload there is no fallback, so without UserInteraction
            // this returns null.
            return UserInteraction?.GetSelectedObjects(layoutItem);
        }

        /// <summary>
        /// Returns selected hierarchy links in active DOCs window.
        /// </summary>
        public virtual ComplexHierarchyLink[] GetSelectedHierarchyLinks()
        {
            // Falls back to the context's HierarchyLink the same way GetSelectedObjects falls back
            // to the current object.
            return UserInteraction?.GetSelectedHierarchyLinks() ?? HierarchyLink.AsArray();
        }

        /// <summary>
        /// Returns selected hierarchy links in layout item specified.
        /// </summary>
        public virtual ComplexHierarchyLink[] GetSelectedHierarchyLinks(ILayoutItem layoutItem)
        {
            // Without UserInteraction, or when it returns null, the caller gets an empty array
            // instead of null.
            return UserInteraction?.GetSelectedHierarchyLinks(layoutItem) ?? Array.Empty<ComplexHierarchyLink>();
        }

        /// <summary>
        /// Refreshing active reference window
        /// </summary>
        public virtual void RefreshReferenceWindow()
        {
            UserInteraction?.RefreshReferenceWindow();
        }

        [Obsolete("Use RefreshControls")]
        public virtual void RefreshWorkingPageControl(params string[] controlNames)
        {
            RefreshControls(controlNames);
        }

        [Obsolete("Use RefreshControls")]
        public virtual void RefreshPropertiesDialogContent()
        {
            RefreshControls();
        }

        /// <summary>
        /// Перезагружает содержимое элементов окна.
        /// </summary>
        /// <param name="controlNames">Имена перезагружаемых элементов.</param>
        public void RefreshControls(params string[] controlNames)
        {
            // Null or empty names reload nothing, which differs from the parameterless overload
            // that reloads every item. Names are matched with the default string equality, so the
            // case must match exactly.
            if (controlNames.IsNullOrEmpty())
                return;

            GetCurrentWindow()?.ReloadItems(item => controlNames.Contains(item.Name));
        }

        /// <summary>
        /// Перезагружает содержимое всех элементов окна.
        /// </summary>
        public void RefreshControls()
        {
            GetCurrentWindow()?.Reload();
        }

        public void RefreshReferenceObjects(ICollection<ReferenceObject> referenceObjects)
        {
            UserInteraction?.RefreshReferenceObjects(referenceObjects);
        }

        /// <summary>
        /// Takes the model objects out of the accessors before refreshing them. A null or empty
        /// list makes no call to the UI.
        /// </summary>
        internal void RefreshReferenceObjects<T, TList>(TList objects)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>
        {
            if (objects == null || objects.Count == 0)
                return;

            RefreshReferenceObjects(objects.Select(o => o.Object).ToList());
        }

        /// <summary>
        /// Retrieves current window.
        /// </summary>
        public virtual IWindow GetCurrentWindow()
        {
            return UserInteraction?.GetCurrentWindow();
        }

        /// <summary>
        /// Retrieves current progress indicator in opened window.
        /// </summary>
        public IProgressIndicator GetProgressIndicator()
        {
            return UserInteraction?.GetProgressIndicator();
        }

        public ComplexHierarchyLink HierarchyLink { get; protected set; }

        public ModelEventArgs ModelChangedArgs { get; internal set; }

        [Obsolete("Use ModelChangedArgs")]
        public ObjectChangedEventArgs ObjectChangedArgs => ModelChangedArgs as ObjectChangedEventArgs;

        /// <summary>
        /// The changed parameter - contains a value if the macro was called after a parameter value change operation
        /// </summary>
        public Parameter ChangedParameter => (ModelChangedArgs as ObjectParameterChangedEventArgsBase)?.Parameter;

        /// <summary>
        /// The changed link - contains a value if the macro was called after a link value change operation
        /// </summary>
        public LinkInfo ChangedLink => (ModelChangedArgs as ObjectLinkChangedEventArgsBase)?.Link;

        /// <summary>
        /// Name of the changed parameter
        /// </summary>
        public string ChangedParameterName => ChangedParameter?.ParameterInfo.Name ?? string.Empty;

        /// <summary>
        /// Name of the changed link
        /// </summary>
        public string ChangedLinkName => ChangedLink?.LinkGroup.Name ?? string.Empty;

        /// <summary>
        /// Returns true if current user is an administrator
        /// </summary>
        public bool IsAdministrator => Connection.IsAdministrator;

        public override object InitializeLifetimeService()
        {
            // A null lease means the object never expires on its own. It stays alive until
            // RemotingServices.Disconnect is called on it.
            return null;
        }

        /// <summary>
        /// Null when no interactive client is attached. Each UI member checks for this and either
        /// throws NotSupportedException or returns a fixed default.
        /// </summary>
        protected virtual IMacroContextUserInteraction UserInteraction { get; set; }

        internal T CreateObjectAccessor<T>(ReferenceObject ro, ObjectAccessor.CreateInstanceDelegate<T> objectCreator, bool throwOnError = true)
            where T : ObjectAccessor
        {
            // A null argument falls back to the current object. The context's HierarchyLink is
            // passed to the creator even when an explicit object is given.
            ro = ro ?? ReferenceObject;

            if (ro is null)
            {
                if (throwOnError)
                    throw new InvalidOperationException(Messages.CurrentObjectNotSet);
                else
                    return null;
            }

            return objectCreator(ro, this, HierarchyLink);
        }

        internal T CreateHierarchyLinkAccessor<T>(ComplexHierarchyLink hierarchyLink, HierarchyLinkAccessor.CreateInstanceDelegate<T> creator, bool throwOnError = true)
            where T : HierarchyLinkAccessor
        {
            // A null link falls back to the context's current link. When both are null, this
            // throws or returns null as throwOnError says.
            hierarchyLink = hierarchyLink ?? HierarchyLink;

            if (hierarchyLink is null)
            {
                if (throwOnError)
                    throw new InvalidOperationException(Messages.CurrentHierarchyLinkNotSpecified);
                else
                    return null;
            }

            return creator(hierarchyLink, this);
        }

        internal T CreateCurrentUserAccessor<T>(UserObjectAccessor.CreateUserObjectInstanceDelegate<T> userCreator)
            where T : UserObjectAccessor
        {
            // Wraps the user of the connection's client view, which is the user the macro runs as.
            return userCreator(Connection.ClientView.GetUser(), this);
        }

        internal T CreateObjectInstanceAccessor<T>(ReferenceObjectInstance objectInstance, ObjectInstanceAccessor.CreateObjectInstanceDelegate<T> objectInstanceCreator)
            where T : ObjectInstanceAccessor
        {
            // A null argument falls back to ReferenceObjectInstance, which may itself be null, and
            // the creator receives whatever results.
            var instance = objectInstance ?? ReferenceObjectInstance;
            objectInstance = instance;

            return objectInstanceCreator(instance, this);
        }

        internal T CreateConfigurationSettingsAccessor<T>(ConfigurationSettingsAccessor.CreateInstanceDelegate<T> configurationSettingsCreator)
            where T : ConfigurationSettingsAccessor
        {
            // Goes through ConfigurationSettings, so it needs the current Reference to be set.
            return configurationSettingsCreator(ConfigurationSettings, this);
        }

        internal GlobalParameterAccessor CreateGlobals()
        {
            return new GlobalParameterAccessor(Connection.References.GlobalParameters, this);
        }

        internal NomenclatureReferenceAccessor CreateNomenclatureReference()
        {
            // These accessors are built with a parameterless constructor and then bound to the
            // context by Initialize. Initialize must run before the accessor is handed out.
            var nomenclatureReferenceAccessor = new NomenclatureReferenceAccessor();
            nomenclatureReferenceAccessor.Initialize(this);
            return nomenclatureReferenceAccessor;
        }

        internal ProgressIndicatorAccessor CreateProgressIndicatorAccessor()
        {
            var progressIndicatorAccessor = new ProgressIndicatorAccessor();
            progressIndicatorAccessor.Initialize(this);
            return progressIndicatorAccessor;
        }

        internal ProjectManagementReferenceAccessor CreateProjectManagementReference()
        {
            var projectManagementReferenceAccessor = new ProjectManagementReferenceAccessor();
            projectManagementReferenceAccessor.Initialize(this);
            return projectManagementReferenceAccessor;
        }

        internal BusinessProcessesReferenceAccessor CreateBusinessProcessesReference()
        {
            // The business-process implementation is created by ObjectCreator from an additional
            // assembly. When that yields null, the caller gets null rather than an accessor.
            var businessProcessesAccessor = ObjectCreator.CreateObject<IBusinessProcessesAccessor>(AdditionalAssemblies.Processes);

            return businessProcessesAccessor != null
                ? new BusinessProcessesReferenceAccessor(this, businessProcessesAccessor)
                : null;
        }

        internal DataExchangeAccessor CreateDataExchangeReference(Type macroProviderType)
        {
            // Works like CreateBusinessProcessesReference: no implementation from the additional
            // assembly means a null result. macroProviderType is passed through to the accessor.
            var dataExchangeAccessor = ObjectCreator.CreateObject<IDataExchangeAccessor>(AdditionalAssemblies.DataExchange);

            return dataExchangeAccessor != null
                ? new DataExchangeAccessor(this, macroProviderType, dataExchangeAccessor)
                : null;
        }

        internal ReportReferenceAccessor CreateReportReference()
        {
            return new ReportReferenceAccessor(this);
        }

        internal T CreateMailTask<T>(MailTaskAccessor.CreateInstanceDelegate<T> instance)
            where T : MailTaskAccessor
        {
            // Each call wraps a new, unsaved mail object bound to the context's connection. The
            // same pattern follows for resolutions and messages.
            return instance(new MailTask(Connection), this);
        }

        internal T CreateResolutionTask<T>(MailTaskAccessor.CreateInstanceDelegate<T> instance)
            where T : ResolutionTaskAccessor
        {
            return instance(new MailResolution(Connection), this);
        }

        internal T CreateMailMessage<T>(MailMessageAccessor.CreateInstanceDelegate<T> instance)
            where T : MailMessageAccessor
        {
            return instance(new MailMessage(Connection), this);
        }

        internal ChancelleryReferenceAccessor CreateChancelleryReference()
        {
            return new ChancelleryReferenceAccessor(this);
        }

        /// <summary>
        /// Создает окружение для запуска бизнес-процесса
        /// </summary>
        protected internal virtual object CreateRunBusinessProcessContext(
            ReferenceObject procedure,
            IEnumerable<ReferenceObject> objects,
            IEnumerable<ReferenceObject> appendantObjects = null,
            ReferenceObject beginState = null)
        {
            // Returns null when there is no UserInteraction. Callers must treat null as having no
            // launch context.
            return UserInteraction?.CreateRunBusinessProcessContext(procedure, objects, appendantObjects, beginState);
        }

        /// <summary>
        /// Открывает диалога запуска линейного бизнес-процесса.
        /// </summary>
        protected internal virtual bool ShowLinearBusinessProcessDialog(ReferenceObject procedure, IEnumerable<ReferenceObject> objects)
        {
            // Throws without UserInteraction, whereas ShowDataExchangeDialog returns true in the
            // same case.
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.ShowLinearBusinessProcessDialog(procedure, objects);
        }

        /// <summary>
        /// Открывает диалог задач обмена данными.
        /// </summary>
        protected internal virtual bool ShowDataExchangeDialog(ReferenceObject masterDataBindingObject, object dataSettings)
        {
            // Without a client, the data-exchange dialog counts as confirmed, so callers go on as
            // if the user accepted.
            return UserInteraction?.ShowDataExchangeDialog(masterDataBindingObject, dataSettings) ?? true;
        }

        /// <summary>
        /// Открывает диалог ожидания выполнения задач обмена данными.
        /// </summary>
        protected internal virtual void ShowDataExchangeWaitDialog(ReferenceObject masterDataBindingObject, object dataSettings)
        {
            UserInteraction?.ShowDataExchangeWaitDialog(masterDataBindingObject, dataSettings);
        }

        internal T FindObject<T>(string referenceName, IEnumerable<SearchTerm> terms, ObjectAccessor.CreateInstanceDelegate<T> objectCreator, bool searchInCache = false)
            where T : ObjectAccessor
        {
            // Asks Find for at most one result and wraps only the first match. No match returns
            // null.
            var result = Find(referenceName, terms, 1, searchInCache);

            return result.Count > 0
                ? objectCreator(result[0], this)
                : null;
        }

        internal void ChangeObjectsStage<T, TList>(TList objects, string stageName, string comment, bool ignoreSchemeStage)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>
        {
            // An empty or null list returns before the stage lookup, so an unknown stage name goes
            // unreported for empty input.
            if (objects == null || objects.Count == 0)
                return;

            var stage = Stage.Find(Connection, stageName) ?? throw new InvalidOperationException(string.Format(Messages.StageNotFoundException, stageName));
            var refObjects = objects.Select(o => o.Object);
            // When the scheme stage is ignored, Stage.Set is used. Otherwise Stage.Change is used.
            // Both get the same objects and comment.
            if (ignoreSchemeStage)
            {
                stage.Set(refObjects, comment);
            }
            else
            {
                stage.Change(refObjects, comment);
            }
        }

        internal TList FindObjects<T, TList>(string referenceName, IEnumerable<SearchTerm> terms)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>, new()
        {
            // Passes -1 as the count, where FindObject passes 1, and always searches without the
            // cache.
            var result = Find(referenceName, terms, -1);

            var objects = new TList();

            objects.Initialize(result, this, null);

            return objects;
        }

        internal TList FindObjects<T, TList>(string referenceName, string filterString, int count, bool inPrototypes = false, bool searchInCache = false)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>, new()
        {
            if (referenceName == null)
                throw new ArgumentNullException(nameof(referenceName));

            if (filterString == null)
                throw new ArgumentNullException(nameof(filterString));

            var reference = GetReference(referenceName);

            Filter filter;
            try
            {
                // Parse and validation errors are rethrown as ArgumentException for filterString.
                // The message is the search-term prefix followed by the original message, and the
                // original exception is kept as inner.
                filter = Filter.Parse(filterString, reference.ParameterGroup);
                filter.Validate(this);
            }
            catch (Exception exception)
            {
                throw new ArgumentException(Messages.ErrorInTheSearchTerm + exception.Message, nameof(filterString), exception);
            }

            // The prototype branch builds a new Reference with CreateReference(true) and ignores
            // searchInCache. The normal branch searches the cached reference from GetReference.
            var result = inPrototypes
                ? reference.ParameterGroup.ReferenceInfo.CreateReference(true)
                    .Find(filter, count, null)
                : reference.Find(filter, count, searchInCache, null);

            var objects = new TList();

            objects.Initialize(result, this, null);

            return objects;
        }

        internal List<ReferenceObject> Find(string referenceName, IEnumerable<SearchTerm> terms, int count, bool searchInCache = false)
        {
            if (string.IsNullOrWhiteSpace(referenceName))
                throw new ArgumentNullException(nameof(referenceName));

            if (terms == null)
                throw new ArgumentNullException(nameof(terms));

            // An empty terms sequence is rejected with the parameter name as the message. The
            // filter is disposed once the search returns.
            if (!terms.Any())
                throw new ArgumentException(nameof(terms));

            var reference = GetReference(referenceName);

            using (var filter = GetFilter(reference, terms))
            {
                return reference.Find(filter, count, searchInCache, null);
            }
        }

        private static Filter GetFilter(Reference reference, IEnumerable<SearchTerm> terms)
        {
            try
            {
                var referenceInfo = reference.ParameterGroup.ReferenceInfo;
                var filter = new Filter(referenceInfo);
                // Each macro search term is turned into a term of this reference's filter. Any
                // failure in that conversion is rethrown as ArgumentException for terms.
                terms.ForEach(t => filter.Terms.Add(t.ToReferenceObjectTerm(referenceInfo)));

                return filter;
            }
            catch (Exception exception)
            {
                throw new ArgumentException(Messages.ErrorInTheTerm + exception.Message, nameof(terms), exception);
            }
        }

        internal TList GetSelectedObjects<T, TList>()
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>, new()
        {
            var objects = new TList();

            // Uses the virtual GetSelectedObjects, so the selection falls back to the current
            // object as that method does.
            objects.Initialize(GetSelectedObjects(), this, null);

            return objects;
        }

        internal TList GetSelectedHierarchyLinks<T, TList>()
            where T : HierarchyLinkAccessor
            where TList : HierarchyLinkAccessorList<T>, new()
        {
            var hierarchyLinks = new TList();

            hierarchyLinks.Initialize(GetSelectedHierarchyLinks(), this);

            return hierarchyLinks;
        }

        internal T CreateObject<T>(string referenceName, string objectClassName, ObjectAccessor parentObject, ObjectAccessor.CreateInstanceDelegate<T> objectCreator)
            where T : ObjectAccessor
        {
            if (referenceName == null)
                throw new ArgumentNullException(nameof(referenceName));

            if (objectClassName == null)
                throw new ArgumentNullException(nameof(objectClassName));

            var reference = GetReference(referenceName);

            // A null class name is rejected above, but an empty one picks the first non-abstract
            // class of the reference. If no class is found either way, ArgumentException is
            // thrown.
            var objectClass =
                (!string.IsNullOrEmpty(objectClassName) ? reference.Classes.Find(objectClassName) : reference.Classes?.GetNotAbstractClasses().FirstOrDefault()) ??
                throw new ArgumentException(nameof(objectClassName));

            // A null parentObject creates the object without a parent. OnCreated runs on the
            // accessor before it is returned.
            var referenceObject = reference.CreateReferenceObject(parentObject?.Object, objectClass);
            var result = objectCreator(referenceObject, this);
            result.OnCreated();

            return result;
        }

        internal TObjectCopySet CopyObject<TObjectCopySet>(ObjectAccessor prototype, ObjectAccessor parentObject, bool copyChildren, bool copyLinkedPrototypes, CopySetAccessor.CreateInstanceDelegate<TObjectCopySet> copySetCreator)
            where TObjectCopySet : CopySetAccessor
        {
            if (prototype is null)
                throw new ArgumentNullException(nameof(prototype));

            // The copy is made through a new Reference looked up in the catalog by the GUID of the
            // prototype's reference, not through the prototype's own Reference instance.
            var reference = Connection.ReferenceCatalog.Find(prototype.Object.Reference.ParameterGroup.ReferenceInfo.Guid).CreateReference();
            var copyContext = new CopyReferenceObjectsContext
            {
                ParentObject = parentObject?.Object,
                CopyChildren = copyChildren,
                CopyLinkedPrototypes = copyLinkedPrototypes,
            };

            if (copyLinkedPrototypes)
                AssignLinkedPrototypeSelector(copyContext);

            // A null copy set ends the call with null, and nothing is tracked.
            var copySet = reference.CopyReferenceObject(prototype.Object, copyContext);

            if (copySet is null)
                return null;

            var result = copySetCreator(copySet, this);
            // Resolves to the CopySetAccessor overload, so the set joins _copySets. SaveAll can
            // then save it, and OnMacroComplete cancels it if it is still changing.
            OnStartChanging(result);
            return result as TObjectCopySet;
        }

        /// <summary>
        /// Does nothing in the base class. It runs only when copyLinkedPrototypes is true, before
        /// the copy starts.
        /// </summary>
        protected virtual void AssignLinkedPrototypeSelector(CopyReferenceObjectsContext context)
        { }

        internal T CreateHierarchyLink<T>(ObjectAccessor parentObject, ObjectAccessor childObject, HierarchyLinkAccessor.CreateInstanceDelegate<T> hierarchyLinkCreator)
            where T : HierarchyLinkAccessor
        {
            if (parentObject == null)
                throw new ArgumentNullException(nameof(parentObject));

            if (childObject == null)
                throw new ArgumentNullException(nameof(childObject));

            // The link is created from the parent's model object toward the child's, and the
            // creator wraps the result.
            var hierarchyLink = parentObject.Object.CreateChildLink(childObject.Object);

            return hierarchyLinkCreator(hierarchyLink, this);
        }

        public void OpenFilePreview<T, TList>(TList objects)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>
        {
            if (objects is null)
                throw new ArgumentNullException(nameof(objects));

            // The null-argument check comes before the UI check. The accessors are then turned
            // into a plain list of model objects for the preview.
            if (UserInteraction == null)
                throw new NotSupportedException();

            var refObjects = new List<ReferenceObject>();
            refObjects.AddRange(objects.Select(o => o.Object));

            UserInteraction.OpenFilePreview(new PreviewFileObject<ReferenceObject>(refObjects));
        }

        public void OpenWorkingPage(string workingPage)
        {
            if (string.IsNullOrWhiteSpace(workingPage))
                throw new ArgumentNullException(nameof(workingPage));

            if (UserInteraction is null)
                throw new NotSupportedException();

            WorkingPage page = null;
            // A string that parses as a GUID is looked up by GUID. Any other string matches the
            // first page whose name is equal ignoring case.
            if (Guid.TryParse(workingPage, out var pageGuid))
            {
                page = WorkingPageManager.Find(Connection, pageGuid);
            }
            else
            {
                page = WorkingPageManager.GetPages(Connection).FirstOrDefault(p => string.Equals(p.Name, workingPage, StringComparison.OrdinalIgnoreCase));
            }

            // A page that is not found or cannot be used in the current configuration is skipped
            // without any error.
            var canUse = page?.CanUseInCurrentConfiguration();
            if (canUse == true)
                UserInteraction.OpenWorkingPage(page);
        }

        public T GetObjectFromContext<T>(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
            where T : ObjectAccessor
        {
            if (_changingObjects is null || referenceObject is null)
                return null;

            // Matches only accessors whose runtime type is exactly T, not a subtype, and that wrap
            // the same object. Links are compared after casting to DesktopObject, so the equality
            // defined for DesktopObject applies.
            return _changingObjects.FirstOrDefault(co => co.GetType() == typeof(T) && co.Object == referenceObject && (DesktopObject) co.HierarchyLink == (DesktopObject) hierarchyLink) as T;
        }

        public T GetObjectFromContext<T>(ObjectAccessor @object)
            where T : ObjectAccessor => @object is null ? null : GetObjectFromContext<T>(@object.Object, @object.HierarchyLink);

        public ClassObject[] GetClassObjects(string referenceName, string[] classObjects = null)
        {
            if (string.IsNullOrWhiteSpace(referenceName))
                throw new ArgumentNullException(nameof(referenceName));

            var reference = GetReference(referenceName);

            // With a list of names, each one is resolved through AllClasses.Find in the order
            // given. With no list, every class of the reference is returned.
            return classObjects != null
                ? classObjects.Select(reference.Classes.AllClasses.Find).ToArray()
                : reference.Classes.AllClasses.ToArray();
        }

        internal void OnStartChanging(ObjectAccessor @object)
        {
            if (_changingObjects == null)
                _changingObjects = new List<ObjectAccessor>();

            // The same accessor is tracked only once, so calling this repeatedly does not create
            // duplicate entries.
            if (!_changingObjects.Contains(@object))
                _changingObjects.Add(@object);
        }

        internal void OnStartChanging(CopySetAccessor copySet)
        {
            (_copySets ?? (_copySets = new List<CopySetAccessor>())).Add(copySet);
        }

        internal void OnEndChanging(ObjectAccessor @object)
        {
            // Removing stops OnMacroComplete from cancelling or reporting this accessor.
            _changingObjects?.Remove(@object);
        }

        internal void OnEndChanging(CopySetAccessor copySet)
        {
            _copySets?.Remove(copySet);
        }

        internal void OnMacroRunning()
        {
            // Must be paired with one OnMacroComplete. Register only works between the two.
            _marshalByRefObjects.Push(new List<MarshalByRefObject>());
        }

        internal void OnMacroComplete(bool withError)
        {
            if (!CanComplete)
                return;

            ExceptionDispatchInfo cancelError = null;
            // Count is read before the pop below. Cleanup of changes and copy sets therefore runs
            // only for the outermost run or when no frame was pushed. For example, with two nested
            // runs the inner completion sees 2 and only pops, and the outer completion sees 1,
            // cancels, pops to empty and disconnects.
            if (_marshalByRefObjects.Count <= 1)
            {
                // This can throw InvalidOperationException when the run ended without error but
                // left unsaved changes. The error is raised again once the copy sets, remoting
                // objects and this context have been released.
                try
                {
                    CancelObjectsChanges(withError);
                }
                catch (Exception exception)
                {
                    cancelError = ExceptionDispatchInfo.Capture(exception);
                }

                // Sets still marked as changing have their changes cancelled. The list is then
                // dropped either way, so later saves no longer see these sets.
                if (_copySets != null && _copySets.Count > 0)
                {
                    foreach (var copySet in _copySets)
                    {
                        if (copySet.Changing)
                            copySet.CancelChanges();
                    }
                    _copySets = null;
                }
            }

            if (_marshalByRefObjects.TryPop(out var objects))
            {
                foreach (var @object in objects)
                {
                    // Local objects are disconnected from remoting so proxies held by the macro
                    // stop working. Transparent proxies are only disposed.
                    if (!RemotingServices.IsTransparentProxy(@object))
                        RemotingServices.Disconnect(@object);

                    (@object as IDisposable)?.Dispose();
                }
            }

            // Disconnecting itself only when no frames remain keeps the context reachable for
            // outer runs that are still going.
            if (_marshalByRefObjects.IsEmpty)
                RemotingServices.Disconnect(this);

            if (_marshalByRefObjects.IsEmpty)
                _waitingDialog?.Hide();

            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace, and it
            // happens only after the cleanup above.
            cancelError?.Throw();
        }

        private void CancelObjectsChanges(bool withError)
        {
            if (_changingObjects.IsNullOrEmpty())
                return;

            // For example, with the check off and only the current object being edited, nothing is
            // cancelled and no error is raised.
            if (!CheckCurrentObjectIsChanging && _changingObjects.All(co => co.Object == ReferenceObject))
                return;

            // Every tracked accessor is cancelled first. If the run ended without an error, an
            // InvalidOperationException then names each object as "object (reference)". For two
            // objects the list reads "A (R1)', 'B (R2)". The finally block clears the list even
            // when this throws.
            foreach (var changingObject in _changingObjects)
                changingObject.CancelAllChanges();

            try
            {
                if (!withError)
                {
                    var objects = _changingObjects.Select(co => $"{co.Object} ({co.Object.Reference})").ToArray();
                    throw new InvalidOperationException(string.Format(Messages.ObjectChangesCanceledError, string.Join("', '", objects)));
                }
            }
            finally
            {
                _changingObjects = null;
            }
        }

        protected void ClearResources()
        {
            // Allows completion again, then finishes only if a run frame is still open. Passing
            // false means leftover changes raise the unsaved-changes error.
            CanComplete = true;

            if (!_marshalByRefObjects.IsEmpty)
                OnMacroComplete(false);
        }

        public void Register(MarshalByRefObject obj)
        {
            // Registering outside a run is an error, because there is no frame whose completion
            // would release the object.
            if (_marshalByRefObjects.IsEmpty)
                throw new InvalidOperationException(Messages.RegisterMacroObjectException);

            if (_marshalByRefObjects.TryPeek(out var objects))
                objects.Add(obj);
        }

        internal MacroEventHandler Handler { get; set; }

        public virtual void CloseDialog(bool saveChanges, bool showConfirmationOnCancel = true)
        {
            // The base context has no dialog to close.
            throw new NotSupportedException();
        }

        public bool RefreshCollectionControls { get; set; }

        public bool CancellingChanges { get; protected set; }

        /// <summary>
        /// Вызывает событие объекта интерфейса или параметрической группы
        /// </summary>
        public void RaiseEvent(string eventName)
        {
            // Events are raised on the current group, so a group must have been set by a
            // constructor, Reference or ReferenceObject.
            if (Group is null)
            {
                throw new InvalidOperationException(Messages.CurrentObjectNotSet);
            }
            else
            {
                // An unknown event name throws ArgumentException. System events are refused. The
                // handler gets this context and the current object's reference.
                var parameterGroupEvent = Group.EventHandlers.Events.Find(eventName) ?? throw new ArgumentException(string.Format(Messages.ParameterGroupDoesNotContainEvent, Group.Type, Group, eventName), nameof(eventName));

                if (parameterGroupEvent.IsSystem)
                    throw new ArgumentException(string.Format(Messages.SystemEventCannotBeInitializedByMacro, eventName), nameof(eventName));

                Group.EventHandlers.RaiseEvent(parameterGroupEvent, this, ReferenceObject.Reference);
            }
        }

        internal object RunMacro<TObject, TObjectList, THierarchyLink, THierarchyLinkList>(string macroName, string entryPoint,
            ObjectAccessor.CreateInstanceDelegate<TObject> objectCreator,
            HierarchyLinkAccessor.CreateInstanceDelegate<THierarchyLink> hierarchyLinkCreator,
            object[] parameters)
            where TObject : ObjectAccessor
            where TObjectList : ObjectAccessorList<TObject>, new()
            where THierarchyLink : HierarchyLinkAccessor
            where THierarchyLinkList : HierarchyLinkAccessorList<THierarchyLink>, new()
        {
            // The plain result is converted in this order: one object becomes an accessor, a
            // sequence of objects becomes a TObjectList, and links are converted the same way. Any
            // other value, null included, is returned unchanged.
            var result = RunMacro(macroName, entryPoint, parameters);

            if (result is ReferenceObject)
            {
                return objectCreator((ReferenceObject) result, this);
            }

            if (result is IEnumerable<ReferenceObject>)
            {
                var objects = new TObjectList();
                objects.Initialize((IEnumerable<ReferenceObject>) result, this);

                return objects;
            }

            if (result is ComplexHierarchyLink)
            {
                return hierarchyLinkCreator((ComplexHierarchyLink) result, this);
            }

            if (result is IEnumerable<ComplexHierarchyLink>)
            {
                var hierarchyLinks = new THierarchyLinkList();
                hierarchyLinks.Initialize((IEnumerable<ComplexHierarchyLink>) result, this);

                return hierarchyLinks;
            }

            return result;
        }

        /// <summary>
        /// Вызывает указанный макрос с заданным точкой входа и возвращает его возвращаемое значение
        /// </summary>
        public object RunMacro(string macroName, string entryPoint, params object[] parameters)
        {
            // The nested macro runs with this same context, so it sees the same current object,
            // properties and tracked changes. A null Connection or unknown name throws
            // ArgumentException.
            var macro = Connection?.References.Macros.Find(macroName);

            if (macro is not null)
            {
                return macro.Run(this, entryPoint, parameters);
            }
            else
                throw new ArgumentException(string.Format(Messages.MacroNotFound, macroName), nameof(macroName));
        }

        internal VariableAccessor CreateFilterVariableAccessor()
        {
            // With no filter, the accessor gets null variables.
            return new VariableAccessor(Filter?.Variables, this);
        }

        public Filter Filter { get; internal set; }

        /// <summary>
        /// Генерация ошибки из макроса
        /// </summary>
        public void GenerateError(string text, params object[] args)
        {
            // A call with only text still passes an empty array rather than null, so the text goes
            // through string.Format and literal braces in it must be doubled.
            throw new MacroException(args is null ? text : string.Format(text, args), null);
        }

        /// <summary>
        /// Записывает текст в лог-файл
        /// </summary>
        /// <param name="text">Текст</param>
        public void WriteTextToLogFile(string text)
        {
            LogWriterLight.Instance.WriteToLogFile(text);
        }

        /// <summary>
        /// Записывает сообщение в лог-файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="typeLogMessage">Тип сообщения</param>
        public void WriteMessageToLogFile(string message, TypeLogMessageAccessor typeLogMessage)
        {
            // The log entry's type is written as the string form of the accessor's enum value.
            LogWriterLight.Instance.WriteToLogFile(
                message,
                typeLogMessage.TypeLogMessage.EnumToString());
        }

        /// <summary>
        /// Запускает генерацию отчета
        /// </summary>
        /// <param name="report">Отчет</param>
        /// <param name="reportContext">Контекст генерации отчета</param>
        /// <param name="openReportType">Тип открытия отчета</param>
        public virtual ReportGenerationContext GenerateReport(Report report, ReportGenerationContext reportContext, OpenReportType openReportType)
        {
            // Without a client, only OpenReportType.DoNotOpen is allowed. This check runs before
            // the argument null checks.
            if (UserInteraction is null && openReportType != OpenReportType.DoNotOpen)
            {
                throw new InvalidOperationException(Messages.OpenReportFileOnServerError);
            }

            if (report is null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            if (reportContext is null)
            {
                throw new ArgumentNullException(nameof(reportContext));
            }

            // Every open type other than DoNotOpen asks the generator to open the file. The same
            // context object is returned after generation.
            reportContext.OpenFile = openReportType != OpenReportType.DoNotOpen;
            report.Generate(reportContext);

            return reportContext;
        }

        public virtual void ShowMessage(string caption, string text, params object[] args)
        {
            // Does nothing without a client, so a message shown from a server run is dropped.
            if(UserInteraction != null)
            {
                UserInteraction.ShowMessage(caption, text, args);
            }
        }

        public virtual bool ShowQuestion(string text)
        {
            // Without a client every question counts as answered no.
            return UserInteraction is not null && UserInteraction.ShowQuestion(text);
        }

        public virtual bool? ShowQuestionWithCancel(string text)
        {
            if (UserInteraction != null)
                return UserInteraction.ShowQuestionWithCancel(text);

            // Without a client this returns false, never null, so callers cannot tell this apart
            // from a no answer.
            return false;
        }

        /// <summary>
        /// Создает объект диалога ввода данных
        /// </summary>
        public virtual IInputDialog CreateInputDialog()
        {
            if (UserInteraction != null)
                return UserInteraction.CreateInputDialog();
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Создает объект диалога выбора ссылочного объекта
        /// </summary>       
        public ISelectObjectDialog CreateSelectObjectDialog(string referenceName)
        {
            // An unknown name fails in GetReference with ArgumentException before any UI check.
            return CreateSelectObjectDialog(GetReference(referenceName).ParameterGroup.ReferenceInfo);
        }

        /// <summary>
        /// Создает объект диалога выбора ссылочного объекта
        /// </summary>
        public virtual ISelectObjectDialog CreateSelectObjectDialog(Reference reference)
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.CreateSelectObjectDialog(reference);
        }

        /// <summary>
        /// Создает объект диалога выбора ссылочного объекта
        /// </summary>
        public virtual ISelectObjectDialog CreateSelectObjectDialog(ReferenceInfo referenceInfo)
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.CreateSelectObjectDialog(referenceInfo);
        }

        /// <summary>
        /// Создает объект диалога выбора объектов из нескольких ссылочных разделов
        /// </summary>
        public ISelectObjectsFromReferencesDialog CreateSelectObjectsDialogFromReferences()
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.CreateSelectObjectsFromReferencesDialog();
        }

        /// <summary>
        /// Создать диалоговое окно выбора объектов из произвольного списка объектов
        /// </summary>
        public ISelectListObjectsDialog CreateSelectListObjectsDialog(List<ReferenceObject> listObjects)
        {
            // A null result from UserInteraction also becomes NotSupportedException.
            return UserInteraction?.CreateSelectListObjectsDialog(listObjects) ?? throw new NotSupportedException();
        }

        /// <summary>
        /// Создает диалог выбора объектов классов справочника
        /// </summary>
        /// <param name="referenceName">имя справочника</param>
        public ISelectClassObjectsDialog CreateSelectClassObjectsDialog(string referenceName)
        {
            // The null-conditional call skips its arguments when UserInteraction is null, so
            // GetReference does not run and NotSupportedException is thrown even for an unknown
            // name.
            return UserInteraction?.CreateSelectClassObjectsDialog(GetReference(referenceName)?.ParameterGroup) ?? throw new NotSupportedException();
        }

        /// <summary>
        /// Создает диалог выбора объектов классов выбранной параметрической группы
        /// </summary>
        /// <param name="parameterGroup">Описание параметрической группы</param>
        public ISelectClassObjectsDialog CreateSelectClassObjectsDialog(ParameterGroup parameterGroup)
        {
            return UserInteraction?.CreateSelectClassObjectsDialog(parameterGroup) ?? throw new NotSupportedException();
        }

        /// <summary>
        /// Получить активную диалоговую панель ожидания
        /// </summary>
        public IWaitingDialog GetWaitingDialog()
        {
            // May be null, and after CreateWaitingDialogForAccessor runs without a client it is
            // reset to null.
            return _waitingDialog;
        }

        /// <summary>
        /// Создает объект диалогового окна ожидания
        /// </summary>
        public IWaitingDialog CreateWaitingDialog()
        {
            // Throws NotSupportedException without a client, and the new dialog replaces the one
            // returned by GetWaitingDialog.
            return _waitingDialog = CreateWaitingDialogCore(true);
        }

        internal IWaitingDialog CreateWaitingDialogForAccessor()
        {
            // The accessor version returns null instead of throwing, and it still overwrites the
            // stored dialog.
            return _waitingDialog = CreateWaitingDialogCore(false);
        }

        /// <summary>
        /// Создает объект диалога открытия файла
        /// </summary>
        public virtual IOpenFileDialog CreateOpenFileDialog()
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.CreateOpenFileDialog();
        }

        /// <summary>
        /// Создает объект диалога открытия папки
        /// </summary>
        public virtual IOpenFolderDialog CreateOpenFolderDialog()
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.CreateOpenFolderDialog();
        }

        /// <summary>
        /// Создает объект диалога сохранения файла
        /// </summary>
        public virtual ISaveFileDialog CreateSaveFileDialog()
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            return UserInteraction.CreateSaveFileDialog();
        }

        private IWaitingDialog CreateWaitingDialogCore(bool throwOnError = true)
        {
            if (UserInteraction is null)
            {
                if (throwOnError)
                    throw new NotSupportedException();
                else
                    return null;
            }

            return UserInteraction.CreateWaitingDialogCore();
        }

        public T GetUserDialog<T>(string userDialogTypeName, UserDialogObjectAccessor.CreateDialogObjectInstanceDelegate<T> dialogObjectCreator)
            where T : UserDialogObjectAccessor
        {
            return GetUserDialog(userDialogTypeName, dialogObjectCreator, false);
        }

        public T GetUserDialog<T>(string userDialogTypeName, UserDialogObjectAccessor.CreateDialogObjectInstanceDelegate<T> dialogObjectCreator, bool emptyDialog)
            where T : UserDialogObjectAccessor
        {
            // An empty name is rejected with the parameter name as the message. The dialog object
            // is looked up for the current user and this dialog type.
            if (string.IsNullOrEmpty(userDialogTypeName))
                throw new ArgumentException(nameof(userDialogTypeName));

            var user = Connection.ClientView.GetUser();
            var userDialog = Connection.References.UserDialogs.Find(user, userDialogTypeName);
            // Only an existing dialog is reset. A new one is returned as found, and so is any
            // dialog when emptyDialog is false. BeginChanges leaves the dialog in editing state
            // for the accessor.
            if (!userDialog.IsNew & emptyDialog)
            {
                var userDialogType = Connection.References.UserDialogs.Classes.Find(userDialogTypeName);
                userDialog.BeginChanges(false);
                // Writable parameters with a value get their default value back. Read-only and
                // already-null parameters are left as they are.
                userDialog.ParameterValues.Where(param => !param.IsReadOnly && !param.IsNull)
                    .ForEach(param => param.Value = param.ParameterInfo.DefaultValue);
                userDialogType.GetLinks().ForEach(link =>
                {
                    // Multiple and any-reference links are cleared, single links are set to no
                    // object, and one-to-many tables are emptied next.
                    if (link.IsAnyReferenceLink || link.IsLinkToMany)
                    {
                        userDialog.ClearLinks(link);
                    }
                    else if (link.IsLinkToOne)
                    {
                        userDialog.SetLinkedObject(link, default(ReferenceObject));
                    }
                });
                userDialogType.OneToManyTables.ForEach(link => userDialog.ClearObjectList(link));
            }
            return dialogObjectCreator(userDialog, this);
        }

        /// <summary>
        /// Открывает диалог панель объекта справочника и не закрывает его до закрытия диалога
        /// </summary>
        /// <param name="refObj">объект справочника</param>
        /// <param name="caption">заголовок диалогового окна</param>
        /// <param name="inNewWindow">свойства объекта будут показаны в новом окне</param>
        public virtual bool ShowObjectPropertyDialog(ObjectAccessor refObj, string caption = null, bool inNewWindow = false)
        {
            return ShowObjectPropertyDialog(refObj, caption, inNewWindow, true);
        }

        /// <summary>
        /// Открывает диалог панель объекта справочника и не закрывает его до закрытия диалога
        /// </summary>
        /// <param name="refObj">объект справочника</param>
        /// <param name="showConfirmationOnCancel">показывать диалог подтверждения при отмене изменений</param>
        public virtual bool ShowObjectPropertyDialog(ObjectAccessor refObj, string caption, bool inNewWindow, bool showConfirmationOnCancel)
        {
            if (refObj is null)
                throw new ArgumentNullException(nameof(refObj));

            // A new object cannot be shown in a separate window and is rejected before any UI
            // call.
            if (inNewWindow && refObj.Object.IsNew)
                throw new InvalidOperationException(Messages.ShowNewObjectPropertyInWindowError);

            // Without a client the dialog counts as accepted and returns true.
            var result = UserInteraction?.ShowObjectPropertyDialog(refObj, caption, inNewWindow, showConfirmationOnCancel) ?? true;

            // If the dialog saved or cancelled a tracked object so it is no longer changing, it
            // stops being tracked. Completion then will not cancel it or report it as unsaved.
            if (_changingObjects != null && _changingObjects.Contains(refObj) && !refObj.Changing)
            {
                OnEndChanging(refObj);
            }

            return result;
        }

        /// <summary>
        /// Открывает форму объекта задачи
        /// </summary>        
        /// <param name="mailTaskAccessor">Задача почты</param>
        public virtual bool ShowObjectPropertyDialog(MailTaskAccessor mailTaskAccessor)
        {
            // The client check comes before the argument check here, the opposite of the
            // ObjectAccessor overload.
            if (UserInteraction is null)
                throw new NotSupportedException();

            if (mailTaskAccessor is null)
                throw new ArgumentNullException(nameof(mailTaskAccessor));

            return UserInteraction.ShowObjectPropertyDialog(mailTaskAccessor);
        }

        public virtual bool ShowObjectPropertyDialog(MailMessageAccessor mailMessageAccessor)
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            if (mailMessageAccessor is null)
                throw new ArgumentNullException(nameof(mailMessageAccessor));

            return UserInteraction.ShowObjectPropertyDialog(mailMessageAccessor);
        }

        /// <summary>
        /// Открывает диалог выбора объекта-класса верхнего уровня для нового объекта
        /// </summary>
        /// <param name="referenceName">имя справочника нового объекта</param>
        /// <param name="caption">заголовок диалогового окна</param>
        public ClassObject ShowClassObjectSelectionDialog(string referenceName, string caption = null)
        {
            if (string.IsNullOrWhiteSpace(referenceName))
                throw new ArgumentNullException(nameof(referenceName));

            // The name is parsed as a reference path and must end at a group that is a reference
            // or a one-to-many table. Any other result gives the same group-not-found error.
            if (!ReferencePath.TryParse(referenceName, Connection, out var path))
                throw new InvalidOperationException(Messages.ParameterGroupNotFoundExceptionMessage);

            if (path.CurrentItem is not GroupPathItem groupPathItem)
                throw new InvalidOperationException(Messages.ParameterGroupNotFoundExceptionMessage);

            if (!groupPathItem.Group.IsReference && !groupPathItem.Group.IsTableOneToMany)
                throw new InvalidOperationException(Messages.ParameterGroupNotFoundExceptionMessage);

            // Returns null without a client.
            return UserInteraction?.ShowClassObjectSelectionDialog(groupPathItem.Group, caption);
        }

        public void OpenProjectEditor(IEnumerable<ReferenceObject> projects, string view, string style)
        {
            UserInteraction.OpenProjectEditor(projects, view, style);
        }

        public void OpenWorksUsage(ReferenceObject project, string view, string style)
        {
            UserInteraction.OpenWorksUsage(project, view, style);
        }

        public void OpenResourcesUsage(ReferenceObject projectElement, ReferenceObject resource, string view, string style)
        {
            UserInteraction.OpenResourcesUsage(projectElement, resource, view, style);
        }

        public void OpenReferenceWindow(
            string referenceName,
            string filterString = null,
            ObjectAccessor rootObject = null,
            string viewName = null,
            string catalogFolder = null)
        {
            if (string.IsNullOrWhiteSpace(referenceName))
                throw new ArgumentNullException(nameof(referenceName));

            var reference = GetReference(referenceName);

            Filter filter = null;
            // A blank filter string opens the window without a filter. Parse and validation errors
            // are wrapped the same way as in FindObjects.
            if (!string.IsNullOrWhiteSpace(filterString))
            {
                try
                {
                    filter = Filter.Parse(filterString, reference.ParameterGroup);
                    filter.Validate(this);
                }
                catch (Exception exception)
                {
                    throw new ArgumentException(Messages.ErrorInTheSearchTerm + exception.Message, nameof(filterString), exception);
                }
            }

            CatalogFolder catalogFolderObject = null;
            if (!string.IsNullOrWhiteSpace(catalogFolder))
            {
                // A GUID string finds the folder by GUID. Any other string matches the name
                // without regard to case. All catalogs of the reference are searched and the first
                // match wins, and no match leaves the folder null.
                if (Guid.TryParse(catalogFolder, out var catalogFolderGuid))
                    catalogFolderObject = new CatalogManager(reference)
                        .SelectMany(catalog => catalog)
                        .FirstOrDefault(f => f.Guid == catalogFolderGuid);
                else
                    catalogFolderObject = new CatalogManager(reference)
                        .SelectMany(catalog => catalog)
                        .FirstOrDefault(f => string.Compare(f.Name, catalogFolder, true) == 0);
            }

            OpenReferenceWindowCore(reference, filter, rootObject?.Object, viewName, catalogFolderObject);
        }

        public void OpenReferenceWindow(
            Reference reference,
            Filter filter = null,
            ReferenceObject rootObject = null,
            string viewName = null,
            CatalogFolder catalogFolder = null)
        {
            if (reference is null)
                throw new ArgumentNullException(nameof(reference));

            if (filter is not null)
            {
                // The filter must be built for this reference's own group, and the folder must
                // belong to a catalog of the same group, before the window is opened.
                if (filter.MasterGroup != reference.ParameterGroup)
                    throw new ArgumentException(string.Format(Messages.UnexpectedFilterMasterGroupError, reference.ParameterGroup), nameof(filter));

                filter.Validate(this);
            }

            if (catalogFolder is not null && catalogFolder.Catalog.Manager.Reference.ParameterGroup != reference.ParameterGroup)
                throw new ArgumentException(string.Format(Messages.UnexpectedReferenceCatalogFolderError, reference.ParameterGroup), nameof(catalogFolder));

            OpenReferenceWindowCore(reference, filter, rootObject, viewName, catalogFolder);
        }

        protected virtual void OpenReferenceWindowCore(Reference reference, Filter filter = null, ReferenceObject rootObject = null, string viewName = null, CatalogFolder catalogFolder = null)
        {
            // Both public overloads end here, so without a client every check above still runs
            // before NotSupportedException is thrown.
            if (UserInteraction is null)
                throw new NotSupportedException();

            UserInteraction.OpenReferenceWindowCore(reference, filter, rootObject, viewName, catalogFolder);
        }

        public void RunOnUIThread(Action action)
        {
            if (UserInteraction is null)
                throw new NotSupportedException();

            // Without a client there is no UI thread to run on, so this throws rather than running
            // the action inline.
            UserInteraction.RunOnUIThread(action);
        }

        public T CreateInstance<T>()
            where T : MarshalByRefObject, new()
        {
            // When called through a remoting proxy, the object is created on the context's side
            // and, being a MarshalByRefObject, is returned by reference.
            return new T();
        }

        public object this[string propertyName]
        {
            get
            {
                // A missing key and a stored null read the same, because storing null removes the
                // entry.
                if (_properties is null || _properties.Count == 0)
                    return null;

                if (!_properties.TryGetValue(propertyName, out var value))
                    return null;

                return value;
            }
            set
            {
                // Storing null into an empty bag creates nothing. The dictionary comes into being
                // only for the first non-null value.
                if (_properties is null)
                {
                    if (value is null)
                        return;

                    _properties = new Dictionary<string, object>();
                }

                if (value is null)
                {
                    _properties.Remove(propertyName);
                }
                else
                {
                    _properties[propertyName] = value;
                }
            }
        }

        internal T GetIcon<T>(string icon, Func<IconImage, T> iconCreator)
            where T : IconAccessor
        {
            var iconImage = GetIconImage(icon);
            // A null creator returns null. Otherwise the creator gets the image, which may be null
            // when no icon was found.
            return iconCreator?.Invoke(iconImage);
        }

        private IconImage GetIconImage(string icon)
        {
            var iconImageObject = GetImageObjectByNameOrGuid(icon);

            if (iconImageObject is null)
                return null;

            // Image entries are converted into a multi-size icon, icon entries are used as they
            // are, and anything else gives null.
            if (iconImageObject.IsImage)
                return GetIconImage(iconImageObject.Image.GetImage());

            if (iconImageObject.IsIcon)
                return iconImageObject.Icon.GetIcon();

            return null;
        }

        private ImageReferenceObject GetImageObjectByNameOrGuid(string name)
        {
            var reference = new ImageReference(Connection);
            // A GUID string is looked up by GUID. Otherwise the name is matched against the
            // default visible parameter. Each call builds a new ImageReference.
            return Guid.TryParse(name, out var guid)
                ? reference.Find(guid)
                : reference.FindOne(reference.ParameterGroup.DefaultVisibleParameter, name);
        }

        private static IconImage GetIconImage(Image image)
        {
            List<Image> images = null;
            try
            {
                // Size variants up to 64 are generated from the image and combined into one icon.
                // The generated images are disposed in finally, but the source image is not.
                images = image.GenerateIconSizesImageList(IconSize.Size64);
                return (IconImage)images.RenderToIcon();
            }
            finally
            {
                images?.ForEach(i => i.Dispose());
            }
        }

        internal TList GetParameterValueList<TList, TItem>(string parameter, string referenceName, string objectList, ValueListAccessor<TItem>.CreateInstanceDelegate<TList> createInstanceDelegate)
            where TList : ValueListAccessor<TItem>
            where TItem : ValueListItemAccessor
        {
            // Each lookup step passes null on, so an unknown reference, table or parameter reaches
            // the delegate as a null value list.
            var parameterGroup = Connection.ReferenceCatalog.Find(referenceName)?.Description;
            if (!string.IsNullOrEmpty(objectList))
                parameterGroup = parameterGroup?.FindOneToManyTable(objectList);
            var parameterInfo = parameterGroup?.OneToOneParameters.FindByName(parameter);

            return createInstanceDelegate(parameterInfo?.ValueList);
        }

        internal void SaveAll(bool checkIn = false, string comment = null, bool executeCallback = false)
        {
            // With nothing tracked, this returns before saving and before any check-in.
            if (_changingObjects.IsNullOrEmpty() && _copySets.IsNullOrEmpty())
                return;

            // Copy sets are saved before individually tracked objects. The check-in set is their
            // union, which drops accessors that appear in both.
            var copySetObjects = SaveCopySets();
            var objects = SaveObjects(_changingObjects);

            if (!checkIn)
                return;

            // Only objects whose group supports the desktop and that report CanCheckIn are checked
            // in. A null comment becomes an empty string.
            Desktop.Desktop.CheckIn(
                copySetObjects.Union(objects)
                    .Select(obj => obj.Object)
                    .Where(obj => obj.Reference.ParameterGroup.SupportsDesktop && obj.CanCheckIn),
                comment ?? string.Empty,
                executeCallback
            );
        }

        internal void CancelAll(bool undoCheckOut = false)
        {
            CancelAllCore(_changingObjects, undoCheckOut);
        }

        private static void CancelAllCore(IEnumerable<ObjectAccessor> objects, bool undoCheckOut = false)
        {
            if (objects.IsNullOrEmpty())
                return;

            List<ReferenceObject> refObjects = null;
            if (undoCheckOut)
            {
                // Undo-checkout candidates are picked before any cancel, from objects whose group
                // supports the desktop and that allow undoing the checkout.
                refObjects = objects.Select(obj => obj.Object).Where(obj => obj.Reference.ParameterGroup.SupportsDesktop && obj.CanUndoCheckOut).ToList();
            }

            var changingObjects = objects.TakeReadOnlyList();

            // Goes from the last accessor to the first, so the most recently started edits are
            // cancelled first. Only accessors still changing are touched.
            for (var i = changingObjects.Count - 1; i >= 0; i--)
            {
                if (changingObjects[i].Changing)
                    changingObjects[i].CancelChanges(false);
            }

            if (refObjects.IsNullOrEmpty())
                return;

            Desktop.Desktop.UndoCheckOut(refObjects);
        }

        private ICollection<ObjectAccessor> SaveCopySets()
        {
            if (_copySets.IsNullOrEmpty())
                return new List<ObjectAccessor>();

            // Sets are saved newest first. Only the accessors of sets whose Save returned true are
            // returned, and the capacity is the total count of all sets.
            var result = new List<ObjectAccessor>(_copySets.Sum(cs => cs.Count));
            for (var i = _copySets.Count - 1; i >= 0; i--)
            {
                var copySet = _copySets[i];
                if (copySet.Changing && copySet.Save())
                {
                    result.AddRange(copySet);
                }
            }

            return result;
        }

        private static ICollection<ObjectAccessor> SaveObjects(IEnumerable<ObjectAccessor> objects)
        {
            if (objects.IsNullOrEmpty())
                return new List<ObjectAccessor>();

            // Accessors with a _sourceObject are left out. The rest are saved in reverse order
            // when changing, and all of them are returned, including ones that were not changing.
            var savedObjects = objects.Where(obj => obj._sourceObject == null).ToList();

            savedObjects.Reverse();

            savedObjects.ForEach(obj =>
                                 {
                                     if (obj.Changing)
                                         obj.Save();
                                 });

            return savedObjects;
        }

        internal static void CheckInObjectsCollection<T, TList>(TList objects, string comment = null, bool executeCallback = false)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>
        {
            if (objects.IsNullOrEmpty())
                return;

            // Unlike SaveAll, no desktop-support or CanCheckIn filter is applied before checking
            // in.
            Desktop.Desktop.CheckIn(
                SaveObjects(objects).Select(obj => obj.Object),
                comment ?? string.Empty,
                executeCallback
            );
        }

        internal static void UndoCheckOutObjectsCollection<T, TList>(TList objects)
            where T : ObjectAccessor
            where TList : ObjectAccessorList<T>
        {
            // Cancels every changing accessor in the list and undoes the checkout of those that
            // allow it.
            CancelAllCore(objects, true);
        }

        protected internal Reference GetReference(string referenceName)
        {
            // The nomenclature alias is resolved first, so the alias and the real name share one
            // cache entry.
            referenceName = GetReferenceNameByAlias(referenceName);

            if (_referenceMap is null)
            {
                lock (_syncObject)
                {
                    if (_referenceMap is null)
                    {
                        _referenceMap = new Dictionary<string, Reference>();
                        // The first call seeds the cache with the current object's reference under
                        // its own name, but only when it is not a linked reference.
                        if (_referenceObject is not null)
                        {
                            var currentReference = _referenceObject.Reference;
                            if (currentReference is not null && currentReference.LinkInfo is null)
                                _referenceMap.Add(currentReference.Name, currentReference);
                        }
                    }
                }
            }

            // Lookups are made outside the lock and keys use default string comparison, so names
            // differing only in case get separate entries.
            if (_referenceMap.TryGetValue(referenceName, out var reference))
                return reference;

            // An unknown name throws ArgumentException. The new Reference is created outside the
            // lock, so two threads may each build one.
            reference = (Connection.ReferenceCatalog.Find(referenceName) ??
                         throw new ArgumentException(string.Format(Messages.ReferenceNotFoundException, referenceName), nameof(referenceName)))
                .CreateReference();

            lock (_syncObject)
            {
                // The second check under the lock keeps whichever reference was stored first and
                // drops the other one.
                if (_referenceMap.TryGetValue(referenceName, out var existingReference))
                    return existingReference;

                _referenceMap.Add(referenceName, reference);
            }

            return reference;
        }

        private string GetReferenceNameByAlias(string referenceName)
        {
            if (string.Equals(referenceName, _nomenclatureReferenceAlias, StringComparison.OrdinalIgnoreCase))
                return Connection.ReferenceCatalog.Find(SpecialReference.Nomenclature).Name;

            return referenceName;
        }

        internal void CopyPropertiesTo(MacroContext context, params string[] excludeProperties)
        {
            if (context is null)
                throw new ArgumentNullException(nameof(context));

            // An empty source changes nothing in the target.
            if (_properties.IsNullOrEmpty())
                return;

            if (context._properties is null)
                context._properties = new Dictionary<string, object>();

            foreach (var property in _properties)
            {
                // Excluded keys are matched exactly. Other keys overwrite equal keys in the
                // target, and target keys not in the source stay.
                if (excludeProperties.Any(p => p == property.Key))
                    continue;

                context._properties[property.Key] = property.Value;
            }
        }

        protected void SetProperties(Dictionary<string, object> properties)
        {
            Dictionary<string, object> newProperties;
            // Null or empty input clears the bag. Otherwise the entries go into a new dictionary,
            // so the caller's dictionary is not shared.
            if (properties is null || properties.Count == 0)
            {
                newProperties = null;
            }
            else
            {
                var newPropertiesMap = new Dictionary<string, object>();
                foreach (var property in properties)
                {
                    newPropertiesMap.Add(property);
                }
                newProperties = newPropertiesMap;
            }

            _properties = newProperties;
        }
    }
}
