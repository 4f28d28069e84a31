/*
 * Tests of the static EyeTrackingOperations entry points and of per-device identity. They cover
 * discovery, sync and async, with the exact reported properties; lookup by Uri or string; the SDK
 * version and timestamps; LogReceived subscription; and renaming. Renaming is checked across two
 * instances of the same device, one of them created earlier, and the original name is restored in
 * finally. The last test checks that an empty name is refused and that a disposed tracker refuses
 * further calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Research;
using Xunit;

namespace EyeTrackerClient.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public async Task FindAllEyeTrackersReturnsBothTrackersWithTheirProperties()
        {
            // Runs the same assertions on the synchronous and asynchronous discovery results, so
            // both must report the same two devices.
            foreach (var found in new[] { EyeTrackingOperations.FindAllEyeTrackers(), await EyeTrackingOperations.FindAllEyeTrackersAsync() })
            {
                Assert.Equal(2, found.Count);
                // Uri equality is used to match each tracker by address, and Single fails if an
                // address appears zero times or twice.
                var screen = found.Single(t => t.Address == new Uri(StandIn.ScreenAddress));
                var hmd = found.Single(t => t.Address == new Uri(StandIn.HmdAddress));
                Assert.Equal("SIM-SCR-0001", screen.SerialNumber);
                Assert.Equal("SIM-SCREEN", screen.Model);
                Assert.Equal("2.4.1", screen.FirmwareVersion);
                Assert.Equal("1.9.3", screen.RuntimeVersion);
                Assert.Equal("Stand-in Screen Tracker", screen.DeviceName);
                // The capability flags must match exactly, so adding or dropping any flag fails
                // the test. The screen tracker has none of the HMD flags.
                Assert.Equal(Capabilities.CanSetDisplayArea | Capabilities.HasExternalSignal | Capabilities.HasEyeImages |
                             Capabilities.HasGazeData | Capabilities.CanDoScreenBasedCalibration | Capabilities.CanDoMonocularCalibration,
                             screen.DeviceCapabilities);
                Assert.Equal("SIM-HMD-0001", hmd.SerialNumber);
                Assert.Equal("SIM-HMD", hmd.Model);
                Assert.Equal(Capabilities.HasHMDGazeData | Capabilities.CanDoHMDBasedCalibration | Capabilities.HasHMDLensConfig,
                             hmd.DeviceCapabilities);
                // Discovered trackers are not in a using block, so each is disposed here at the
                // end of its loop pass.
                foreach (var tracker in found)
                {
                    tracker.Dispose();
                }
            }
        }

        [Fact]
        public void GetEyeTrackerFindsTheTrackerAtAnAddressAndNullElsewhere()
        {
            using (var byUri = EyeTrackingOperations.GetEyeTracker(new Uri(StandIn.HmdAddress)))
            using (var byString = EyeTrackingOperations.GetEyeTracker(StandIn.HmdAddress))
            {
                Assert.Equal("SIM-HMD-0001", byUri.SerialNumber);
                Assert.Equal("SIM-HMD-0001", byString.SerialNumber);
            }
            // An address with no device returns null rather than throwing.
            Assert.Null(EyeTrackingOperations.GetEyeTracker("standin://nowhere"));
        }

        [Fact]
        public void SdkVersionAndSystemTimeStampsComeFromTheDriver()
        {
            Assert.Equal(new Version(0, 9, 0, 1), EyeTrackingOperations.SdkVersion);
            long first = EyeTrackingOperations.GetSystemTimeStamp();
            // Waits 2 ms so that the second timestamp must be strictly larger than the first.
            System.Threading.Thread.Sleep(2);
            Assert.True(EyeTrackingOperations.GetSystemTimeStamp() > first);
        }

        [Fact]
        public void LogReceivedDeliversDriverLogLinesUntilTheHandlerIsRemoved()
        {
            var lines = new BlockingCollection<string>();
            EventHandler<LogEventArgs> handler = (sender, e) => lines.Add(e.Message);
            EyeTrackingOperations.LogReceived += handler;
            try
            {
                EyeTrackingOperations.FindAllEyeTrackers();
                // GetConsumingEnumerable().Take(2) blocks until two log lines have arrived, and
                // one of those two must report the search count.
                Assert.Contains(lines.GetConsumingEnumerable().Take(2), line => line.Contains("Search found 2 eye trackers"));
            }
            finally
            {
                EyeTrackingOperations.LogReceived -= handler;
            }
            // Drains any lines left from the subscribed period, so the check below sees only what
            // arrives after the handler was removed.
            while (lines.TryTake(out _)) { }
            EyeTrackingOperations.FindAllEyeTrackers();
            Assert.Empty(lines);
        }

        [Fact]
        public void SetDeviceNameRenamesTheTrackerAndUpdatesEarlierInstances()
        {
            using (var earlier = StandIn.Screen())
            using (var tracker = StandIn.Screen())
            {
                var original = tracker.DeviceName;
                var changed = new List<string>();
                var earlierChanged = new List<string>();
                tracker.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                ((INotifyPropertyChanged)earlier).PropertyChanged += (sender, e) => earlierChanged.Add(e.PropertyName);
                try
                {
                    tracker.SetDeviceName("Lab tracker");
                    Assert.Equal("Lab tracker", tracker.DeviceName);
                    Assert.Contains("DeviceName", changed);
                    // The rename done through tracker is visible on the earlier instance, and it
                    // raises PropertyChanged there too.
                    Assert.Equal("Lab tracker", earlier.DeviceName);
                    Assert.Contains("DeviceName", earlierChanged);
                }
                finally
                {
                    tracker.SetDeviceName(original);
                }
                // A new instance reads the restored name, which shows the name is read back from
                // the device.
                Assert.Equal(original, StandIn.Screen().DeviceName);
            }
        }

        [Fact]
        public void SetDeviceNameRejectsAnEmptyNameAndDisposedTrackers()
        {
            var tracker = StandIn.Screen();
            var error = Assert.Throws<ArgumentException>(() => tracker.SetDeviceName(""));
            // The message carries the device error code in parentheses.
            Assert.Equal("An argument was not valid for the eye tracker (SeInvalidParameter).", error.Message);
            tracker.Dispose();
            // After Dispose, both setters and getters throw ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => tracker.SetDeviceName("Lab tracker"));
            Assert.Throws<ObjectDisposedException>(() => tracker.GetGazeOutputFrequency());
        }
    }
}
