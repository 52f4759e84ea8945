/*
 * Checks that DependenciesCollection finds links by master, slave and type, and that it keeps its
 * index current when links change or are removed. Each test builds three links A→B, B→C and A→C,
 * each of a different type, using a small IDependency stub. The second test edits one link and
 * raises its ParameterChanged event before querying again, so the query results show the link
 * re-indexed.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Utils;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // The project manager's dependency index (DependenciesCollection): its services (comply, collisions,
    // critical path) ask it for the links of a task by master, slave and type; it runs without a session.
    public class DependenciesCollectionTests
    {
        /// <summary>
        /// Fresh ids each run; only their identity matters to the queries.
        /// </summary>
        private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();

        /// <summary>
        /// Stub with zero delays whose ShiftDate returns its input, so only Id, master, slave and
        /// type affect the collection.
        /// </summary>
        private sealed class Link : IDependency
        {
            public Link(Guid master, Guid slave, DependencyType type)
            {
                MasterTask = master;
                SlaveTask = slave;
                Type = type;
            }

            public Guid Id { get; } = Guid.NewGuid();
            public Guid MasterTask { get; set; }
            public Guid SlaveTask { get; set; }
            public DependencyType Type { get; set; }
            public bool UseDelay => false;
            public bool CanUseDelayRange => false;
            public TimeSpan MinDelay => TimeSpan.Zero;
            public TimeSpan MaxDelay => TimeSpan.Zero;
            public int MinDelayInStep => 0;
            public int MaxDelayInStep => 0;
            public event ParameterChangedEventHandler ParameterChanged;
            public DateTime ShiftDate(DateTime source, bool isMaxShift, bool changeMaster = false) => source;
            public void SetDelay(DateTime beginDate, DateTime endDate) { }
            public void Delete() { }
            public void RaiseChanged() => ParameterChanged?.Invoke(this, new ParameterChangedEventArgs(null));
        }

        private static (DependenciesCollection, Link ab, Link bc, Link ac) Build()
        {
            var ab = new Link(A, B, DependencyType.FinishToStart);
            var bc = new Link(B, C, DependencyType.StartToStart);
            var ac = new Link(A, C, DependencyType.ParentToChild);
            var collection = new DependenciesCollection();
            collection.AddRange(new IDependency[] { ab, bc, ac });
            return (collection, ab, bc, ac);
        }

        [Fact]
        public void Where_SelectsByMasterSlaveAndType_OrUnitesAndIntersects()
        {
            var (links, ab, bc, ac) = Build();

            // Assert.Equal compares sequences element by element, so with order set, ab must come
            // before ac.
            Assert.Equal(new IDependency[] { ab, ac }, links.Where(A, null, null, order: true));
            Assert.Equal(new IDependency[] { ac }, links.Where(A, null, DependencyType.ParentToChild));
            // And needs both: master A and slave C match only ac.
            Assert.Equal(new IDependency[] { ac }, links.Where(A, C, null, DependenciesCollection.MasterAndSlaveTaskOperator.And));
            // Or unites master A (ab, ac) with slave C (bc, ac); ac is counted once, giving 3.
            Assert.Equal(3, links.Where(A, C, null, DependenciesCollection.MasterAndSlaveTaskOperator.Or).Count());
            Assert.Equal(new IDependency[] { bc }, links.Where(t => t == DependencyType.StartToStart));
            Assert.True(links.Contains(B, C, DependencyType.StartToStart));
            Assert.False(links.Contains(B, C, DependencyType.FinishToStart));
        }

        [Fact]
        public void ChangedDependency_IsIndexedUnderItsNewTasks_RemovedOneIsGone()
        {
            var (links, ab, bc, _) = Build();

            // Setting SlaveTask alone does not reach the collection; the raised event is what
            // moves ab from slave B to slave C.
            ab.SlaveTask = C;
            ab.RaiseChanged();
            links.Remove(bc);

            // No link has slave B any more, since ab now has slave C.
            Assert.Empty(links.Where(null, B, null));
            Assert.Contains(ab, links.Where(null, C, DependencyType.FinishToStart));
            // Three built, bc removed: 2.
            Assert.Equal(2, links.ToList().Count);
        }
    }
}
