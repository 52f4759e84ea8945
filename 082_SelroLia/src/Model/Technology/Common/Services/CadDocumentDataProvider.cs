/*
 * Wraps a CAD exchange service client behind ICadDocumentDataProvider so that callers can read
 * objects, properties, variables, measures and roughness from CAD documents, and drive selection
 * in a viewer control. Instances come only from the static Create and CreateAsync factories. Each
 * factory looks up a file previewer type by extension, sets its preview key, wraps it in callback
 * owner info and asks the connection's viewer service for the exchange client. Most members pass
 * their arguments straight to that client, while a few convert between the client's DTOs and the
 * CADObject and CADObjectPropertyInfo model types. The client's completion callbacks are re-raised
 * through this provider's own events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;
using SelroLia.DOCs.Model.FilePreview.Service;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References;
using CADObject = SelroLia.Model.Technology.References.CADObject;
using SelroLia.Technology.CadExchange;

namespace SelroLia.Model.Technology.Common.Services
{
    /// <summary>
    /// Every call that is not rejected with NotSupportedException goes through the single client
    /// created by a factory, so all calls made on one instance reach the same exchange service.
    /// </summary>
    public class CadDocumentDataProvider : ICadDocumentDataProvider
    {
        private readonly ServerConnection _connection;
        /// <summary>
        /// Assigned once in the constructor and called by every forwarding member. No member
        /// replaces it.
        /// </summary>
        private readonly TechnologyCadExchangeServiceClient _client;

        /// <summary>
        /// Raised from the client's MeasuresCompleted callback with the client's sender and payload
        /// string passed through unchanged.
        /// </summary>
        public event EventHandler<string> MeasuresCompleted;
        /// <summary>
        /// Raised from the client's SelectionCompleted callback, not from a member of the same
        /// name.
        /// </summary>
        public event EventHandler<string> ObjectsSelected;

        /// <summary>
        /// The constructor is private, so the factories are the only way to build an instance. The
        /// handlers are attached here, so client callbacks are forwarded from the moment the object
        /// exists.
        /// </summary>
        private CadDocumentDataProvider(ServerConnection connection, TechnologyCadExchangeServiceClient client)
        {
            _connection = connection;
            _client = client;

            _client.MeasuresCompleted += Service_MeasuresCompleted;
            _client.SelectionCompleted += Service_SelectionCompleted;
        }

        /// <summary>
        /// Throws NotSupportedException whatever the input. GetCadDimensionAsync,
        /// GetCadObjectAsync, GetTable and GetTableAsync behave the same way, so callers must use
        /// the client-backed members instead.
        /// </summary>
        public CADDim GetCadDimension(string fileName, string name)
        {
            throw new NotSupportedException();
        }

        public Task<CADDim> GetCadDimensionAsync(string localPath, string name)
        {
            throw new NotSupportedException();
        }

        public Task<CadObjectDto> GetCadObjectAsync(string localPath, string searchString)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// GetCadObject and FindCadObject both call the client with the same two arguments and
        /// return its DTO as is, with no null checks here.
        /// </summary>
        public CadObjectDto GetCadObject(string localPath, string searchString)
        {
            return _client.GetCadObject(localPath, searchString);
        }

        public CadObjectDto FindCadObject(string fileName, string searchString)
        {
            return _client.FindCadObject(fileName, searchString);
        }

        /// <summary>
        /// Copies each variable DTO field by field into a new CADVar. Eight fields are copied,
        /// covering the name, comment, expression, the external, hidden and text flags, and the
        /// real and text values. An empty result from the client gives an empty list.
        /// </summary>
        public List<CADVar> GetVariables(string fileName)
        {
            return _client.GetVariables(fileName).Select(v => new CADVar {Name = v.Name, Comment = v.Comment, Expression = v.Expression, IsExternal = v.IsExternal, IsHidden = v.IsHidden, IsText = v.IsText, RealValue = v.RealValue, TextValue = v.TextValue}).ToList();
        }

        /// <summary>
        /// Calls the same client method as GetMeasures below, so the two members return the same
        /// result for the same arguments.
        /// </summary>
        public CadMeasureDto GetCadMeasure(string fileName, string[] objectNames, string measuredParameter)
        {
            return _client.GetMeasures(fileName, objectNames, measuredParameter);
        }

        public List<CadObjectDto> GetCadObjects(string fileName, string[] objectNames)
        {
            return _client.GetCadObjects(fileName, objectNames);
        }

        public ValueTask<List<CadObjectDto>> GetCadObjectsAsync(string fileName, string[] objectNames)
        {
            return _client.GetCadObjectsAsync(fileName, objectNames);
        }

        /// <summary>
        /// Has the same effect as SelectObjectsAsync further down; both forward a handle and an
        /// item array to the client's SelectObjectsAsync.
        /// </summary>
        public ValueTask SelectCadObjectsAsync(IntPtr pointer, AssemblyItemDto[] assemblyItems)
        {
            return _client.SelectObjectsAsync(pointer, assemblyItems);
        }

        /// <summary>
        /// Subscriptions are keyed by the control handle. The matching Unsubscribe method should
        /// get the same handle.
        /// </summary>
        public ValueTask SubscribeGettingMeasuresAsync(IntPtr controlHandle)
        {
            return _client.SubscribeGettingMeasuresAsync(controlHandle);
        }

        public ValueTask UnsubscribeGettingMeasuresAsync(IntPtr controlHandle)
        {
            return _client.UnsubscribeGettingMeasuresAsync(controlHandle);
        }

        public ValueTask SubscribeSelectObjectsAsync(IntPtr controlHandle)
        {
            return _client.SubscribeSelectObjectsAsync(controlHandle);
        }

        public CadRoughnessDto GetCadRoughness(string draftFileName, string searchString)
        {
            return _client.GetCadRoughness(draftFileName, searchString);
        }

        public ValueTask<CadRoughnessDto> GetCadRoughnessAsync(string draftFileName, string searchString)
        {
            return _client.GetCadRoughnessAsync(draftFileName, searchString);
        }

        public CadMeasureDto GetMeasures(string documentFileName, string[] searchStrings, string measuredParameter)
        {
            return _client.GetMeasures(documentFileName, searchStrings, measuredParameter);
        }

        public ValueTask<CadMeasureDto> GetMeasuresAsync(string documentFileName, string[] searchStrings, string measuredParameter)
        {
            return _client.GetMeasuresAsync(documentFileName, searchStrings, measuredParameter);
        }

        public DataTable GetTable(CADObjectInfo cadObjectInfo)
        {
            throw new NotSupportedException();
        }

        public Task<DataTable> GetTableAsync(CADObjectInfo cadObjectInfo)
        {
            throw new NotSupportedException();
        }

        public ValueTask UnsubscribeSelectObjectsAsync(IntPtr controlHandle)
        {
            return _client.UnsubscribeSelectObjectsAsync(controlHandle);
        }

        /// <summary>
        /// Builds a provider for a stored file. Only the connection is null-checked; a null
        /// fileObject fails at the GetHeadRevision call. The extension comes from the local path,
        /// so "part.stp" gives ".stp". A path with no extension yields an empty string and raises
        /// ArgumentNullException named "ext".
        /// </summary>
        public static CadDocumentDataProvider Create(ServerConnection connection, IFileObject fileObject)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // The head revision is fetched (the local copy made current) before the path is read.
            fileObject.GetHeadRevision();

            var ext = Path.GetExtension(fileObject.LocalPath);
            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentNullException(nameof(ext));
            }

            // The two Guid.Empty arguments leave the extension as the only value passed to
            // identify the previewer. The returned previewer is then changed in place by setting
            // its PreviewKey from the client context.
            var previewer = connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, ext);
            previewer.PreviewKey = PluginLibrary.ClientContext.Value.GetPreviewKey();

            var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters) {Type = previewer};
            // Passes an empty assembly path and, as the third argument, the file location of the
            // assembly holding TechnologyFilePreviewCadExchangeServiceServer.
            var previewService = connection.ViewerService.GetTechnologyCadExchangeService(owner, string.Empty, typeof(TechnologyFilePreviewCadExchangeServiceServer).Assembly.Location);

            return new CadDocumentDataProvider(connection, previewService);
        }

        /// <summary>
        /// Does the same as the file-based overload, but takes the extension and both assembly
        /// arguments from the caller and does not touch any file.
        /// </summary>
        public static CadDocumentDataProvider Create(ServerConnection connection, string ext, string assemblyPath, string assemblyName)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentNullException(nameof(ext));
            }

            var previewer = connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, ext);
            previewer.PreviewKey = PluginLibrary.ClientContext.Value.GetPreviewKey();

            var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters) {Type = previewer};
            var previewService = connection.ViewerService.GetTechnologyCadExchangeService(owner, assemblyPath, assemblyName);

            return new CadDocumentDataProvider(connection, previewService);
        }

        /// <summary>
        /// Both checks run before any work is queued. Because the method is async, those exceptions
        /// reach the caller through the returned task rather than being thrown directly. The
        /// previewer lookup and service creation then run on a thread-pool thread.
        /// </summary>
        public static async Task<CadDocumentDataProvider> CreateAsync(ServerConnection connection, string ext, string assemblyPath, string assemblyName)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentNullException(nameof(ext));
            }

            return await Task.Run(() =>
            {
                var previewer = connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, ext);
                // Unlike both Create overloads, the preview key here is a fixed literal rather
                // than the value from the client context.
                previewer.PreviewKey = "AdvancedControl";

                var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters) { Type = previewer };
                var previewService = connection.ViewerService.GetTechnologyCadExchangeService(owner, assemblyPath, assemblyName);

                return new CadDocumentDataProvider(connection, previewService);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds complete CADObjects, each with its properties. The integer DataType and SubType
        /// from the DTOs are cast straight to the enums, so an unknown number becomes an unnamed
        /// enum value rather than an error. Every object is given this provider as its second
        /// constructor argument.
        /// </summary>
        public List<CADObject> GetCadObjectsBySearchString(string fileName, string[] searchStrings)
        {
            var dtoObjects = _client.GetCadObjects(fileName, searchStrings);
            var cadObjects = new List<CADObject>();
            foreach (var objectData in dtoObjects)
            {
                CADObjectPropertiesInfoCollection cadObjectPropertiesInfoCollection = new CADObjectPropertiesInfoCollection();
                foreach (var objectProperty in objectData.Properties)
                {
                    cadObjectPropertiesInfoCollection.Add(new CADObjectPropertyInfo(objectProperty.Name, objectProperty.Description, (CADObjectPropertiesTypes)objectProperty.DataType) { MeasureUnit = objectProperty.MeasureUnit, Value = objectProperty.Value });
                }
                cadObjects.Add(new CADObject(new CADObjectInfo(objectData.DocumentFileName, objectData.SearchString, (CADObjectTypes)objectData.SubType, objectData.DisplayName, objectData.ObjectName, objectData.ObjectId, cadObjectPropertiesInfoCollection), this));
            }
            return cadObjects;
        }

        public async Task<List<CADObject>> GetCadObjectsBySearchStringAsync(string fileName, string[] searchStrings)
        {
            var dtoObjects = await _client.GetCadObjectsAsync(fileName, searchStrings).ConfigureAwait(false);
            // Unlike the synchronous version, this passes null for the property collection, so the
            // objects carry no properties.
            return dtoObjects.Select(o => new CADObject(new CADObjectInfo(o.DocumentFileName, o.SearchString, (CADObjectTypes)o.SubType, o.DisplayName, o.ObjectName, o.ObjectId, null), this)).ToList();
        }

        /// <summary>
        /// Rebuilds a DTO from the object info and the requested property, then returns a new
        /// CADObjectPropertyInfo built from the client's reply. The propertyInfo passed in is not
        /// changed. Its Value is sent as a string through ToString, and a null Value stays null.
        /// </summary>
        public CADObjectPropertyInfo GetCadObjectProperty(CADObjectInfo cadObjectInfo, CADObjectPropertyInfo propertyInfo)
        {
            var dtoCadObject = new CadObjectDto
            {
                ObjectId = cadObjectInfo.ObjectId,
                DocumentFileName = cadObjectInfo.DocumentFileName,
                DisplayName = cadObjectInfo.DisplayName,
                HasTable = cadObjectInfo.HasTable,
                ObjectName = cadObjectInfo.ObjectName,
                SearchString = cadObjectInfo.SearchString,
                SubType = (int) cadObjectInfo.SubType,
                Visible = cadObjectInfo.Visible
            };

            var dtoCadObjectProperty = new CadObjectPropertyDto
            {
                Name = propertyInfo.Name, DataType = (int) propertyInfo.DataType, Description = propertyInfo.Description, MeasureUnit = propertyInfo.MeasureUnit, Value = propertyInfo.Value?.ToString()
            };
            var dtoCadObjectPropertyChanged = _client.GetCadObjectProperty(dtoCadObject, dtoCadObjectProperty);
            return new CADObjectPropertyInfo(dtoCadObjectPropertyChanged.Name, dtoCadObjectPropertyChanged.Description, (CADObjectPropertiesTypes)dtoCadObjectPropertyChanged.DataType) { Value = dtoCadObjectPropertyChanged.Value, MeasureUnit = dtoCadObjectPropertyChanged.MeasureUnit };
        }

        /// <summary>
        /// Each property DTO returned by the client becomes one CADObjectPropertyInfo, in the
        /// client's order. The object DTO built here is the same one that GetCadObjectProperty
        /// builds.
        /// </summary>
        public List<CADObjectPropertyInfo> GetCadObjectProperties(CADObjectInfo cadObjectInfo)
        {
            List<CADObjectPropertyInfo> cadObjectProperties = new List<CADObjectPropertyInfo>();

            var dtoCadObject = new CadObjectDto
            {
                ObjectId = cadObjectInfo.ObjectId,
                DocumentFileName = cadObjectInfo.DocumentFileName,
                DisplayName = cadObjectInfo.DisplayName,
                HasTable = cadObjectInfo.HasTable,
                ObjectName = cadObjectInfo.ObjectName,
                SearchString = cadObjectInfo.SearchString,
                SubType = (int) cadObjectInfo.SubType,
                Visible = cadObjectInfo.Visible
            };

            var dtoCadObjectPropertyList = _client.GetCadObjectProperties(dtoCadObject);

            foreach (var dtoCadObjectProperty in dtoCadObjectPropertyList)
            {
                var cadObjectProperty = new CADObjectPropertyInfo(dtoCadObjectProperty.Name, dtoCadObjectProperty.Description, (CADObjectPropertiesTypes)dtoCadObjectProperty.DataType)
                {
                    Value = dtoCadObjectProperty.Value,
                    MeasureUnit = dtoCadObjectProperty.MeasureUnit
                };
                cadObjectProperties.Add(cadObjectProperty);
            }

            return cadObjectProperties;
        }

        /// <summary>
        /// Has the same mapping as GetCadObjectProperties, but awaits the client without resuming
        /// on the caller's context.
        /// </summary>
        public async Task<List<CADObjectPropertyInfo>> GetCadObjectPropertiesAsync(CADObjectInfo cadObjectInfo)
        {
            List<CADObjectPropertyInfo> cadObjectProperties = new List<CADObjectPropertyInfo>();

            var dtoCadObject = new CadObjectDto
            {
                ObjectId = cadObjectInfo.ObjectId,
                DocumentFileName = cadObjectInfo.DocumentFileName,
                DisplayName = cadObjectInfo.DisplayName,
                HasTable = cadObjectInfo.HasTable,
                ObjectName = cadObjectInfo.ObjectName,
                SearchString = cadObjectInfo.SearchString,
                SubType = (int)cadObjectInfo.SubType,
                Visible = cadObjectInfo.Visible
            };

            var dtoCadObjectPropertyList = await _client.GetCadObjectPropertiesAsync(dtoCadObject).ConfigureAwait(false);

            foreach (var dtoCadObjectProperty in dtoCadObjectPropertyList)
            {
                var cadObjectProperty = new CADObjectPropertyInfo(dtoCadObjectProperty.Name, dtoCadObjectProperty.Description, (CADObjectPropertiesTypes)dtoCadObjectProperty.DataType)
                {
                    Value = dtoCadObjectProperty.Value,
                    MeasureUnit = dtoCadObjectProperty.MeasureUnit
                };
                cadObjectProperties.Add(cadObjectProperty);
            }

            return cadObjectProperties;
        }

        public void SelectObjects(IntPtr controlHandle, AssemblyItemDto[] items)
        {
            _client.SelectObjects(controlHandle, items);
        }

        public ValueTask SelectObjectsAsync(IntPtr controlHandle, AssemblyItemDto[] items)
        {
            return _client.SelectObjectsAsync(controlHandle, items);
        }

        public ValueTask ChangeTreeAsync(IntPtr controlHandle, string configurationString)
        {
            return _client.ChangeTreeAsync(controlHandle, configurationString);
        }

        /// <summary>
        /// Returns a ValueTask even though the name has no Async suffix. It forwards to the
        /// client's ShowStepTextAsync.
        /// </summary>
        public ValueTask ShowStepTextPreview(nint controlHandle, string str)
        {
            return _client.ShowStepTextAsync(controlHandle, str);
        }

        /// <summary>
        /// The null-conditional Invoke makes a callback with no subscribers do nothing. The sender
        /// stays the client's sender, not this provider.
        /// </summary>
        private void Service_MeasuresCompleted(object sender, string e)
        {
            MeasuresCompleted?.Invoke(sender, e);
        }

        private void Service_SelectionCompleted(object sender, string e)
        {
            ObjectsSelected?.Invoke(sender, e);
        }
    }
}
