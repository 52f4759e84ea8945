/*
 * A state object that chooses between branches using a condition string, with a default-branch
 * guid kept among its parameters. Its validation checks that the default branch and the condition
 * are set, that there are exactly two outgoing branches, and that the default is one of them.
 * ResetEntries and ChangeEntry keep the default-branch guid consistent when branch entries are
 * removed or re-pointed. Each wraps its edit in a change session that it ends or cancels only if
 * the session was not already open when the call began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class ConditionBranchingObject : StateObject
    {
        internal ConditionBranchingObject(StateReference reference) : base(reference)
        {
        }

        public GuidParameter ReferenceGuid => (GuidParameter)ParameterValues[Fields.ReferenceGuid];
        public StringParameter ConditionString => (StringParameter)ParameterValues[Fields.ConditionString];
        public GuidParameter DefaultBranch => (GuidParameter)ParameterValues[Fields.DefaultBranch];
        public Int32Parameter NoObjectsAction => (Int32Parameter)ParameterValues[Fields.NoObjectsAction];

        /// <summary>
        /// Returns Success at once if this object's Guid is already in checkedItems, which stops
        /// repeated or cyclic visits. Otherwise it collects every failure rather than stopping at
        /// the first. Example: an empty default, an empty condition and three branches give three
        /// details. Two branches, neither matching a non-empty default, give one detail.
        /// checkedData is not used here.
        /// </summary>
        internal override CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData)
        {
            if (!checkedItems.Add(Guid))
                return CheckRuleResult.Success;

            var details = new List<FailureRuleResultDetail>();
            var branches = StateBranches;

            var defaultBranchGuid = (Guid)DefaultBranch;
            if (defaultBranchGuid == Guid.Empty)
                details.Add(new EmptyParameterResultDetail(this, DefaultBranch.ParameterInfo));
            if (ConditionString.IsEmpty)
                details.Add(new EmptyParameterResultDetail(this, ConditionString.ParameterInfo));
            // The membership check runs only when there are exactly two branches and the default
            // is non-empty, so an empty default is reported once, not twice.
            if (branches.Length != 2)
                details.Add(new FailureRuleResultDetail(
                    String.Format(Texts.StateFailureRuleDetailNameFormat, this, OwnerProcedure),
                    String.Format(Texts.OutBranchesCountRuleDetailTextFormat, BranchesLink.LinkGroup.Name, 2)));
            else if (defaultBranchGuid != Guid.Empty && !branches.Any(b => b.Guid == defaultBranchGuid))
                details.Add(new FailureRuleResultDetail(
                    String.Format(Texts.StateFailureRuleDetailNameFormat, this, OwnerProcedure),
                    String.Format(Texts.DefaultOutBranchesRuleDetailTextFormat, DefaultBranch.ParameterInfo.Name, BranchesLink.LinkGroup.Name)));
            return CheckRuleResult.Get(details);
        }

        /// <summary>
        /// set holds the entry guids that remain valid; if the default branch is not among them, it
        /// is cleared to Guid.Empty.
        /// </summary>
        public override void ResetEntries(IEnumerable<Guid> set)
        {
            // True only when no session was open on entry, so a session opened by an outer caller
            // is neither ended nor cancelled here.
            var endChanges = !Changing;

            try
            {
                if (!set.Contains((Guid)DefaultBranch))
                {
                    // The session is opened only when a value is actually written; if the default
                    // is still in set, nothing is started.
                    if (!Changing)
                        BeginChanges(false);

                    DefaultBranch.Value = Guid.Empty;
                }

                if (endChanges && Changing)
                    EndChanges();
            }
            catch
            {
                // A session this call opened is cancelled before the exception is rethrown
                // unchanged.
                if (endChanges && Changing)
                    CancelChanges();

                throw;
            }
        }

        /// <summary>
        /// After the base handling, a default branch that pointed at oldGuid is redirected to
        /// newGuid, using the same session ownership as ResetEntries.
        /// </summary>
        public override void ChangeEntry(Guid oldGuid, Guid newGuid)
        {
            base.ChangeEntry(oldGuid, newGuid);
            // This is read after the base call, so a session that is open when the base returns is
            // treated as belonging to the caller and is not ended here.
            var endChanges = !Changing;

            try
            {
                if ((Guid)DefaultBranch == oldGuid)
                {
                    if (!Changing)
                        BeginChanges(false);

                    DefaultBranch.Value = newGuid;
                }

                if (endChanges && Changing)
                    EndChanges();
            }
            catch
            {
                if (endChanges && Changing)
                    CancelChanges();

                throw;
            }
        }

        /// <summary>
        /// Guid keys into ParameterValues behind the typed properties above.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid ReferenceGuid = new Guid("9f3b96b7-a431-4e16-93b5-999dc4f175a9");
            public static readonly Guid ConditionString = new Guid("89719ff1-2573-4853-8690-e10a074da924");
            public static readonly Guid DefaultBranch = new Guid("4edaf4e3-f60c-4c12-a3db-d4da3345dc3a");
            public static readonly Guid NoObjectsAction = new Guid("d83e30e6-bb76-4df0-8cb0-8ffb6a0c2edd");
        }
    }
}
