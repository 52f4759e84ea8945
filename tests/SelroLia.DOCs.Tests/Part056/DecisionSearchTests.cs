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
    // project on their resources' calendars so that no resource is used above its capacity, and
    // keeps the shortest plan it finds. It runs on the optimizer's own model, without a session.
    public class DecisionSearchTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 0, 0);

        [Fact]
        public void TwoWorksOnOneResourceAreSequenced()
        {
            var resource = new Resource("Machine", 1, 1, Guid.NewGuid(), Calendar.AlwaysWork);
            var first = NewWork("First", TimeSpan.FromHours(8), resource);
            var second = NewWork("Second", TimeSpan.FromHours(4), resource);
            var project = new Project(1, "Plan", new List<Work> { first, second }, Guid.NewGuid(), Calendar.AlwaysWork);
            var totalInfo = new TotalInfo(new List<Project> { project });

            var optimization = DecisionSearch.OptimizeOneProject(project, totalInfo, new Random(1),
                new DecisionSearchUserParameters(1, 1, 0.1, 10, 0, 1));
            var validation = optimization.Prepare(new ProgressCounter(1), CancellationToken.None);
            Assert.False(validation.HasError);
            optimization.TryRunIterations(50, new ProgressCounter(50), CancellationToken.None);
            optimization.AcceptOptimizationResult();

            // One machine can't run both at once: one follows the other, and the plan lasts 12 hours.
            var ordered = new[] { first, second }.OrderBy(x => x.StartTime).ToArray();
            Assert.True(ordered[1].StartTime >= ordered[0].EndTime, $"{ordered[0].StartTime}-{ordered[0].EndTime} / {ordered[1].StartTime}-{ordered[1].EndTime}");
            Assert.Equal(TimeSpan.FromHours(12), project.Duration);
        }

        private static Work NewWork(string name, TimeSpan timeUsage, Resource resource)
        {
            var work = new Work(timeUsage, name, 1, Guid.NewGuid()) { StartTime = Start };
            work.ResourceUsages.Add(new ResourceUsage(work, resource, 1, Guid.NewGuid(), false));
            return work;
        }
    }
}
