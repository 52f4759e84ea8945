using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Dialog layout items written to their XML element and read back into a new item, as a saved
    // layout is loaded again.
    public class LayoutDescriptionXmlTests
    {
        // A file preview with two available links reads back both links, in order.
        [Fact]
        public void AFilePreviewWithTwoAvailableLinksReadsBackBothLinks()
        {
            var links = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var source = new FilePreviewDescription { AvailableLinks = links };

            var read = new FilePreviewDescription();
            read.ReadXmlElement(source.GetXmlElement());

            Assert.Equal(links, read.AvailableLinks);
        }

        // An item's tab index and its IsTabStop false read back as they were set.
        [Fact]
        public void AnItemsTabOrderReadsBackAsSet()
        {
            var source = new FilePreviewDescription { TabIndex = 3, IsTabStop = false };

            var read = new FilePreviewDescription();
            read.ReadXmlElement(source.GetXmlElement());

            Assert.Equal(3, read.TabIndex);
            Assert.False(read.IsTabStop);
        }

        // The user filter of an associated mail items page reads back as it was set.
        [Fact]
        public void AnAssociatedMailItemsPagesUsersReadBackAsSet()
        {
            var source = new AssociatedMailItemsPageDescription { Users = new List<int> { 12, 3 } };

            var read = new AssociatedMailItemsPageDescription();
            read.ReadXmlElement(source.GetXmlElement());

            Assert.Equal(new[] { 12, 3 }, read.Users);
        }
    }
}
