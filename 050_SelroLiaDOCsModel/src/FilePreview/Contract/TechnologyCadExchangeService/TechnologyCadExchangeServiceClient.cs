/*
 * Declares the client side of a remote service that answers queries about CAD files and drives
 * selection in a control identified by a handle. Each operation appears twice: an abstract
 * ValueTask method that a derived class implements to perform the call, and a virtual synchronous
 * twin that passes that method and its arguments to TaskSyncCall.Execute and returns the result.
 * Both twins carry the same AttachedTo operation name. Data that is pushed rather than requested
 * reaches callers through three events, which only derived classes can fire, via the protected
 * Raise methods.
 */
#pragma warning disable
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService
{
	/// <summary>
	/// Предоставляет функциональность доступа к сервису TechnologyCadExchangeService на клиенте
	/// </summary>
	public abstract class TechnologyCadExchangeServiceClient : SelroLia.DOCs.RPC.Services.ServiceClient
	{
		/// <summary>
		/// Static description shared by every instance: the fully qualified contract name, the
		/// short service name, per-session instance mode and buffered transfer mode. As a get-only
		/// auto-property with an initializer, it is built once for the type and cannot be replaced
		/// afterwards.
		/// </summary>
		public static SelroLia.DOCs.RPC.Services.ServiceInfo Info { get; } = new SelroLia.DOCs.RPC.Services.ServiceInfo(
			"SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService",
			"TechnologyCadExchangeService",
			SelroLia.DOCs.RPC.Services.InstanceMode.PerSession,
			SelroLia.DOCs.RPC.Services.TransferMode.Buffered);

		/// <summary>
		/// Takes one file name and an array of search strings and yields a list of CadObjectDto.
		/// How the call travels is left to the derived class. The context argument defaults to
		/// null, so callers may omit it, as with every operation here.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjects")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto>> GetCadObjectsAsync(System.String documentFileName, System.String[] searchStrings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Single-string lookup: one file name and one search string yield one CadDimensionDto, not
		/// a list.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadDimension")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadDimensionDto> GetCadDimensionAsync(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Besides the file name and search strings, this takes measuredParameter as a string. The
		/// whole array produces a single CadMeasureDto rather than one result per search string.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetMeasures")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadMeasureDto> GetMeasuresAsync(System.String documentFileName, System.String[] searchStrings, System.String measuredParameter, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// The property being requested is described by a CadObjectPropertyDto, the same type as
		/// the answer, together with the object it belongs to.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjectProperty")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto> GetCadObjectPropertyAsync(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto objectInfo, SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto propertyInfo, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Returns all properties of the given object as a list. Its items have the same type that
		/// the single-property lookup above takes as its propertyInfo input.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjectProperties")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto>> GetCadObjectPropertiesAsync(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto objectInfo, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// The first parameter is named draftFileName, not documentFileName. Otherwise the shape
		/// matches the dimension lookup: one file and one search string yield one DTO.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadRoughness")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadRoughnessDto> GetCadRoughnessAsync(System.String draftFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// The string array names the structure element types to collect. All matches come back
		/// inside one CadStructureDto rather than as a list.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadStructureElements")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadStructureDto> GetCadStructureElementsAsync(System.String draftFileName, System.String[] structureElementTypes, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// FindCadObject and GetCadObject below have identical signatures and both return one
		/// CadObjectDto. Only the operation name in their AttachedTo attribute differs, so the
		/// method chosen decides which remote operation runs.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindCadObject")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto> FindCadObjectAsync(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObject")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto> GetCadObjectAsync(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Needs only the file name and returns every variable as a list of CadVariableDto.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetVariables")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadVariableDto>> GetVariablesAsync(System.String draftFileName, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Despite the Get prefix, this completes with no value. The caller learns only that the
		/// call finished or failed.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetTextTable")]
		public abstract System.Threading.Tasks.ValueTask GetTextTableAsync(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto cadObjectInfo, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// File-based selection by search string. Unlike SelectObjects below, it takes no control
		/// handle.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SelectObject")]
		public abstract System.Threading.Tasks.ValueTask SelectObjectAsync(System.String draftFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Handle-based selection: the controlHandle IntPtr and the AssemblyItemDto array are
		/// passed through as given.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SelectObjects")]
		public abstract System.Threading.Tasks.ValueTask SelectObjectsAsync(System.IntPtr controlHandle, SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.AssemblyItemDto[] items, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Each Subscribe operation in this class has a matching Unsubscribe operation with the
		/// same parameter list, keyed only by the control handle.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeSelectObjects")]
		public abstract System.Threading.Tasks.ValueTask SubscribeSelectObjectsAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeSelectObjects")]
		public abstract System.Threading.Tasks.ValueTask UnsubscribeSelectObjectsAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeGettingMeasures")]
		public abstract System.Threading.Tasks.ValueTask SubscribeGettingMeasuresAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeGettingMeasures")]
		public abstract System.Threading.Tasks.ValueTask UnsubscribeGettingMeasuresAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Sends a configuration string along with the handle. Nothing is returned.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("ChangeTree")]
		public abstract System.Threading.Tasks.ValueTask ChangeTreeAsync(System.IntPtr controlHandle, System.String configuration, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Sends a text string for the handle. Like ChangeTree, it returns nothing.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("ShowStepText")]
		public abstract System.Threading.Tasks.ValueTask ShowStepTextAsync(System.IntPtr controlHandle, System.String text, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// This is the only handle-keyed operation that returns data: a list of CadObjectDto.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSelectionAllObjects")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto>> GetSelectionAllObjectsAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Fragments are identified by Guid values, unlike the other selection calls, which use
		/// strings or AssemblyItemDto items.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetSelectionFragments")]
		public abstract System.Threading.Tasks.ValueTask SetSelectionFragmentsAsync(System.IntPtr controlHandle, System.Guid[] guids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeGettingCADSelection")]
		public abstract System.Threading.Tasks.ValueTask SubscribeGettingCADSelectionAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeGettingCADSelection")]
		public abstract System.Threading.Tasks.ValueTask UnsubscribeGettingCADSelectionAsync(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);

		/// <summary>
		/// Protected, so only derived classes can construct a client. The settings go to the
		/// ServiceClient base unchanged, and this class sets no other state of its own.
		/// </summary>
		protected TechnologyCadExchangeServiceClient(SelroLia.DOCs.RPC.Client.ClientSettings settings) : base(settings)
		{
		}


		/// <summary>
		/// The method group GetCadObjectsAsync becomes the delegate given to TaskSyncCall.Execute,
		/// followed by the arguments in the async signature's order with context last. Because the
		/// async method is abstract, the call always reaches the derived implementation. Being
		/// virtual, the wrapper may itself be overridden.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjects")]
		public virtual System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto> GetCadObjects(System.String documentFileName, System.String[] searchStrings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadObjectsAsync, documentFileName, searchStrings, context);
		}

		/// <summary>
		/// Same pattern: the dimension result from the async method is returned as-is.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadDimension")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadDimensionDto GetCadDimension(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadDimensionAsync, documentFileName, searchString, context);
		}

		/// <summary>
		/// All three inputs plus context are forwarded in order. Swapping searchStrings and
		/// measuredParameter would not compile, because their types differ.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetMeasures")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadMeasureDto GetMeasures(System.String documentFileName, System.String[] searchStrings, System.String measuredParameter, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetMeasuresAsync, documentFileName, searchStrings, measuredParameter, context);
		}

		/// <summary>
		/// Both DTOs are forwarded unchanged. The returned property DTO comes from the async
		/// implementation.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjectProperty")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto GetCadObjectProperty(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto objectInfo, SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto propertyInfo, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadObjectPropertyAsync, objectInfo, propertyInfo, context);
		}

		/// <summary>
		/// Returns the list produced by the async implementation.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjectProperties")]
		public virtual System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto> GetCadObjectProperties(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto objectInfo, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadObjectPropertiesAsync, objectInfo, context);
		}

		/// <summary>
		/// Forwards draftFileName and searchString in that order. Both are strings, so an
		/// accidental swap would still compile.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadRoughness")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadRoughnessDto GetCadRoughness(System.String draftFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadRoughnessAsync, draftFileName, searchString, context);
		}

		/// <summary>
		/// Returns the single CadStructureDto produced for the requested element types.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadStructureElements")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadStructureDto GetCadStructureElements(System.String draftFileName, System.String[] structureElementTypes, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadStructureElementsAsync, draftFileName, structureElementTypes, context);
		}

		/// <summary>
		/// Wraps FindCadObjectAsync, not GetCadObjectAsync. Keeping each wrapper tied to its own
		/// async method preserves the distinction between the two lookups.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindCadObject")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto FindCadObject(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(FindCadObjectAsync, documentFileName, searchString, context);
		}

		/// <summary>
		/// Wraps GetCadObjectAsync, matching its AttachedTo name.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObject")]
		public virtual SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto GetCadObject(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetCadObjectAsync, documentFileName, searchString, context);
		}

		/// <summary>
		/// Only the file name and context are forwarded.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetVariables")]
		public virtual System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadVariableDto> GetVariables(System.String draftFileName, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetVariablesAsync, draftFileName, context);
		}

		/// <summary>
		/// Void wrapper: Execute is used as a statement, since the async method yields no value.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetTextTable")]
		public virtual void GetTextTable(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto cadObjectInfo, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(GetTextTableAsync, cadObjectInfo, context);
		}

		/// <summary>
		/// Void wrapper. Both arguments are strings, so their order matters.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SelectObject")]
		public virtual void SelectObject(System.String draftFileName, System.String searchString, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SelectObjectAsync, draftFileName, searchString, context);
		}

		/// <summary>
		/// Forwards the handle and the item array unchanged.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SelectObjects")]
		public virtual void SelectObjects(System.IntPtr controlHandle, SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.AssemblyItemDto[] items, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SelectObjectsAsync, controlHandle, items, context);
		}

		/// <summary>
		/// Blocks until the subscribe call finishes, so the caller returns only after the derived
		/// implementation has completed it.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeSelectObjects")]
		public virtual void SubscribeSelectObjects(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SubscribeSelectObjectsAsync, controlHandle, context);
		}

		/// <summary>
		/// Mirror of SubscribeSelectObjects, with the same single handle argument.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeSelectObjects")]
		public virtual void UnsubscribeSelectObjects(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(UnsubscribeSelectObjectsAsync, controlHandle, context);
		}

		/// <summary>
		/// Void wrapper around SubscribeGettingMeasuresAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeGettingMeasures")]
		public virtual void SubscribeGettingMeasures(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SubscribeGettingMeasuresAsync, controlHandle, context);
		}

		/// <summary>
		/// Void wrapper around UnsubscribeGettingMeasuresAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeGettingMeasures")]
		public virtual void UnsubscribeGettingMeasures(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(UnsubscribeGettingMeasuresAsync, controlHandle, context);
		}

		/// <summary>
		/// Forwards the handle, then the configuration string.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("ChangeTree")]
		public virtual void ChangeTree(System.IntPtr controlHandle, System.String configuration, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(ChangeTreeAsync, controlHandle, configuration, context);
		}

		/// <summary>
		/// Forwards the handle, then the text.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("ShowStepText")]
		public virtual void ShowStepText(System.IntPtr controlHandle, System.String text, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(ShowStepTextAsync, controlHandle, text, context);
		}

		/// <summary>
		/// Returns the list from GetSelectionAllObjectsAsync as the synchronous result.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSelectionAllObjects")]
		public virtual System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto> GetSelectionAllObjects(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetSelectionAllObjectsAsync, controlHandle, context);
		}

		/// <summary>
		/// Forwards the Guid array unchanged.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetSelectionFragments")]
		public virtual void SetSelectionFragments(System.IntPtr controlHandle, System.Guid[] guids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SetSelectionFragmentsAsync, controlHandle, guids, context);
		}

		/// <summary>
		/// Void wrapper around SubscribeGettingCADSelectionAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeGettingCADSelection")]
		public virtual void SubscribeGettingCADSelection(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(SubscribeGettingCADSelectionAsync, controlHandle, context);
		}

		/// <summary>
		/// Void wrapper around UnsubscribeGettingCADSelectionAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeGettingCADSelection")]
		public virtual void UnsubscribeGettingCADSelection(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Client.ClientCallContext context = null)
		{
			TaskSyncCall.Execute(UnsubscribeGettingCADSelectionAsync, controlHandle, context);
		}

		/// <summary>
		/// Public event with a string payload. Outside code can attach handlers but cannot raise
		/// it; raising goes through RaiseSelectionCompleted.
		/// </summary>
		public event System.EventHandler<System.String> SelectionCompleted;

		/// <summary>
		/// Lets a derived class publish a string to SelectionCompleted subscribers. The string is
		/// passed to handlers unchanged.
		/// </summary>
		protected void RaiseSelectionCompleted(System.String data)
		{
			// The null-conditional Invoke does nothing when no handler is attached. Handlers run
			// synchronously on the calling thread, with this client as the sender.
			SelectionCompleted?.Invoke(this, data);
		}

		/// <summary>
		/// Second string event, raised only through RaiseMeasuresCompleted.
		/// </summary>
		public event System.EventHandler<System.String> MeasuresCompleted;

		/// <summary>
		/// Lets a derived class publish a string to MeasuresCompleted subscribers.
		/// </summary>
		protected void RaiseMeasuresCompleted(System.String data)
		{
			// With no subscribers, nothing happens. Otherwise every handler receives this client
			// and the same string.
			MeasuresCompleted?.Invoke(this, data);
		}

		/// <summary>
		/// Unlike the two string events, this one carries an array of CadObjectDto.
		/// </summary>
		public event System.EventHandler<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto[]> CADSelectionChanged;

		/// <summary>
		/// The array reference is handed to handlers as given, so each handler sees the same array
		/// instance.
		/// </summary>
		protected void RaiseCADSelectionChanged(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto[] data)
		{
			// Null-conditional raise: nothing happens when no handler is attached.
			CADSelectionChanged?.Invoke(this, data);
		}
	}
}
