using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Builders.SubscriptionBuilder;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using Xunit;

namespace SelroLia.DOCs.Tests.Part078
{
    // 078's subscription helper: handlers of the changes of a view model's properties.
    public class ViewModelSubscriptionTests
    {
        private sealed class Counter : INotifyPropertyChanged
        {
            private int _count;
            public int Count { get => _count; set { _count = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count))); } }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        // A number property raised again with the same value is no change; a new value is
        // reported with the one before it.
        [Fact]
        public void NumberPropertyReportsOnlyRealChanges()
        {
            var changes = new List<string>();
            var helper = SubscriptionHelperBuilder.CreateBuilder<Counter>()
                .AddPropertyHandler((PropertyChangeInfo<object> e) => changes.Add(e.OldValue + ">" + e.NewValue), root => root.Property(x => x.Count))
                .Build();
            var counter = new Counter { Count = 1 };

            helper.Subscribe(counter);
            counter.Count = 1;
            counter.Count = 2;

            Assert.Equal(new[] { ">1", "1>2" }, changes);
        }
    }
}
