/*
 * Gives macros a remotable entry point for data exchange: rule-driven import and export, data
 * transfer runs, and connecting to a master server. Each operation has an English name and a
 * Russian-named twin whose Info Key names the English method. Every import and export overload
 * first turns its arguments into plain objects, unwrapping RefObj, HierarchyLink and accessor
 * values and projecting lists to arrays, then ends in the private Run. Run packs those values,
 * with the shared MacroContext and the macro provider type, into a DataExchangeRunSettings and
 * hands it to the injected IDataExchangeAccessor, which builds the results. Data transfer uses
 * DataTransferRunSettings instead, one run per object, and the accessor's From merges the results
 * of a list.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    public sealed partial class DataExchangeAccessor : MarshalByRefObject
    {
        /// <summary>
        /// Type of the macro provider that owns this accessor. It goes into every
        /// DataExchangeRunSettings but not into DataTransferRunSettings.
        /// </summary>
        private readonly Type _macroProviderType;
        /// <summary>
        /// Back end for every operation here: both Run overloads, From for merging transfer
        /// results, and Connect. This class only reshapes arguments before handing them over and
        /// returns what the back end returns.
        /// </summary>
        private readonly IDataExchangeAccessor _accessor;

        /// <summary>
        /// Only code in the same assembly can create an instance. The context given here stays
        /// fixed for the accessor's whole life and is passed to the back end on every call.
        /// </summary>
        internal DataExchangeAccessor(MacroContext macroContext, Type macroProviderType, IDataExchangeAccessor accessor)
        {
            Context = macroContext;
            Context.Register(this);

            // Both dependencies are required, and a null one throws ArgumentNullException carrying
            // the parameter name. Nothing else here would catch a missing accessor until the first
            // call to Run.
            _macroProviderType = macroProviderType ?? throw new ArgumentNullException(nameof(macroProviderType));
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        }

        /// <summary>
        /// Shared by all calls. It is the first argument to DataExchangeRunSettings,
        /// DataTransferRunSettings, From and Connect, so every run started from one accessor sees
        /// the same context.
        /// </summary>
        internal MacroContext Context { get; }

        /// <summary>
        /// The class derives from MarshalByRefObject, and under .NET Remoting a null lease means
        /// the lifetime service never expires the object. A macro can therefore keep calling it for
        /// as long as it holds the proxy.
        /// </summary>
        public override Object? InitializeLifetimeService()
        {
            //
            // Чтобы клиентский экземпляр жил беспрерывно, метод переопределён.
            //
            return null;
        }

        /// <summary>
        /// Single funnel for all import and export overloads. The required parameters are those
        /// every caller sets, possibly to default; the optional ones cover options only some
        /// overloads offer. A caller that omits an optional one gets null or false, zero for count
        /// and offset, and true for reloadObjects. Import, ImportFromCatalog, Export and
        /// ExportFromCatalog do not pass reloadObjects, so they always run with it true.
        /// </summary>
        private DataExchangeResultsAccessor Run(
            String name,
            String? referenceRuleName,
            Boolean isImport,
            Boolean showDialog,
            Boolean advancedLogging,
            String? filePath,
            Boolean usePackage,
            String? referenceName,
            String? filterString,
            ReferenceObject? rootObject,
            IReadOnlyCollection<Object>? objects,
            Boolean allowProcessingList,
            Boolean showWaitingDialog,
            String? catalogFolder = default,
            Dictionary<String, Object?>? extendedProperties = default,
            IReadOnlyCollection<ReferenceObject>? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            Boolean deleting = default,
            Boolean onlyChildrenObjects = default,
            Int32 count = default,
            Int32 offset = default,
            IReadOnlyCollection<String>? sortFields = default,
            String? server = null,
            Dictionary<String, Object?>? transferData = null,
            Boolean reloadObjects = true,
            String? connectionString = null,
            Boolean onlyStructure = false)
        {
            // The settings constructor takes its arguments by position, in an order that differs
            // from this method's parameters: onlyChildrenObjects follows rootObject, deleting
            // follows sortFields, server comes before allowProcessingList, and reloadObjects
            // before showWaitingDialog. Ten of the values passed are Boolean, so the compiler does
            // not catch a mix-up among them. Any new argument must go in the constructor's order.
            // transferData and connectionString are named but not trailing, which C# accepts only
            // because each sits in its own position.
            var settings = new DataExchangeRunSettings(
                Context,
                _macroProviderType,
                name,
                referenceRuleName,
                isImport,
                showDialog,
                advancedLogging,
                filePath,
                usePackage,
                referenceName,
                filterString,
                rootObject,
                onlyChildrenObjects,
                objects,
                catalogFolder,
                extendedProperties,
                attachToObjects,
                readPacketSize,
                writePacketSize,
                count,
                offset,
                sortFields,
                deleting,
                server,
                allowProcessingList,
                reloadObjects,
                showWaitingDialog,
                transferData: transferData,
                connectionString: connectionString,
                onlyStructure);

            // The static type of the settings picks the Run overload that returns a
            // DataExchangeResultsAccessor. The result is handed back exactly as the back end
            // builds it, with no further processing here.
            return _accessor.Run(settings);
        }

        /// <summary>
        /// Starts one data transfer for a single, already unwrapped object. Unlike the exchange Run
        /// it passes no macro provider type, and its only options are the extra properties and
        /// allowProcessingList. Both public RunDataTransfer overloads and their Russian twins end
        /// here.
        /// </summary>
        private DataTransferResultsAccessor RunDataTransfer(
            ReferenceObject dataTransferObject,
            Dictionary<String, Object?>? extendedProperties,
            Boolean allowProcessingList)
        {
            var settings = new DataTransferRunSettings(
                Context,
                dataTransferObject,
                extendedProperties,
                allowProcessingList);

            // Same back end, different overload: DataTransferRunSettings selects the one that
            // returns a DataTransferResultsAccessor.
            return _accessor.Run(settings);
        }

        /// <summary>
        /// Merges the per-object results of a list run into one accessor, using the same context as
        /// the single runs. The list is empty when the caller gave no objects or a null list; the
        /// back end decides what that result looks like.
        /// </summary>
        private DataTransferResultsAccessor From(List<DataTransferResultsAccessor> results)
        {
            return _accessor.From(Context, results);
        }

        #region Import

        /// <summary>
        /// Query-driven import. No object list is passed, so reference, filter, rootObject,
        /// onlyChildrenObjects, count, offset and sortFields decide which objects take part. The
        /// RefObj root and the RefObjList of attach targets are unwrapped to their Object values,
        /// and a null root or null list passes through as null. server, transferData, onlyStructure
        /// and catalogFolder are not offered here and stay at Run's defaults.
        /// </summary>
        [Info(Language.EN, EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor Import(
            String ruleName,
            String? reference = default,
            String? filter = default,
            RefObj? rootObject = default,
            Boolean onlyChildrenObjects = default,
            String? filePath = default,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Int32 count = default,
            Int32 offset = default,
            IReadOnlyCollection<String>? sortFields = default,
            Boolean deleting = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            // referenceRule is passed second by position and becomes referenceRuleName. Every
            // argument from isImport on is named, so their order here need not follow Run's
            // parameter list.
            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: reference,
                filterString: filter,
                rootObject: rootObject?.Object,
                objects: default,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToObjects?.Select(obj => obj.Object).ToArray(),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                onlyChildrenObjects: onlyChildrenObjects,
                count: count,
                offset: offset,
                sortFields: sortFields,
                deleting: deleting,
                connectionString: connectionString);
        }

        /// <summary>
        /// Same call as Import, but with catalogFolder set and filter and rootObject fixed to
        /// default. onlyChildrenObjects is not offered, so it stays false. A null catalogFolder is
        /// passed on as given.
        /// </summary>
        [Info(Language.EN, "Import from catalog", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportFromCatalog(
            String ruleName,
            String catalogFolder,
            String? reference = default,
            String? filePath = default,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Int32 count = default,
            Int32 offset = default,
            IReadOnlyCollection<String>? sortFields = default,
            Boolean deleting = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            // filePath is still forwarded alongside catalogFolder, and both values land in the
            // same settings object. reference, count, offset and sortFields work as in Import.
            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                catalogFolder: catalogFolder,
                usePackage: usePackage,
                referenceName: reference,
                filterString: default,
                rootObject: default,
                objects: default,
                extendedProperties: extendedProperties,
                attachToObjects: attachToObjects?.Select(obj => obj.Object).ToArray(),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                count: count,
                offset: offset,
                sortFields: sortFields,
                deleting: deleting,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                connectionString: connectionString);
        }

        /// <summary>
        /// Accepts any single object, including an ObjectAccessor or HierarchyLinkAccessor, and
        /// goes through the list overload instead of calling Run itself. An argument whose static
        /// type is RefObj or HierarchyLink binds to the more specific overloads below, because C#
        /// prefers them over Object.
        /// </summary>
        [Info(Language.EN, "Import object", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportObject(
            String ruleName,
            Object refObject,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            // EscapeAccessor turns null into an empty array, which would start an import with no
            // objects. This check turns that case into an exception.
            if (refObject is null)
                throw new ArgumentNullException(nameof(refObject));

            // Trace: an ObjectAccessor a becomes new[] { a.Object }. The array is an
            // IEnumerable<Object> but neither a RefObjList nor a HierarchyLinkList, so the
            // IEnumerable overload is chosen. There the array, being an IReadOnlyList<object>,
            // passes on unchanged unless its one item is null or an IProxyValue. If a.Object were
            // null, that second pass would drop it and the run would get an empty list.
            return ImportObjects(
                ruleName,
                refObjects: EscapeAccessor(refObject),
                showDialog,
                extendedProperties,
                advancedLogging,
                attachToObjects,
                readPacketSize,
                writePacketSize,
                referenceRule,
                deleting,
                allowProcessingList,
                reloadObjects,
                showWaitingDialog,
                connectionString);
        }

        /// <summary>
        /// Single RefObj: its Object is put straight into a one-item array, bypassing
        /// EscapeAccessor, so the value is not filtered. Object imports offer no file path or
        /// packaging, so filePath and usePackage are fixed to default.
        /// </summary>
        [Info(Language.EN, "Import dataset object", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportObject(
            String ruleName,
            RefObj refObject,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            // Checked before refObject.Object is read, so a null argument gives
            // ArgumentNullException rather than NullReferenceException.
            if (refObject is null)
                throw new ArgumentNullException(nameof(refObject));

            // A null list stays null. Otherwise ToArray copies the unwrapped objects at once, so
            // later changes to the caller's list do not reach the run.
            var attachToReferenceObjects = attachToObjects?.Select(obj => obj.Object).ToArray();

            // Unlike the query forms, this path passes reloadObjects through, so a caller can turn
            // reloading off. count, offset, sortFields and onlyChildrenObjects stay at Run's
            // defaults.
            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { refObject.Object },
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                reloadObjects: reloadObjects,
                connectionString: connectionString);
        }

        /// <summary>
        /// Same as the RefObj form, but the one-item array holds hierarchyLink.HierarchyLink, so
        /// the back end gets the link object itself.
        /// </summary>
        [Info(Language.EN, "Import dataset object", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportObject(
            String ruleName,
            HierarchyLink hierarchyLink,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            // The check runs before the HierarchyLink property is read.
            if (hierarchyLink is null)
                throw new ArgumentNullException(nameof(hierarchyLink));

            var attachToReferenceObjects = attachToObjects?.Select(obj => obj.Object).ToArray();

            // Apart from the object array, the arguments match the RefObj overload one for one.
            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { hierarchyLink.HierarchyLink },
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                reloadObjects: reloadObjects,
                connectionString: connectionString);
        }

        /// <summary>
        /// Accepts a mixed sequence. EscapeAccessor unwraps accessor items and drops nulls. For the
        /// array [ObjectAccessor a, null, x], the null blocks reuse, a list of capacity 3 is built,
        /// and the run receives [a.Object, x]. A list with no null or IProxyValue item goes on as
        /// the same instance.
        /// </summary>
        [Info(Language.EN, "Import objects", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportObjects(
            String ruleName,
            IEnumerable<Object> refObjects,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            // Only the sequence itself must be non-null; null items are removed rather than
            // rejected.
            if (refObjects is null)
                throw new ArgumentNullException(nameof(refObjects));

            // Attach targets are unwrapped the same way in every import overload that offers them,
            // so all of them hand Run a ReferenceObject array or null.
            var attachToReferenceObjects = attachToObjects?.Select(obj => obj.Object).ToArray();

            // The result of EscapeAccessor is an IReadOnlyList<object>, which already satisfies
            // Run's IReadOnlyCollection<Object> parameter without another copy.
            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: EscapeAccessor(refObjects),
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                reloadObjects: reloadObjects,
                connectionString: connectionString);
        }

        /// <summary>
        /// RefObjList form. Each item's Object is projected into an array, so the list is read
        /// once, when the call is made. No null filtering happens here; a null item throws
        /// NullReferenceException inside the projection lambda.
        /// </summary>
        [Info(Language.EN, "Import dataset objects", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportObjects(
            String ruleName,
            RefObjList refObjects,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            if (refObjects is null)
                throw new ArgumentNullException(nameof(refObjects));

            // Order is kept: item n of the list becomes element n of the array passed as objects.
            var referenceObjects = refObjects.Select(obj => obj.Object).ToArray();
            var attachToReferenceObjects = attachToObjects?.Select(obj => obj.Object).ToArray();

            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                reloadObjects: reloadObjects,
                connectionString: connectionString);
        }

        /// <summary>
        /// Link-list form. Each item contributes its HierarchyLink, and an empty list is passed on
        /// as an empty array.
        /// </summary>
        [Info(Language.EN, "Import dataset objects", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ImportObjects(
            String ruleName,
            HierarchyLinkList hierarchyLinks,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            String? connectionString = default)
        {
            if (hierarchyLinks is null)
                throw new ArgumentNullException(nameof(hierarchyLinks));

            // The projection reads the list in order, so the run sees the links in the same order
            // as the list.
            var referenceObjects = hierarchyLinks.Select(obj => obj.HierarchyLink).ToArray();
            var attachToReferenceObjects = attachToObjects?.Select(obj => obj.Object).ToArray();

            return Run(
                ruleName,
                referenceRule,
                isImport: true,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                reloadObjects: reloadObjects,
                connectionString: connectionString);
        }

        #endregion

        #region Export

        /// <summary>
        /// Query-driven export, the mirror of Import with isImport false. It adds server,
        /// transferData and onlyStructure, which no import method forwards. reloadObjects is not
        /// offered and stays true.
        /// </summary>
        [Info(Language.EN, EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor Export(
            String ruleName,
            String? reference = default,
            String? filter = default,
            RefObj? rootObject = default,
            Boolean onlyChildrenObjects = default,
            String? filePath = default,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Int32 count = default,
            Int32 offset = default,
            IReadOnlyCollection<String>? sortFields = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            // rootObject and attach targets are unwrapped exactly as in Import; a null RefObj root
            // reaches the settings as a null ReferenceObject.
            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: reference,
                filterString: filter,
                rootObject: rootObject?.Object,
                objects: default,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: attachToObjects?.Select(obj => obj.Object).ToArray(),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                onlyChildrenObjects: onlyChildrenObjects,
                count: count,
                offset: offset,
                sortFields: sortFields,
                deleting: deleting,
                server: server,
                transferData: transferData,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// Catalog export: like Export, but filter and rootObject are fixed to default and
        /// onlyChildrenObjects stays false. catalogFolder is passed on as given.
        /// </summary>
        [Info(Language.EN, "Export from catalog", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportFromCatalog(
            String ruleName,
            String catalogFolder,
            String? reference = default,
            String? filePath = default,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            RefObjList? attachToObjects = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Int32 count = default,
            Int32 offset = default,
            IReadOnlyCollection<String>? sortFields = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            // catalogFolder is given by name after showWaitingDialog. Every argument from isImport
            // on is named, so its position here does not matter.
            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: reference,
                filterString: default,
                rootObject: default,
                objects: default,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                catalogFolder: catalogFolder,
                extendedProperties: extendedProperties,
                attachToObjects: attachToObjects?.Select(obj => obj.Object).ToArray(),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                count: count,
                offset: offset,
                sortFields: sortFields,
                deleting: deleting,
                server: server,
                transferData: transferData,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// Exports one object of any kind. Unlike ImportObject(Object), it calls Run directly with
        /// the array from EscapeAccessor, so there is no second filtering pass. For a non-null
        /// argument that array always has exactly one item. Object exports take no attach targets,
        /// so attachToObjects is passed as a typed null.
        /// </summary>
        [Info(Language.EN, "Export dataset object", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportObject(
            String ruleName,
            Object refObject,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            String? filePath = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            // Without this check EscapeAccessor would return an empty array and the export would
            // start with no objects.
            if (refObject is null)
                throw new ArgumentNullException(nameof(refObject));

            // filePath, usePackage, server, transferData and onlyStructure are forwarded as given.
            // count, offset, sortFields and onlyChildrenObjects are not offered and stay at Run's
            // defaults.
            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: EscapeAccessor(refObject),
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                server: server,
                transferData: transferData,
                reloadObjects: reloadObjects,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// RefObj form. The wrapped Object goes straight into a one-item array; the export options
        /// are the same as in the Object overload.
        /// </summary>
        [Info(Language.EN, "Export dataset object", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportObject(
            String ruleName,
            RefObj refObject,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            String? filePath = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            // A null RefObj fails here, before its Object property is read.
            if (refObject is null)
                throw new ArgumentNullException(nameof(refObject));

            // attachToObjects is null for every object export, whatever the caller passes
            // elsewhere.
            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { refObject.Object },
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                server: server,
                transferData: transferData,
                reloadObjects: reloadObjects,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// HierarchyLink form. The one-item array holds hierarchyLink.HierarchyLink.
        /// </summary>
        [Info(Language.EN, "Export dataset object", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportObject(
            String ruleName,
            HierarchyLink hierarchyLink,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            String? filePath = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            // The check runs before the HierarchyLink property is read.
            if (hierarchyLink is null)
                throw new ArgumentNullException(nameof(hierarchyLink));

            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { hierarchyLink.HierarchyLink },
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                server: server,
                transferData: transferData,
                reloadObjects: reloadObjects,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// Sequence form. EscapeAccessor unwraps accessors and removes nulls, so an input of [null]
        /// builds a list of capacity 1 and exports an empty list. The caller's own list instance is
        /// reused when nothing needs changing.
        /// </summary>
        [Info(Language.EN, "Export dataset objects", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportObjects(
            String ruleName,
            IEnumerable<Object> refObjects,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            String? filePath = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            // Only the sequence must be non-null; null items inside it are dropped.
            if (refObjects is null)
                throw new ArgumentNullException(nameof(refObjects));

            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: EscapeAccessor(refObjects),
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                server: server,
                transferData: transferData,
                reloadObjects: reloadObjects,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// RefObjList form. The items are projected to their Object values before the call; as in
        /// the import twin, they are not null-filtered.
        /// </summary>
        [Info(Language.EN, "Export dataset objects", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportObjects(
            String ruleName,
            RefObjList refObjects,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            String? filePath = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            if (refObjects is null)
                throw new ArgumentNullException(nameof(refObjects));

            // ToArray fixes the object set at call time, so later edits to the RefObjList do not
            // change this export.
            var referenceObjects = refObjects.Select(obj => obj.Object).ToArray();

            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                server: server,
                transferData: transferData,
                reloadObjects: reloadObjects,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        /// <summary>
        /// Link-list form. The items are projected to their HierarchyLink values in list order.
        /// </summary>
        [Info(Language.EN, "Export dataset objects", EndsWithSemicolon = true)]
        public DataExchangeResultsAccessor ExportObjects(
            String ruleName,
            HierarchyLinkList hierarchyLinks,
            Boolean showDialog = true,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean advancedLogging = default,
            String? filePath = default,
            Int32? readPacketSize = default,
            Int32? writePacketSize = default,
            String? referenceRule = default,
            Boolean deleting = default,
            String? server = default,
            Boolean usePackage = default,
            Boolean allowProcessingList = true,
            Boolean reloadObjects = true,
            Boolean showWaitingDialog = default,
            Dictionary<String, Object?>? transferData = default,
            String? connectionString = default,
            Boolean onlyStructure = default)
        {
            if (hierarchyLinks is null)
                throw new ArgumentNullException(nameof(hierarchyLinks));

            // A null item throws NullReferenceException inside the lambda, before Run is reached.
            var referenceObjects = hierarchyLinks.Select(obj => obj.HierarchyLink).ToArray();

            return Run(
                ruleName,
                referenceRule,
                isImport: false,
                showDialog: showDialog,
                advancedLogging: advancedLogging,
                filePath: filePath,
                usePackage: usePackage,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: allowProcessingList,
                showWaitingDialog: showWaitingDialog,
                extendedProperties: extendedProperties,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: readPacketSize,
                writePacketSize: writePacketSize,
                deleting: deleting,
                server: server,
                transferData: transferData,
                reloadObjects: reloadObjects,
                connectionString: connectionString,
                onlyStructure: onlyStructure);
        }

        #endregion

        #region DataTransfer

        /// <summary>
        /// Runs one data transfer for a RefObj. allowProcessingList defaults to false here, while
        /// the import and export methods default it to true. A null argument fails with
        /// NullReferenceException when its Object is read.
        /// </summary>
        [Info(Language.EN, "Run data transfer", EndsWithSemicolon = true)]
        public DataTransferResultsAccessor RunDataTransfer(
            RefObj dataTransferObject,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean allowProcessingList = default)
        {
            // The argument is the unwrapped object rather than a RefObj, so overload resolution
            // picks the private ReferenceObject overload instead of calling this method again.
            return RunDataTransfer(dataTransferObject.Object, extendedProperties, allowProcessingList);
        }

        /// <summary>
        /// Runs one transfer per list item in list order, then merges the results into one
        /// accessor. A null list is treated as empty, so From receives an empty list.
        /// </summary>
        [Info(Language.EN, "Run data transfer", EndsWithSemicolon = true)]
        public DataTransferResultsAccessor RunDataTransfer(
            RefObjList? dataTransferObjects,
            Dictionary<String, Object?>? extendedProperties = default,
            Boolean allowProcessingList = default)
        {
            // Replacing null with a new empty list lets the loop run zero times instead of
            // throwing on enumeration.
            dataTransferObjects ??= new RefObjList();

            // Holds one result per item, in the order the transfers ran.
            List<DataTransferResultsAccessor> results = new List<DataTransferResultsAccessor>();

            // Each transfer finishes before the next starts. If one throws, the exception leaves
            // the loop, so From is never called and the earlier results are not merged.
            foreach (var dataTransferObject in dataTransferObjects)
                results.Add(RunDataTransfer(dataTransferObject.Object, extendedProperties, allowProcessingList));

            // The back end merges the results with the same context the single runs used.
            return From(results);
        }

        #endregion

        /// <summary>
        /// Returns the provider for the named server as the back end creates it, with this
        /// accessor's context. The name is passed on without any check here.
        /// </summary>
        [Info(Language.EN)]
        public MasterServerMacroProvider ConnectToServer(String server)
        {
            return _accessor.Connect(Context, server);
        }

        #region Russian

        #region Import

        /// <summary>
        /// Russian twin of Import. The Run call maps архивировать to usePackage,
        /// количествоЗагружаемыхОбъектов to count, количествоПропускаемыхОбъектов to offset, and
        /// ведениеСпискаОбработанныхОбъектов to allowProcessingList. The root is an Объект and the
        /// attach targets an Объекты, both unwrapped through their Object property as RefObj and
        /// RefObjList are in Import.
        /// </summary>
        [Info(Language.RU, "Импортировать", EndsWithSemicolon = true, Key = nameof(Import))]
        public DataExchangeResultsAccessor Импортировать(
            String наименованиеПравила,
            String? справочник = default,
            String? фильтр = default,
            Объект? корневойОбъект = default,
            Boolean толькоДочерниеОбъекты = default,
            String? путьКФайлу = default,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Int32 количествоЗагружаемыхОбъектов = default,
            Int32 количествоПропускаемыхОбъектов = default,
            IReadOnlyCollection<String>? параметрыСортировки = default,
            Boolean удаление = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            // Apart from parameter names the call matches Import's, so a change to one needs the
            // same change in the other.
            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: справочник,
                filterString: фильтр,
                rootObject: корневойОбъект?.Object,
                objects: default,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: подключатьКОбъектам?.Select(obj => obj.Object).ToArray(),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                onlyChildrenObjects: толькоДочерниеОбъекты,
                count: количествоЗагружаемыхОбъектов,
                offset: количествоПропускаемыхОбъектов,
                sortFields: параметрыСортировки,
                deleting: удаление,
                connectionString: строкаПодключения);
        }

        /// <summary>
        /// Russian twin of ImportFromCatalog. папкаКаталога is passed as catalogFolder, and filter
        /// and root are fixed to default.
        /// </summary>
        [Info(Language.RU, "Импортировать из каталога", EndsWithSemicolon = true, Key = nameof(ImportFromCatalog))]
        public DataExchangeResultsAccessor ИмпортироватьИзКаталога(
            String наименованиеПравила,
            String папкаКаталога,
            String? справочник = default,
            String? путьКФайлу = default,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Int32 количествоЗагружаемыхОбъектов = default,
            Int32 количествоПропускаемыхОбъектов = default,
            IReadOnlyCollection<String>? параметрыСортировки = default,
            Boolean удаление = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            // onlyChildrenObjects is not offered and stays false, as in the English catalog
            // import.
            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                catalogFolder: папкаКаталога,
                usePackage: архивировать,
                referenceName: справочник,
                filterString: default,
                rootObject: default,
                objects: default,
                extendedProperties: дополнительныеДанные,
                attachToObjects: подключатьКОбъектам?.Select(obj => obj.Object).ToArray(),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                count: количествоЗагружаемыхОбъектов,
                offset: количествоПропускаемыхОбъектов,
                sortFields: параметрыСортировки,
                deleting: удаление,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                connectionString: строкаПодключения);
        }

        /// <summary>
        /// Russian twin of ImportObject(Object). It forwards to the Russian ИмпортироватьОбъекты,
        /// not to ImportObjects. The array from EscapeAccessor binds to the
        /// IEnumerable&lt;Object&gt; overload for the same reason as in the English version.
        /// </summary>
        [Info(Language.RU, "Импортировать объект", EndsWithSemicolon = true, Key = nameof(ImportObject))]
        public DataExchangeResultsAccessor ИмпортироватьОбъект(
            String наименованиеПравила,
            Object объект,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            // EscapeAccessor would turn null into an empty array; this check makes a null argument
            // fail instead.
            if (объект is null)
                throw new ArgumentNullException(nameof(объект));

            // The arguments after объекты are positional and must keep the parameter order of
            // ИмпортироватьОбъекты. перезагружатьОбъекты lands on that method's matching parameter
            // and ends up as reloadObjects.
            return ИмпортироватьОбъекты(
                наименованиеПравила,
                объекты: EscapeAccessor(объект),
                показыватьДиалог,
                дополнительныеДанные,
                расширенноеЖурналирование,
                подключатьКОбъектам,
                размерПакетаЧтения,
                размерПакетаЗаписи,
                правилоСправочника,
                удаление,
                ведениеСпискаОбработанныхОбъектов,
                перезагружатьОбъекты,
                показыватьДиалогОжидания,
                строкаПодключения);
        }

        /// <summary>
        /// Russian twin of the RefObj form. The Объект's Object is wrapped in a one-item array
        /// without filtering.
        /// </summary>
        [Info(Language.RU, "Импортировать объект справочника", EndsWithSemicolon = true, Key = nameof(ImportObject))]
        public DataExchangeResultsAccessor ИмпортироватьОбъект(
            String наименованиеПравила,
            Объект объект,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            // The check runs before объект.Object is read.
            if (объект is null)
                throw new ArgumentNullException(nameof(объект));

            var attachToReferenceObjects = подключатьКОбъектам?.Select(obj => obj.Object).ToArray();

            // перезагружатьОбъекты is forwarded as reloadObjects, and the file and package options
            // are fixed to default.
            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { объект.Object },
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения);
        }

        /// <summary>
        /// Russian twin of the HierarchyLink form. The Подключение's HierarchyLink becomes the
        /// single object.
        /// </summary>
        [Info(Language.RU, "Импортировать объект справочника", EndsWithSemicolon = true, Key = nameof(ImportObject))]
        public DataExchangeResultsAccessor ИмпортироватьОбъект(
            String наименованиеПравила,
            Подключение подключение,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            // The check runs before the HierarchyLink property is read.
            if (подключение is null)
                throw new ArgumentNullException(nameof(подключение));

            var attachToReferenceObjects = подключатьКОбъектам?.Select(obj => obj.Object).ToArray();

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { подключение.HierarchyLink },
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения);
        }

        /// <summary>
        /// Russian twin of ImportObjects(IEnumerable&lt;Object&gt;). EscapeAccessor drops nulls and
        /// unwraps accessors before Run.
        /// </summary>
        [Info(Language.RU, "Импортировать объекты", EndsWithSemicolon = true, Key = nameof(ImportObjects))]
        public DataExchangeResultsAccessor ИмпортироватьОбъекты(
            String наименованиеПравила,
            IEnumerable<Object> объекты,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            // Only the sequence must be non-null; its null items are removed, not rejected.
            if (объекты is null)
                throw new ArgumentNullException(nameof(объекты));

            var attachToReferenceObjects = подключатьКОбъектам?.Select(obj => obj.Object).ToArray();

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: EscapeAccessor(объекты),
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения);
        }

        /// <summary>
        /// Russian twin of the RefObjList form. Each Объекты item is projected to its Object, in
        /// order.
        /// </summary>
        [Info(Language.RU, "Импортировать объекты справочника", EndsWithSemicolon = true, Key = nameof(ImportObjects))]
        public DataExchangeResultsAccessor ИмпортироватьОбъекты(
            String наименованиеПравила,
            Объекты объекты,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            if (объекты is null)
                throw new ArgumentNullException(nameof(объекты));

            // A null item throws NullReferenceException in the lambda; items are not filtered
            // here.
            var referenceObjects = объекты.Select(obj => obj.Object).ToArray();
            var attachToReferenceObjects = подключатьКОбъектам?.Select(obj => obj.Object).ToArray();

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения);
        }

        /// <summary>
        /// Russian twin of the HierarchyLinkList form. Each Подключения item contributes its
        /// HierarchyLink.
        /// </summary>
        [Info(Language.RU, "Импортировать объекты справочника", EndsWithSemicolon = true, Key = nameof(ImportObjects))]
        public DataExchangeResultsAccessor ИмпортироватьОбъекты(
            String наименованиеПравила,
            Подключения подключения,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            String? строкаПодключения = default)
        {
            if (подключения is null)
                throw new ArgumentNullException(nameof(подключения));

            // The projection keeps list order and copies the links at call time.
            var referenceObjects = подключения.Select(obj => obj.HierarchyLink).ToArray();
            var attachToReferenceObjects = подключатьКОбъектам?.Select(obj => obj.Object).ToArray();

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: true,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: default,
                usePackage: default,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: attachToReferenceObjects,
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения);
        }

        #endregion

        #region Export

        /// <summary>
        /// Russian twin of Export. сервер, передаваемыеДанные and толькоСтруктура go to server,
        /// transferData and onlyStructure.
        /// </summary>
        [Info(Language.RU, "Экспортировать", EndsWithSemicolon = true, Key = nameof(Export))]
        public DataExchangeResultsAccessor Экспортировать(
            String наименованиеПравила,
            String? справочник = default,
            String? фильтр = default,
            Объект? корневойОбъект = default,
            Boolean толькоДочерниеОбъекты = default,
            String? путьКФайлу = default,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Int32 количествоЗагружаемыхОбъектов = default,
            Int32 количествоПропускаемыхОбъектов = default,
            IReadOnlyCollection<String>? параметрыСортировки = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            // isImport false is what marks this as an export in the settings; the other arguments
            // match those of Export.
            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: справочник,
                filterString: фильтр,
                rootObject: корневойОбъект?.Object,
                objects: default,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: подключатьКОбъектам?.Select(obj => obj.Object).ToArray(),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                onlyChildrenObjects: толькоДочерниеОбъекты,
                count: количествоЗагружаемыхОбъектов,
                offset: количествоПропускаемыхОбъектов,
                sortFields: параметрыСортировки,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of ExportFromCatalog, with filter and root fixed to default and
        /// папкаКаталога passed as catalogFolder.
        /// </summary>
        [Info(Language.RU, "Экспортировать из каталога", EndsWithSemicolon = true, Key = nameof(ExportFromCatalog))]
        public DataExchangeResultsAccessor ЭкспортироватьИзКаталога(
            String наименованиеПравила,
            String папкаКаталога,
            String? справочник = default,
            String? путьКФайлу = default,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            Объекты? подключатьКОбъектам = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Int32 количествоЗагружаемыхОбъектов = default,
            Int32 количествоПропускаемыхОбъектов = default,
            IReadOnlyCollection<String>? параметрыСортировки = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: справочник,
                filterString: default,
                rootObject: default,
                objects: default,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                catalogFolder: папкаКаталога,
                extendedProperties: дополнительныеДанные,
                attachToObjects: подключатьКОбъектам?.Select(obj => obj.Object).ToArray(),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                count: количествоЗагружаемыхОбъектов,
                offset: количествоПропускаемыхОбъектов,
                sortFields: параметрыСортировки,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of ExportObject(Object). It calls Run directly, so its one-item array is
        /// not filtered a second time.
        /// </summary>
        [Info(Language.RU, "Экспортировать объект справочника", EndsWithSemicolon = true, Key = nameof(ExportObject))]
        public DataExchangeResultsAccessor ЭкспортироватьОбъект(
            String наименованиеПравила,
            Object объект,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            String? путьКФайлу = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            // EscapeAccessor would turn null into an empty array; this check makes a null argument
            // fail instead.
            if (объект is null)
                throw new ArgumentNullException(nameof(объект));

            // As in every object export, attach targets are a typed null.
            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: EscapeAccessor(объект),
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of the RefObj export; the Объект's Object goes straight into a one-item
        /// array.
        /// </summary>
        [Info(Language.RU, "Экспортировать объект справочника", EndsWithSemicolon = true, Key = nameof(ExportObject))]
        public DataExchangeResultsAccessor ЭкспортироватьОбъект(
            String наименованиеПравила,
            Объект объект,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            String? путьКФайлу = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            // The check runs before объект.Object is read.
            if (объект is null)
                throw new ArgumentNullException(nameof(объект));

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { объект.Object },
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of the HierarchyLink export.
        /// </summary>
        [Info(Language.RU, "Экспортировать объект справочника", EndsWithSemicolon = true, Key = nameof(ExportObject))]
        public DataExchangeResultsAccessor ЭкспортироватьОбъект(
            String наименованиеПравила,
            Подключение подключение,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            String? путьКФайлу = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            // The check runs before the HierarchyLink property is read.
            if (подключение is null)
                throw new ArgumentNullException(nameof(подключение));

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: new Object[] { подключение.HierarchyLink },
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of ExportObjects(IEnumerable&lt;Object&gt;). Nulls are dropped and
        /// accessors unwrapped by EscapeAccessor.
        /// </summary>
        [Info(Language.RU, "Экспортировать объекты справочника", EndsWithSemicolon = true, Key = nameof(ExportObjects))]
        public DataExchangeResultsAccessor ЭкспортироватьОбъекты(
            String наименованиеПравила,
            IEnumerable<Object> объекты,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            String? путьКФайлу = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            if (объекты is null)
                throw new ArgumentNullException(nameof(объекты));

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: EscapeAccessor(объекты),
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of the RefObjList export; the items are projected to their Object values in
        /// order.
        /// </summary>
        [Info(Language.RU, "Экспортировать объекты справочника", EndsWithSemicolon = true, Key = nameof(ExportObjects))]
        public DataExchangeResultsAccessor ЭкспортироватьОбъекты(
            String наименованиеПравила,
            Объекты объекты,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            String? путьКФайлу = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            if (объекты is null)
                throw new ArgumentNullException(nameof(объекты));

            // A null item throws NullReferenceException in the lambda before Run is reached.
            var referenceObjects = объекты.Select(obj => obj.Object).ToArray();

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        /// <summary>
        /// Russian twin of the HierarchyLinkList export.
        /// </summary>
        [Info(Language.RU, "Экспортировать объекты справочника", EndsWithSemicolon = true, Key = nameof(ExportObjects))]
        public DataExchangeResultsAccessor ЭкспортироватьОбъекты(
            String наименованиеПравила,
            Подключения подключения,
            Boolean показыватьДиалог = true,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean расширенноеЖурналирование = default,
            String? путьКФайлу = default,
            Int32? размерПакетаЧтения = default,
            Int32? размерПакетаЗаписи = default,
            String? правилоСправочника = default,
            Boolean удаление = default,
            String? сервер = default,
            Boolean архивировать = default,
            Boolean ведениеСпискаОбработанныхОбъектов = true,
            Boolean перезагружатьОбъекты = true,
            Boolean показыватьДиалогОжидания = default,
            Dictionary<String, Object?>? передаваемыеДанные = default,
            String? строкаПодключения = default,
            Boolean толькоСтруктура = default)
        {
            if (подключения is null)
                throw new ArgumentNullException(nameof(подключения));

            // The items are copied to an array of links at call time, in list order.
            var referenceObjects = подключения.Select(obj => obj.HierarchyLink).ToArray();

            return Run(
                наименованиеПравила,
                правилоСправочника,
                isImport: false,
                showDialog: показыватьДиалог,
                advancedLogging: расширенноеЖурналирование,
                filePath: путьКФайлу,
                usePackage: архивировать,
                referenceName: default,
                filterString: default,
                rootObject: default,
                objects: referenceObjects,
                allowProcessingList: ведениеСпискаОбработанныхОбъектов,
                showWaitingDialog: показыватьДиалогОжидания,
                extendedProperties: дополнительныеДанные,
                attachToObjects: default(IReadOnlyCollection<ReferenceObject>),
                readPacketSize: размерПакетаЧтения,
                writePacketSize: размерПакетаЗаписи,
                deleting: удаление,
                server: сервер,
                transferData: передаваемыеДанные,
                reloadObjects: перезагружатьОбъекты,
                connectionString: строкаПодключения,
                onlyStructure: толькоСтруктура);
        }

        #endregion

        #region DataTransfer

        /// <summary>
        /// Russian twin of RunDataTransfer for one object. allowProcessingList again defaults to
        /// false, and a null argument fails when its Object is read.
        /// </summary>
        [Info(Language.RU, "Запустить передачу данных", EndsWithSemicolon = true, Key = nameof(RunDataTransfer))]
        public DataTransferResultsAccessor ЗапуститьПередачуДанных(
            Объект передаваемыеДанныеСервера,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean ведениеСпискаОбработанныхОбъектов = default)
        {
            return RunDataTransfer(передаваемыеДанныеСервера.Object, дополнительныеДанные, ведениеСпискаОбработанныхОбъектов);
        }

        /// <summary>
        /// Russian twin of the list form of RunDataTransfer.
        /// </summary>
        [Info(Language.RU, "Запустить передачу данных", EndsWithSemicolon = true, Key = nameof(RunDataTransfer))]
        public DataTransferResultsAccessor ЗапуститьПередачуДанных(
            Объекты? передаваемыеДанныеСервера,
            Dictionary<String, Object?>? дополнительныеДанные = default,
            Boolean ведениеСпискаОбработанныхОбъектов = default)
        {
            // A null Объекты becomes an empty one, so the loop runs zero times and From gets an
            // empty result list.
            передаваемыеДанныеСервера ??= new Объекты();

            List<DataTransferResultsAccessor> results = new List<DataTransferResultsAccessor>();

            // The transfers run one at a time in list order; a failing one stops the loop before
            // From is called.
            foreach (var dataTransferServerObject in передаваемыеДанныеСервера)
                results.Add(RunDataTransfer(dataTransferServerObject.Object, дополнительныеДанные, ведениеСпискаОбработанныхОбъектов));

            return From(results);
        }

        #endregion

        /// <summary>
        /// Russian twin of ConnectToServer.
        /// </summary>
        [Info(Language.RU, Key = nameof(ConnectToServer))]
        public MasterServerMacroProvider ПодключитьсяКСерверу(String сервер)
        {
            // Forwards to ConnectToServer rather than to the back end, so both names share one
            // code path and one context.
            return ConnectToServer(сервер);
        }

        #endregion
    }
}
