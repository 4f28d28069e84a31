/*
 * Lists every eye tracker that discovery finds, then prints up to five gaze samples from the first
 * one that reports HasGazeData, giving up after five seconds. It then runs a three-point
 * screen-based calibration on that tracker and prints the per-point result. Finally it disposes
 * all found trackers, including the one it used.
 */
using System;
using System.Linq;
using System.Threading;
using Tobii.Research;

// Finds the eye trackers, prints a few gaze samples from the screen tracker, then runs a short
// screen-based calibration.
class Program
{
    static void Main()
    {
        var trackers = EyeTrackingOperations.FindAllEyeTrackers();
        foreach (var tracker in trackers)
        {
            Console.WriteLine($"{tracker.Address}: {tracker.DeviceName}, model {tracker.Model}, serial {tracker.SerialNumber}, " +
                              $"firmware {tracker.FirmwareVersion}, runtime {tracker.RuntimeVersion}");
            Console.WriteLine($"  capabilities: {tracker.DeviceCapabilities}");
        }

        // First throws InvalidOperationException if no found tracker has the HasGazeData flag, so
        // the program stops here when only trackers without gaze data are present.
        var screen = trackers.First(t => (t.DeviceCapabilities & Capabilities.HasGazeData) != 0);
        // Starts at 5 and reaches the set state after five Signal calls, which is what releases
        // the Wait below.
        var samples = new CountdownEvent(5);
        EventHandler<GazeDataEventArgs> onGaze = (sender, e) =>
        {
            // Once the count is zero, Signal would throw InvalidOperationException, so samples
            // that arrive after the fifth are ignored.
            if (samples.IsSet)
            {
                return;
            }
            var point = e.LeftEye.GazePoint.PositionOnDisplayArea;
            Console.WriteLine($"Gaze at {e.SystemTimeStamp} us: left eye on display ({point.X:F3}, {point.Y:F3}), " +
                              $"pupil {e.LeftEye.Pupil.PupilDiameter:F2} mm");
            samples.Signal();
        };
        screen.GazeDataReceived += onGaze;
        // Returns after five samples or after five seconds, whichever comes first. The boolean
        // result is not checked, so calibration runs even when fewer samples arrived.
        samples.Wait(TimeSpan.FromSeconds(5));
        screen.GazeDataReceived -= onGaze;

        using (var calibration = new ScreenBasedCalibration(screen))
        {
            calibration.EnterCalibrationMode();
            foreach (var point in new[] { new NormalizedPoint2D(0.5f, 0.5f), new NormalizedPoint2D(0.1f, 0.1f), new NormalizedPoint2D(0.9f, 0.9f) })
            {
                Console.WriteLine($"Collecting at ({point.X}, {point.Y}): {calibration.CollectData(point)}");
            }
            // ComputeAndApply is called while still in calibration mode and returns the status
            // plus one entry per collected point.
            var result = calibration.ComputeAndApply();
            calibration.LeaveCalibrationMode();
            Console.WriteLine($"Calibration: {result.Status}, {result.CalibrationPoints.Count} points");
            foreach (var point in result.CalibrationPoints)
            {
                // Only the first sample of each calibration point is printed, which relies on
                // every point having at least one sample.
                var sample = point.CalibrationSamples[0];
                Console.WriteLine($"  ({point.PositionOnDisplayArea.X}, {point.PositionOnDisplayArea.Y}): {point.CalibrationSamples.Count} samples, " +
                                  $"left eye at ({sample.LeftEye.PositionOnDisplayArea.X:F3}, {sample.LeftEye.PositionOnDisplayArea.Y:F3}) {sample.LeftEye.Validity}");
            }
        }

        foreach (var tracker in trackers)
        {
            tracker.Dispose();
        }
    }
}
