/*
 * Holds everything a report generator needs about one report run: the source reference, the
 * selected objects with their parent links, template and output paths, generated code and page
 * data. The context reaches a serializable form through ContextSerializer: plain ids and paths
 * (ReferenceId, RootObjectId, ObjectsInfo, PathToParameterGroup, ProductStructureId) are written
 * out. After deserialization, the lazy Reference, Objects, UserDialog and MacroContext getters
 * rebuild live objects from those ids over ServerGateway.Connection. Callers build contexts
 * through the ReportGenerationContexelreRio factory, which picks a subclass with configuration
 * settings when the parameter group supports them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting;

using ProductStructureReference = SelroLia.DOCs.References.ProductStructure.ProductStructureReference;
using ProductStructureReferenceObject = SelroLia.DOCs.References.ProductStructure.ProductStructureReferenceObject;
using SelroLia.DOCs.Model.References.Reporting.ReportsKit;
using SetOfReportsParameter = SelroLia.Reporting.SetOfReportsParameter;

namespace SelroLia.DOCs.Model.References.Reporting
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	using FolderObject = SelroLia.DOCs.Model.References.Files.FolderObject;
    /// <summary>
    /// The XmlInclude list lets an XmlSerializer created for the base type write and read these
    /// derived contexts. ContextSerializer checks this same list to decide whether a context keeps
    /// its own runtime type when serialized.
    /// </summary>
    [XmlInclude(typeof(ReportGenerationContextWithConfigurationSettings))]
    [XmlInclude(typeof(ReportPreviewContext))]
    [XmlInclude(typeof(ReportPreviewContextWithConfigurationSettings))]
    public class ReportGenerationContext : ISetOfReportsGenerationContext
    {
        /// <summary>
        /// Cached by the UserDialog getter; never serialized, so it is rebuilt from
        /// UserDialogTypeGuid after a round trip.
        /// </summary>
        private UserDialogObject _userDialog;
        /// <summary>
        /// Cached by the Reference getter; a null value makes the getter retry the lookup on the
        /// next access.
        /// </summary>
        private Reference _reference;

        /// <summary>
        /// ReferenceId falls back to 0 for a null reference. For a nomenclature linked to a product
        /// structure, the master object's id is kept so the Reference getter can later rebuild the
        /// same linked reference rather than a plain one.
        /// </summary>
        [Obsolete("Use ReportGenerationContexelreRio.CreateContext(Reference reference)")]
        public ReportGenerationContext(Reference reference)
            : this()
        {
            _reference = reference;

            ReferenceId = reference == null ? 0 : reference.Id;

            if (reference != null)
            {
                ParameterGroup = reference.ParameterGroup;
            }

            ContentType = ReportContentType.RootObject;

            var nomenclature = reference as NomenclatureReference;
            if (nomenclature != null && nomenclature.LinkedToProductStructure && nomenclature.LinkInfo.MasterObject != null)
            {
                ProductStructureId = nomenclature.LinkInfo.MasterObject.SystemFields.Id;
            }
        }

        /// <summary>
        /// The reference is resolved from the group Guid. It comes from the first path item, which
        /// must be a GroupPathItem or the cast throws, or else from the group itself. When neither
        /// yields a Guid, no reference is created and ContentType stays Unknown from the protected
        /// constructor.
        /// </summary>
        [Obsolete("Use ReportGenerationContexelreRio.CreateContext(ParameterGroup parameterGroup, ReferencePath referencePath)")]
        public ReportGenerationContext(ParameterGroup parameterGroup, ReferencePath referencePath)
            : this()
        {
            ParameterGroup = parameterGroup;

            var parentGroupGuid = referencePath != null ? ((GroupPathItem)referencePath.First()).Group.Guid : parameterGroup?.Guid ?? Guid.Empty;

            if (parentGroupGuid != Guid.Empty)
            {
                var referenceInfo = ServerGateway.Connection.ReferenceCatalog.Find(parentGroupGuid);

                _reference = referenceInfo.CreateReference();
                // Reference here is the property, which returns the _reference just assigned
                // rather than looking it up again.
                ReferenceId = Reference.Id;

                if (referencePath != null)
                {
                    PathToParameterGroup = referencePath.Serialize();
                }

                ContentType = ReportContentType.RootObject;
            }
        }

        /// <summary>
        /// Wraps a single object and link into a one-item sequence; a null object passes null on,
        /// giving a context with no reference and no objects.
        /// </summary>
        [Obsolete("Use ReportGenerationContexelreRio.CreateContext(ReferenceObject obj, ComplexHierarchyLink link, ReportContentType contentType)")]
        public ReportGenerationContext(ReferenceObject obj, ComplexHierarchyLink link, ReportContentType contentType = ReportContentType.ReferenceObject)
            : this(obj == null ? null : new [] { new ReferenceObjectWithLink(obj, link) }, contentType)
        {
        }

        /// <summary>
        /// The chained constructor sets the reference to the root reference of the first object,
        /// which is null for a null or empty sequence. The body then replaces the RootObject
        /// content type that constructor assigned.
        /// </summary>
        [Obsolete("Use ReportGenerationContexelreRio.CreateContext(IEnumerable<ReferenceObjectWithLink> objects, ReportContentType contentType)")]
        public ReportGenerationContext(IEnumerable<ReferenceObjectWithLink> objects, ReportContentType contentType = ReportContentType.Unknown)
            : this(objects == null || !objects.Any() ? null : GetRootObject(objects.First().ReferenceObject).Reference)
        {
            if (objects != null)
            {
                // Filling _objects here means the Objects getter returns these live objects
                // directly instead of reloading them from ObjectsInfo.
                _objects = objects.ToList();

                var firstObject = objects.FirstOrDefault();
                if (firstObject != null)
                {
                    RootObjectId = GetRootObject(firstObject.ReferenceObject).SystemFields.Id;
                }

                // Each entry records the base object id, the parent link Guid (Guid.Empty when
                // there is no link) and the object's reference id. These are the values Objects
                // uses to reload the selection after deserialization.
                ObjectsInfo = objects.Select(o => new ObjectInfo(o.ReferenceObject.BaseObject.Id, o.Link == null ? Guid.Empty : o.Link.Guid, o.ReferenceObject.Reference.Id)).ToList();
            }

            ContentType = contentType;
        }

        /// <summary>
        /// Sets the defaults shared by all public constructors. Activator.CreateInstance in
        /// ContextSerializer calls it with nonPublic set to true.
        /// </summary>
        protected ReportGenerationContext()
        {
            ContentType = ReportContentType.Unknown;

            ReportDataSetReader = new ReportDataSetReader(this);
            ObjectPositions = new List<ObjectPositionInfo>();
        }

        /// <summary>
        /// Climbs masters only while the object sits in a slave reference linked as a one-to-many
        /// table. Example: a table row whose master is a card in an ordinary reference returns that
        /// card. If that card's reference were itself such a table, the climb would continue to its
        /// master, and it stops at any object whose MasterObject is null.
        /// </summary>
        private static ReferenceObject GetRootObject(ReferenceObject @object)
        {
            var isOneLevelHierarchy = @object.Reference.IsSlave && @object.Reference.LinkInfo.LinkGroup.IsTableOneToMany;

            if (!isOneLevelHierarchy)
            {
                return @object;
            }

            return @object.MasterObject == null ? @object : GetRootObject(@object.MasterObject);
        }

        public string PathToParameterGroup { get; set; }

        public virtual bool IsPreview
        {
            get { return false; }
        }

        public bool IsPreviewSaving { get; set; }

        public int ReportId { get; set; }

        public int RootObjectId { get; set; }

        [XmlIgnore]
        public ParameterGroup ParameterGroup { get; private set; }

        /// <summary>
        /// Lazy resolution from ReferenceId. For the nomenclature group with a ProductStructureId,
        /// the reference is reached through the product structure object's link to nomenclature, so
        /// it stays bound to that structure. Otherwise the catalog entry creates a reference, but
        /// only when its activity status is Normal. ParameterGroup is updated together with
        /// _reference; if nothing resolves, null is returned and nothing is cached.
        /// </summary>
        [XmlIgnore]
        public virtual Reference Reference
        {
            get
            {
                if (_reference == null)
                {
                    var referenceInfo = ServerGateway.Connection.ReferenceCatalog.Find(ReferenceId);

                    if (referenceInfo?.Guid == SystemParameterGroups.Nomenclature && ProductStructureId > 0)
                    {
                        var productStructureReference = new ProductStructureReference(ServerGateway.Connection);
                        var productStructureObject = productStructureReference.Find(ProductStructureId);

                        if (productStructureObject != null)
                        {
                            _reference = productStructureObject.Links.ToOne[ProductStructureReferenceObject.RelationKeys.PSToNomenclatureLink].LinkReference;
                            ParameterGroup = _reference?.ParameterGroup;
                        }
                    }

                    if (_reference == null && referenceInfo != null && referenceInfo.ActivityStatus == GroupActivityStatus.Normal)
                    {
                        _reference = referenceInfo.CreateReference();
                        ParameterGroup = _reference.ParameterGroup;
                    }
                }

                return _reference;
            }
        }

        /// <summary>
        /// Null until first read unless the objects constructor filled it; XmlIgnore on Objects
        /// means it is never serialized.
        /// </summary>
        private List<ReferenceObjectWithLink> _objects;

        /// <exclude>Excluded</exclude>
        [XmlIgnore]
        public List<ReferenceObjectWithLink> Objects
        {
            get
            {
                // The list is cached after the first build, so later changes to ObjectsInfo or
                // PathToParameterGroup have no effect on it.
                if (_objects != null)
                {
                    return _objects;
                }

                _objects = new List<ReferenceObjectWithLink>();

                ReferencePath referencePath;

                // When a reference path and root object are known, objects are taken from the
                // value at the path's subpath below the root object. Only objects listed in
                // ObjectsInfo are kept, in ObjectsInfo order, and ids missing from that value are
                // skipped. ToDictionary throws if the collection holds the same id twice.
                if (ReferencePath.TryParse(PathToParameterGroup, Reference.Connection, out referencePath) && RootObjectId > 0)
                {
                    var objectValue = Reference.Find(RootObjectId).GetObjectValue(referencePath.GetSubpath(Reference.ParameterGroup));

                    if (objectValue.IsCollection && ObjectsInfo != null)
                    {
                        var objectsDictionary = (objectValue as ObjectValueCollection).OfType<ReferenceObjectValue>().Select(o => o.Object).ToDictionary(o => o.Id);

                        foreach (var info in ObjectsInfo)
                        {
                            if (objectsDictionary.ContainsKey(info.ObjectId))
                            {
                                var o = objectsDictionary[info.ObjectId];

                                var l = info.ParentLinkId == Guid.Empty ? null : o.Parents.GetHierarchyLinks().FirstOrDefault(l1 => l1.Guid == info.ParentLinkId);

                                _objects.Add(new ReferenceObjectWithLink(o, l));
                            }
                        }
                    }
                }
                else
                {
                    // For a slave reference whose master is a product structure object, the
                    // nomenclature object's children are loaded recursively before the filtered
                    // load below.
                    if (ProductStructureId > 0 && _reference.IsSlave)
                    {
                        var productStructureObject = _reference.LinkInfo.MasterObject as ProductStructureReferenceObject;

                        if (productStructureObject != null && productStructureObject.NomenclatureObject != null)
                        {
                            if (productStructureObject.NomenclatureObject.HasChildren)
                            {
                                productStructureObject.NomenclatureObject.Children.RecursiveLoad();
                            }
                        }
                    }

                    if (ObjectsInfo != null)
                    {
                        // ToDictionary throws on a repeated ObjectId, so ObjectsInfo must list
                        // each object once. Objects come back in loader order, and ids the loader
                        // does not return are dropped.
                        var objectsDictionary = ObjectsInfo.ToDictionary(oi => oi.ObjectId, oi => oi);

                        using (var filter = new Filter(Reference.ParameterGroup))
                        {
                            filter.Terms.AddTerm(Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.IsOneOf, objectsDictionary.Keys);

                            var hierarchyType = ParameterGroup.HierarchyType;
                            // Hierarchical references (simple or complex hierarchy) load one level of
                            // parents as well, so that ParentLinkId can be matched against the loaded
                            // object's parent links below.
                            var loadSubordinateObjects = hierarchyType != ReferenceHierarchyType.None;
                            IReferenceObjectCollection loader = loadSubordinateObjects ?
                                Reference.CreateRecursiveLoader(filter, null, loadDirection: RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel) :
                                Reference.CreateLoader(filter, null);

                            // Failing here stops report generation with a clear error instead of a
                            // null dereference on Load.
                            if (loader == null)
                            {
                                throw new InvalidOperationException("loader is null");
                            }

                            loader.Load();

                            foreach (var loadedObject in loader.GetObjects())
                            {
                                ObjectInfo info;

                                if (objectsDictionary.TryGetValue(loadedObject.Id, out info))
                                {
                                    var parentLink = info.ParentLinkId == Guid.Empty ? null : loadedObject.Parents?.GetHierarchyLinks().FirstOrDefault(l => l.Guid == info.ParentLinkId);
                                    _objects.Add(new ReferenceObjectWithLink(loadedObject, parentLink));
                                }
                            }
                        }
                    }
                }

                return _objects;
            }
        }

        public Guid UserDialogTypeGuid { get; set; }

        [XmlIgnore]
        public UserDialogObject UserDialog
        {
            get
            {
                // Looked up once for the current user by the dialog type Guid as a string; with
                // Guid.Empty the property stays null.
                if (_userDialog == null && UserDialogTypeGuid != Guid.Empty)
                {
                    var userDialogsReference = ServerGateway.Connection.References.UserDialogs;
                    _userDialog = userDialogsReference.Find(ServerGateway.Connection.ClientView.GetUser(), UserDialogTypeGuid.ToString());
                }

                return _userDialog;
            }
        }

        public Filter ContentFilter { get; set; }

        [XmlIgnore]
        public string ReportFolderPath { get; set; }

        [XmlIgnore]
        public string ReportFileName { get; set; }

        public string ReportGenerationCode { get; set; }

        public bool DebugMode { get; set; }

        public string ReportGenerationCodeReferences { get; set; }

        public string GenerationErrors { get; set; }

        [XmlIgnore]
        public List<string> SetOfReportFilePaths { get; set; }

        /// <exclude>Excluded</exclude>
        [XmlIgnore]
        public Func<FileReferenceObject, bool> RequiredParametersExceptionCallback { get; set; }

        /// <exclude>Excluded</exclude>
        [XmlIgnore]
        public bool? OverwriteReportFile { get; set; }

        /// <exclude>Excluded</exclude>
        [XmlIgnore]
        public bool? OpenFile { get; set; }

        private ReportMacroContext _macroContext;

        [XmlIgnore]
        public ReportMacroContext MacroContext
        {
            get
            {
                if (_macroContext == null)
                {
                    // Reading Objects here may trigger the full object load. With no objects and a
                    // RootObject content type, the macro context is bound to the parameter group;
                    // in every other case it works from this context's objects.
                    if (Objects.IsNullOrEmpty() && ContentType == ReportContentType.RootObject)
                    {
                        _macroContext = new ReportMacroContext(this, ParameterGroup);
                    }
                    else
                    {
                        _macroContext = new ReportMacroContext(this);
                    }
                }

                return _macroContext;
            }
        }

        public event EventHandler<ReportMacroErrorEventArgs> MacroError;

        /// <summary>
        /// Invoking through the null-conditional makes this a no-op when no handler is attached.
        /// </summary>
        internal void RaiseMacroError(Exception error, ReferenceObject @object, string macroCode, string columnName)
        {
            MacroError?.Invoke(this, new ReportMacroErrorEventArgs(error, @object, macroCode, columnName));
        }

        /// <summary>
        /// Returns parent links whose stored position differs from the requested one. It does work
        /// only when RefreshPositons is set, ObjectPositions is non-empty and the reference is the
        /// nomenclature group, and it throws if the hierarchy lacks the position parameter.
        /// Example: object 42 under link L currently at 3 with a requested position of 5 gives {L:
        /// 5}; a requested 3 is skipped. If two entries name the same link, the first one wins.
        /// </summary>
        public Dictionary<ComplexHierarchyLink, int> GetLinksWithNewPositions()
        {
            if (RefreshPositons && ObjectPositions.Count != 0 && this.Reference?.ParameterGroup.Guid == SystemParameterGroups.Nomenclature)
            {
                var parameter = this.Reference.ParameterGroup.HierarchyGroup.Parameters.Find(new Guid("ab34ef56-6c68-4e23-a532-dead399b2f2e"));

                if (parameter == null)
                {
                    throw new ArgumentException("positionParameter");
                }

                // A lookup rather than a dictionary, because one object can appear under several
                // parent links with a different position for each.
                var objectsDictionary = ObjectPositions.ToLookup(i => i.ObjectId);

                using (var filter = new Filter(this.Reference.ParameterGroup))
                {
                    filter.Terms.AddTerm(this.Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.IsOneOf, objectsDictionary.Select(g => g.Key));

                    // Parents are loaded one level up so each object's parent hierarchy links are
                    // available for matching ParentLinkId.
                    var loader = this.Reference.CreateRecursiveLoader(filter, null, loadDirection: RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);

                    if (loader == null)
                    {
                        throw new InvalidOperationException("loader is null");
                    }

                    loader.Load();

                    var loadedObjectsDictionary = loader.GetObjects().ToDictionary(lo => lo.Id);
                    var result = new Dictionary<ComplexHierarchyLink, int>(loadedObjectsDictionary.Count);

                    foreach (var group in objectsDictionary)
                    {
                        ReferenceObject obj;

                        if (loadedObjectsDictionary.TryGetValue(group.Key, out obj))
                        {
                            var parentLinks = obj.Parents?.GetHierarchyLinks();

                            if (parentLinks != null)
                            {
                                foreach (var positionInfo in group)
                                {
                                    var link = parentLinks.FirstOrDefault(l => l.Guid == positionInfo.ParentLinkId);

                                    if (link != null && link[parameter].GetInt32() != positionInfo.Position && !result.ContainsKey(link))
                                    {
                                        result.Add(link, positionInfo.Position);
                                    }
                                }
                            }
                        }
                    }

                    return result;
                }
            }

            // An empty dictionary rather than null, so callers can iterate the result without a
            // check.
            return new Dictionary<ComplexHierarchyLink, int>();
        }

        internal virtual void ResetConfigurationSettings()
        {
        }

        public int ReferenceId { get; set; }

        /// <exclude>Excluded</exclude>
        public List<ObjectInfo> ObjectsInfo { get; set; }

        public List<ObjectPositionInfo> ObjectPositions { get; set; }

        public bool RefreshPositons { get; set; }

        /// <summary>
        /// Null when no content filter is set; otherwise the filter's serialized XML.
        /// </summary>
        XmlString IReportGenerationContext.FilterXml => (XmlString)ContentFilter?.Serialize();

        public ReportContentType ContentType { get; set; }

        public bool UpdateOutputDocument { get; set; }

        /// <summary>
        /// A new AuthorInfo is created on every read.
        /// </summary>
        public IAuthorInfo AuthorInfo => new AuthorInfo(ServerGateway.Connection);

        public string ReportFilePath { get; set; }

        public string TemplateFilePath { get; set; }

        [XmlIgnore]
        public FolderObject DefaultFolderObject { get; set; }

        [XmlIgnore]
        public FileReferenceObject ReportFileObject { get; set; }

        public string DefaultFolder { get; set; }

        [XmlIgnore]
        public string UserName => ServerGateway.ConnectionParameters.UserName;

        [XmlIgnore]
        public string Password => (string)ServerGateway.ConnectionParameters.Password;

        [XmlIgnore]
        public string Server => ServerGateway.ConnectionParameters.Server;

        [XmlIgnore]
        public bool WindowsAuthentication => ServerGateway.ConnectionParameters.WindowsAuthentication;

        [XmlIgnore]
        public string ConnectionParametersData => ServerGateway.ConnectionParameters.Serialize();

        public byte[] TemplateProperties { get; set; }

        public int ProductStructureId { get; set; }

        public string GeneratorProgramFilePath { get; set; }

        [XmlIgnore]
        public IReportDataSetReader ReportDataSetReader { get; private set; }

        /// <summary>
        /// Creates the target directory if needed, copies the template over any existing report
        /// file, then clears the read-only flag, since File.Copy carries the template's attributes
        /// to the copy. Any failure is rethrown as InvalidOperationException naming both paths,
        /// with the original exception as the inner one.
        /// </summary>
        public void CopyTemplateFile()
        {
            try
            {
                var reportFileDirectoryPath = Path.GetDirectoryName(ReportFilePath);

                if (!Directory.Exists(reportFileDirectoryPath))
                {
                    Directory.CreateDirectory(reportFileDirectoryPath);
                }

                File.Copy(TemplateFilePath, ReportFilePath, true);

                new FileInfo(ReportFilePath).IsReadOnly = false;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format(Messages.TemplateFileCopyError, ReportFilePath, TemplateFilePath), e);
            }
        }

        /// <summary>
        /// Throws InvalidCastException for any other IReportGenerationContext implementation. Only
        /// serializable state is copied: XmlIgnore members, the cached reference, objects, dialog
        /// and macro context, and event handlers are not. Subclasses override this to copy their
        /// own settings.
        /// </summary>
        public virtual void CopyFrom(IReportGenerationContext context)
        {
            var c = (ReportGenerationContext)context;

            ReportFilePath = c.ReportFilePath;
            TemplateFilePath = c.TemplateFilePath;
            TemplateProperties = c.TemplateProperties;
            RefreshPositons = c.RefreshPositons;
            ObjectPositions = c.ObjectPositions;

            ReportGenerationCode = c.ReportGenerationCode;
            ReportGenerationCodeReferences = c.ReportGenerationCodeReferences;
            DebugMode = c.DebugMode;
            GenerationErrors = c.GenerationErrors;

            ObjectsInfo = c.ObjectsInfo;
            ContentType = c.ContentType;
            ReferenceId = c.ReferenceId;

            SetOfReportsParameters = c.SetOfReportsParameters;
            UpdateOutputDocument = c.UpdateOutputDocument;
            PagesNumerationInfo = c.PagesNumerationInfo;
            DefaultFolder = c.DefaultFolder;

            RootObjectId = c.RootObjectId;
            UserDialogTypeGuid = c.UserDialogTypeGuid;

            PathToParameterGroup = c.PathToParameterGroup;

            ProductStructureId = c.ProductStructureId;

            GeneratorProgramFilePath = c.GeneratorProgramFilePath;

            MacroExtraLoading = c.MacroExtraLoading;
        }

        /// <summary>
        /// The argument is serialized, not this instance; this object only supplies the method.
        /// </summary>
        public byte[] Serialize(IReportGenerationContext context)
        {
            return ContextSerializer.Serialize((ReportGenerationContext)context);
        }

        public IReportGenerationContext Deserialize(byte[] contextData)
        {
            return ContextSerializer.Deserialize(contextData);
        }

        public List<SetOfReportsParameter> SetOfReportsParameters { get; set; }

        /// <summary>
        /// Sums the pages of every numeration entry, for example entries of 3 and 5 pages give 8; a
        /// null collection gives 0.
        /// </summary>
        public int TotalPages => PagesNumerationInfo?.Sum(o => o.TotalPages) ?? 0;

        /// <exclude>Excluded</exclude>
        public PageNumerationInfoCollection PagesNumerationInfo { get; set; }

        public static class ContextSerializer
        {
            /// <summary>
            /// A context whose runtime type is in the base class's XmlInclude list is copied into a
            /// fresh instance of that type. Any other subclass is reduced to a plain
            /// ReportGenerationContext, which an XmlSerializer for the base type can write, since
            /// it would reject an unlisted derived type. Copying through CopyFrom also leaves out
            /// all non-serialized state.
            /// </summary>
            private static ReportGenerationContext CreateSerializationContext(ReportGenerationContext source)
            {
                var sourceType = source.GetType();
                var serializationAttributes = Attribute.GetCustomAttributes(typeof(ReportGenerationContext), typeof(XmlIncludeAttribute), false).OfType<XmlIncludeAttribute>();

                var result = serializationAttributes.Any(x => x.Type == sourceType) ?
                    (ReportGenerationContext)Activator.CreateInstance(source.GetType(), true) :
                    new ReportGenerationContext();

                result.CopyFrom(source);

                return result;
            }

            public static byte[] Serialize(ReportGenerationContext context)
            {
                var settingsSerializer = new XmlSerializer(typeof(ReportGenerationContext));

                byte[] result;

                // 10000 is only the starting capacity; the stream grows if the XML is larger.
                using (var stream = new MemoryStream(10000)) // 10 Kb
                {
                    settingsSerializer.Serialize(stream, CreateSerializationContext(context));
                    result = stream.ToArray();
                }

                return result;
            }

            /// <summary>
            /// Returns a context with only serialized fields set; Reference, Objects and the other
            /// lazy members resolve on first access using the current ServerGateway connection.
            /// </summary>
            public static ReportGenerationContext Deserialize(byte[] data)
            {
                var settingsSerializer = new XmlSerializer(typeof(ReportGenerationContext));

                ReportGenerationContext result;

                using (var stream = new MemoryStream(data))
                {
                    result = (ReportGenerationContext)settingsSerializer.Deserialize(stream);
                }

                return result;
            }
        }

        public (string name, string value) MacroExtraLoading { get; set; }
    }

    /// <summary>
    /// Each overload builds the same context as the matching constructor but picks the subclass
    /// with configuration settings when the parameter group supports them. The last overload builds
    /// a preview context for an output document.
    /// </summary>
    public static class ReportGenerationContexelreRio
    {
        ////////////////////////////////////////////// Для генерации отчетов

        public static ReportGenerationContext CreateContext(Reference reference)
        {
            if (reference.ParameterGroup.SupportsConfigurationSettings)
            {
                return new ReportGenerationContextWithConfigurationSettings(reference);
            }

            return new ReportGenerationContext(reference);
        }

        /// <summary>
        /// All returns true for an empty sequence, so an empty non-null sequence yields the
        /// configuration-settings variant, while null yields the base context.
        /// </summary>
        public static ReportGenerationContext CreateContext(IEnumerable<ReferenceObjectWithLink> objects, ReportContentType contentType = ReportContentType.Unknown)
        {
            if (objects != null && objects.All(o=>o.ReferenceObject.Reference.ParameterGroup.SupportsConfigurationSettings))
            {
                return new ReportGenerationContextWithConfigurationSettings(objects, contentType);
            }

            return new ReportGenerationContext(objects, contentType);
        }

        public static ReportGenerationContext CreateContext(ReferenceObject referenceObject, ComplexHierarchyLink link, ReportContentType contentType = ReportContentType.ReferenceObject)
        {
            if (referenceObject.Reference.ParameterGroup.SupportsConfigurationSettings)
            {
                return new ReportGenerationContextWithConfigurationSettings(referenceObject, link, contentType);
            }

            return new ReportGenerationContext(referenceObject, link, contentType);
        }

        public static ReportGenerationContext CreateContext(ParameterGroup parameterGroup, ReferencePath referencePath)
        {
            // A null parameter group falls through to the base context, whose constructor then
            // decides from the reference path alone.
            if (parameterGroup?.ReferenceGroup.SupportsConfigurationSettings == true)
            {
                return new ReportGenerationContextWithConfigurationSettings(parameterGroup, referencePath);
            }

            return new ReportGenerationContext(parameterGroup, referencePath);
        }

        ////////////////////////// Для предпросмотра отчетов

        public static ReportGenerationContext CreateContext(ReferenceObject referenceObject, ComplexHierarchyLink link, OutputDocument report)
        {
            if (referenceObject.Reference.ParameterGroup.SupportsConfigurationSettings)
            {
                return new ReportPreviewContextWithConfigurationSettings(referenceObject, link, report);
            }

            return new ReportPreviewContext(referenceObject, link, report);
        }
    }
}
