using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // The project's schedule optimizer (DecisionSearch.OptimizeOneProject): it places the works of a
    // project on their resources' calendars so that no resource is used above its capacity and every
    // link holds, and keeps the shortest plan it finds. It runs on the optimizer's own model, without
    // a session.
    public class DecisionSearchTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 0, 0);

        // One machine can't run both works at once, so one follows the other (8 + 4 hours); a
        // machine of capacity 2 runs them side by side (the longer one's 8 hours).
        [Theory]
        [InlineData(1, 12)]
        [InlineData(2, 8)]
        public void WorksShareAResourceUpToItsCapacity(int capacity, int hours)
        {
            var resource = new Resource("Machine", 1, capacity, Guid.NewGuid(), Calendar.AlwaysWork);
            var first = NewWork("First", 8, resource);
            var second = NewWork("Second", 4, resource);
            var project = Optimize(first, second);

            Assert.Equal(TimeSpan.FromHours(hours), project.Duration);
            if (capacity == 1)
            {
                var ordered = new[] { first, second }.OrderBy(x => x.StartTime).ToArray();
                Assert.True(ordered[1].StartTime >= ordered[0].EndTime);
            }
        }

        // A finish-to-start link holds though the works use different resources: the slave starts
        // when its master ends.
        [Fact]
        public void EndToStartLinkOrdersTheWorks()
        {
            var first = NewWork("First", 3, new Resource("Lathe", 1, 1, Guid.NewGuid(), Calendar.AlwaysWork));
            var second = NewWork("Second", 2, new Resource("Mill", 1, 1, Guid.NewGuid(), Calendar.AlwaysWork));
            new WorkLink(WorkLinkType.EndToStart, first, second, TimeSpan.Zero, Guid.NewGuid()).AddToWorks();

            var project = Optimize(first, second);

            Assert.Equal(first.EndTime, second.StartTime);
            Assert.Equal(TimeSpan.FromHours(5), project.Duration);
        }

        // A start-to-finish link with no delay: the slave finishes when its master starts, so the
        // works run one after the other (2 + 3 hours).
        [Fact]
        public void StartToEndLinkEndsTheSlaveWhenItsMasterStarts()
        {
            var first = NewWork("First", 3, new Resource("Lathe", 1, 1, Guid.NewGuid(), Calendar.AlwaysWork));
            var second = NewWork("Second", 2, new Resource("Mill", 1, 1, Guid.NewGuid(), Calendar.AlwaysWork));
            new WorkLink(WorkLinkType.StartToEnd, first, second, TimeSpan.Zero, Guid.NewGuid()).AddToWorks();

            var project = Optimize(first, second);

            Assert.Equal(first.StartTime, second.EndTime);
            Assert.Equal(TimeSpan.FromHours(5), project.Duration);
        }

        private static Project Optimize(params Work[] works)
        {
            var project = new Project(1, "Plan", works.ToList(), Guid.NewGuid(), Calendar.AlwaysWork);
            var totalInfo = new TotalInfo(new List<Project> { project });

            var optimization = DecisionSearch.OptimizeOneProject(project, totalInfo, new Random(1),
                new DecisionSearchUserParameters(1, 1, 0.1, 10, 0, 1));
            var validation = optimization.Prepare(new ProgressCounter(1), CancellationToken.None);
            Assert.False(validation.HasError);
            optimization.TryRunIterations(50, new ProgressCounter(50), CancellationToken.None);
            optimization.AcceptOptimizationResult();
            return project;
        }

        private static Work NewWork(string name, int hours, Resource resource)
        {
            var work = new Work(TimeSpan.FromHours(hours), name, 1, Guid.NewGuid()) { StartTime = Start };
            work.ResourceUsages.Add(new ResourceUsage(work, resource, 1, Guid.NewGuid(), false));
            return work;
        }
    }
}
