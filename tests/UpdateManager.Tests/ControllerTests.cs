/*
 * Checks how the controller picks its number of parallel downloads from a measured speed and a
 * count of infinite samples. It then runs a real process on a background thread while the speed
 * test gets an empty response. The thread has to end within 30 seconds, which shows the speed test
 * stops asking again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess;
using Xunit;

namespace UpdateManager.Tests
{
    public class ControllerTests
    {
        // The measured speed (KB/s) and count of infinite samples set the parallel downloads.
        [Fact]
        public void MaxDownloadsFollowTheMeasuredSpeed()
        {
            UpdateProcessController controller = new UpdateProcessController();
            // The asserts pin each edge: 56 gives 1 but 56.1 gives 2, 512 gives 2 but 513 gives 3,
            // and 1048576 gives 3 but 1048577 gives 4; three infinite samples reach 4 even at
            // speed 0.
            Assert.Equal(1, controller.GetMaxDownloads(0, 0));
            Assert.Equal(1, controller.GetMaxDownloads(56, 0));
            Assert.Equal(2, controller.GetMaxDownloads(56.1, 0));
            Assert.Equal(2, controller.GetMaxDownloads(512, 0));
            Assert.Equal(3, controller.GetMaxDownloads(513, 2));
            Assert.Equal(3, controller.GetMaxDownloads(1048576, 0));
            Assert.Equal(4, controller.GetMaxDownloads(1048577, 0));
            Assert.Equal(4, controller.GetMaxDownloads(0, 3));

            // An empty speed test response is asked for again a few times only; then the download starts.
            using (StandIns standIns = new StandIns())
            {
                File.WriteAllText(Path.Combine(standIns.Www, "UpdateManager", "testPing.txt"), string.Empty);
                TestController process = new TestController();
                Thread start = new Thread(() => process.StartUpdateProcess(new List<Update> { StandInTests.Catalog()[0] }, new List<Update>(), 1, null));
                start.IsBackground = true;
                start.Start();
                Assert.True(start.Join(TimeSpan.FromSeconds(30)), "the speed test does not end");
                process.WaitFor(UpdateProcessControllerEvent.UpdateProcessCompleted);
            }
        }
    }
}
