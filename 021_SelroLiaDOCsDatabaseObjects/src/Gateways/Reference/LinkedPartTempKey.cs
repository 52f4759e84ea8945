/*
 * Describes a group of linked parts by whether the source object is Partial, a set of rule
 * parameter ids and a rules map.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference {
	internal sealed class LinkedPartTempKey {
		public LinkedPartTempKey(TempDataObject data, HashSet<int> ruleParameters, IDictionary<int, int> rules) {
			// Partial is read once here; later changes to data.ObjectState do not update it.
			Partial = data.ObjectState.HasFlag(ReferenceDataObject.States.Partial);
			RuleParameters = ruleParameters;
			Rules = rules;
		}

		public bool Partial { get; }

		public HashSet<int> RuleParameters { get; }

		public IDictionary<int, int> Rules { get; }

		/// <summary>
		/// Compares Partial and the parameter ids as sets, so order does not matter; Rules is
		/// ignored.
		/// </summary>
		public bool Equals(LinkedPartTempKey other) {
			return other.Partial == Partial && other.RuleParameters.SetEquals(RuleParameters);
		}

		public override string ToString() {
			return String.Format("Parameters:{0} Partial:{1}", RuleParameters.Count, Partial);
		}
	}
}
