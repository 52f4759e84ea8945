/*
 * Checks that every event handler reachable from the procedure being created passes validation.
 * The walk covers the procedure, its states and their branches, plus the procedures stored by
 * process-initiation states, and each procedure is entered once. Handlers that expose an
 * expression are gathered for one combined validation, while the others are validated one by one.
 * Each macro handler's macro also has its lock state checked once. All failures go into one list,
 * which becomes the rule's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using ReferenceObject = SelroLia.DOCs.Model.References.ReferenceObject;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public sealed class ProcedureEventHandlerRule : Rule<CreateProcessContext>
	{
		public static readonly Guid RuleGuid = new Guid( "0F5BD764-9103-4B4B-971F-B0F0684DABA5" );
		public sealed override Guid Guid => RuleGuid;
		public sealed override String Name => Texts.Rules_ProcedureEventHandlerRule_Name;
		public sealed override String Comment => Texts.Rules_ProcedureEventHandlerRule_Comment;
		
		public sealed override CheckRuleResult CheckRule( CreateProcessContext context )
		{
			// Проверка на null параметров
			if( context == null )
				return CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( CreateProcessContext ) ) );
			if( context.Procedure == null )
				return CheckRuleResult.Get( new NullReferenceObjectResultDetail( nameof( context.Procedure ) ) );
			
			// checkedItems holds both procedure Guids and macro Guids. It is shared by every
			// recursive call, so cycles between procedures stop and each macro is lock-checked
			// only once.
			List<FailureRuleResultDetail> fails = new List<FailureRuleResultDetail>();
			HashSet<Guid> checkedItems = new HashSet<Guid>();
			List<HandlerCodeData> handlerDataList = new List<HandlerCodeData>();
			CheckHandlers( context, context.Procedure, fails, checkedItems, handlerDataList );
			if(handlerDataList.Count > 0)
			{
				// The gathered expressions are validated together first. Only when that combined
				// check finds errors is each handler revalidated on its own to find the failing
				// ones, so a clean batch costs a single validation.
				if(MultiProcessMacroExpression.Validate( handlerDataList.Select( d => d.Expression ) ).HasErrors)
				{
					foreach(HandlerCodeData handlerData in handlerDataList)
					{
						MacroValidationResults macroValidate = handlerData.Handler.Validate( context );
						if(macroValidate.HasErrors)
						{
							fails.Add( new ProcedureEventHandlerResultDetail( handlerData.Handler, handlerData.ReferenceObject, macroValidate ) );
						}
					}
				}
			}
			
			return CheckRuleResult.Get( fails );
		}
		
		/// <summary>
		/// A null procedure, or one whose Guid is already in checkedItems, ends this branch of the
		/// walk. For example, if procedure A initiates B and B initiates A again, A is visited only
		/// once.
		/// </summary>
		private static void CheckHandlers(
			CreateProcessContext context,
			ProcedureReferenceObject procedure,
			List<FailureRuleResultDetail> fails,
			HashSet<Guid> checkedItems,
			List<HandlerCodeData> handlerDataList )
		{
			if(procedure == null || !checkedItems.Add( procedure.Guid ))
				return;
			CheckHandlers( context, procedure.ProcessEventHandlers, fails, checkedItems, handlerDataList );
			foreach( StateObject state in procedure.ProcedureStates )
			{
				ProcessInitiationObject processInitiation = state as ProcessInitiationObject;
				// A process-initiation state leads into its stored procedure, which is walked in
				// full before this state's own handlers.
				if( processInitiation != null )
					CheckHandlers( context, processInitiation.StorageProcedure, fails, checkedItems, handlerDataList );
				CheckHandlers( context, state.ProcessEventHandlers, fails, checkedItems, handlerDataList );
				foreach( BranchObject branch in state.StateBranches )
					CheckHandlers( context, branch.ProcessEventHandlers, fails, checkedItems, handlerDataList );
			}
		}

		private static void CheckHandlers(
			CreateProcessContext context,
			IEnumerable<ProcessEventHandlerCollection> handlers,
			List<FailureRuleResultDetail> fails,
			HashSet<Guid> checkedItems,
			List<HandlerCodeData> handlerDataList )
		{
			foreach( ProcessEventHandlerCollection handlerCollection in handlers )
			{
				if( handlerCollection.Count == 0 )
					continue;
				foreach( ProcessEventHandler handler in handlerCollection )
				{
					// Handlers with an expression are deferred to the combined validation in
					// CheckRule; those without one are validated here right away.
					ProcessMacroExpression expression = handler.GetExpressionForValidate();
					if(expression != null)
					{
						handlerDataList.Add( new HandlerCodeData( handler, handlerCollection.ReferenceObject, expression ) );
					}
					else
					{
						MacroValidationResults macroValidate = handler.Validate( context );
						if(macroValidate.HasErrors)
						{
							fails.Add( new ProcedureEventHandlerResultDetail( handler, handlerCollection.ReferenceObject, macroValidate ) );
						}
					}
					
					ProcessEventMacroHandler macroHandler = handler as ProcessEventMacroHandler;
					if(macroHandler != null)
					{
						Macro macro = macroHandler.Macro;
						// Add returns false for a macro seen before, so a macro shared by several
						// handlers produces at most one lock-state detail.
						if(macro != null && checkedItems.Add( macro.Guid ))
						{
							RuleMainParameterManager.CheckLockState( macro, fails );
						}
					}
					
				}
			}
		}

		/// <summary>
		/// Pairs a deferred handler with the object that owns its collection, so a later failure
		/// detail can name that procedure, state or branch.
		/// </summary>
		private sealed class HandlerCodeData
		{
			public HandlerCodeData(
				ProcessEventHandler handler,
				ReferenceObject referenceObject,
				ProcessMacroExpression expression)
			{
				Handler = handler;
				ReferenceObject = referenceObject;
				Expression = expression;
			}
			
			public ProcessEventHandler Handler { get; }

			public ReferenceObject ReferenceObject { get; }
			
			public ProcessMacroExpression Expression { get; }
			
			public override String ToString() => Handler.ToString();
		}
	}
}
