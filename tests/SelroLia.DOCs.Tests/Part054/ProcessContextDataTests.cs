using System.Collections.Generic;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using Xunit;

namespace SelroLia.DOCs.Tests.Part054
{
    // 054's event context data copied for the next step (the copying constructor, which runs the
    // Copy chain of each class): the objects added to the task on leaving a state go with the copy.
    public class ProcessContextDataTests
    {
        [Fact]
        public void ACopyOfExitStateDataKeepsTheObjectsAddedToTheTask()
        {
            var source = new ExitStateContextData { NextObjects = new List<ObjectInfo> { new ObjectInfo() } };

            var copy = new ExitStateContextData(null, source);

            Assert.False(copy.IsEmptyNextObjects);
            Assert.Same(source.NextObjects, copy.NextObjects);
        }
    }
}
