/*
 * Tests of device settings and device-side events on the trackers from StandIn.Screen() and
 * StandIn.Hmd(). Most tests read the original value, subscribe a handler that feeds a
 * BlockingCollection, make a change, take the resulting event, and in finally restore the value
 * and unsubscribe. Changes that start on the device side are driven through StandIn.ShiftTrackBox,
 * StandIn.SetConnected and StandIn.SetStateString. The last test checks how subscriptions behave
 * when several instances of one device exist and one of them is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Tobii.Research;
using Xunit;

namespace EyeTrackerClient.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void GazeOutputFrequencyCanBeListedReadAndSetWithAChangedEvent()
        {
            using (var tracker = StandIn.Screen())
            {
                var frequencies = tracker.GetAllGazeOutputFrequencies();
                // The supported frequencies come back as this exact ordered list.
                Assert.Equal(new[] { 30f, 60f, 120f, 250f, 600f }, frequencies);
                var original = tracker.GetGazeOutputFrequency();
                var changes = new BlockingCollection<float>();
                EventHandler<GazeOutputFrequencyEventArgs> handler = (sender, e) => changes.Add(e.GazeOutputFrequency);
                tracker.GazeOutputFrequencyChanged += handler;
                try
                {
                    tracker.SetGazeOutputFrequency(120f);
                    Assert.Equal(120f, changes.Next());
                    Assert.Equal(120f, tracker.GetGazeOutputFrequency());
                    // 42 is not among the listed frequencies, so setting it throws
                    // ArgumentException.
                    Assert.Throws<ArgumentException>(() => tracker.SetGazeOutputFrequency(42f));
                }
                finally
                {
                    // The original is restored before unsubscribing, so this change also raises an
                    // event into a queue that is no longer read.
                    tracker.SetGazeOutputFrequency(original);
                    tracker.GazeOutputFrequencyChanged -= handler;
                }
            }
        }

        [Fact]
        public void EyeTrackingModeCanBeListedReadAndSetWithAChangedEvent()
        {
            using (var tracker = StandIn.Screen())
            {
                var modes = tracker.GetAllEyeTrackingModes();
                Assert.Equal(new[] { "Default", "Bright light", "Low light", "Infant", "Primate" }, modes);
                var original = tracker.GetEyeTrackingMode();
                var changes = new BlockingCollection<EyeTrackingModeChangedEventArgs>();
                EventHandler<EyeTrackingModeChangedEventArgs> handler = (sender, e) => changes.Add(e);
                tracker.EyeTrackingModeChanged += handler;
                try
                {
                    tracker.SetEyeTrackingMode("Low light");
                    // The mode change event carries a positive system timestamp.
                    Assert.True(changes.Next().SystemTimeStamp > 0);
                    Assert.Equal("Low light", tracker.GetEyeTrackingMode());
                    Assert.Throws<ArgumentException>(() => tracker.SetEyeTrackingMode("Underwater"));
                }
                finally
                {
                    tracker.SetEyeTrackingMode(original);
                    tracker.EyeTrackingModeChanged -= handler;
                }
            }
        }

        [Fact]
        public void DisplayAreaCanBeSetWithAChangedEventCarryingTheComputedCorners()
        {
            using (var tracker = StandIn.Screen())
            {
                var original = tracker.GetDisplayArea();
                // The default display area is 512 by 290.
                Assert.Equal(512f, original.Width);
                Assert.Equal(290f, original.Height);
                var changes = new BlockingCollection<DisplayArea>();
                EventHandler<DisplayAreaEventArgs> handler = (sender, e) => changes.Add(e.DisplayArea);
                tracker.DisplayAreaChanged += handler;
                try
                {
                    // The first point is the corner shared by both edges. Here BottomRight is
                    // third plus second minus first: (100, 50, 10). Width is the distance from
                    // first to third, 300. Height is the distance from first to second, sqrt(0² +
                    // 200² + 20²) ≈ 200.998.
                    tracker.SetDisplayArea(new DisplayArea(new Point3D(-200, 250, 30), new Point3D(-200, 50, 10), new Point3D(100, 250, 30)));
                    var changed = changes.Next();
                    Assert.Equal(new Point3D(100, 50, 10), changed.BottomRight);
                    Assert.Equal(300f, changed.Width);
                    // Compared to three decimal places, because the height is not a whole number.
                    Assert.Equal((float)Math.Sqrt(200 * 200 + 20 * 20), changed.Height, 3);
                    Assert.Equal(changed, tracker.GetDisplayArea());
                    // The first two corners coincide, so the area has zero height and is refused
                    // with DisplayAreaNotValidException.
                    var degenerate = new DisplayArea(new Point3D(0, 100, 0), new Point3D(0, 100, 0), new Point3D(100, 100, 0));
                    Assert.Throws<DisplayAreaNotValidException>(() => tracker.SetDisplayArea(degenerate));
                }
                finally
                {
                    tracker.SetDisplayArea(original);
                    tracker.DisplayAreaChanged -= handler;
                }
                // DisplayArea is compared by value, so the restored area equals the one read at
                // the start.
                Assert.Equal(original, tracker.GetDisplayArea());
            }
            using (var hmd = StandIn.Hmd())
            {
                // The HMD throws FeatureNotSupportedException on GetDisplayArea instead of
                // returning an area.
                Assert.Throws<FeatureNotSupportedException>(() => hmd.GetDisplayArea());
            }
        }

        [Fact]
        public void TrackBoxChangedFollowsAShiftedTrackBox()
        {
            using (var tracker = StandIn.Screen())
            {
                var before = tracker.GetTrackBox();
                // The track box spans Z 500 at the front to Z 800 at the back.
                Assert.Equal(500f, before.FrontUpperLeft.Z);
                Assert.Equal(800f, before.BackLowerRight.Z);
                var changes = new BlockingCollection<TrackBoxEventArgs>();
                EventHandler<TrackBoxEventArgs> handler = (sender, e) => changes.Add(e);
                tracker.TrackBoxChanged += handler;
                try
                {
                    // Shifting by 25 moves the front face from Z 500 to Z 525 and raises
                    // TrackBoxChanged.
                    StandIn.ShiftTrackBox(StandIn.ScreenAddress, 25f);
                    changes.Next();
                    Assert.Equal(525f, tracker.GetTrackBox().FrontUpperLeft.Z);
                }
                finally
                {
                    // Shifting back by -25 undoes the move, which the equality check after the
                    // block confirms.
                    StandIn.ShiftTrackBox(StandIn.ScreenAddress, -25f);
                    tracker.TrackBoxChanged -= handler;
                }
                Assert.Equal(before, tracker.GetTrackBox());
            }
        }

        [Fact]
        public void HmdLensConfigurationCanBeReadAndSetOnTheHeadsetOnly()
        {
            using (var hmd = StandIn.Hmd())
            {
                var original = hmd.GetHMDLensConfiguration();
                // The default lenses sit at X -32 and X 32.
                Assert.Equal(new HMDLensConfiguration(new Point3D(-32, 0, 0), new Point3D(32, 0, 0)), original);
                var wider = new HMDLensConfiguration(new Point3D(-35, 1, 2), new Point3D(35, 1, 2));
                try
                {
                    hmd.SetHMDLensConfiguration(wider);
                    Assert.Equal(wider, hmd.GetHMDLensConfiguration());
                }
                finally
                {
                    hmd.SetHMDLensConfiguration(original);
                }
            }
            using (var screen = StandIn.Screen())
            {
                Assert.Throws<FeatureNotSupportedException>(() => screen.GetHMDLensConfiguration());
            }
        }

        [Fact]
        public void ConnectionLostAndRestoredAreRaisedAndCallsFailWhileDisconnected()
        {
            using (var tracker = StandIn.Screen())
            {
                var events = new BlockingCollection<string>();
                EventHandler<ConnectionLostEventArgs> lost = (sender, e) => events.Add("lost");
                EventHandler<ConnectionRestoredEventArgs> restored = (sender, e) => events.Add("restored");
                tracker.ConnectionLost += lost;
                tracker.ConnectionRestored += restored;
                try
                {
                    // The test shows that state 0 disconnects the tracker and raises
                    // ConnectionLost.
                    StandIn.SetConnected(StandIn.ScreenAddress, 0);
                    Assert.Equal("lost", events.Next());
                    // While disconnected, calls fail with ConnectionFailedException.
                    Assert.Throws<ConnectionFailedException>(() => tracker.GetGazeOutputFrequency());
                }
                finally
                {
                    // Reconnecting in finally keeps the tracker connected for later tests, and it
                    // raises ConnectionRestored.
                    StandIn.SetConnected(StandIn.ScreenAddress, 1);
                }
                Assert.Equal("restored", events.Next());
                // After reconnecting, the frequency reads 60.
                Assert.Equal(60f, tracker.GetGazeOutputFrequency());
                tracker.ConnectionLost -= lost;
                tracker.ConnectionRestored -= restored;
            }
        }

        [Fact]
        public void DeviceFaultsAndWarningsCarryTheTextReadBackFromTheTracker()
        {
            using (var tracker = StandIn.Screen())
            {
                var faults = new BlockingCollection<string>();
                var warnings = new BlockingCollection<string>();
                EventHandler<DeviceFaultsEventArgs> onFaults = (sender, e) => faults.Add(e.Faults);
                EventHandler<DeviceWarningsEventArgs> onWarnings = (sender, e) => warnings.Add(e.Warnings);
                tracker.DeviceFaults += onFaults;
                tracker.DeviceWarnings += onWarnings;
                try
                {
                    // The assertions show that slot 0 feeds DeviceFaults and slot 1 feeds
                    // DeviceWarnings.
                    StandIn.SetStateString(StandIn.ScreenAddress, 0, "Camera overheated");
                    StandIn.SetStateString(StandIn.ScreenAddress, 1, "Illumination weak");
                    Assert.Equal("Camera overheated", faults.Next());
                    Assert.Equal("Illumination weak", warnings.Next());
                }
                finally
                {
                    StandIn.SetStateString(StandIn.ScreenAddress, 0, "");
                    StandIn.SetStateString(StandIn.ScreenAddress, 1, "");
                    tracker.DeviceFaults -= onFaults;
                    tracker.DeviceWarnings -= onWarnings;
                }
                // Clearing the fault text raised one more DeviceFaults event with an empty string
                // before the handler was removed.
                Assert.Equal("", faults.Next());
            }
        }

        [Fact]
        public void RemovingOneSubscriberKeepsTheOthersAndDisposedInstancesReceiveNothing()
        {
            // Both instances are disposed by hand: first in the middle of the test, second in
            // finally.
            var first = StandIn.Screen();
            var second = StandIn.Screen();
            var original = first.GetGazeOutputFrequency();
            var received = new BlockingCollection<string>();
            EventHandler<GazeOutputFrequencyEventArgs> a = (sender, e) => received.Add("a");
            EventHandler<GazeOutputFrequencyEventArgs> b = (sender, e) => received.Add("b");
            EventHandler<GazeOutputFrequencyEventArgs> c = (sender, e) => received.Add("c");
            try
            {
                first.GazeOutputFrequencyChanged += a;
                first.GazeOutputFrequencyChanged += b;
                second.GazeOutputFrequencyChanged += c;

                // After a is removed, b still receives events on first, and c receives them on
                // second because both instances address the same device.
                first.GazeOutputFrequencyChanged -= a;
                first.SetGazeOutputFrequency(30f);
                // Sorted because the order of delivery across the two instances is not fixed.
                Assert.Equal(new[] { "b", "c" }, new[] { received.Next(), received.Next() }.OrderBy(x => x));

                first.Dispose();
                second.SetGazeOutputFrequency(250f);
                Assert.Equal("c", received.Next());
                // Waits 200 ms to confirm that the disposed instance's handler b receives nothing.
                Assert.False(received.TryTake(out _, 200));
                // A disposed instance refuses even new subscriptions.
                Assert.Throws<ObjectDisposedException>(() => first.GazeOutputFrequencyChanged += a);
                Assert.Throws<ObjectDisposedException>(() => first.GetAllGazeOutputFrequencies());

                second.GazeOutputFrequencyChanged -= c;
                second.SetGazeOutputFrequency(60f);
                // With c removed no handler is left, so the change produces nothing within 200 ms.
                Assert.False(received.TryTake(out _, 200));
            }
            finally
            {
                // Restored through second because first is already disposed.
                second.SetGazeOutputFrequency(original);
                second.Dispose();
            }
        }
    }
}
