/*
 * Starts business processes for macros and completes their waiting steps. Run looks up a
 * non-linear business procedure, builds its start context (optionally through a caller-supplied
 * dialog callback), applies a variables template and explicit variables, and creates the process.
 * RunLinear either creates a blank linear procedure or copies a named prototype. It then hands the
 * procedure to a dialog callback, or saves, checks in, validates and starts it itself, calling
 * EventContext.RemoveProcedure if validation fails or an exception escapes. Complete resolves a
 * process, one of its active actions and an optional solution by id, Guid or name, then exits the
 * waiting state. If the macro context holds a proxy executor, Complete forwards the request to it
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Interfaces;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel
{
	public sealed class BusinessProcessesAccessor : IBusinessProcessesAccessor
	{
		/// <summary>
		/// Default factory for the start context; Run falls back to it when no dialog is requested
		/// or the callback's result is not a CreateWorkflowContext.
		/// </summary>
		public static CreateWorkflowContext CreateRunBusinessProcessContext(ProcedureReferenceObject procedure, IEnumerable<ReferenceObject> objects, IEnumerable<ReferenceObject> appendantObjects, StateObject beginState = null)
		{
			return new CreateWorkflowContext(procedure, objects, appendantObjects, beginState);
		}

		public bool Run(MacroContext context, string name, IEnumerable<ReferenceObject> objects, IEnumerable<ReferenceObject> appendantObjects, Dictionary<string, object> variables, bool showDialog, string variablesTemplate, string begin, Func<ReferenceObject, IEnumerable<ReferenceObject>, IEnumerable<ReferenceObject>, ReferenceObject, object> createRunBusinessProcessContext)
		{
			// The name may be a Guid or a procedure name; with a non-linear type argument,
			// FindProcedure's name filter excludes linear procedures.
			BusinessProcedureReferenceObject businessProcedureReferenceObject = FindProcedure<BusinessProcedureReferenceObject>(new ProceduresReference(context.Connection), name);
			// Returns false rather than throwing when the procedure is missing, has a nonzero
			// LockState, or is linear; linear procedures are handled by RunLinear.
			if (businessProcedureReferenceObject == null || businessProcedureReferenceObject.LockState != 0 || businessProcedureReferenceObject.Class.IsLinearBusinessProcedure)
			{
				return false;
			}
			// A null or blank begin leaves stateObject null, and it is passed to the context
			// unchanged; only states inheriting the Begin type can match.
			StateObject stateObject = FindState(businessProcedureReferenceObject, begin, StateTypes.Keys.Begin);
			// The callback's result is cast with as, so a null or differently typed return falls
			// through to the default context below and the process still starts.
			CreateWorkflowContext createWorkflowContext = ((!showDialog) ? null : (createRunBusinessProcessContext(businessProcedureReferenceObject, objects, appendantObjects, stateObject) as CreateWorkflowContext));
			if (createWorkflowContext == null)
			{
				createWorkflowContext = CreateRunBusinessProcessContext(businessProcedureReferenceObject, objects, appendantObjects, stateObject);
			}
			// Runs after the context exists because SetVariables reads the context's procedure and
			// its variable collection.
			SetVariables(context, createWorkflowContext, variablesTemplate, variables);
			return businessProcedureReferenceObject.CreateProcess(createWorkflowContext);
		}

		public bool RunLinear(MacroContext context, string prototypeName, IEnumerable<ReferenceObject> objects, bool showDialog, Func<ReferenceObject, IEnumerable<ReferenceObject>, bool> showLinearBusinessProcessDialog)
		{
			ProceduresReference proceduresReference = new ProceduresReference(context.Connection);
			ProceduresType linearBusinessProcedure = proceduresReference.Classes.LinearBusinessProcedure;
			if (linearBusinessProcedure == null)
			{
				return false;
			}
			ProceduresReference prototypesReference = proceduresReference.Prototypes as ProceduresReference;
			LinearBusinessProcedureReferenceObject linearBusinessProcedureReferenceObject;
			// Only null forces the dialog path with a freshly created procedure; an empty or blank
			// name goes to FindProcedure, returns null and makes the method return false.
			if (prototypeName == null)
			{
				showDialog = true;
				linearBusinessProcedureReferenceObject = proceduresReference.CreateReferenceObject(linearBusinessProcedure) as LinearBusinessProcedureReferenceObject;
			}
			else
			{
				LinearBusinessProcedureReferenceObject prototype = FindProcedure<LinearBusinessProcedureReferenceObject>(prototypesReference, prototypeName);
				if (prototype == null)
				{
					return false;
				}
				// The prototype is copied into the main procedures reference and the new object is
				// cast directly, unlike the as-cast in the other branch.
				linearBusinessProcedureReferenceObject = (LinearBusinessProcedureReferenceObject)proceduresReference.CopyReferenceObject(prototype).GetNewObject(prototype);
			}
			// Guards both branches: creation may yield null through the as-cast, and the resulting
			// class must be a linear business procedure.
			if (linearBusinessProcedureReferenceObject == null || !linearBusinessProcedureReferenceObject.Class.IsLinearBusinessProcedure)
			{
				return false;
			}
			if (showDialog)
			{
				// On the dialog path the callback's result is returned as is; none of the
				// permission, save, check-in or validation steps below run.
				return showLinearBusinessProcessDialog(linearBusinessProcedureReferenceObject, objects);
			}
			User user = context.Connection.ClientView.GetUser();
			// The run permission is checked only on the direct-run path.
			if (!linearBusinessProcedureReferenceObject.CanUserRunProcess(user))
			{
				return false;
			}
			try
			{
				// The procedure name is set from the user and the first object, or from null when
				// objects is null or empty.
				linearBusinessProcedureReferenceObject.SetProcedureName(user, (objects != null) ? objects.FirstOrDefault() : null);
				// Changes are committed through the save set when the procedure has one, otherwise
				// on the object itself, before the check-in below.
				if (linearBusinessProcedureReferenceObject.SaveSet != null)
				{
					linearBusinessProcedureReferenceObject.SaveSet.EndChanges();
				}
				else
				{
					linearBusinessProcedureReferenceObject.EndChanges();
				}
				Desktop.Desktop.CheckIn(linearBusinessProcedureReferenceObject, Resources.Strings.Texts.RunLinearBusinessProcessText, false);
				CreateWorkflowContext createWorkflowContext = new CreateWorkflowContext(linearBusinessProcedureReferenceObject, objects);
				// RunLinearRules are added to the context's own rules so that ValidateData checks
				// them too.
				createWorkflowContext.AdditionalRules.AddRange(RulesManager.RunLinearRules);
				if (!createWorkflowContext.ValidateData())
				{
					// The procedure has already been saved and checked in, so it is removed before
					// returning false.
					EventContext.RemoveProcedure(linearBusinessProcedureReferenceObject);
					return false;
				}
				return linearBusinessProcedureReferenceObject.CreateProcess(createWorkflowContext);
			}
			catch
			{
				// The same cleanup runs for any exception, which is then rethrown with its
				// original stack.
				EventContext.RemoveProcedure(linearBusinessProcedureReferenceObject);
				throw;
			}
		}

		/// <summary>
		/// Tries a Guid first, where any object in the reference is accepted if it casts to
		/// TProcedure. Otherwise it filters by exact name and returns the first of at most one
		/// result.
		/// </summary>
		private static TProcedure FindProcedure<TProcedure>(ProceduresReference reference, string name) where TProcedure : BusinessProcedureReferenceObject
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return null;
			}
			Guid result;
			if (Guid.TryParse(name, out result))
			{
				return reference.Find(result) as TProcedure;
			}
			ParameterGroup parameterGroup = reference.ParameterGroup;
			ProceduresType linearBusinessProcedure = reference.Classes.LinearBusinessProcedure;
			// True when TProcedure is the linear type or derives from it; for example, Run passes
			// BusinessProcedureReferenceObject, giving false and an IsNotInheritFrom term.
			bool flag = typeof(TProcedure).IsInherit<LinearBusinessProcedureReferenceObject>();
			// A linear lookup cannot match when no linear class exists, so it ends early; for
			// non-linear lookups the class term is simply omitted.
			if (flag && linearBusinessProcedure == null)
			{
				return null;
			}
			using (Filter filter = new Filter(parameterGroup))
			{
				filter.Terms.AddTerm(parameterGroup[ProcedureReferenceObject.FieldKeys.Name], ComparisonOperator.Equal, name);
				if (linearBusinessProcedure != null)
				{
					filter.Terms.AddTerm(parameterGroup[SystemParameterType.Parent], flag ? ComparisonOperator.IsInheritFrom : ComparisonOperator.IsNotInheritFrom, linearBusinessProcedure);
				}
				// The result count is capped at one, so if several procedures share the name only
				// one of them is returned.
				return reference.Find(filter, 1).FirstOrDefault() as TProcedure;
			}
		}

		/// <summary>
		/// With a Guid, the state is looked up directly and then checked against stateType. With a
		/// name, ProcedureStates is scanned for the first state of that type with an equal name. A
		/// blank name yields null.
		/// </summary>
		private static StateObject FindState(BusinessProcedureReferenceObject procedure, string name, Guid stateType)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return null;
			}
			Guid result;
			if (Guid.TryParse(name, out result))
			{
				StateObject stateObject = procedure.FindState(result);
				if (stateObject != null && stateObject.Class.IsInherit(stateType))
				{
					return stateObject;
				}
				return null;
			}
			return procedure.ProcedureStates.FirstOrDefault((StateObject s) => s.Class.IsInherit(stateType) && s.Name == name);
		}

		private static void SetVariables(MacroContext context, CreateWorkflowContext processContext, string variablesTemplate, Dictionary<string, object> variables)
		{
			// Uses IsNullOrEmpty, so a whitespace-only template name still causes a lookup, which
			// matches only a template with exactly that name.
			bool hasTemplateName = !string.IsNullOrEmpty(variablesTemplate);
			bool hasVariables = !ICollectionExtensions.IsNullOrEmpty(variables);
			if (!hasTemplateName && !hasVariables)
			{
				return;
			}
			ProcessVariableCollectionContext procedure = new ProcessVariableCollectionContext(processContext.Procedure);
			// Values are written into the collection tied to this procedure; if there is none,
			// nothing is set.
			ProcessVariableCollection relatedCollection = processContext.Variables.GetRelatedCollection(procedure);
			if (relatedCollection == null)
			{
				return;
			}
			if (hasTemplateName)
			{
				// The template is applied before the explicit variables, so an entry in variables
				// overrides a template value of the same name. Unknown template or variable names
				// are skipped silently.
				VariablesTemplate template = processContext.Procedure.VariableTemplates.FirstOrDefault((VariablesTemplate t) => t.Name == variablesTemplate);
				if (template != null)
				{
					foreach (ProcessVariable variable in template.Variables)
					{
						ProcessVariable processVariable = relatedCollection[variable.Name];
						if (processVariable != null)
						{
							// The stored value is converted through GetRealValue with the macro
							// context rather than assigned raw.
							processVariable.Value = processVariable.GetRealValue(context, variable.Value);
						}
					}
				}
			}
			if (!hasVariables)
			{
				return;
			}
			foreach (KeyValuePair<string, object> variable2 in variables)
			{
				ProcessVariable processVariable2 = relatedCollection[variable2.Key];
				if (processVariable2 != null)
				{
					processVariable2.Value = processVariable2.GetRealValue(context, variable2.Value);
				}
			}
		}

		public void Complete(MacroContext context, string processName, string stateName, string solutionName, IEnumerable<ReferenceObject> objects, string comment)
		{
			// With a proxy executor present, the raw arguments are forwarded under the
			// "BusinessProcesses.Complete" key and nothing is resolved locally.
			if (context["IMacroProxyExecutor"] is IMacroProxyExecutor macroProxyExecutor)
			{
				macroProxyExecutor.Run("BusinessProcesses.Complete", new Dictionary<string, object>
				{
					{ "process", processName },
					{ "state", stateName },
					{ "solution", solutionName },
					{ "objects", objects },
					{ "comment", comment }
				});
				return;
			}
			// A blank processName throws ArgumentNullException from FindProcess; a process that is
			// not found throws InvalidOperationException.
			ProcessReferenceObject procesRef = FindProcess(context, processName) ?? throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Texts.ObjectNotFoundFormat, processName, SelroLia.DOCs.Resources.Strings.Texts.ProcessesCategoryNameText));
			// Yields the first active action whose current state matches, or both parts null.
			var (activeActionReferenceObject, stateObject) = FindActiveAction(context, procesRef, stateName);
			if (activeActionReferenceObject == null || stateObject == null)
			{
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Texts.ObjectNotFoundFormat, stateName, Resources.Strings.Texts.ActiveActionsReference));
			}
			User user = context.Connection.ClientView.GetUser();
			// Only wait-action and wait-notification states can be completed; any other state
			// class throws NotImplementedException carrying its class name.
			if (!(stateObject is WaitActionObject waitActionObject))
			{
				if (!(stateObject is WaitNotificationObject waitNotificationObject))
				{
					throw new NotImplementedException(stateObject.Class.Name);
				}
				using ExitWaitNotificationContextData exitWaitNotificationContextData = new ExitWaitNotificationContextData(waitNotificationObject, activeActionReferenceObject, user)
				{
					Comment = comment
				};
				// Objects are passed on only when non-empty, each wrapped by ObjectInfo.Create;
				// unlike the wait-action branch, there is no fallback to the active action's data.
				if (!IEnumerableExtensions.IsNullOrEmpty(objects))
				{
					exitWaitNotificationContextData.NextObjects = objects.Select((ReferenceObject ro) => ObjectInfo.Create(ro, true, true)).ToList();
				}
				if (!string.IsNullOrWhiteSpace(solutionName))
				{
					// The solution is optional; when named but not found this throws, and when
					// found its Guid selects the transition.
					BranchObject branchObject = FindSolution(context, stateObject, solutionName) ?? throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Texts.ObjectNotFoundFormat, solutionName, Resources.Strings.Texts.SolutionsText));
					exitWaitNotificationContextData.TransitionGuids.Add(branchObject.Guid);
				}
				// The context data is disposed by the using declaration when the method returns,
				// after Exit has run.
				exitWaitNotificationContextData.State.Exit(exitWaitNotificationContextData);
				return;
			}
			// Only null triggers the fallback to the active action's own objects; an empty
			// sequence is passed as is.
			if (objects == null)
			{
				objects = activeActionReferenceObject.GetData().GetReferenceObjects();
			}
			using ExitWaitActionContextData exitWaitActionContextData = new ExitWaitActionContextData(waitActionObject, activeActionReferenceObject, user, objects)
			{
				Comment = comment
			};
			if (!string.IsNullOrWhiteSpace(solutionName))
			{
				BranchObject branchObject = FindSolution(context, stateObject, solutionName) ?? throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Texts.ObjectNotFoundFormat, solutionName, Resources.Strings.Texts.SolutionsText));
				exitWaitActionContextData.TransitionGuids.Add(branchObject.Guid);
			}
			exitWaitActionContextData.State.Exit(exitWaitActionContextData);
		}

		/// <summary>
		/// An integer string is always treated as an id and never tried as a Guid or name; for
		/// example, "42" looks up id 42 even if a process is named "42".
		/// </summary>
		private static ProcessReferenceObject FindProcess(MacroContext context, string process)
		{
			if (string.IsNullOrWhiteSpace(process))
			{
				throw new ArgumentNullException("process");
			}
			Reference reference = context.GetReference(SystemParameterGroups.Processes.ToString());
			if (int.TryParse(process, out var id))
			{
				return reference.Find(id) as ProcessReferenceObject;
			}
			if (Guid.TryParse(process, out var guid))
			{
				return reference.Find(guid) as ProcessReferenceObject;
			}
			ParameterGroup parameterGroup = reference.ParameterGroup;
			using Filter filter = new Filter(parameterGroup);
			filter.Terms.AddTerm(parameterGroup[ProcessReferenceObject.Fields.Name], ComparisonOperator.Equal, process);
			return reference.Find(filter, 1, true).FirstOrDefault() as ProcessReferenceObject;
		}

		/// <summary>
		/// Searches only the states of the process's current active actions, in the same id, Guid,
		/// name order; name matching is exact and case-sensitive.
		/// </summary>
		private static (ActiveActionReferenceObject, StateObject) FindActiveAction(MacroContext context, ProcessReferenceObject process, string stateName)
		{
			if (string.IsNullOrWhiteSpace(stateName))
			{
				throw new ArgumentNullException("stateName");
			}
			if (int.TryParse(stateName, out var id))
			{
				foreach (ActiveActionReferenceObject activeAction in process.ActiveActions)
				{
					if (activeAction.TryGetState() is StateObject stateObject && stateObject.Id == id)
					{
						return (activeAction, stateObject);
					}
				}
			}
			else if (Guid.TryParse(stateName, out var guid))
			{
				foreach (ActiveActionReferenceObject activeAction in process.ActiveActions)
				{
					if (activeAction.TryGetState() is StateObject stateObject && stateObject.Guid == guid)
					{
						return (activeAction, stateObject);
					}
				}
			}
			else
			{
				foreach (ActiveActionReferenceObject activeAction in process.ActiveActions)
				{
					if (activeAction.TryGetState() is StateObject stateObject && stateObject.Name.Value == stateName)
					{
						return (activeAction, stateObject);
					}
				}
			}
			return (null, null);
		}

		/// <summary>
		/// Searches the state's branches in the same id, Guid, name order and returns null when
		/// none match, which Complete turns into an exception.
		/// </summary>
		private static BranchObject FindSolution(MacroContext context, StateObject state, string solutionName)
		{
			if (string.IsNullOrWhiteSpace(solutionName))
			{
				throw new ArgumentNullException("solutionName");
			}
			if (int.TryParse(solutionName, out var id))
			{
				return state.StateBranches.FirstOrDefault((BranchObject b) => b.Id == id);
			}
			if (Guid.TryParse(solutionName, out var guid))
			{
				return state.StateBranches.FirstOrDefault((BranchObject b) => b.Guid == guid);
			}
			return state.StateBranches.FirstOrDefault((BranchObject b) => b.Name.Value == solutionName);
		}
	}
}
