/*
 * Carries extended data from a base procedure over to its copy. It builds a map from each base
 * GUID to the GUID of the matching element in the copy, then hands that map to the copy's extended
 * data adapter. Elements are paired by position: states, their branches, and the type-specific
 * children of delivery, parametrization, stage changing, sign and access changing states.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal static class ProcedureCopyManager
	{
		public static void UpdateExtendedParameters(ProcedureReferenceObject newProcedure, ProcedureReferenceObject baseProcedure)
		{
			// Does nothing when either procedure is null or both are the same procedure.
			if (newProcedure == null || baseProcedure == null || newProcedure.Guid == baseProcedure.Guid) return;

			var guidsDic = new Dictionary<Guid, Guid> { { baseProcedure.Guid, newProcedure.Guid } };

			var oldPStates = baseProcedure.ProcedureStates;
			var newPStates = newProcedure.ProcedureStates;

			var oldPStateGuids = oldPStates.Select(s => s.Guid).ToArray();
			var newPStateGuids = newPStates.Select(s => s.Guid).ToArray();

			// States are paired by index, which relies on the copy listing its states in the same
			// order. The first map entry pairs the two procedures themselves.
			for (var i = 0; i < oldPStateGuids.Length; i++) guidsDic.Add(oldPStateGuids[i], newPStateGuids[i]);

			for (var i = 0; i < oldPStates.Length; i++)
			{
				var oldPState = oldPStates[i];
				var newPState = newPStates[i];

				var b1 = oldPState.StateBranches.Select(b => b.Guid).ToArray();
				var b2 = newPState.StateBranches.Select(b => b.Guid).ToArray();

				// ContainsKey skips GUIDs that are already mapped, so a child reached from two
				// states is added once and keeps its first pairing.
				for (var k = 0; k < b1.Length; k++) if (!guidsDic.ContainsKey(b1[k])) guidsDic.Add(b1[k], b2[k]);

				if (oldPState is DeliveryObject d1)
				{
					var o1 = d1.Messages.Select(o => o.Guid).ToArray();
					var o2 = ((DeliveryObject)newPState).Messages.Select(o => o.Guid).ToArray();
					for (var k = 0; k < o1.Length; k++) if (!guidsDic.ContainsKey(o1[k])) guidsDic.Add(o1[k], o2[k]);
				}

				if (oldPState is ParametrizationObject p1)
				{
					var o1 = p1.ChangedParameters.Select(o => o.Guid).ToArray();
					var o2 = ((ParametrizationObject)newPState).ChangedParameters.Select(o => o.Guid).ToArray();
					for (var k = 0; k < o1.Length; k++) if (!guidsDic.ContainsKey(o1[k])) guidsDic.Add(o1[k], o2[k]);
				}

				if (oldPState is StageChangingObject sc1)
				{
					var o1 = sc1.ChangedStages.Select(s => s.Guid).ToArray();
					var o2 = ((StageChangingObject)newPState).ChangedStages.Select(s => s.Guid).ToArray();
					for (var k = 0; k < o1.Length; k++) if (!guidsDic.ContainsKey(o1[k])) guidsDic.Add(o1[k], o2[k]);
				}

				if (oldPState is SignObject s1)
				{
					var o1 = s1.Signs.Select(s => s.Guid).ToArray();
					var o2 = ((SignObject)newPState).Signs.Select(s => s.Guid).ToArray();
					for (var k = 0; k < o1.Length; k++) if (!guidsDic.ContainsKey(o1[k])) guidsDic.Add(o1[k], o2[k]);
				}

				// A state that is not access changing ends this iteration; the braced block below
				// runs only for the access-changing case.
				if (!(oldPState is ChangingAccessObject c1)) continue;
				{
					var o1 = c1.GetChangingAccesses().Select(s => s.Guid).ToArray();
					var o2 = ((ChangingAccessObject)newPState).GetChangingAccesses().Select(s => s.Guid).ToArray();
					for (var k = 0; k < o1.Length; k++) if (!guidsDic.ContainsKey(o1[k])) guidsDic.Add(o1[k], o2[k]);
				}
			}

			var pc = newProcedure.Changing;

			// BeginChanges and EndChanges run only when the copy was not already being edited, so
			// an edit session the caller opened stays open.
			if (!pc) newProcedure.BeginChanges(false);

			newProcedure.ExtendedDataAdapter.ReplaceExtendedData(baseProcedure, guidsDic);
			newProcedure.ClearExtendedDataAdapter();

			if (!pc) newProcedure.EndChanges();
		}
	}
}
