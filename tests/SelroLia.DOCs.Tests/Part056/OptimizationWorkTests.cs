using System;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // A work of the schedule optimizer's model (Work), built as the model converter builds it: its
    // flags and dates first, then its resource usages.
    public class OptimizationWorkTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 0, 0);

        // A fixed end stays where it was set when a resource is given to the work afterwards.
        [Fact]
        public void AFixedEndStaysWhenAResourceIsAdded()
        {
            var work = new Work(TimeSpan.FromHours(8), "Fixed", 1, Guid.NewGuid()) { StartTime = Start, IsEndFixed = true };
            work.EndTime = Start.AddHours(10);

            work.ResourceUsages.Add(new ResourceUsage(work, new Resource("Lathe", 1, 1, Guid.NewGuid(), Calendar.AlwaysWork), 1, Guid.NewGuid(), false));

            Assert.Equal(Start.AddHours(10), work.EndTime);
        }
    }
}
