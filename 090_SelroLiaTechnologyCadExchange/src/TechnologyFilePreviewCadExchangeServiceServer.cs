/*
 * Exposes CAD document queries and interactive CAD control operations as RPC service methods, and
 * forwards each one to a plugin provider that is loaded once per type. The static constructor
 * calls Load. Under a lock, Load builds the provider through PluginLoader, calls LoadApi and keeps
 * the provider's SynchronizationContext, and later calls depend on these static fields. Each
 * document query opens a SharedDocument inside a synchronous Send, maps the results to DTOs,
 * closes the document in a finally block and wraps the captured result in an already completed
 * ValueTask. Control methods find a control by its window handle, then call it directly, call it
 * through the same context, or attach handlers that write event data to the base class's output
 * members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.Technology.CadExchange
{
    /// <summary>
    /// Every instance shares the static provider and context. The event handlers are instance
    /// methods, though, so a subscription is tied to the server instance that made it.
    /// </summary>
    public class TechnologyFilePreviewCadExchangeServiceServer : TechnologyCadExchangeServiceServer
    {
        /// <summary>
        /// Set once by Load and never reset. Every control method uses it to turn an IntPtr handle
        /// into an interactive control.
        /// </summary>
        private static IInteractiveCadControlProvider _provider;
        /// <summary>
        /// Each Send on this context runs the CAD work on the context's thread and returns only
        /// when that work is done, so the locals captured by the lambdas are filled before the
        /// ValueTask is built.
        /// </summary>
        private static SynchronizationContext _synchronizationContext;

        /// <summary>
        /// Load locks on this object, so it must hold a value before Load runs.
        /// </summary>
        private static readonly object _lockObject;

        /// <summary>
        /// Runs once, before the type is first used. If Load throws here, the type initializer
        /// fails, and every later use of the type throws TypeInitializationException.
        /// </summary>
        static TechnologyFilePreviewCadExchangeServiceServer()
        {
            // Assigned before Load because Load locks on it. Locking on a null field would throw
            // ArgumentNullException.
            _lockObject = new object();
            Load();
        }

        /// <summary>
        /// Looks up each search string in one opened document and returns the matches in search
        /// order. A string with no match is skipped without notice, so the list can be shorter than
        /// searchStrings and indexes need not line up. For example, three strings with the middle
        /// one missing give two DTOs. If the document does not open, the result is an empty list,
        /// not null.
        /// </summary>
        public override ValueTask<List<CadObjectDto>> GetCadObjects(string documentFileName, string[] searchStrings, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            List<CadObjectDto> cadObjects = new List<CadObjectDto>();

            // The whole open, search and close sequence runs inside a single Send, so the document
            // is never touched outside the provider's context.
            _synchronizationContext.Send(_ =>
            {
                try
                {
                    // A null return means the document could not be opened. The lambda exits, and
                    // the finally block has nothing to close.
                    sharedDocument = SharedDocument.OpenDocument(documentFileName);
                    if (sharedDocument == null)
                        return;

                    // searchStrings must not be null. If it is, foreach throws inside the Send,
                    // and the document is still closed by the finally block.
                    foreach (var searchString in searchStrings)
                    {
                        var cadObject = sharedDocument.FindCADObject(searchString);
                        if (cadObject != null)
                        {
                            // Takes a snapshot of the object's properties as DTOs while the
                            // document is still open.
                            var properties = cadObject.Properties.Select(p => new CadObjectPropertyDto
                            {
                                Name = p.Name,
                                DataType = (int) p.DataType,
                                Description = p.Description,
                                MeasureUnit = p.MeasureUnit,
                                Value = (string) p.Value
                            }).ToArray();

                            // SubType is stored as its int value. GetCadObjectProperty and
                            // GetCadObjectProperties cast it back to CADObjectTypes, so the two
                            // must agree.
                            cadObjects.Add(new CadObjectDto
                            {
                                ObjectId = cadObject.ObjectId,
                                DocumentFileName = cadObject.DocumentFileName,
                                DisplayName = cadObject.DisplayName,
                                HasTable = cadObject.HasTable,
                                ObjectName = cadObject.ObjectName,
                                SearchString = cadObject.SearchString,
                                SubType = (int) cadObject.SubType,
                                Visible = cadObject.Visible,
                                Properties = properties
                            });
                        }
                    }
                }
                finally
                {
                    // Closes the document even when a lookup or a mapping throws. The null check
                    // covers the case where opening failed.
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            // Wraps the list, which is already filled, in a completed ValueTask. No asynchronous
            // work is pending.
            return new ValueTask<List<CadObjectDto>>(cadObjects);
        }

        /// <summary>
        /// Returns null when the document does not open or when no dimension matches searchString.
        /// Otherwise it copies the dimension values, and DevHigh and DevLow become DeviationHigh
        /// and DeviationLow.
        /// </summary>
        public override ValueTask<CadDimensionDto> GetCadDimension(string documentFileName, string searchString, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            CadDimensionDto cadDimensionDto = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(documentFileName);
                    if (sharedDocument == null)
                        return;

                    var cadDim = sharedDocument.GetDimension(searchString);
                    if (cadDim == null)
                        return;

                    cadDimensionDto = new CadDimensionDto
                    {
                        TextValue = cadDim.TextValue,
                        DeviationHigh = cadDim.DevHigh,
                        DeviationLow = cadDim.DevLow,
                        Nominal = cadDim.Nominal,
                        Tolerance = cadDim.Tolerance
                    };
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<CadDimensionDto>(cadDimensionDto);
        }

        /// <summary>
        /// Passes all search strings and the measured parameter to one GetMeasure call and returns
        /// a single measure DTO. It returns null when the document does not open or when GetMeasure
        /// finds nothing.
        /// </summary>
        public override ValueTask<CadMeasureDto> GetMeasures(string documentFileName, string[] searchStrings, string measuredParameter, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            CadMeasureDto cadMeasureDto = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(documentFileName);
                    if (sharedDocument == null)
                        return;

                    var cadMeasure = sharedDocument.GetMeasure(searchStrings, measuredParameter);
                    if (cadMeasure == null)
                        return;

                    cadMeasureDto = new CadMeasureDto
                    {
                        TextValue = cadMeasure.TextValue,
                        DeviationHigh = cadMeasure.DevHigh,
                        DeviationLow = cadMeasure.DevLow,
                        Nominal = cadMeasure.Nominal,
                        Tolerance = cadMeasure.Tolerance,
                        Unit = cadMeasure.Unit,
                        ShowFullText = cadMeasure.ShowFullText
                    };
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<CadMeasureDto>(cadMeasureDto);
        }

        /// <summary>
        /// Rebuilds the CAD object and property descriptors from the incoming DTOs, casting their
        /// int fields back to enums. It then reads one property value from the document named in
        /// objectInfo.DocumentFileName. The result stays null only when that document does not
        /// open.
        /// </summary>
        public override ValueTask<CadObjectPropertyDto> GetCadObjectProperty(CadObjectDto objectInfo, CadObjectPropertyDto propertyInfo, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            CadObjectPropertyDto cadPropertyDto = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(objectInfo.DocumentFileName);
                    if (sharedDocument == null)
                        return;

                    // The object is found again from the DTO's fields, so they must match what
                    // GetCadObjects or FindCadObject returned for the same document.
                    var cadObjectInfo = new CADObjectInfo(objectInfo.DocumentFileName, objectInfo.SearchString, (CADObjectTypes) objectInfo.SubType, objectInfo.DisplayName, objectInfo.ObjectName, objectInfo.ObjectId);
                    var cadProperty = new CADObjectPropertyInfo(propertyInfo.Name, propertyInfo.Description, (CADObjectPropertiesTypes) propertyInfo.DataType);
                    // The value is turned into text with ToString, so the caller receives a string
                    // whatever the property's data type.
                    var result = sharedDocument.GetCADObjectPropertyValueWithUnit(cadObjectInfo, cadProperty);

                    cadPropertyDto = new CadObjectPropertyDto
                    {
                        Name = result.Name,
                        DataType = (int) result.DataType,
                        Description = result.Description,
                        MeasureUnit = result.MeasureUnit,
                        Value = result.Value.ToString()
                    };
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<CadObjectPropertyDto>(cadPropertyDto);
        }

        /// <summary>
        /// Reads every property listed by the rebuilt CADObjectInfo and adds one DTO per property,
        /// in the order Properties yields them.
        /// </summary>
        public override ValueTask<List<CadObjectPropertyDto>> GetCadObjectProperties(CadObjectDto objectInfo, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;

            // The open, the property reads and the close all run on the UI thread.
            var properties = new List<CadObjectPropertyDto>();

            _synchronizationContext.Send(_ =>
            {
            try
            {
                sharedDocument = SharedDocument.OpenDocument(objectInfo.DocumentFileName);
                // If OpenDocument returned null, the caller gets an empty list.
                if (sharedDocument == null)
                    return;

                // Built from the DTO in the same way as in GetCadObjectProperty, so the property
                // list comes from this descriptor and not from the DTO's own Properties array.
                var cadObjectInfo = new CADObjectInfo(objectInfo.DocumentFileName, objectInfo.SearchString, (CADObjectTypes) objectInfo.SubType, objectInfo.DisplayName, objectInfo.ObjectName, objectInfo.ObjectId);

                foreach (var cadProperty in cadObjectInfo.Properties)
                {
                    var result = sharedDocument.GetCADObjectPropertyValueWithUnit(cadObjectInfo, cadProperty);

                    var cadPropertyDto = new CadObjectPropertyDto
                    {
                        Name = result.Name,
                        DataType = (int) result.DataType,
                        Description = result.Description,
                        MeasureUnit = result.MeasureUnit,
                        Value = result.Value.ToString()
                    };

                    properties.Add(cadPropertyDto);
                }
            }
            finally
            {
                if (sharedDocument != null)
                    SharedDocument.CloseDocument(sharedDocument);
            }
            }, null);

            return new ValueTask<List<CadObjectPropertyDto>>(properties);
        }

        /// <summary>
        /// Reads roughness data for searchString from the drawing. It returns null only when the
        /// document does not open.
        /// </summary>
        public override ValueTask<CadRoughnessDto> GetCadRoughness(string draftFileName, string searchString, ServerCallContext context)
        {
            CadRoughnessDto cadRoughnessDto = null;
            SharedDocument sharedDocument = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(draftFileName);
                    if (sharedDocument == null)
                        return;

                    var cadRoughness = sharedDocument.GetRoughness(searchString);

                    cadRoughnessDto = new CadRoughnessDto
                    {
                        BasicLength = cadRoughness.BasicLength,
                        Deviation = cadRoughness.Deviation,
                        MaximumOrNominal = cadRoughness.MaximumOrNominal,
                        RoughnessHeightParameterType = cadRoughness.RoughnessHeightParameterType,
                        Minimum = cadRoughness.Minimum
                    };
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<CadRoughnessDto>(cadRoughnessDto);
        }

        /// <summary>
        /// Always throws NotSupportedException before any document is opened.
        /// </summary>
        public override ValueTask<CadStructureDto> GetCadStructureElements(string draftFileName, string[] structureElementTypes, ServerCallContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns one object that matches searchString. Its fields are copied directly, in the
        /// same way as in GetCadObjects. The result is null when the document does not open or when
        /// nothing matches.
        /// </summary>
        public override ValueTask<CadObjectDto> FindCadObject(string documentFileName, string searchString, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            CadObjectDto cadObjectDto = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(documentFileName);
                    if (sharedDocument == null)
                        return;

                    // FindCADObject can return null (GetCadObjects checks for it); the caller
                    // then gets a null result.
                    var cadObject = sharedDocument.FindCADObject(searchString);
                    if (cadObject == null)
                        return;
                    // The property snapshot is taken before the finally block closes the document.
                    var properties = cadObject.Properties.Select(p => new CadObjectPropertyDto
                    {
                        Name = p.Name,
                        DataType = (int) p.DataType,
                        Description = p.Description,
                        MeasureUnit = p.MeasureUnit,
                        Value = (string) p.Value
                    }).ToArray();

                    cadObjectDto = new CadObjectDto
                    {
                        ObjectId = cadObject.ObjectId,
                        DocumentFileName = cadObject.DocumentFileName,
                        DisplayName = cadObject.DisplayName,
                        HasTable = cadObject.HasTable,
                        ObjectName = cadObject.ObjectName,
                        SearchString = cadObject.SearchString,
                        SubType = (int) cadObject.SubType,
                        Visible = cadObject.Visible,
                        Properties = properties
                    };
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<CadObjectDto>(cadObjectDto);
        }

        /// <summary>
        /// Unlike FindCadObject, this uses GetCADObject and lets CadObjectToDtoVisitor build the
        /// DTO.
        /// </summary>
        public override ValueTask<CadObjectDto> GetCadObject(string documentFileName, string searchString, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            CadObjectDto cadObjectDto = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(documentFileName);
                    if (sharedDocument == null)
                        return;

                    var cadObject = sharedDocument.GetCADObject(searchString);

                    // Accept dispatches to the visitor, which puts the DTO it built in Result.
                    // Result is read only after Accept returns.
                    var visitor = new CadObjectToDtoVisitor();
                    cadObject.Accept(visitor);

                    cadObjectDto = visitor.Result;
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<CadObjectDto>(cadObjectDto);
        }

        /// <summary>
        /// Maps every document variable to a DTO, keeping both its real and its text value. Here a
        /// document that fails to open gives null, not an empty list.
        /// </summary>
        public override ValueTask<List<CadVariableDto>> GetVariables(string draftFileName, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;
            List<CadVariableDto> variables = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(draftFileName, 1);
                    if (sharedDocument == null)
                        return;

                    variables = sharedDocument.GetVariables().Select(v => new CadVariableDto
                    {
                        Name = v.Name,
                        Comment = v.Comment,
                        Expression = v.Expression,
                        IsExternal = v.IsExternal,
                        IsHidden = v.IsHidden,
                        IsText = v.IsText,
                        RealValue = v.RealValue,
                        TextValue = v.TextValue
                    }).ToList();
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask<List<CadVariableDto>>(variables);
        }

        /// <summary>
        /// Opens the document named in cadObjectInfo and serializes its table as a list of
        /// AssemblyItemDto. The ValueTask it returns has no payload.
        /// </summary>
        public override ValueTask GetTextTable(CadObjectDto cadObjectInfo, ServerCallContext context)
        {
            SharedDocument sharedDocument = null;

            _synchronizationContext.Send(_ =>
            {
                try
                {
                    sharedDocument = SharedDocument.OpenDocument(cadObjectInfo.DocumentFileName);
                    if (sharedDocument == null)
                        return;

                    var table = sharedDocument.GetTable(null);

                    var writer = new StringWriter();
                    var serializer = new XmlSerializer(typeof(List<AssemblyItemDto>));
                    serializer.Serialize(writer, table);
                }
                finally
                {
                    if (sharedDocument != null)
                        SharedDocument.CloseDocument(sharedDocument);
                }
            }, null);

            return new ValueTask();
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public override ValueTask SelectObject(string draftFileName, string searchString, ServerCallContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs on the RPC thread, not through Send, and passes the item array straight to the
        /// control found for the handle.
        /// </summary>
        public override ValueTask SelectObjects(IntPtr controlHandle, AssemblyItemDto[] items, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            control.SelectCadObjects(items);

            return new ValueTask();
        }

        /// <summary>
        /// Each call adds the handler once more, so subscribing twice makes every custom event
        /// write two messages to SelectionCompleted.
        /// </summary>
        public override ValueTask SubscribeSelectObjects(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            control.CADControlCustomEvent += Control_CADControlCustomEvent;

            return new ValueTask();
        }

        /// <summary>
        /// Removes one occurrence of this instance's handler. It matches the handler by target and
        /// method, so a handler added by another server instance stays attached.
        /// </summary>
        public override ValueTask UnsubscribeSelectObjects(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            control.CADControlCustomEvent -= Control_CADControlCustomEvent;

            return new ValueTask();
        }

        /// <summary>
        /// Adds one more ObjectsMeasured handler on each call, which follows the same counting rule
        /// as SubscribeSelectObjects.
        /// </summary>
        public override ValueTask SubscribeGettingMeasures(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            control.ObjectsMeasured += Control_ObjectsMeasured;

            return new ValueTask();
        }

        public override ValueTask UnsubscribeGettingMeasures(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            control.ObjectsMeasured -= Control_ObjectsMeasured;

            return new ValueTask();
        }

        /// <summary>
        /// Passes the configuration string to the control on the calling thread, without Send.
        /// </summary>
        public override ValueTask ChangeTree(IntPtr controlHandle, string configuration, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            control.ChangeTree(configuration);

            return new ValueTask();
        }

        /// <summary>
        /// Finds the control on the RPC thread and calls ShowStepText through the context.
        /// </summary>
        public override ValueTask ShowStepText(IntPtr controlHandle, string text, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);

            _synchronizationContext.Send(_ => { control.ShowStepText(text); }, null);

            return new ValueTask();
        }

        /// <summary>
        /// Reads the control's whole selection through the context and converts each object with a
        /// new visitor. The result is null when the control returns no collection, because ?. then
        /// skips both Select and ToList.
        /// </summary>
        public override ValueTask<List<CadObjectDto>> GetSelectionAllObjects(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            List<CadObjectDto> result = null;

            _synchronizationContext.Send(_ =>
            {
                var cadObjects = control.GetSelectionAllObjects();
                result = cadObjects?.Select(o =>
                {
                    var visitor = new CadObjectToDtoVisitor();
                    o.Accept(visitor);

                    return visitor.Result;
                }).ToList();
            }, null);

            return new ValueTask<List<CadObjectDto>>(result);
        }

        /// <summary>
        /// Passes the fragment GUIDs to the control through the context, which blocks until the
        /// control has handled them.
        /// </summary>
        public override ValueTask SetSelectionFragments(IntPtr controlHandle, Guid[] guids, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);

            _synchronizationContext.Send(_ => { control.SetSelectionFragments(guids); }, null);

            return new ValueTask();
        }

        /// <summary>
        /// Turns on CAD selection for the control before attaching the handler, and the paired
        /// Unsubscribe method does these two steps in reverse.
        /// </summary>
        public override ValueTask SubscribeGettingCADSelection(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);

            control.SetCADSelection(true);
            control.CADSelectionChanged += Control_CADSelectionChanged;

            return new ValueTask();
        }

        /// <summary>
        /// When no control matches the handle, this does nothing and does not throw, unlike the
        /// other control methods.
        /// </summary>
        public override ValueTask UnsubscribeGettingCADSelection(IntPtr controlHandle, ServerCallContext context)
        {
            var control = _provider.FindInteractiveControl(controlHandle);
            if (control != null)
            {
                control.SetCADSelection(false);
                control.CADSelectionChanged -= Control_CADSelectionChanged;
            }

            return new ValueTask();
        }

        /// <summary>
        /// Serializes the event data as XML for List of AssemblyItemDto and sends the text to
        /// SelectionCompleted. XmlSerializer throws InvalidOperationException if EventData's
        /// runtime type is not that list type. When SelectionCompleted is null, the text is
        /// dropped.
        /// </summary>
        private void Control_CADControlCustomEvent(object sender, CADControlCustomEventArgs e)
        {
            var writer = new StringWriter();
            var serializer = new XmlSerializer(typeof(List<AssemblyItemDto>));
            serializer.Serialize(writer, e.EventData);

            SelectionCompleted?.Write(writer.ToString());
        }

        /// <summary>
        /// Builds a message in which each item sits on its own line. The lines are the object
        /// count, the object names, the measure count, one line per measure with
        /// semicolon-separated fields, and finally the control handle. For example, 2 objects and 1
        /// measure give six lines: "2", the two names, "1", the measure line and the handle.
        /// </summary>
        private void Control_ObjectsMeasured(object sender, ObjectsMeasuredEventArgs e)
        {
            // The handle is written as a decimal Int64, so the reader can match the message to the
            // control that raised it. This requires the sender to be an IInteractiveCADControl, or
            // the cast throws.
            var id = ((IInteractiveCADControl) sender).Handle.ToInt64().ToString();
            var objectsCount = e.ModelObjects.Count;

            var sb = new StringBuilder();

            sb.AppendLine(objectsCount.ToString());

            for (var i = 0; i < objectsCount; i++)
                sb.AppendLine(e.ModelObjects[i]);

            var measuresCount = e.Values.Count;

            sb.AppendLine(measuresCount.ToString());

            // Writes eleven fields per measure in a fixed order, with CADType as its int value.
            // string.Format uses the current culture here, so the number formats follow the
            // machine's settings.
            foreach (var value in e.Values)
                sb.AppendLine(string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10}", value.ID, value.Name, value.DisplayName, (int) value.CADType, value.Nominal, value.DevHigh, value.DevLow, value.Tolerance, value.TextValue, value.Unit, value.ShowFullText));

            sb.AppendLine(id);

            // When MeasuresCompleted is null, the message is built and then dropped.
            MeasuresCompleted?.Write(sb.ToString());
        }

        /// <summary>
        /// Converts the new selection to DTOs with one visitor per object. Null entries are not
        /// visited, and SkipNulls removes null results, so the array that is written can be shorter
        /// than SelectionObjects.
        /// </summary>
        private void Control_CADSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dtos = e.SelectionObjects.Select(o =>
            {
                var visitor = new CadObjectToDtoVisitor();
                o?.Accept(visitor);

                return visitor.Result;
            }).SkipNulls().ToArray();

            CADSelectionChanged?.Write(dtos);
        }

        /// <summary>
        /// Wraps any exception in a ServiceDetailException that carries the message both as text
        /// and as StringErrorData, together with the method name and the original exception as the
        /// inner one.
        /// </summary>
        public override ServiceDetailException OnError(Exception exception, string methodName)
        {
            return new ServiceDetailException(exception.Message, methodName, new StringErrorData(exception.Message), exception);
        }

        /// <summary>
        /// The null check inside the lock makes repeated calls do nothing once a provider exists.
        /// LoadApi runs before SynchronizationContext is read, so the context is taken from a
        /// provider whose API is already loaded.
        /// </summary>
        private static void Load()
        {
            lock (_lockObject)
            {
                if (_provider != null)
                    return;

                var loader = new PluginLoader();
                _provider = loader.Load();
                _provider.LoadApi();
                _synchronizationContext = _provider.SynchronizationContext;
            }
        }
    }
}
