/*
 * Exposes CAD document operations (opening, closing, exporting, regenerating, reading variables,
 * fragments, connectors, properties and libraries) as typed methods over a CADClient. Each method
 * forwards its arguments to the client and passes the response to CheckRequestResult, which throws
 * when the result carries error messages. It then unwraps the response's Value, sometimes
 * converting service data into contract collections through extension converters. Open and
 * OpenVirtual first turn their caller-supplied context object into bytes with BinaryFormatter. A
 * null response comes back as null, or as NaN from Compare, instead of raising an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.FilePreview.CADService;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.Models;
using SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
    public class CADServiceProxy
    {
        /// <summary>
        /// The client every call goes through; it is assigned once, and the internal constructor
        /// limits creating the proxy to code in the same assembly.
        /// </summary>
        private readonly CADClient _service;

        internal CADServiceProxy(CADClient service)
        {
            _service = service;
        }

        public CadDocumentData Open(string path, bool readOnly, object context)
        {
            // A null context is sent as a null byte array; otherwise the whole object graph is
            // binary-serialized before the call.
            var strContext = GetSerializeContext(context);
            var response = _service.Open(path, readOnly, strContext);
            CheckRequestResult(response);
            // Null only when the service returned no response; a faulted response with errors has
            // already thrown in CheckRequestResult.
            return response == null ? null : response.Value;
        }

        /// <summary>
        /// Same flow as Open, but the document is identified by a reference object's Guid instead
        /// of a file path.
        /// </summary>
        public CadDocumentData OpenVirtual(Guid referenceObjectGuid, bool readOnly, object context)
        {
            var strContext = GetSerializeContext(context);
            var response = _service.OpenVirtual(referenceObjectGuid, readOnly, strContext);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public void Close(CadDocumentData document, bool save)
        {
            CheckRequestResult(_service.Close(document, save));
        }

        /// <summary>
        /// Returns the string Value of the export response, or null if there was no response.
        /// </summary>
        public string Export(CadDocumentData document, ExportContext context)
        {
            var response = _service.Export(document, context);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        /// <summary>
        /// Passing null for types forwards null to the service unchanged.
        /// </summary>
        public PageInfo[] GetPagesInfo(CadDocumentData document, int[] types = null)
        {
            var response = _service.GetPagesInfo(document, types);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public void Regenerate(CadDocumentData document)
        {
            CheckRequestResult(_service.Regenerate(document));
        }

        /// <summary>
        /// Uses a separate service operation, RegenerateWithOption, so the two overloads reach
        /// different remote calls.
        /// </summary>
        public void Regenerate(CadDocumentData document, RegenerateOption regenerateOption)
        {
            CheckRequestResult(_service.RegenerateWithOption(document, regenerateOption));
        }

        public QualityAnalysisResult[] Analyze3DModelQuality(CadDocumentData document, string reportFilePath, string analysisScript)
        {
            var response = _service.Analyze3DModelQuality(document, reportFilePath, analysisScript);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public RestResponse CallPluginRestService(string pluginName, RestRequest restRequest)
        {
            // Copies only Data, Format and Id from the caller's request into the service's data
            // type, so restRequest must not be null.
            var request = new RestRequestData
            {
                Data = restRequest.Data,
                Format = restRequest.Format,
                Id = restRequest.Id,
            };

            var response = _service.CallPluginRestService(pluginName, request);
            CheckRequestResult(response);
            if (response == null)
            {
                return null;
            }

            // Builds a fresh RestResponse from Data, Format and ResponseStatus of the returned
            // value.
            return new RestResponse
            {
                Data = response.Value.Data,
                Format = response.Value.Format,
                ResponseStatus = response.Value.ResponseStatus,
            };
        }

        #region Variable
        public VariableCollection GetVariables(CadDocumentData document, string ownerId)
        {
            var response = _service.GetVariables(document, ownerId);
            CheckRequestResult(response);
            // The null-conditional check covers both a missing response and a response whose Value
            // is null; either yields null instead of an empty collection.
            return response?.Value == null ? null : response.Value.ConvertToVariableCollection();
        }

        /// <summary>
        /// The caller's collection is converted to service data before sending, and the result is
        /// the collection the service sends back, converted again, not the instance passed in.
        /// </summary>
        public VariableCollection SaveVariables(CadDocumentData document, string ownerId, VariableCollection variables)
        {
            var response = _service.SaveVariables(document, ownerId, variables.ConvertToVariableData());
            CheckRequestResult(response);
            return response?.Value == null ? null : response.Value.ConvertToVariableCollection();
        }
        #endregion

        public FragmentCollection GetFragments2D(CadDocumentData document)
        {
            var response = _service.GetFragments2D(document);
            CheckRequestResult(response);
            // Fragment collections for 2D and 3D share the same converter; only the service
            // operation differs.
            return response?.Value == null ? null : response.Value.ConvertToFragmentCollection();
        }

        public FragmentCollection GetFragments3D(CadDocumentData document)
        {
            var response = _service.GetFragments3D(document);
            CheckRequestResult(response);
            return response?.Value == null ? null : response.Value.ConvertToFragmentCollection();
        }

        /// <summary>
        /// The ownerId selects which object's connectors are read; 2D and 3D again share one
        /// converter.
        /// </summary>
        public ConnectorCollection GetConnectors2D(CadDocumentData document, string ownerId)
        {
            var response = _service.GetConnectors2D(document, ownerId);
            CheckRequestResult(response);
            return response?.Value == null ? null : response.Value.ConvertToConnectorCollection();
        }

        public ConnectorCollection GetConnectors3D(CadDocumentData document, string ownerId)
        {
            var response = _service.GetConnectors3D(document, ownerId);
            CheckRequestResult(response);
            return response?.Value == null ? null : response.Value.ConvertToConnectorCollection();
        }

        public LCSCollection GetLCSs(CadDocumentData document, string ownerId)
        {
            var response = _service.GetLCSs(document, ownerId);
            CheckRequestResult(response);
            return response?.Value == null ? null : response.Value.ConvertToLCSCollection();
        }

        public Fragment3D InsertFragment3D(CadDocumentData targetDocument, string targetLCSName, string fragmentPath, string fragmentLCSName, bool byConnector, bool embedded)
        {
            var response = _service.InsertFragment3D(targetDocument, targetLCSName, fragmentPath, fragmentLCSName, byConnector, embedded);
            CheckRequestResult(response);
            // Only Name and UniqueId of the inserted fragment are carried into the returned
            // Fragment3D.
            return response == null ? null : new Fragment3D(response.Value.Name, response.Value.UniqueId);
        }

        public void SaveInNomenclature(CadDocumentData document, bool recursive, bool autoCheckIn)
        {
            // Sends an empty product-structure array, so this overload reaches the same service
            // call as the one below with no structures.
            CheckRequestResult(_service.SaveInNomenclature(document, recursive, autoCheckIn, Array.Empty<ProductStructureData>()));
        }

        public void SaveInNomenclature(CadDocumentData document, bool recursive, bool autoCheckIn, ICollection<ProductStructure> productStructures)
        {
            // Each ProductStructure becomes a ProductStructureData with the same ObjectId and
            // Name; a null productStructures makes Select throw ArgumentNullException.
            var productStructureData = productStructures.Select(o => new ProductStructureData { ObjectId = o.ObjectId, Name = o.Name }).ToList();
            CheckRequestResult(_service.SaveInNomenclature(document, recursive, autoCheckIn, productStructureData));
        }

        public ICollection<ProductStructure> GetProductStructures(CadDocumentData document)
        {
            // The result is passed through CheckRequestResult; a missing Value yields null.
            var productStructures = _service.GetProductStructures(document);
            CheckRequestResult(productStructures);
            // Each returned item is copied into a new ProductStructure and collected into a List.
            return productStructures?.Value == null ? null : productStructures.Value.Select(o => new ProductStructure(o.ObjectId, o.Name)).ToList();
        }

        public CadDocumentData OpenPart(CadDocumentData document, String ownerId)
        {
            var response = _service.OpenPart(document, ownerId);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public CadDocumentData OpenLink(CadDocumentData document, String ownerId)
        {
            var response = _service.OpenLink(document, ownerId);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        /// <summary>
        /// The nullable return lets a missing response map to null rather than to a default number.
        /// </summary>
        public Double? GetRealProperty(CadDocumentData document, String ownerId, String propertyName)
        {
            var response = _service.GetRealProperty(document, ownerId, propertyName);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public String GetTextProperty(CadDocumentData document, String ownerId, String propertyName)
        {
            var response = _service.GetTextProperty(document, ownerId, propertyName);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public PropertyCollection GetProperties(CadDocumentData document, String ownerId)
        {
            var response = _service.GetProperties(document, ownerId);
            CheckRequestResult(response);
            return response?.Value == null ? null : response.Value.ConvertToPropertyCollection();
        }

        /// <summary>
        /// The return type is not nullable, so a missing response is reported as Double.NaN;
        /// callers must test with Double.IsNaN because NaN never compares equal to itself.
        /// </summary>
        public Double Compare(CadDocumentData document, String ownerId, String ownerLcs, String filePath, String fileLcs)
        {
            var response = _service.Compare(document, ownerId, ownerLcs, filePath, fileLcs);
            CheckRequestResult(response);
            return response == null ? Double.NaN : response.Value;
        }

        /// <summary>
        /// Returns whatever string the service reports for the library path; CloseLibrary below
        /// follows the same pattern.
        /// </summary>
        public String OpenLibrary(String fullPath)
        {
            var response = _service.OpenLibrary(fullPath);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        public String CloseLibrary(String fullPath)
        {
            var response = _service.CloseLibrary(fullPath);
            CheckRequestResult(response);
            return response == null ? null : response.Value;
        }

        /// <summary>
        /// Only the request status is checked; the service returns no value here.
        /// </summary>
        public void SetIntegrationRule(String integrationRule)
        {
            CheckRequestResult(_service.SetIntegrationRule(integrationRule));
        }

        public bool IsCorrect(CadDocumentData document, string ownerId)
        {
            var response = _service.IsCorrect(document, ownerId);
            CheckRequestResult(response);
            return response.Value;
        }

        /// <summary>
        /// Central error gate used by every public method: a result that is neither null nor
        /// faulted returns at once.
        /// </summary>
        private static void CheckRequestResult(RequestResult result)
        {
            if (!RequestResult.IsNullOrFaulted(result))
            {
                return;
            }
            // A null result, or a faulted one without an Error object, passes through without
            // throwing, which is why callers still test the response for null.
            if (result?.Error != null)
            {
                // The capacity of 1024 is only an initial size; the builder grows if the messages
                // are longer.
                var sb = new StringBuilder(1024);
                for (int i = 0; i < result.Error.Messages.Count; i++)
                {
                    // Each error message goes on its own line, so two messages "A" and "B" give
                    // the exception text "A\r\nB\r\n" on Windows.
                    sb.AppendLine(result.Error.Messages[i]);
                }
                // The joined messages become the exception's constructor argument, so the
                // service's errors reach the caller through the thrown exception.
                throw new ArgumentNullException(sb.ToString());
            }
        }

        [SuppressMessage("ReSharper", "PossiblyMistakenUseOfParamsMethod")]
        private static byte[] GetSerializeContext(object context)
        {
            // Stays null when context is null, and that null is what Open and OpenVirtual send to
            // the service.
            byte[] strContext = null;
            if (context != null)
            {
                // The using declaration disposes the stream when the if block ends, after its
                // bytes have been copied out.
                using var memoryStream = new MemoryStream();
#pragma warning disable SYSLIB0011 // Тип или член устарел
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The context and every object it references must be marked serializable, or
                // BinaryFormatter throws a SerializationException.
                formatter.Serialize(memoryStream, context);
#pragma warning restore SYSLIB0011 // Тип или член устарел
                // ToArray copies only the written bytes, not the stream's whole internal buffer.
                strContext = memoryStream.ToArray();
            }

            return strContext;
        }
    }
}
