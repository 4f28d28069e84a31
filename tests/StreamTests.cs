/*
 * Tests the client's event streams against the simulated screen and headset trackers. Each test
 * subscribes a handler that only pushes event arguments into a BlockingCollection, so the test
 * thread can read them with StandIn's Next, which fails if nothing arrives within the timeout.
 * Handlers are removed, and any changed setting is put back, in finally blocks so later tests find
 * the simulated device as it was. Where a test changes a setting, it stamps the system clock
 * afterwards and waits for the first sample stamped later, so samples queued before the change are
 * skipped.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Tobii.Research;
using Xunit;

namespace EyeTrackerClient.Tests
{
    /// <summary>
    /// Every test opens its own tracker handles and disposes them through using blocks.
    /// </summary>
    public class StreamTests
    {
        /// <summary>Asserts that the gaze point in user coordinates is the display-area point on the given area.</summary>
        static void AssertOnDisplayArea(GazePoint gaze, DisplayArea area)
        {
            // The display-area point is normalised: (0,0) is the top-left corner, X runs toward
            // TopRight and Y toward BottomLeft.
            var p = gaze.PositionOnDisplayArea;
            Assert.InRange(p.X, 0f, 1f);
            Assert.InRange(p.Y, 0f, 1f);
            // The expected 3D point is TopLeft plus X times the top edge plus Y times the left
            // edge. For example, (0.5, 0.5) gives TopLeft plus half of each edge, the centre of
            // the area. Each coordinate is compared to 2 decimal places.
            Assert.Equal(area.TopLeft.X + p.X * (area.TopRight.X - area.TopLeft.X) + p.Y * (area.BottomLeft.X - area.TopLeft.X), gaze.PositionInUserCoordinates.X, 2);
            Assert.Equal(area.TopLeft.Y + p.X * (area.TopRight.Y - area.TopLeft.Y) + p.Y * (area.BottomLeft.Y - area.TopLeft.Y), gaze.PositionInUserCoordinates.Y, 2);
            Assert.Equal(area.TopLeft.Z + p.X * (area.TopRight.Z - area.TopLeft.Z) + p.Y * (area.BottomLeft.Z - area.TopLeft.Z), gaze.PositionInUserCoordinates.Z, 2);
        }

        [Fact]
        public void GazeDataLiesOnTheCurrentDisplayAreaAndStopsWithTheLastHandler()
        {
            using (var tracker = StandIn.Screen())
            {
                // Kept so the finally block can restore the tracker's display area.
                var original = tracker.GetDisplayArea();
                var moved = new DisplayArea(new Point3D(-100, 400, 50), new Point3D(-100, 100, 20), new Point3D(300, 400, 50));
                // Handlers run on the client's callback threads, so they only queue event
                // arguments, and the assertions stay on the test thread.
                var samples = new BlockingCollection<GazeDataEventArgs>();
                var logs = new BlockingCollection<string>();
                EventHandler<GazeDataEventArgs> handler = (sender, e) => samples.Add(e);
                EventHandler<LogEventArgs> logHandler = (sender, e) => logs.Add(e.Message);
                tracker.GazeDataReceived += handler;
                try
                {
                    // Each of the five samples must arrive within the StandIn timeout.
                    var first = Enumerable.Range(0, 5).Select(i => samples.Next()).ToList();
                    for (int i = 1; i < first.Count; i++)
                    {
                        // Device and system timestamps must both rise strictly from one sample to
                        // the next.
                        Assert.True(first[i].DeviceTimeStamp > first[i - 1].DeviceTimeStamp);
                        Assert.True(first[i].SystemTimeStamp > first[i - 1].SystemTimeStamp);
                    }
                    // Flattens the samples into ten eye records: left and right eye for each of
                    // the five.
                    foreach (var eye in first.SelectMany(s => new[] { s.LeftEye, s.RightEye }))
                    {
                        Assert.Equal(Validity.Valid, eye.GazePoint.Validity);
                        Assert.Equal(Validity.Valid, eye.GazeOrigin.Validity);
                        Assert.Equal(Validity.Valid, eye.Pupil.Validity);
                        AssertOnDisplayArea(eye.GazePoint, original);
                    }

                    // Sets a display area that differs from the original, so the check below shows
                    // whether the gaze mapping uses the new area.
                    tracker.SetDisplayArea(moved);
                    // Taken after SetDisplayArea returns, so any sample stamped later must already
                    // use the moved area.
                    var since = EyeTrackingOperations.GetSystemTimeStamp();
                    // Consumes and discards queued samples until one is stamped after the change.
                    var after = samples.GetConsumingEnumerable().First(s => s.SystemTimeStamp > since);
                    AssertOnDisplayArea(after.LeftEye.GazePoint, moved);
                    AssertOnDisplayArea(after.RightEye.GazePoint, moved);
                    // Subscribed just before the finally block, so it is still attached when the
                    // gaze handler is removed at the start of finally and can capture the
                    // unsubscribe log message.
                    EyeTrackingOperations.LogReceived += logHandler;
                }
                finally
                {
                    tracker.GazeDataReceived -= handler;
                    EyeTrackingOperations.LogReceived -= logHandler;
                    // Runs even when an assertion fails, so the next test sees the original
                    // display area.
                    tracker.SetDisplayArea(original);
                }
                // Checked after the handler has been removed, because the message is logged on
                // unsubscription.
                Assert.Contains("standin://screen-1: unsubscribed from gaze data", logs);
            }
        }

        [Fact]
        public void UserPositionGuideGivesNormalizedPositionsForBothEyes()
        {
            using (var tracker = StandIn.Screen())
            {
                var samples = new BlockingCollection<UserPositionGuideEventArgs>();
                EventHandler<UserPositionGuideEventArgs> handler = (sender, e) => samples.Add(e);
                tracker.UserPositionGuideReceived += handler;
                try
                {
                    // A single sample is enough; it must arrive within the timeout.
                    var sample = samples.Next();
                    foreach (var eye in new[] { sample.LeftEye, sample.RightEye })
                    {
                        Assert.Equal(Validity.Valid, eye.Validity);
                        // All three coordinates of each eye's position must be normalised to the
                        // range 0 to 1.
                        Assert.InRange(eye.UserPosition.X, 0f, 1f);
                        Assert.InRange(eye.UserPosition.Y, 0f, 1f);
                        Assert.InRange(eye.UserPosition.Z, 0f, 1f);
                    }
                    // The two eyes must report different horizontal positions.
                    Assert.NotEqual(sample.LeftEye.UserPosition.X, sample.RightEye.UserPosition.X);
                }
                finally
                {
                    tracker.UserPositionGuideReceived -= handler;
                }
            }
        }

        [Fact]
        public void HmdGazeDataHasUnitDirectionsFromTheLensPositions()
        {
            using (var hmd = StandIn.Hmd())
            {
                // Kept both for comparison with the gaze origins and for restoring in finally.
                var original = hmd.GetHMDLensConfiguration();
                var samples = new BlockingCollection<HMDGazeDataEventArgs>();
                EventHandler<HMDGazeDataEventArgs> handler = (sender, e) => samples.Add(e);
                hmd.HMDGazeDataReceived += handler;
                try
                {
                    var sample = samples.Next();
                    foreach (var eye in new[] { sample.LeftEye, sample.RightEye })
                    {
                        var d = eye.GazeDirection.UnitVector;
                        // Each gaze direction must be a unit vector, so its length must equal 1 to
                        // 4 decimal places.
                        Assert.Equal(1.0, Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z), 4);
                        Assert.Equal(Validity.Valid, eye.GazeDirection.Validity);
                        Assert.InRange(eye.PupilPosition.PositionInTrackingArea.X, 0f, 1f);
                    }
                    // Each eye's gaze origin in headset coordinates must equal the matching lens
                    // position.
                    Assert.Equal(original.Left, sample.LeftEye.GazeOrigin.PositionInHMDCoordinates);
                    Assert.Equal(original.Right, sample.RightEye.GazeOrigin.PositionInHMDCoordinates);

                    // Lens positions that differ from the original, so the next check shows
                    // whether new samples follow the configuration.
                    var changed = new HMDLensConfiguration(new Point3D(-30, 2, 1), new Point3D(30, 2, 1));
                    hmd.SetHMDLensConfiguration(changed);
                    var since = EyeTrackingOperations.GetSystemTimeStamp();
                    // Discards samples until one is stamped after the change, as the display-area
                    // test does.
                    var after = samples.GetConsumingEnumerable().First(s => s.SystemTimeStamp > since);
                    Assert.Equal(changed.Left, after.LeftEye.GazeOrigin.PositionInHMDCoordinates);
                    Assert.Equal(changed.Right, after.RightEye.GazeOrigin.PositionInHMDCoordinates);
                }
                finally
                {
                    hmd.HMDGazeDataReceived -= handler;
                    hmd.SetHMDLensConfiguration(original);
                }
            }
        }

        [Fact]
        public void GazeStreamsTheTrackerCannotSendAreNotSupported()
        {
            EventHandler<HMDGazeDataEventArgs> hmdHandler = (sender, e) => { };
            EventHandler<GazeDataEventArgs> gazeHandler = (sender, e) => { };
            using (var screen = StandIn.Screen())
            using (var hmd = StandIn.Hmd())
            {
                // Subscribing itself throws: the screen tracker rejects the headset gaze stream
                // and the headset rejects the screen gaze stream.
                Assert.Throws<FeatureNotSupportedException>(() => screen.HMDGazeDataReceived += hmdHandler);
                Assert.Throws<FeatureNotSupportedException>(() => hmd.GazeDataReceived += gazeHandler);
            }
        }

        [Fact]
        public void TimeSynchronizationUsesTheSystemClock()
        {
            using (var tracker = StandIn.Screen())
            {
                var samples = new BlockingCollection<TimeSynchronizationReferenceEventArgs>();
                EventHandler<TimeSynchronizationReferenceEventArgs> handler = (sender, e) => samples.Add(e);
                // Read before subscribing, so it is a lower bound for the request stamp of the
                // first reference.
                var before = EyeTrackingOperations.GetSystemTimeStamp();
                tracker.TimeSynchronizationReferenceReceived += handler;
                try
                {
                    var sample = samples.Next();
                    // The request stamp must lie between the time before subscribing and the
                    // response stamp.
                    Assert.InRange(sample.SystemRequestTimeStamp, before, sample.SystemResponseTimeStamp);
                    // The response stamp must not be later than the system clock at the time of
                    // this check.
                    Assert.True(sample.SystemResponseTimeStamp <= EyeTrackingOperations.GetSystemTimeStamp());
                }
                finally
                {
                    tracker.TimeSynchronizationReferenceReceived -= handler;
                }
            }
        }

        [Fact]
        public void ExternalSignalSendsTheInitialValueThenEachChange()
        {
            using (var tracker = StandIn.Screen())
            {
                var values = new BlockingCollection<ExternalSignalValueEventArgs>();
                EventHandler<ExternalSignalValueEventArgs> handler = (sender, e) => values.Add(e);
                tracker.ExternalSignalReceived += handler;
                // Taken before try, so the finally block has a value to restore.
                var initial = values.Next();
                try
                {
                    Assert.Equal(ExternalSignalChangeType.InitialValue, initial.ChangeType);
                    StandIn.SetExternalSignal(StandIn.ScreenAddress, (uint)initial.Value + 7);
                    var changed = values.Next();
                    Assert.Equal(ExternalSignalChangeType.ValueChanged, changed.ChangeType);
                    Assert.Equal(initial.Value + 7, changed.Value);
                }
                finally
                {
                    // Puts the signal back to the value it had when the test began.
                    StandIn.SetExternalSignal(StandIn.ScreenAddress, (uint)initial.Value);
                    tracker.ExternalSignalReceived -= handler;
                }
            }
        }

        [Fact]
        public void EyeImagesArriveAsGifAndAsRawPixels()
        {
            using (var tracker = StandIn.Screen())
            {
                var gifs = new BlockingCollection<byte[]>();
                var raws = new BlockingCollection<EyeImageRawEventArgs>();
                // Copies the stream's bytes at once, so the test thread reads a plain array.
                EventHandler<EyeImageEventArgs> onGif = (sender, e) => gifs.Add(((MemoryStream)e.ImageStream).ToArray());
                EventHandler<EyeImageRawEventArgs> onRaw = (sender, e) => raws.Add(e);
                tracker.EyeImageReceived += onGif;
                tracker.EyeImageRawReceived += onRaw;
                try
                {
                    var gif = gifs.Next();
                    // A GIF starts with the six-byte signature "GIF89a", then the logical screen
                    // width and height as little-endian 16-bit values; this image must be 64 by
                    // 48.
                    Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(gif, 0, 6));
                    Assert.Equal(64, BitConverter.ToUInt16(gif, 6));
                    Assert.Equal(48, BitConverter.ToUInt16(gif, 8));
                    // 0x3B is the GIF trailer byte, which must end the stream.
                    Assert.Equal(0x3B, gif[gif.Length - 1]);

                    var raw = raws.Next();
                    Assert.Equal(8, raw.BitsPerPixel);
                    Assert.Equal(64, raw.Width);
                    Assert.Equal(48, raw.Height);
                    // At 8 bits per pixel each pixel takes one byte, so 64 × 48 gives 3072 bytes.
                    Assert.Equal(raw.Width * raw.Height, raw.ImageData.Length);
                    // At least one pixel value must be below 50.
                    Assert.Contains(raw.ImageData, pixel => pixel < 50);
                }
                finally
                {
                    tracker.EyeImageReceived -= onGif;
                    tracker.EyeImageRawReceived -= onRaw;
                }
            }
        }

        [Fact]
        public void AThrowingHandlerIsReportedAsAnEventErrorAndOthersKeepReceiving()
        {
            // A second handle on the same simulated screen, whose handler must keep working while
            // the first handle's handler throws.
            using (var tracker = StandIn.Screen())
            using (var other = StandIn.Screen())
            {
                var errors = new BlockingCollection<EventErrorEventArgs>();
                var samples = new BlockingCollection<GazeDataEventArgs>();
                EventHandler<EventErrorEventArgs> onError = (sender, e) => errors.Add(e);
                EventHandler<GazeDataEventArgs> throwing = (sender, e) => throw new InvalidOperationException("handler broke");
                EventHandler<GazeDataEventArgs> working = (sender, e) => samples.Add(e);
                tracker.EventErrorOccurred += onError;
                tracker.GazeDataReceived += throwing;
                other.GazeDataReceived += working;
                try
                {
                    // The exception from the throwing handler is reported through the first
                    // handle's EventErrorOccurred.
                    var error = errors.Next();
                    Assert.Equal(EventErrorType.UserError, error.ErrorType);
                    Assert.Equal(EventErrorSource.User, error.Source);
                    // The message gives the callback name, the exception type and its message, in
                    // this exact format.
                    Assert.Equal("Exception thrown in GazeData callback. Type: InvalidOperationException Message: handler broke", error.Message);
                    // Two more samples on the second handle show that the throwing handler did not
                    // stop delivery there.
                    samples.Next();
                    samples.Next();
                    tracker.GazeDataReceived -= throwing;
                    // Drains errors already queued, so the next error read comes from the
                    // disconnection.
                    while (errors.TryTake(out _)) { }

                    // Simulates losing the connection, which must be reported as ConnectionLost.
                    StandIn.SetConnected(StandIn.ScreenAddress, 0);
                    Assert.Equal(EventErrorType.ConnectionLost, errors.Next().ErrorType);
                }
                finally
                {
                    // Reconnects the simulated screen even if an assertion failed, so later tests
                    // find it connected.
                    StandIn.SetConnected(StandIn.ScreenAddress, 1);
                    other.GazeDataReceived -= working;
                    tracker.EventErrorOccurred -= onError;
                }
            }
        }
    }
}
