/*
 * Loads a procedure together with the data needed to work with it. This covers its own fields, its
 * states with their document links, executors and branches, then extra data for each kind of
 * state. Procedures started by subprocess states are loaded recursively. A set of visited
 * procedure ids is shared across the recursion, so each procedure is handled once and a cycle of
 * procedures starting each other ends. The sync and async paths take the same steps in the same
 * order. Fill, FillMin and FillStatesParameters are the reusable field lists both paths build
 * their settings from.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public static class ProcedureLoadSettings
	{
		/// <summary>
		/// Each top-level call starts with a fresh visited set, so separate calls do not affect
		/// each other.
		/// </summary>
		public static void Load(ProcedureReferenceObject procedure) => Load(procedure, new HashSet<int>());

		public static ValueTask LoadAsync(ProcedureReferenceObject procedure, CancellationToken token = default) =>
			LoadAsync(procedure, new HashSet<int>(), true, token);

		/// <summary>
		/// needLoadProcedure is false on recursive calls, because the caller has already
		/// batch-loaded those procedures with the full Fill settings.
		/// </summary>
		static void Load(ProcedureReferenceObject procedure, HashSet<int> checkedProcedures, bool needLoadProcedure = true)
		{
			// HashSet.Add returns false for an id already present. A procedure reached a second
			// time, for example A starts B and B starts A, therefore returns at once. A null
			// procedure also returns without error.
			if (procedure == null || !checkedProcedures.Add(procedure.Id))
			{
				return;
			}

			LoadSettings loadSettings;

			if (needLoadProcedure)
			{
				loadSettings = new LoadSettings(procedure.Reference.ParameterGroup);
				Fill(loadSettings);
				procedure.Load(loadSettings);
			}

			// These second settings hold no procedure fields, only the states relation and what
			// hangs from it.
			loadSettings = new LoadSettings(procedure.Reference.ParameterGroup);

			RelationLoadSettings statesLoadSettings = loadSettings.AddRelation(ProcedureReferenceObject.RelationKeys.ProcedureStates);
			// The states' parameter group is kept so that each per-kind load below builds its
			// settings against the states, not the procedure.
			ParameterGroup statesGroup = statesLoadSettings.Relation;
			statesLoadSettings.CheckLink(WorkObject.Relations.Documents, false);
			statesLoadSettings.AddRelation(WorkObject.Relations.Executors).TakeStaticReference();
			FillStatesParameters(statesLoadSettings);

			statesLoadSettings.AddRelation(StateObject.Groups.Branches);

			// This must finish before ProcedureStates is read by the OfType queries below.
			RelationTree.Fill(procedure, loadSettings);

			// Each kind of state is loaded in one batch over all states of that kind, and a kind
			// with no states is skipped.
			List<SignObject> signStates = procedure.ProcedureStates.OfType<SignObject>().ToList();
			if (signStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddRelation(SignObject.Groups.Signs)
					.AddRelation(SignReferenceObject.Relations.User)
					.TakeStaticReference();
				RelationTree.Fill(signStates, loadSettings);
				// The property is read only so the connection fetches the signature types. The
				// value itself is discarded.
				_ = statesGroup.Connection.SignatureTypes;
			}

			List<StageChangingObject> stageChangedStates = procedure.ProcedureStates.OfType<StageChangingObject>().ToList();
			if (stageChangedStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddRelation(StageChangingObject.Groups.ChangedStages);
				RelationTree.Fill(stageChangedStates, loadSettings);
				_ = statesGroup.Connection.Stages;
			}

			List<DeliveryObject> deliveryStates = procedure.ProcedureStates.OfType<DeliveryObject>().ToList();
			if (deliveryStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddRelation(DeliveryObject.Groups.Messages)
					.AddRelation(StateMailObject.Relations.Adressees)
					.TakeStaticReference();
				RelationTree.Fill(deliveryStates, loadSettings);
			}

			List<ProcessInitiationObject> subprocessStates = procedure.ProcedureStates.OfType<ProcessInitiationObject>().ToList();
			if (subprocessStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddParameters(
					ProcessInitiationObject.Fields.IsWait,
					ProcessInitiationObject.Fields.IndependentRun,
					ProcessInitiationObject.Fields.UsingRoles);
				loadSettings.AddRelation(ProcessInitiationObject.Groups.TransitionStateMap);

				RelationLoadSettings subprocedureLoadSettings = loadSettings.AddRelation(ProcessInitiationObject.Relations.Procedure);
				// For a reference that is not a slave, the subprocedure relation is given the same
				// reference as its static reference.
				if (!procedure.Reference.IsSlave)
				{
					subprocedureLoadSettings.StaticReference = procedure.Reference;
				}

				// Linked subprocedures get the same full field set as the top-level procedure.
				Fill(subprocedureLoadSettings);

				RelationTree
					.Load(subprocessStates, loadSettings);

				// States without a stored procedure yield null and are dropped here.
				List<ProcedureReferenceObject> subprocessProcedures = subprocessStates
					.Select(s => s.StorageProcedure)
					.Where(p => p!=null)
					.ToList();

				if (subprocessProcedures.Count > 0)
				{
					// VariablesData is part of FillMin and so of Fill, and it serves as the sign
					// that a procedure already has its fields. If even one lacks it, the whole
					// list is loaded in one batch. For example, with three subprocedures of which
					// one is missing VariablesData, there is one batch load of all three, then
					// three recursive calls.
					if (subprocessProcedures.Any(p => !p.ParameterValues.IsLoaded(ProcedureReferenceObject.FieldKeys.VariablesData)))
					{
						RelationTree.Load(subprocessProcedures, subprocedureLoadSettings, false, false);
					}

					foreach (ProcedureReferenceObject proc in subprocessProcedures)
					{
						// The recursion shares checkedProcedures, so a subprocedure visited
						// earlier anywhere in the tree is skipped.
						Load(proc, checkedProcedures, false);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the synchronous Load. The token is passed to every await, and
		/// ConfigureAwait(false) keeps continuations off the captured context.
		/// </summary>
		static async ValueTask LoadAsync(
			ProcedureReferenceObject procedure,
			HashSet<int> checkedProcedures,
			bool needLoadProcedure = true,
			CancellationToken token = default)
		{
			if (procedure == null || !checkedProcedures.Add(procedure.Id))
			{
				return;
			}

			LoadSettings loadSettings;

			if (needLoadProcedure)
			{
				loadSettings = new LoadSettings(procedure.Reference.ParameterGroup);
				Fill(loadSettings);
				await procedure.LoadAsync(loadSettings, token).ConfigureAwait(false);
			}

			loadSettings = new LoadSettings(procedure.Reference.ParameterGroup);

			RelationLoadSettings statesLoadSettings = loadSettings.AddRelation(ProcedureReferenceObject.RelationKeys.ProcedureStates);
			ParameterGroup statesGroup = statesLoadSettings.Relation;
			statesLoadSettings.CheckLink(WorkObject.Relations.Documents, false);
			statesLoadSettings.AddRelation(WorkObject.Relations.Executors).TakeStaticReference();
			FillStatesParameters(statesLoadSettings);

			statesLoadSettings.AddRelation(StateObject.Groups.Branches);

			await RelationTree.FillAsync(procedure, loadSettings, token: token).ConfigureAwait(false);

			List<SignObject> signStates = procedure.ProcedureStates.OfType<SignObject>().ToList();
			if (signStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddRelation(SignObject.Groups.Signs)
					.AddRelation(SignReferenceObject.Relations.User)
					.TakeStaticReference();
				await RelationTree.FillAsync(signStates, loadSettings, token: token).ConfigureAwait(false);
				// The async counterpart of reading SignatureTypes, and its result is discarded in
				// the same way.
				await statesGroup.Connection.GetSignatureTypesAsync(token).ConfigureAwait(false);
			}

			List<StageChangingObject> stageChangedStates = procedure.ProcedureStates.OfType<StageChangingObject>().ToList();
			if (stageChangedStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddRelation(StageChangingObject.Groups.ChangedStages);
				await RelationTree.FillAsync(stageChangedStates, loadSettings, token: token).ConfigureAwait(false);
				// Fetches the connection's stages, matching the discarded Stages read in the
				// synchronous path.
				await statesGroup.Connection.GetStagesAsync(token).ConfigureAwait(false);
			}

			List<DeliveryObject> deliveryStates = procedure.ProcedureStates.OfType<DeliveryObject>().ToList();
			if (deliveryStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddRelation(DeliveryObject.Groups.Messages)
					.AddRelation(StateMailObject.Relations.Adressees)
					.TakeStaticReference();
				await RelationTree.FillAsync(deliveryStates, loadSettings, token: token).ConfigureAwait(false);
			}

			var subprocessStates = procedure.ProcedureStates.OfType<ProcessInitiationObject>().ToList();
			if (subprocessStates.Count > 0)
			{
				loadSettings = new LoadSettings(statesGroup);
				loadSettings.AddParameters(
					ProcessInitiationObject.Fields.IsWait,
					ProcessInitiationObject.Fields.IndependentRun,
					ProcessInitiationObject.Fields.UsingRoles);
				loadSettings.AddRelation(ProcessInitiationObject.Groups.TransitionStateMap);

				var subprocedureLoadSettings = loadSettings.AddRelation(ProcessInitiationObject.Relations.Procedure);
				if (!procedure.Reference.IsSlave)
				{
					subprocedureLoadSettings.StaticReference = procedure.Reference;
				}

				Fill(subprocedureLoadSettings);

				await RelationTree
					.LoadAsync(subprocessStates, loadSettings, token: token)
					.ConfigureAwait(false);

				var subprocessProcedures = subprocessStates
					.Select(s => s.StorageProcedure)
					.Where(p => p != null)
					.ToList();

				if (subprocessProcedures.Count > 0)
				{
					if (subprocessProcedures.Any(p => !p.ParameterValues.IsLoaded(ProcedureReferenceObject.FieldKeys.VariablesData)))
					{
						await RelationTree
							.LoadAsync(subprocessProcedures, subprocedureLoadSettings, false, false, token: token)
							.ConfigureAwait(false);
					}

					foreach (ProcedureReferenceObject proc in subprocessProcedures)
					{
						// Subprocedures are awaited one at a time, so the shared HashSet, which is
						// not thread-safe, is never touched by two branches at once.
						await LoadAsync(proc, checkedProcedures, false, token).ConfigureAwait(false);
					}
				}
			}
		}

		/// <summary>
		/// Builds on FillMin, so any settings filled here also include VariablesData, which the
		/// subprocedure check relies on.
		/// </summary>
		public static void Fill(LoadSettings loadSettings)
		{
			FillMin(loadSettings);

			loadSettings.AddParameters(
				ProcedureReferenceObject.FieldKeys.EventHandlersData,
				ProcedureReferenceObject.FieldKeys.DialogsData,
				ProcedureReferenceObject.FieldKeys.VariableTemplatesData,
				ProcedureReferenceObject.FieldKeys.ProcessName,
				ProcedureReferenceObject.FieldKeys.UseWhiteList,
				ProcedureReferenceObject.FieldKeys.UsingRoles,
				ProcedureReferenceObject.FieldKeys.RunCondition,
				ProcedureReferenceObject.FieldKeys.DontReRunOnObjects,
				ProcedureReferenceObject.FieldKeys.IsShowWizard,
				ProcedureReferenceObject.FieldKeys.ShowRoutingPage,
				ProcedureReferenceObject.FieldKeys.ShowResultPage,
				ProcedureReferenceObject.FieldKeys.CanChangeAttachments);

			// The three procedure links are registered through CheckLink with false rather than
			// added as relations.
			loadSettings.CheckLink(ProcedureReferenceObject.RelationKeys.Administrators, false);
			loadSettings.CheckLink(ProcedureReferenceObject.RelationKeys.RunExceptUsers, false);
			loadSettings.CheckLink(ProcedureReferenceObject.RelationKeys.Documents, false);
		}

		/// <summary>
		/// This is the smallest field set, used on its own where the full Fill list is not needed.
		/// </summary>
		public static void FillMin(LoadSettings loadSettings)
		{
			loadSettings.AddParameters(
				ProcedureReferenceObject.FieldKeys.TaskSendMode,
				ProcedureReferenceObject.FieldKeys.RecordCommenstInTask,
				ProcedureReferenceObject.FieldKeys.IsDebugMode,
				ProcedureReferenceObject.FieldKeys.VariablesData);
		}

		/// <summary>
		/// Fields from several state classes go into one settings object, because the states
		/// relation returns states of every kind together.
		/// </summary>
		public static void FillStatesParameters(LoadSettings statesLoadSettings)
		{
			statesLoadSettings.AddParameters(
				WorkObject.Fields.UsingRoles,
				WorkObject.Fields.CheckExecutorType,
				WorkObject.Fields.CancelBranch,
				WorkObject.Fields.ExecuterProvider,
				WorkObject.Fields.NoExecutorException,
				ExceptionObject.Fields.UseRoles,
				ConditionBranchingObject.Fields.DefaultBranch,
				ConditionBranchingObject.Fields.ConditionString);
		}
	}
}
