/*
 * Defines the shared contract for objects on a procedure chart, plus several separate capability
 * interfaces that such objects can add. Each chart reference object has an edit cycle of
 * BeginChanges, then CancelChanges or EndChanges, and a Changing flag. It also exposes a layer
 * number, name, class and style, and raises Changed. Positioned elements add X, Y, Width and
 * Height parameters. IProcedureWay and IProcedureWayItem describe a link from one item to another
 * inside a procedure, where each item is viewed as either a state or a branch.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

using Native;

using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.ReportList;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Activeds;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Artifacts;
using SelroLia.DOCs.Model.References.Diagrams;
using SelroLia.DOCs.Model.References.DistributedActions.Actions;
using SelroLia.DOCs.Model.References.DynamicProperties;
using SelroLia.DOCs.Model.References.EventViewers;
using SelroLia.DOCs.Model.References.Images;
using SelroLia.DOCs.Model.References.Maps;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.StoragePlaces;
using SelroLia.DOCs.Model.References.Structures;
using SelroLia.DOCs.Model.References.Styles;
using SelroLia.DOCs.Model.References.Tables;
using SelroLia.DOCs.Model.References.TaskInbox;
using SelroLia.DOCs.Model.References.TaskInboxNetwork;
using SelroLia.DOCs.Model.Terms;
using SelroLia.DOCs.Model.Tunnels;
using SelroLia.DOCs.Model.Portal;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Businesses;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Ddl;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Cache;
using SelroLia.DOCs.Model.References.Procedures.Codes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public interface IDefaultProcedureChartReferenceObject
	{
		/// <summary>
		/// When callers omit the argument, reload is true; EndChanges returns a bool result, unlike
		/// CancelChanges.
		/// </summary>
		void BeginChanges( bool reload = true );
		void CancelChanges();
		bool EndChanges();

		bool Changing { get; }

		Int32Parameter LayerNumber { get; }
		StringParameter Name { get; }

		ClassObject Class { get; }

		SchemeElementStyleObject Style { get; set; }

		event EventHandler Changed;
	}

	/// <summary>
	/// Position and size are DoubleParameter objects rather than plain doubles, in the same way
	/// that LayerNumber and Name are parameters.
	/// </summary>
	public interface IDefaultProcedureChartElement : IDefaultProcedureChartReferenceObject
	{
		DoubleParameter X { get; }
		DoubleParameter Y { get; }
		DoubleParameter Width { get; }
		DoubleParameter Height { get; }
	}

	/// <summary>
	/// Combined placements are separate members rather than bit flags, so a location holds exactly
	/// one of these five values.
	/// </summary>
	public enum CommandLocations
	{
		ContextMenu,
		Toolbar,
		ContextMenuAndToolbar,
		ToolbarIcon,
		ContextMenuAndToolbarIcon,
	}

	public interface ISupportStyle
	{
		string StyleAttribute { get; }
		SchemeElementStyleObject Style { get; }
	}
	
	public interface ISupportVariableParameters
	{
		/// <summary>
		/// Returns an array for one parameter Guid. GetParameterValues instead returns every
		/// ParameterValueCollection of the object.
		/// </summary>
		ParameterValue[] GetParameterValue( ReferenceObject ro, Guid parameterGuid );
		ICollection< ParameterValueCollection > GetParameterValues( ReferenceObject ro );
		/// <summary>
		/// Returns the ParameterValueCollection that received the value. Removal takes the same
		/// ProcessParameterInfo as its key.
		/// </summary>
		ParameterValueCollection SetParameterValue( ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value );
		void RemoveParameterValue( ReferenceObject ro, ProcessParameterInfo parameter );
	}

	public interface ISupportRoles
	{
		/// <summary>
		/// Takes a caller-supplied HashSet of Guids and a flag, and returns users as an
		/// IEnumerable, so callers needing several passes should materialize it.
		/// </summary>
		IEnumerable< UserReferenceObject > GetSetRoles( HashSet< Guid > checkedItems, bool isOnlyGeneral );
	}

	public interface ISupportManageAttachments
	{
		BooleanParameter CanChangeAttachments { get; }
	}

	public interface ISupportReplan
	{
		/// <summary>
		/// The two overloads match the two TaskSendMode values: one takes a process mail task and
		/// the other takes an assignment.
		/// </summary>
		bool ReplanExit( ActiveActionReferenceObject activeAction, SelroLia.DOCs.Model.Processes.Mail.ProcessMailTask newMailTask );
		bool ReplanExit( ActiveActionReferenceObject activeAction, References.Assignments.ProcessAssignmentReferenceObject newAssignment );
	}

	public interface ISupportDialogs
	{
		ProcedureReferenceObject Procedure { get; }
		DialogUsingCollection Dialogs { get; }
	}

	public interface ISupportDocuments
	{
		ICollection< ReferenceObject > StorageDocuments { get; }
		Guid DocumentsLinkGuid { get; }
	}

	public interface ISupportIndirectExecutor
	{
		GuidParameter ExecutorProvider { get; }
		void CleanExecutorInformation();
		void SaveCurrentExecutorInformation();
		/// <summary>
		/// Returns a ValueTask, so each call's result should be awaited only once. The cancellation
		/// token defaults to none.
		/// </summary>
		System.Threading.Tasks.ValueTask SaveCurrentExecutorInformationAsync( System.Threading.CancellationToken token = default );
		void RestoreCurrentExecutorInformation();
	}

	/// <summary>
	/// ByDefault is declared first, so it is the zero value of this enum.
	/// </summary>
	public enum SignUpdateModes
	{
		ByDefault,
		UpdateDate,
		UpdateSignature,
	}

	public interface ISupportMacros
	{
		SelroLia.DOCs.Model.References.Macros.Macro GetMacro( Guid linkGuid );
		bool IsMacroLink( Guid linkGuid );
	}

	/// <summary>
	/// Links FromItem to ToItem within the procedure it exposes.
	/// </summary>
	public interface IProcedureWay
	{
		ProcedureReferenceObject Procedure { get; }

		IProcedureWayItem FromItem { get; }
		IProcedureWayItem ToItem { get; }
	}

	public interface IProcedureWayItem
	{
		Guid Guid { get; }

		/// <summary>
		/// IsState tells callers which of AsState and AsBranch is the item's typed view.
		/// </summary>
		StateObject AsState { get; }
		BranchObject AsBranch { get; }

		bool IsState { get; }
	}
}
