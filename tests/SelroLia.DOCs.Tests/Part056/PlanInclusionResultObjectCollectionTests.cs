using SelroLia.DOCs.Model.Scheduling.PlanInclusionResult;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // The result tree of including positions into a plan (PlanInclusionResultObjectCollection): removing
    // one node promotes its children to roots and takes the node out of the tree, so its parent no longer
    // lists it. The data provider only needs the system session's connection; no reference is read.
    public class PlanInclusionResultObjectCollectionTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly PlanInclusionResultObjectCollection _collection;

        public PlanInclusionResultObjectCollectionTests(SessionRulesTests.SystemSession session) =>
            _collection = new PlanInclusionResultObjectCollection(new PlanInclusionResultDataProvider(session.Connection));

        [Fact]
        public void ARemovedNodeLeavesItsParentsChildren()
        {
            var parent = new PlanPositionInclusionResultObject(_collection);
            var node = new PlanPositionInclusionResultObject(_collection);
            var child = new PlanPositionInclusionResultObject(_collection);
            parent.AddChild(node);
            node.AddChild(child);

            _collection.RemoveObject(node);

            Assert.DoesNotContain(node, parent.Children);
            Assert.Null(node.Parent);
            Assert.Null(child.Parent);
            Assert.Contains(child, _collection.RootObjects);
        }
    }
}
