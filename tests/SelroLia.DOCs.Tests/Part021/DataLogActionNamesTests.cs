using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging;
using Xunit;

namespace SelroLia.DOCs.Tests.Part021
{
    public class DataLogActionNamesTests
    {
        [Fact]
        public void StoredActionNamesReadBackAsTheirEventTypesAndUnknownNamesAsUndefined()
        {
            // A data log record keeps its action as a name; reading the log turns the name back
            // into the event type, so every logged type must survive the round trip.
            foreach (var type in new[] { DataLogEventType.Create, DataLogEventType.UpdateFromImport, DataLogEventType.CheckoutUndoObject,
                         DataLogEventType.MoveToRecycleBin, DataLogEventType.AddToComposition, DataLogEventType.DeleteVersion })
                Assert.Equal(type, DataLogActionNames.ToLoggedEventType(DataLogActionNames.FromLoggedEventType(type)));

            // The child side of a new link is logged under this name.
            Assert.Equal(DataLogEventType.AddToComposition, DataLogActionNames.ToLoggedEventType("ADD_TO_COMPOSITION"));
            Assert.Equal(DataLogEventType.Undefined, DataLogActionNames.ToLoggedEventType("NO_SUCH_ACTION"));
            Assert.Equal(DataLogActionNames.UndefinedName, DataLogActionNames.FromLoggedEventType(DataLogEventType.FakeType));
        }
    }
}
