/*
 * Holds the voting data for an active agreement action. This is a list of solutions, each with a
 * condition type, plus a poll counter and an executor list, all on top of the common active-action
 * data. CopyNew builds a fresh instance through the protected copy constructor, which copies the
 * base data and then rebuilds the solutions from the agreement state. GetSolutionPollMax turns a
 * solution's condition into the number of votes it needs, based on the base class's runtime
 * executor count. The XML hooks add PollCount as an attribute and Solutions and Executors as child
 * elements around the base serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    public class ActiveActionAgreementData : ActiveActionData
    {
        private List<AgreementSolution> _solutions;
        private List<Guid> _executors;


        public ActiveActionAgreementData()
        {
        }

        public ActiveActionAgreementData(ServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Chains to the base copy, which carries neither PollCount nor Executors, so the copy
        /// starts at zero polls with an empty executor list; solutions are then regenerated, and a
        /// state that is not an AgreementObject reaches GenerateNewSolutions as null and throws.
        /// </summary>
        protected ActiveActionAgreementData(EventContext context, StateObject state, ActiveActionAgreementData data)
            : this((ActiveActionData)data)
        {
            GenerateNewSolutions(context, state as AgreementObject);
        }

        protected ActiveActionAgreementData(ActiveActionData data)
            : base(data)
        {
        }


        public List<AgreementSolution> Solutions
        {
            get { return _solutions ?? (_solutions = new List<AgreementSolution>()); }
            // Stores a copy of the assigned list; assigning null makes the next get create a fresh
            // empty list.
            set { _solutions = value?.ToList(); }
        }

        public int PollCount { get; set; }

        /// <summary>
        /// Counts the base RuntimeExecutors, not the Executors list of this class.
        /// </summary>
        public int PollMax => RuntimeExecutors.Count;

        public List<Guid> Executors
        {
            get { return _executors ?? (_executors = new List<Guid>()); }
            set { _executors = value?.ToList(); }
        }

        /// <summary>
        /// With 5 runtime executors, Any needs 1 vote, All needs 5 and SimpleMajority needs 5/2 +
        /// 5%2 = 3; with 4 executors SimpleMajority needs 2 + 0 = 2, and with none both All and
        /// SimpleMajority give 0.
        /// </summary>
        public int GetSolutionPollMax(AgreementSolution solution)
        {
            if (solution == null)
                throw new ArgumentNullException(nameof(solution));

            int result;

            switch ((AgreementSolutionReferenceObject.ConditionTypes)solution.ConditionType)
            {
                case AgreementSolutionReferenceObject.ConditionTypes.Any:
                    result = 1;
                    break;
                case AgreementSolutionReferenceObject.ConditionTypes.All:
                    result = PollMax;
                    break;
                case AgreementSolutionReferenceObject.ConditionTypes.SimpleMajority:
                    result = PollMax / 2 + PollMax % 2;
                    break;
                default:
                    throw new NotImplementedException("ConditionType: " + solution.ConditionType);
            }

            return result;
        }

        public void GenerateNewSolutions(EventContext context, AgreementObject agreement)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (agreement == null)
                throw new ArgumentNullException(nameof(agreement));

            // Clearing first makes the call replace the solutions instead of appending to them.
            Solutions.Clear();

            foreach (AgreementSolutionReferenceObject s in agreement.Solutions)
            {
                // Reads the condition through the event context, falling back to 0 when the field
                // yields no value.
                int conditionType = context.GetValue(s, AgreementSolutionReferenceObject.FieldKeys.Condition, 0);

                AgreementSolution solution = new AgreementSolution
                {
                    SolutionGuid = s.TransitionGuid,
                    ConditionType = conditionType
                };
                Solutions.Add(solution);
            }
        }

        public override ActiveActionData CopyNew(EventContext context, StateObject state)
        {
            return new ActiveActionAgreementData(context, state, this);
        }

        public new static ActiveActionAgreementData CreateFrom(ActiveActionData data)
        {
            return new ActiveActionAgreementData(data);
        }

        protected override void ReadInnerAttributesXml(XmlReader reader)
        {
            // Runs after the base class has read its common attributes from the same element.
            PollCount = reader.GetIntAttribute("PollCount");
        }

        /// <summary>
        /// Called by the base reader after its own elements, so Solutions is expected before
        /// Executors, the order in which WriteInnerElementsXml writes them.
        /// </summary>
        protected override void ReadInnerElementsXml(XmlReader reader)
        {
            if (reader.Name == "Solutions")
                Solutions.AddRange(reader.ReadList<AgreementSolution>());

            if (reader.Name == "Executors")
                Executors.AddRange(reader.ReadGuidList());
        }

        protected override void WriteInnerAttributesXml(XmlWriter writer)
        {
            writer.WriteAttribute("PollCount", PollCount);
        }

        protected override void WriteInnerElementsXml(XmlWriter writer)
        {
            // Each solution is serialized separately with the connection and written as raw outer
            // XML inside the list element.
            writer.WriteList("Solutions", Solutions, s => writer.WriteOuterXml(XmlSerializerManager.Serialize(s, Connection)));
            writer.WriteList("Executors", Executors);
        }
    }
}
