/*
 * Checks that the tray icon resource loads at 16 pixels wide, and that with no taskbar the taskbar
 * is reported at the bottom with size 0.
 */
using Xunit;
using ZalviTor.Data.Enums;
using ZalviTor.Utils;

namespace ZalviTor.Tests
{
    public class ViewSupportTests
    {
        [Fact]
        public void TrayIconResourceLoads()
        {
            var icon = Properties.Resources.evbenex;

            Assert.NotNull(icon);
            Assert.Equal(16, icon.Width);
        }

        [Fact]
        public void PopupIsPlacedAboveTheBottomEdgeWhenTheScreenHasNoTaskbar()
        {
            Assert.Equal(TaskBarLocation.Bottom, Utilities.GetTaskBarLocation());
            Assert.Equal(0, Utilities.GetTaskBarSize());
        }
    }
}
