using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Events;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The button of a user event (its menu entry), built detached from any event.
    public class UserEventButtonTests
    {
        // A button assigned to another event is cloned; the clone keeps the submenu caption, the
        // shortcut keys, the display mode and the popup icon, so saving it keeps those settings.
        [Fact]
        public void ACloneOfAButtonKeepsItsMenuCaptionShortcutDisplayModeAndPopupIcon()
        {
            var popupIcon = new byte[] { 1, 2, 3, 4 };
            var button = new UserEventButtonInfo
            {
                Text = "Approve",
                MenuCaption = "Workflow",
                ShortcutKeys = "Ctrl+Shift+A",
                DisplayMode = CommandDisplayMode.Caption,
                PopupIconBytes = popupIcon,
            };

            var clone = (UserEventButtonInfo)button.Clone();

            Assert.Equal("Approve", clone.Text);
            Assert.Equal("Workflow", clone.MenuCaption);
            Assert.Equal("Ctrl+Shift+A", clone.ShortcutKeys);
            Assert.Equal(CommandDisplayMode.Caption, clone.DisplayMode);
            Assert.Equal(popupIcon, clone.PopupIconBytes);
        }
    }
}
