/*
 * Computes state ordering and reachability over a procedure's state graph. GetStatesOrderMap and
 * GetManagedMap hand the procedure's states to graph builders and return their maps, and
 * UpdateOrderMap writes a running order number back onto states. GetManagedStates takes a managed
 * map plus a routing table and collects the begin states the table routes to. From those it walks
 * the map, recursing into sub-procedures started by process initiation states, and finally adds
 * the exception states of every procedure it reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
	public static class ProcedureGraphAnalyzer
	{
		/// <summary>
		/// A null procedure gives an empty map, while a MacroException flagged as cancel gives
		/// null, so callers must tell null apart from empty; any other exception propagates.
		/// </summary>
		public static Dictionary<StateObject, int> GetStatesOrderMap(ProcedureReferenceObject procedure, Func<bool> cancellationToken = null)
		{
			if (procedure == null)
				return new Dictionary<StateObject, int>();

			// A missing token becomes one that never cancels, so the builder can call it without a
			// null check.
			cancellationToken = cancellationToken ?? (() => false);

			try
			{
				var graph = new GraphOrderMap(procedure.ProcedureStates, procedure.IsNew, cancellationToken);

				return graph.OrderMap;
			}
			catch (MacroException ex)
			{
				if (ex.Cancel)
					return null;
				throw;
			}
		}

		/// <summary>
		/// Numbers states 1, 2, 3… in enumeration order, for example current orders 1, 5, 3 become
		/// 1, 2, 3, and only the second and third are edited; nothing happens unless the procedure
		/// is in change mode.
		/// </summary>
		public static void UpdateOrderMap(ProcedureReferenceObject procedure, IEnumerable<StateObject> states)
		{
			if (!procedure.Changing)
				return;

			int order = 0;

			foreach (var state in states)
			{
				++order;

				if (state.SystemFields.Order != order)
				{
					// A state already in change mode is left open for the caller's session; only
					// sessions opened here are ended or cancelled here.
					bool changeIfChanging = !state.Changing;
					if (changeIfChanging)
						state.BeginChanges(false);
					try
					{
						state.SystemFields.Order = order;
						if (changeIfChanging)
							state.EndChanges();
					}
					catch
					{
						// A failure while setting or committing is swallowed after rolling back a
						// session opened here, so the remaining states are still numbered.
						if (changeIfChanging && state.Changing)
							state.CancelChanges();
					}
				}
			}
		}

		/// <summary>
		/// Follows the same null, cancellation and rethrow rules as GetStatesOrderMap.
		/// </summary>
		public static Dictionary<StateObject, IEnumerable<StateObject>> GetManagedMap(ProcedureReferenceObject procedure, bool withExceptions = true, Func<bool> cancellationToken = null)
		{
			if (procedure == null)
				return new Dictionary<StateObject, IEnumerable<StateObject>>();

			cancellationToken = cancellationToken ?? (() => false);

			try
			{
				var graph = new GraphManagedMap(procedure.ProcedureStates, procedure.IsNew, withExceptions, cancellationToken);

				return graph.ManagedMap;
			}
			catch (MacroException ex)
			{
				if (ex.Cancel)
					return null;
				throw;
			}
		}

		public static HashSet<StateObject> GetManagedStates(Dictionary<StateObject, IEnumerable<StateObject>> managedMap, RoutingTable entryPointsTable, out StateObject[] entryPoints, bool onlyMainProcedure = false)
		{
			if (managedMap == null)
				throw new ArgumentNullException(nameof(managedMap));
			if (entryPointsTable == null)
			{
				entryPoints = Array.Empty<StateObject>();

				return new HashSet<StateObject>();
			}

			// Entry points are the non-null targets of transition routing entries whose class is a
			// begin class.
			entryPoints =
				entryPointsTable
					.OfType<TransitionRoutingTableObject>()
					.Select(rto => rto.Value)
					.Where(s => s != null && s.Class.IsBegin)
					.ToArray();

			if (entryPoints.Length == 0)
				return new HashSet<StateObject>();

			var managedStates = new HashSet<StateObject>(entryPoints.Length * 3);
			var checkedItems = new HashSet<Guid>();

			// Entry points themselves join the result only if they appear among the walked map
			// values.
			GetManagedStates(managedMap, managedStates, entryPoints, checkedItems, onlyMainProcedure);
			// Every exception-class key in the map whose owner procedure was reached is added,
			// even if no entry point leads to it.
			var procedures = managedStates.Select(s => s.OwnerProcedure).Distinct().ToArray();

			for (int i = 0; i < procedures.Length; i++)
			{
				var procedure = procedures[i];
				managedStates.AddRange(managedMap.Where(p => p.Key.Class.IsException && p.Key.OwnerProcedure == procedure).Select(p => p.Key));
			}

			return managedStates;
		}

		private static void GetManagedStates(Dictionary<StateObject, IEnumerable<StateObject>> managedMap, HashSet<StateObject> managedStates, IReadOnlyCollection<StateObject> entryPoints, HashSet<Guid> checkedItems, bool onlyMainProcedure = false)
		{
			if (entryPoints.Count == 0)
				return;

			// Entry points are tracked by Guid so that a sub-procedure that starts itself, directly
			// or indirectly, is walked only once from each begin stage.
			var pendingPoints = entryPoints.Where(p => !checkedItems.Contains(p.Guid)).ToArray();
			if (pendingPoints.Length == 0)
				return;

			checkedItems.AddRange(pendingPoints.Select(p => p.Guid));

			var subprocedures = new HashSet<ProcessInitiationObject>();

			foreach (var point in pendingPoints)
			{
				if (managedMap.TryGetValue(point, out var points))
				{
					managedStates.AddRange(points);
					// Process initiation states among the reached states mark sub-procedure
					// starts; the set follows each one once at this level.
					subprocedures.AddRange(points.OfType<ProcessInitiationObject>());
				}
			}

			// Stops after the direct targets, so sub-procedures are not entered.
			if (onlyMainProcedure)
				return;

			foreach (var processInitiation in subprocedures)
			{
				var subprocedure = processInitiation.StorageProcedure;

				if (subprocedure == null)
					continue;

				// Resolves the states named in the initiation's transition map inside the
				// sub-procedure, keeping only the begin states that were found.
				var subprocedureEntryPoints =
					processInitiation
						.TransitionStateMap
						.Select(p => subprocedure.FindState(p.State))
						.Where(s => s != null && s.Class.IsBegin)
						.ToArray();

				GetManagedStates(managedMap, managedStates, subprocedureEntryPoints, checkedItems, onlyMainProcedure);
			}
		}

		/// <summary>
		/// Overload for callers that do not need the resolved entry points.
		/// </summary>
		public static HashSet<StateObject> GetManagedStates(Dictionary<StateObject, IEnumerable<StateObject>> managedMap, RoutingTable entryPointsTable, bool onlyMainProcedure = false)
		{
			return GetManagedStates(managedMap, entryPointsTable, out _, onlyMainProcedure);
		}
	}
}
