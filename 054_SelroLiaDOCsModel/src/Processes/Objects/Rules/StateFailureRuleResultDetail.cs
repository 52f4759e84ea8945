/*
 * Base for failure details tied to one state of a procedure. It builds the detail name from the
 * state and its owning procedure, and keeps both the state and the procedure.
 */
using System;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	internal abstract class StateFailureRuleResultDetail : FailureRuleResultDetail
	{
		public StateFailureRuleResultDetail(StateObject state, DetailTypes type)
			: this(state, string.Empty, type)
		{
		}

		/// <summary>
		/// GetName runs inside the base call, so a null state throws ArgumentNullException before
		/// state.OwnerProcedure is read below.
		/// </summary>
		public StateFailureRuleResultDetail(StateObject state,
			string text, DetailTypes type)
			: base(GetName(state), text, type)
		{
			Procedure = state.OwnerProcedure;
			State = state;
		}

		public ProcedureReferenceObject Procedure { get; }

		public StateObject State { get; }

		private static string GetName(StateObject state)
		{
			if (state == null)
			{
				throw new ArgumentNullException(nameof(state));
			}

			return string.Format(Resources.Strings.Texts.StateFailureRuleDetailNameFormat, state, state.OwnerProcedure);
		}
	}
}
