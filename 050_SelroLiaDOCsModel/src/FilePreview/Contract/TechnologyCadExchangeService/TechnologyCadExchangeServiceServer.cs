/*
 * Declares the server side of the CAD exchange RPC service: one abstract method per operation,
 * each bound by its AttachedTo name, plus three notify writers for events pushed to the client. A
 * concrete server must implement every method. Each method gets its arguments with a
 * ServerCallContext last and answers with a ValueTask. Operations either read from a CAD document
 * named by its file name and search strings, or act on a control identified by its handle. The
 * host must call the three Setup methods before the server raises events, because each writer
 * property stays null until then.
 */
#pragma warning disable
namespace SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService
{
	/// <summary>
	/// Server side of the TechnologyCadExchangeService contract (see TechnologyCadExchangeServiceClient):
	/// each operation's AttachedTo name matches the client's, and the client's events are raised
	/// through the notify writers the host sets up.
	/// </summary>
	public abstract class TechnologyCadExchangeServiceServer : SelroLia.DOCs.RPC.Services.ServiceServer
	{
		/// <summary>
		/// Read from the client class once, when this type is first used, so both sides describe
		/// the same service.
		/// </summary>
		public static SelroLia.DOCs.RPC.Services.ServiceInfo Info { get; } = TechnologyCadExchangeServiceClient.Info;

		/// <summary>
		/// Returns a ValueTask of a list whose items may be any CadObjectDto subtype, since the
		/// base lists them as KnownType. The AttachedTo string must stay equal to the client's
		/// operation name.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjects")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto>> GetCadObjects(System.String documentFileName, System.String[] searchStrings, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// The result is declared as CadDimensionDto, so an implementation may return a
		/// CadMeasureDto through the KnownType on CadDimensionDto.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadDimension")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadDimensionDto> GetCadDimension(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Takes several search strings and the name of the measured parameter, but returns one
		/// CadMeasureDto, not a list.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetMeasures")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadMeasureDto> GetMeasures(System.String documentFileName, System.String[] searchStrings, System.String measuredParameter, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Both arguments are whole DTOs, the object header and a property description, and the
		/// result is a single property DTO.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjectProperty")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto> GetCadObjectProperty(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto objectInfo, SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto propertyInfo, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Returns the object's properties as a list of CadObjectPropertyDto, whose values travel
		/// as strings.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObjectProperties")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectPropertyDto>> GetCadObjectProperties(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto objectInfo, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadRoughness")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadRoughnessDto> GetCadRoughness(System.String draftFileName, System.String searchString, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadStructureElements")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadStructureDto> GetCadStructureElements(System.String draftFileName, System.String[] structureElementTypes, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// FindCadObject and GetCadObject share the same parameters and result type; only their
		/// AttachedTo names keep them apart on the wire.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindCadObject")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto> FindCadObject(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCadObject")]
		public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto> GetCadObject(System.String documentFileName, System.String searchString, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Returns the draft's variables as CadVariableDto values; zero values and false flags are
		/// left out of each one.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetVariables")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadVariableDto>> GetVariables(System.String draftFileName, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetTextTable")]
		public abstract System.Threading.Tasks.ValueTask GetTextTable(SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto cadObjectInfo, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Completes without a result value, so the caller learns only whether it finished or
		/// failed.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SelectObject")]
		public abstract System.Threading.Tasks.ValueTask SelectObject(System.String draftFileName, System.String searchString, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Works on the control identified by the handle rather than on a file; the items are
		/// AssemblyItemDto values from the product structure.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SelectObjects")]
		public abstract System.Threading.Tasks.ValueTask SelectObjects(System.IntPtr controlHandle, SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.AssemblyItemDto[] items, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Each subscribe and unsubscribe operation takes only a control handle besides the
		/// context, so that handle is what ties a later unsubscribe to an earlier subscribe.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeSelectObjects")]
		public abstract System.Threading.Tasks.ValueTask SubscribeSelectObjects(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeSelectObjects")]
		public abstract System.Threading.Tasks.ValueTask UnsubscribeSelectObjects(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeGettingMeasures")]
		public abstract System.Threading.Tasks.ValueTask SubscribeGettingMeasures(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeGettingMeasures")]
		public abstract System.Threading.Tasks.ValueTask UnsubscribeGettingMeasures(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// The configuration travels as one string, and this contract gives it no structure.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("ChangeTree")]
		public abstract System.Threading.Tasks.ValueTask ChangeTree(System.IntPtr controlHandle, System.String configuration, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("ShowStepText")]
		public abstract System.Threading.Tasks.ValueTask ShowStepText(System.IntPtr controlHandle, System.String text, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Returns a list of CadObjectDto for the control's selection, so the list can hold any of
		/// the listed subtypes.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSelectionAllObjects")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto>> GetSelectionAllObjects(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// The selection is set by fragment GUIDs, the same kind of value that CadFragmentDto and
		/// AssemblyItemDto carry.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetSelectionFragments")]
		public abstract System.Threading.Tasks.ValueTask SetSelectionFragments(System.IntPtr controlHandle, System.Guid[] guids, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("SubscribeGettingCADSelection")]
		public abstract System.Threading.Tasks.ValueTask SubscribeGettingCADSelection(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnsubscribeGettingCADSelection")]
		public abstract System.Threading.Tasks.ValueTask UnsubscribeGettingCADSelection(System.IntPtr controlHandle, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		/// <summary>
		/// Browsable(false) and EditorBrowsable(Never) hide this from designers and IntelliSense;
		/// it exists for the host's wiring.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetupSelectionCompleted(SelroLia.DOCs.RPC.Server.NotifyWriter<System.String> notify)
		{
			// A null writer throws ArgumentNullException and leaves the property as it was; a
			// second call replaces the writer.
			SelectionCompleted = notify ?? throw new System.ArgumentNullException(nameof(notify));
		}

		/// <summary>
		/// Raises the client's SelectionCompleted event; null until the host has called SetupSelectionCompleted.
		/// </summary>
		public SelroLia.DOCs.RPC.Server.NotifyWriter<System.String> SelectionCompleted { get; private set; }

		/// <summary>
		/// Same wiring as for SelectionCompleted: hidden from the designer, null rejected, and a
		/// later call replaces the writer.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetupMeasuresCompleted(SelroLia.DOCs.RPC.Server.NotifyWriter<System.String> notify)
		{
			MeasuresCompleted = notify ?? throw new System.ArgumentNullException(nameof(notify));
		}

		/// <summary>
		/// Raises the client's MeasuresCompleted event; null until the host has called SetupMeasuresCompleted.
		/// </summary>
		public SelroLia.DOCs.RPC.Server.NotifyWriter<System.String> MeasuresCompleted { get; private set; }

		/// <summary>
		/// This writer carries an array of CadObjectDto, so each notification can hold objects of
		/// any CadObjectDto subtype.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetupCADSelectionChanged(SelroLia.DOCs.RPC.Server.NotifyWriter<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto[]> notify)
		{
			// Throws ArgumentNullException on null before assigning, so once set the property is
			// never put back to null.
			CADSelectionChanged = notify ?? throw new System.ArgumentNullException(nameof(notify));
		}

		/// <summary>
		/// Raises the client's CADSelectionChanged event; null until the host has called SetupCADSelectionChanged.
		/// </summary>
		public SelroLia.DOCs.RPC.Server.NotifyWriter<SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto.CadObjectDto[]> CADSelectionChanged { get; private set; }
	}
}
