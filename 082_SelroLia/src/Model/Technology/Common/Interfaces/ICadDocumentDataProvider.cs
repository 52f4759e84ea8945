/*
 * Declares how model code reads data out of CAD documents and drives a CAD view. Reads cover
 * objects found by search strings, object properties, tables, dimensions, variables, roughness and
 * measures. Control calls cover subscribing to measure and selection notifications, selecting
 * objects, and changing the tree or step text preview of a control given by handle. Most queries
 * come as a blocking method paired with a Task or ValueTask variant taking the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;
using SelroLia.Model.Technology.References;
using CADObject = SelroLia.Model.Technology.References.CADObject;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ICadDocumentDataProvider
	{
		/// <summary>
		/// Takes several search strings for one file and returns a single list of the model's
		/// CADObject type.
		/// </summary>
		List<CADObject> GetCadObjectsBySearchString(string fileName, string[] searchStrings);
		Task<List<CADObject>> GetCadObjectsBySearchStringAsync(string fileName, string[] searchStrings);
		/// <summary>
		/// The caller passes in the property descriptor to read for the given object, and gets a
		/// CADObjectPropertyInfo back.
		/// </summary>
		CADObjectPropertyInfo GetCadObjectProperty(CADObjectInfo cadObject, CADObjectPropertyInfo propertyInfo);
		List<CADObjectPropertyInfo> GetCadObjectProperties(CADObjectInfo cadObject);
		Task<List<CADObjectPropertyInfo>> GetCadObjectPropertiesAsync(CADObjectInfo cadObject);
		DataTable GetTable(CADObjectInfo cadObjectInfo);
		Task<DataTable> GetTableAsync(CADObjectInfo cadObjectInfo);
		CADDim GetCadDimension(string localPath, string name);
		Task<CADDim> GetCadDimensionAsync(string localPath, string name);
		/// <summary>
		/// These three lookups share the same path and search-string signature and the same DTO
		/// result, but only GetCadObject has an async counterpart.
		/// </summary>
		Task<CadObjectDto> GetCadObjectAsync(string localPath, string searchString);
		CadObjectDto FindCadObject(string localPath, string searchString);
		CadObjectDto GetCadObject(string localPath, string searchString);
		List<CADVar> GetVariables(string fileName);
		/// <summary>
		/// Both events carry a string payload; each Subscribe method below has an Unsubscribe
		/// counterpart taking the same IntPtr handle.
		/// </summary>
		event EventHandler<string> MeasuresCompleted;
		event EventHandler<string> ObjectsSelected;
		ValueTask UnsubscribeGettingMeasuresAsync(IntPtr handle);
		ValueTask SubscribeGettingMeasuresAsync(IntPtr handle);
		ValueTask UnsubscribeSelectObjectsAsync(IntPtr handle);
		ValueTask SubscribeSelectObjectsAsync(IntPtr handle);
		CadRoughnessDto GetCadRoughness(string draftFileName, string searchString);
		ValueTask<CadRoughnessDto> GetCadRoughnessAsync(string draftFileName, string searchString);
		CadMeasureDto GetMeasures(string documentFileName, string[] searchStrings, string measuredParameter);
		ValueTask<CadMeasureDto> GetMeasuresAsync(string documentFileName, string[] searchStrings, string measuredParameter);
		/// <summary>
		/// The remaining members act on a control given by its handle and return no data.
		/// </summary>
		void SelectObjects(IntPtr controlHandle, AssemblyItemDto[] items);
		ValueTask SelectObjectsAsync(IntPtr controlHandle, AssemblyItemDto[] items);
		ValueTask ChangeTreeAsync(IntPtr controlHandle, string configurationString);
		ValueTask ShowStepTextPreview(IntPtr controlHandle, string str);
	}
}
