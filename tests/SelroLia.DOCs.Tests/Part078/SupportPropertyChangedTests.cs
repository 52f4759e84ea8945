using System.Collections.Generic;
using SelroLia.DOCs.UI.Utils.Common.PropertyChanged;
using Xunit;

namespace SelroLia.DOCs.Tests.Part078
{
    // 078's view model base: sessions that hold back the change notifications of some properties.
    public class SupportPropertyChangedTests
    {
        private sealed class Item : SupportPropertyChanged
        {
            private int _a;
            public int A { get => _a; set => SetPropertyValue(ref _a, value); }
        }

        // Two sessions on A while B stays held back: A is held back until the second ends.
        [Fact]
        public void SecondSessionOnAPropertyHoldsItUntilItEnds()
        {
            var item = new Item();
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            using (new SupportPropertyChanged.SuppressNotificationSession(item, "B"))
            {
                var first = new SupportPropertyChanged.SuppressNotificationSession(item, "A");
                var second = new SupportPropertyChanged.SuppressNotificationSession(item, "A");
                first.Dispose();
                item.A = 1;
                second.Dispose();
                item.A = 2;
            }

            Assert.Equal(new[] { "A" }, raised);
        }
    }
}
