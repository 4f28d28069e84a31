/*
 * xUnit tests for screen-based, monocular and HMD calibration against the trackers returned by
 * StandIn.Screen() and StandIn.Hmd(). Tests that change a calibration first read
 * RetrieveCalibrationData and reapply it in a finally block, so the device keeps the calibration
 * it had before the test. Event handlers push into BlockingCollections, and the tests read from
 * those collections to check the order of CalibrationModeEntered, CalibrationChanged and
 * CalibrationModeLeft. Other tests check failure paths: calling out of mode, entering mode twice,
 * disposed calibrations, points off the display area, foreign calibration bytes and calibration
 * classes paired with trackers that lack the matching capability.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Research;
using Xunit;

namespace EyeTrackerClient.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// Four points in normalized display coordinates, where 0 and 1 are the display edges.
        /// Points[2] is the centre: the first test discards it, and the async pass collects it
        /// alone.
        /// </summary>
        static readonly NormalizedPoint2D[] Points =
        {
            new NormalizedPoint2D(0.1f, 0.1f), new NormalizedPoint2D(0.9f, 0.1f),
            new NormalizedPoint2D(0.5f, 0.5f), new NormalizedPoint2D(0.1f, 0.9f)
        };

        /// <summary>
        /// Precision 1 rounds both values to one decimal place before comparing. For example, an
        /// expected 0.1 matches a measured 0.14 (both round to 0.1) but not 0.16 (which rounds to
        /// 0.2). The eye must also be reported as ValidAndUsed.
        /// </summary>
        static void AssertNear(NormalizedPoint2D expected, CalibrationEyeData eye)
        {
            Assert.Equal(CalibrationEyeValidity.ValidAndUsed, eye.Validity);
            Assert.Equal(expected.X, eye.PositionOnDisplayArea.X, 1);
            Assert.Equal(expected.Y, eye.PositionOnDisplayArea.Y, 1);
        }

        [Fact]
        public async Task ScreenBasedCalibrationComputesOnePointPerCollectedPoint()
        {
            using (var tracker = StandIn.Screen())
            {
                var saved = tracker.RetrieveCalibrationData();
                // A BlockingCollection is used because the handlers may run on another thread; it
                // keeps the events in the order they are added.
                var events = new BlockingCollection<string>();
                EventHandler<CalibrationModeEnteredEventArgs> entered = (sender, e) => events.Add("entered");
                EventHandler<CalibrationModeLeftEventArgs> left = (sender, e) => events.Add("left");
                EventHandler<CalibrationChangedEventArgs> changed = (sender, e) => events.Add("changed");
                tracker.CalibrationModeEntered += entered;
                tracker.CalibrationModeLeft += left;
                tracker.CalibrationChanged += changed;
                try
                {
                    using (var calibration = new ScreenBasedCalibration(tracker))
                    {
                        calibration.EnterCalibrationMode();
                        foreach (var point in Points)
                        {
                            Assert.Equal(CalibrationStatus.Success, calibration.CollectData(point));
                        }
                        // Discarding Points[2] after collecting it removes it from the
                        // computation, so the result lists only Points[0], Points[1] and
                        // Points[3], in collection order.
                        calibration.DiscardData(Points[2]);
                        var result = calibration.ComputeAndApply();
                        calibration.LeaveCalibrationMode();

                        Assert.Equal(CalibrationStatus.Success, result.Status);
                        Assert.Equal(new[] { Points[0], Points[1], Points[3] }, result.CalibrationPoints.Select(p => p.PositionOnDisplayArea));
                        foreach (var point in result.CalibrationPoints)
                        {
                            Assert.NotEmpty(point.CalibrationSamples);
                            foreach (var sample in point.CalibrationSamples)
                            {
                                AssertNear(point.PositionOnDisplayArea, sample.LeftEye);
                                AssertNear(point.PositionOnDisplayArea, sample.RightEye);
                            }
                        }
                        // The first three events are exactly entered, changed and left. This shows
                        // that CollectData and DiscardData raise none of these events ahead of
                        // ComputeAndApply.
                        Assert.Equal(new[] { "entered", "changed", "left" }, new[] { events.Next(), events.Next(), events.Next() });

                        // The same calibration object re-enters mode after leaving it.
                        // Assert.Single on the result shows that data from the first pass is not
                        // kept: only Points[2] from this pass is computed.
                        await calibration.EnterCalibrationModeAsync();
                        Assert.Equal(CalibrationStatus.Success, await calibration.CollectDataAsync(Points[2]));
                        var asyncResult = await calibration.ComputeAndApplyAsync();
                        await calibration.LeaveCalibrationModeAsync();
                        Assert.Equal(CalibrationStatus.Success, asyncResult.Status);
                        Assert.Equal(Points[2], Assert.Single(asyncResult.CalibrationPoints).PositionOnDisplayArea);
                        Assert.Equal(new[] { "entered", "changed", "left" }, new[] { events.Next(), events.Next(), events.Next() });
                    }
                }
                finally
                {
                    tracker.CalibrationModeEntered -= entered;
                    tracker.CalibrationModeLeft -= left;
                    tracker.CalibrationChanged -= changed;
                    // Runs after the handlers are removed, so reapplying the saved calibration
                    // adds nothing to the events queue.
                    tracker.ApplyCalibrationData(saved);
                }
            }
        }

        [Fact]
        public void MonocularCalibrationOfTheLeftEyeSucceedsForTheLeftEye()
        {
            using (var tracker = StandIn.Screen())
            using (var calibration = new ScreenBasedMonocularCalibration(tracker))
            {
                // The saved calibration is read before entering mode, and the finally block leaves
                // mode before reapplying it.
                var saved = tracker.RetrieveCalibrationData();
                calibration.EnterCalibrationMode();
                try
                {
                    // Collecting for the left eye only reports SuccessLeftEye rather than Success.
                    Assert.Equal(CalibrationStatus.SuccessLeftEye, calibration.CollectData(Points[0], SelectedEye.LeftEye));
                    Assert.Equal(CalibrationStatus.SuccessLeftEye, calibration.CollectData(Points[1], SelectedEye.LeftEye));
                    var result = calibration.ComputeAndApply();
                    Assert.Equal(CalibrationStatus.SuccessLeftEye, result.Status);
                    Assert.Equal(2, result.CalibrationPoints.Count);
                    var sample = result.CalibrationPoints[0].CalibrationSamples[0];
                    AssertNear(Points[0], sample.LeftEye);
                    // The right eye was never collected, so its sample is marked
                    // InvalidAndNotUsed.
                    Assert.Equal(CalibrationEyeValidity.InvalidAndNotUsed, sample.RightEye.Validity);
                }
                finally
                {
                    calibration.LeaveCalibrationMode();
                    tracker.ApplyCalibrationData(saved);
                }
            }
        }

        [Fact]
        public void HmdCalibrationAtThreeDimensionalPointsSucceeds()
        {
            using (var hmd = StandIn.Hmd())
            using (var calibration = new HMDBasedCalibration(hmd))
            {
                var saved = hmd.RetrieveCalibrationData();
                calibration.EnterCalibrationMode();
                try
                {
                    // HMDBasedCalibration collects at three-dimensional points rather than
                    // normalized 2D display points.
                    Assert.Equal(CalibrationStatus.Success, calibration.CollectData(new Point3D(-100, 50, 1000)));
                    Assert.Equal(CalibrationStatus.Success, calibration.CollectData(new Point3D(100, -50, 1000)));
                    Assert.Equal(CalibrationStatus.Success, calibration.ComputeAndApply().Status);
                }
                finally
                {
                    calibration.LeaveCalibrationMode();
                    hmd.ApplyCalibrationData(saved);
                }
            }
        }

        [Fact]
        public void RetrievedCalibrationDataAppliesAgainAndOtherBytesAreRejected()
        {
            using (var tracker = StandIn.Screen())
            {
                var saved = tracker.RetrieveCalibrationData();
                var changes = new BlockingCollection<CalibrationChangedEventArgs>();
                EventHandler<CalibrationChangedEventArgs> handler = (sender, e) => changes.Add(e);
                try
                {
                    using (var calibration = new ScreenBasedCalibration(tracker))
                    {
                        calibration.EnterCalibrationMode();
                        calibration.CollectData(Points[0]);
                        calibration.ComputeAndApply();
                        calibration.LeaveCalibrationMode();
                    }
                    var data = tracker.RetrieveCalibrationData();
                    // Computing from one point must produce calibration bytes different from the
                    // saved ones, otherwise the round trip below would prove nothing.
                    Assert.NotEqual(saved, data);
                    // Subscribed only after this test's own calibration, so the queue holds just
                    // the events from the two ApplyCalibrationData calls.
                    tracker.CalibrationChanged += handler;
                    tracker.ApplyCalibrationData(saved);
                    // Each ApplyCalibrationData is expected to raise one CalibrationChanged event.
                    changes.Next();
                    tracker.ApplyCalibrationData(data);
                    changes.Next();
                    Assert.Equal(data, tracker.RetrieveCalibrationData());
                    // HashSet lookup uses GetHashCode before Equals. This checks that a freshly
                    // retrieved CalibrationData with the same bytes hashes the same as data, not
                    // just that it compares equal.
                    Assert.Contains(tracker.RetrieveCalibrationData(), new HashSet<CalibrationData> { data });
                    // Bytes that RetrieveCalibrationData did not return are refused with
                    // ArgumentException.
                    Assert.Throws<ArgumentException>(() => tracker.ApplyCalibrationData(new CalibrationData(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 })));
                }
                finally
                {
                    tracker.CalibrationChanged -= handler;
                    tracker.ApplyCalibrationData(saved);
                }
            }
        }

        [Fact]
        public void CalibrationModeIsEnteredOnceAndLeftByDispose()
        {
            using (var tracker = StandIn.Screen())
            {
                // Not in a using block because the test disposes it partway through and then
                // checks its disposed behaviour.
                var first = new ScreenBasedCalibration(tracker);
                Assert.Throws<NotInCalibrationModeException>(() => first.CollectData(Points[0]));
                first.EnterCalibrationMode();
                using (var second = new ScreenBasedCalibration(tracker))
                {
                    // Only one calibration can hold a tracker in calibration mode, so a second
                    // instance cannot enter while the first is in mode.
                    Assert.Throws<AlreadyInCalibrationModeException>(() => second.EnterCalibrationMode());
                    // Disposing the first instance leaves calibration mode, which is what lets the
                    // second one enter next.
                    first.Dispose();
                    second.EnterCalibrationMode();
                    second.LeaveCalibrationMode();
                }
                Assert.Throws<ObjectDisposedException>(() => first.EnterCalibrationMode());
            }
        }

        [Fact]
        public void CollectingOffTheDisplayAreaAndComputingWithoutDataFail()
        {
            using (var tracker = StandIn.Screen())
            using (var calibration = new ScreenBasedCalibration(tracker))
            {
                calibration.EnterCalibrationMode();
                try
                {
                    // An x of 1.5 is outside the 0 to 1 range of the display area, so collection
                    // fails.
                    Assert.Equal(CalibrationStatus.Failure, calibration.CollectData(new NormalizedPoint2D(1.5f, 0.5f)));
                    // With no successful collection there is nothing to compute: the status is
                    // Failure and no points are returned.
                    var result = calibration.ComputeAndApply();
                    Assert.Equal(CalibrationStatus.Failure, result.Status);
                    Assert.Empty(result.CalibrationPoints);
                }
                finally
                {
                    calibration.LeaveCalibrationMode();
                }
            }
        }

        [Fact]
        public void CalibrationClassesNeedTheirCapability()
        {
            using (var screen = StandIn.Screen())
            using (var hmd = StandIn.Hmd())
            {
                // All three mismatches fail in the constructor with the same message, before any
                // calibration call is made.
                const string message = "The eye tracker does not support this calibration mode.";
                Assert.Equal(message, Assert.Throws<ArgumentException>(() => new ScreenBasedCalibration(hmd)).Message);
                Assert.Equal(message, Assert.Throws<ArgumentException>(() => new ScreenBasedMonocularCalibration(hmd)).Message);
                Assert.Equal(message, Assert.Throws<ArgumentException>(() => new HMDBasedCalibration(screen)).Message);
            }
        }
    }
}
