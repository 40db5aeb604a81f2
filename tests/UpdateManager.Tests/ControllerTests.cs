using Torlalor.UpdateManager.UpdateProcess;
using Xunit;

namespace UpdateManager.Tests
{
    public class ControllerTests
    {
        // J17: the measured speed (KB/s) and count of infinite samples set the parallel downloads.
        [Fact]
        public void MaxDownloadsFollowTheMeasuredSpeed()
        {
            UpdateProcessController controller = new UpdateProcessController();
            Assert.Equal(1, controller.GetMaxDownloads(0, 0));
            Assert.Equal(1, controller.GetMaxDownloads(56, 0));
            Assert.Equal(2, controller.GetMaxDownloads(56.1, 0));
            Assert.Equal(2, controller.GetMaxDownloads(512, 0));
            Assert.Equal(3, controller.GetMaxDownloads(513, 2));
            Assert.Equal(3, controller.GetMaxDownloads(1048576, 0));
            Assert.Equal(4, controller.GetMaxDownloads(1048577, 0));
            Assert.Equal(4, controller.GetMaxDownloads(0, 3));
        }
    }
}
