/*
 * Wraps a native eye-tracker C API for managed callers: each public method marshals its arguments
 * into native calls, checks the returned status, and turns native buffers and structs into managed
 * objects. Device handles are plain IntPtr values that the caller supplies, except during
 * discovery, where they come back inside InteropEyeTrackerData records. Those records are cached
 * in a static dictionary keyed by handle and shared by every instance. When a handle that is
 * already cached is found or refreshed again, its record is updated in place and every subscribed
 * observer is told. Several getters query a size first and then fill a buffer, and any unmanaged
 * memory they allocate is freed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Tobii.Research.TobiiProInterop
{
    /// <summary>
    /// This class acts as a proxy for accessing the eye tracker interop C API
    /// </summary>
    internal class EyeTrackerInterop : IEyeTrackerInterop, ITobiiObservable<InteropEyeTrackerData>
    {
        /// <summary>
        /// Static and shared by all instances, so a subscription made through one instance is seen
        /// by all of them. Each observer maps to itself, which makes the dictionary work as a set
        /// with fast duplicate checks.
        /// </summary>
        private static Dictionary<ITobiiObserver<InteropEyeTrackerData>, ITobiiObserver<InteropEyeTrackerData>> dataChangeObservers = new Dictionary<ITobiiObserver<InteropEyeTrackerData>, ITobiiObserver<InteropEyeTrackerData>>();
        /// <summary>
        /// Guards dataChangeObservers. DataUnsubscriber receives this same object so that its
        /// removals are serialized with Subscribe, AddEyeTrackerData and OnProcessExit.
        /// </summary>
        private static object dataChangeObserversLock = new object();

        /// <summary>
        /// Static cache of device records keyed by native handle. The records handed to callers are
        /// these same objects, so later refreshes change what callers already hold.
        /// </summary>
        private static Dictionary<IntPtr, InteropEyeTrackerData> eyeTrackerData = new Dictionary<IntPtr, InteropEyeTrackerData>();
        /// <summary>
        /// AddEyeTrackerData takes this lock before dataChangeObserversLock. Any new code that
        /// needs both locks must take them in the same order.
        /// </summary>
        private static object eyeTrackerDataLock = new object();

        /// <summary>
        /// The first instance to create a native session registers the process-exit cleanup. Later
        /// instances see AlreadyInitialized and return early, so the handler is registered once per
        /// session rather than once per instance.
        /// </summary>
        internal EyeTrackerInterop()
        {
            var ret = InteropNativeMethods.Initialize();
            // AlreadyInitialized is not an error here: the native side is already set up, and
            // returning skips both the status check and a second ProcessExit registration.
            if (ret == InteropStatus.AlreadyInitialized)
            {
                return;
            }
            ExceptionFactory.IfErrorCreateAndThrowException(ret);
            // This runs only after a successful Initialize, so OnProcessExit is never hooked for a
            // session this instance did not start.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        }

        /// <summary>
        /// Ends the native session on demand. OnProcessExit makes the same call on exit, so after
        /// an explicit Terminate the native call is made a second time at process exit.
        /// </summary>
        public void Terminate()
        {
            InteropNativeMethods.Terminate();
        }

        /// <summary>
        /// Discovery takes two native calls: one for the count, then one that fills an array of
        /// that size with handles. Each handle is then read into a record, and the result is
        /// wrapped read-only so callers cannot change the list.
        /// </summary>
        public ICollection<InteropEyeTrackerData> FindAllEyeTrackers()
        {
            var eyeTrackers = FindEyeTrackers(FindAndReturnNumberOfEyeTrackers());
            List<InteropEyeTrackerData> result = new List<InteropEyeTrackerData>();
            foreach (IntPtr interopEyeTracker in eyeTrackers)
            {
                // Each record goes through AddEyeTrackerData. A handle that is already cached
                // returns the existing object, refreshed in place, instead of the new one.
                result.Add(EyeTrackerDataFromEyeTracker(interopEyeTracker));
            }
            return new ReadOnlyCollection<InteropEyeTrackerData>(result);
        }

        /// <summary>
        /// The address is passed as its original string, not a normalized form, so it reaches the
        /// native lookup exactly as the caller wrote it.
        /// </summary>
        public InteropEyeTrackerData Get(Uri address)
        {
            IntPtr eyeTracker;
            var status = InteropNativeMethods.Get(address.OriginalString, out eyeTracker);
            // A failed lookup returns null instead of going to ExceptionFactory, so callers must
            // check for null rather than catch.
            if (status != InteropStatus.StatusOk)
            {
                return null;
            }
            return EyeTrackerDataFromEyeTracker(eyeTracker);
        }

        /// <summary>
        /// Every Subscribe method in this class has the same shape: the delegate and userData go
        /// straight to the native registration, and its status goes to ExceptionFactory. The
        /// managed caller must keep the delegate alive for as long as it is registered, because the
        /// native side keeps only a function pointer.
        /// </summary>
        public void SubscribeToGazeData(IntPtr nativeEyeTracker, TobiiProGazeDataCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToGazeData(nativeEyeTracker, callback, userData));
        }

        /// <summary>
        /// Every Unsubscribe method here discards the native status, unlike its Subscribe
        /// counterpart, so an unsubscribe that the native side rejects passes silently.
        /// </summary>
        public void UnsubscribeFromGazeData(IntPtr nativeEyeTracker, TobiiProGazeDataCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromGazeData(nativeEyeTracker, callback);
        }

        public void SubscribeToUserPositionGuide(IntPtr nativeEyeTracker, TobiiProUserPositionGuideCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToUserPositionGuide(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromUserPositionGuide(IntPtr nativeEyeTracker, TobiiProUserPositionGuideCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromUserPositionGuide(nativeEyeTracker, callback);
        }

        public void SubscribeToHMDGazeData(IntPtr nativeEyeTracker, TobiiProHMDGazeDataCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToHMDGazeData(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromHMDGazeData(IntPtr nativeEyeTracker, TobiiProHMDGazeDataCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromHMDGazeData(nativeEyeTracker, callback);
        }

        public void SubscribeToTimeSynchronizationEvent(IntPtr nativeEyeTracker, TobiiProTimeSyncDataCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToTimeSyncData(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromTimeSynchronizationEvent(IntPtr nativeEyeTracker, TobiiProTimeSyncDataCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromTimeSyncData(nativeEyeTracker, callback);
        }

        public void SubscribeToEventErrorOccurredEvent(IntPtr nativeEyeTracker, TobiiProEventErrorCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToEventErrors(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromEventErrorOccurredEvent(IntPtr nativeEyeTracker, TobiiProEventErrorCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromEventErrors(nativeEyeTracker, callback);
        }

        /// <summary>
        /// Starts with room for 4 values. If the device has more, the native call reports
        /// BufferTooSmall and writes the needed size into count, and the loop reallocates once at
        /// that size.
        /// </summary>
        public IList<float> GetAllGazeOutputFrequencies(IntPtr nativeEyeTracker)
        {
            int count = 4;
            InteropStatus status = InteropStatus.StatusOk;
            float[] result = null;
            int iterationCount = 0;
            do
            {
                result = new float[count];
                // count goes in twice: by value as the capacity of the array just allocated, and
                // by ref so the native side can write back the actual or required number of
                // entries.
                status = InteropNativeMethods.GetAllGazeOutputFrequencies(nativeEyeTracker, result, count, ref count);
                iterationCount++;
            } while (status == InteropStatus.BufferTooSmall && iterationCount < 2);
            ExceptionFactory.IfErrorCreateAndThrowException(status);
            // The array can be larger than the number of valid entries, so only the first count
            // values are kept. For example, if the device reports 2 frequencies into a 4-slot
            // array, the list holds 2 values.
            return new List<float>(result.Take(count));
        }

        /// <summary>
        /// result starts at zero and is filled through the ref parameter. Its value is returned
        /// only after the status passes ExceptionFactory.
        /// </summary>
        public float GetGazeOutputFrequency(IntPtr nativeEyeTracker)
        {
            var result = 0.0f;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetGazeOutputFrequency(nativeEyeTracker, ref result));
            return result;
        }

        public void SetGazeOutputFrequency(IntPtr nativeEyeTracker, float gazeOutputFrequency)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SetGazeOutputFrequency(nativeEyeTracker, gazeOutputFrequency));
        }

        /// <summary>
        /// Uses the same grow-once retry as the frequency list, but each mode is a fixed 64-byte
        /// ASCII row in a two-dimensional array, starting with room for 3 modes.
        /// </summary>
        public IList<string> GetAllEyeTrackingModes(IntPtr nativeEyeTracker)
        {
            int count = 3;
            InteropStatus status = InteropStatus.StatusOk;
            byte[,] result = null;
            int iterationCount = 0;
            do
            {
                // A [count, 64] byte array is contiguous in row-major order, so the native side
                // sees count consecutive 64-byte slots.
                result = new byte[count, 64];
                status = InteropNativeMethods.GetAllEyeTrackingModes(nativeEyeTracker, result, count, ref count);
                iterationCount++;
            } while (status == InteropStatus.BufferTooSmall && iterationCount < 2);
            ExceptionFactory.IfErrorCreateAndThrowException(status);

            // count now holds the number of modes the native side reported, which can be fewer
            // than the rows allocated, so only that many rows are decoded.
            string[] array = new string[count];

            for (int i = 0; i < count; i++)
            {
                // Each row is copied into its own one-dimensional array because Encoding.GetString
                // needs a byte[]. Zero bytes are skipped, but the new array already holds zeros in
                // those slots, so the copy is exact.
                byte[] buffer = new byte[64];
                for (int j = 0; j < 64; j++)
                {
                    if (result[i, j] != 0)
                    {
                        buffer[j] = result[i, j];
                    }
                }

                // The string is padded to 64 characters with NULs, so trimming them from the end
                // leaves only the mode name. For example, "abc" followed by 61 zero bytes becomes
                // "abc".
                array[i] = Encoding.ASCII.GetString(buffer).TrimEnd('\0');
            }

            return new List<string>(array);
        }

        /// <summary>
        /// The native side writes a NUL-terminated ASCII name into a 64-byte buffer, and the
        /// trailing padding is trimmed the same way as in GetAllEyeTrackingModes.
        /// </summary>
        public string GetEyeTrackingMode(IntPtr nativeEyeTracker)
        {
            var result = new byte[64];
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetEyeTrackingMode(nativeEyeTracker, result));
            return Encoding.ASCII.GetString(result).TrimEnd('\0');
        }

        public void SetEyeTrackingMode(IntPtr nativeEyeTracker, string eyeTrackingMode)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SetEyeTrackingMode(nativeEyeTracker, eyeTrackingMode));
        }

        public void EnterCalibrationMode(IntPtr nativeEyeTracker)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.EnterCalibrationMode(nativeEyeTracker));
        }

        public void LeaveCalibrationMode(IntPtr nativeEyeTracker)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.LeaveCalibrationMode(nativeEyeTracker));
        }

        /// <summary>
        /// SeOperationFailed means the point could not be collected. It is returned as
        /// CalibrationStatus.Failure, so callers can retry the point without handling an exception,
        /// while every other status goes through ExceptionFactory.
        /// </summary>
        public CalibrationStatus CollectCalibrationData(IntPtr nativeEyeTracker, float x, float y)
        {
            var status = InteropNativeMethods.CollectCalibrationData(nativeEyeTracker, x, y);
            // This check must come before ExceptionFactory, otherwise this expected outcome would
            // be handled as an error.
            if (status == InteropStatus.SeOperationFailed)
            {
                return CalibrationStatus.Failure;
            }

            ExceptionFactory.IfErrorCreateAndThrowException(status);
            return CalibrationStatus.Success;
        }

        /// <summary>
        /// The native side reports in collectedEyes which eyes actually yielded data, which can
        /// differ from eyeToCalibrate. That value alone picks the returned status.
        /// </summary>
        public CalibrationStatus CollectMonocularCalibrationData(IntPtr nativeEyeTracker, float x, float y, SelectedEye eyeToCalibrate)
        {
            SelectedEye collectedEyes;
            var status = InteropNativeMethods.CollectMonocularCalibrationData(nativeEyeTracker, x, y, eyeToCalibrate, out collectedEyes);
            if (status == InteropStatus.SeOperationFailed)
            {
                return CalibrationStatus.Failure;
            }
            ExceptionFactory.IfErrorCreateAndThrowException(status);
            // Left or right alone map to their per-eye success values, and BothEyes maps to plain
            // Success. Any other value, for example a result with no eye collected, is reported as
            // Failure even though the native status was OK.
            switch (collectedEyes)
            {
                case SelectedEye.LeftEye:
                    return CalibrationStatus.SuccessLeftEye;
                case SelectedEye.RightEye:
                    return CalibrationStatus.SuccessRightEye;
                case SelectedEye.BothEyes:
                    return CalibrationStatus.Success;
                default:
                    return CalibrationStatus.Failure;
            }
        }

        /// <summary>
        /// The head-mounted variant takes a 3D point (x, y, z) instead of a 2D display position.
        /// SeOperationFailed again becomes Failure rather than an error.
        /// </summary>
        public CalibrationStatus HMDCollectCalibrationData(IntPtr nativeEyeTracker, float x, float y, float z)
        {
            var status = InteropNativeMethods.HMDCollectCalibrationData(nativeEyeTracker, x, y, z);
            if (status == InteropStatus.SeOperationFailed)
            {
                return CalibrationStatus.Failure;
            }

            ExceptionFactory.IfErrorCreateAndThrowException(status);
            return CalibrationStatus.Success;
        }

        public void DiscardCalibrationData(IntPtr nativeEyeTracker, float x, float y)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.DiscardCalibrationData(nativeEyeTracker, x, y));
        }

        public void DiscardMonocularCalibrationData(IntPtr nativeEyeTracker, float x, float y, SelectedEye eyeToCalibrate)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.DiscardMonocularCalibrationData(nativeEyeTracker, x, y, eyeToCalibrate));
        }

        /// <summary>
        /// Computes a calibration from the collected points and applies it. A SeOperationFailed
        /// status, for example when too little data was collected, comes back as Failure.
        /// </summary>
        public CalibrationStatus ComputeAndApplyCalibration(IntPtr nativeEyeTracker)
        {
            var status = InteropNativeMethods.ComputeAndApplyCalibration(nativeEyeTracker);
            if (status == InteropStatus.SeOperationFailed)
            {
                return CalibrationStatus.Failure;
            }

            ExceptionFactory.IfErrorCreateAndThrowException(status);
            return CalibrationStatus.Success;
        }

        /// <summary>
        /// Same mapping as CollectMonocularCalibrationData: the eyes actually calibrated decide
        /// between the per-eye success values, Success and Failure.
        /// </summary>
        public CalibrationStatus ComputeAndApplyMonocularCalibration(IntPtr nativeEyeTracker)
        {
            SelectedEye calibratedEyes;
            var status = InteropNativeMethods.ComputeAndApplyMonocularCalibration(nativeEyeTracker, out calibratedEyes);
            if (status == InteropStatus.SeOperationFailed)
            {
                return CalibrationStatus.Failure;
            }
            ExceptionFactory.IfErrorCreateAndThrowException(status);
            switch (calibratedEyes)
            {
                case SelectedEye.LeftEye:
                    return CalibrationStatus.SuccessLeftEye;
                case SelectedEye.RightEye:
                    return CalibrationStatus.SuccessRightEye;
                case SelectedEye.BothEyes:
                    return CalibrationStatus.Success;
                default:
                    return CalibrationStatus.Failure;
            }
        }

        /// <summary>
        /// Two native calls: the first, with a zero pointer and zero capacity, returns only the
        /// number of samples; the second fills an unmanaged array of InteropCalibrationPoint
        /// records. Those flat samples are then grouped into calibration points by their display
        /// position.
        /// </summary>
        public IList<CalibrationPoint> GetCalibrationResult(IntPtr nativeEyeTracker)
        {
            IntPtr sampleCount = IntPtr.Zero;

            // sampleCount is passed both as capacity (zero) and by ref, so this call writes back
            // how many samples exist without copying any.
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetCalibrationResult(nativeEyeTracker, IntPtr.Zero, sampleCount, ref sampleCount));
            // No samples yields an empty list. Returning here also keeps the grouping loop from
            // running with a null currentPoint.
            if (sampleCount.ToInt64() == 0)
            {
                return new List<CalibrationPoint>();
            }

            IntPtr calibrationPoints = IntPtr.Zero;
            List<CalibrationPoint> result = new List<CalibrationPoint>();
            try
            {
                // The unmanaged stride is the marshaled size of one record, which may differ from
                // its managed size, so this value is used both to allocate and to step through the
                // buffer.
                var size = Marshal.SizeOf(new InteropCalibrationPoint());
                // This allocates sampleCount times the record size. For example, 10 samples of
                // stride s need 10*s bytes, with sample i starting at offset i*s.
                calibrationPoints = Marshal.AllocHGlobal((int)sampleCount * size);
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetCalibrationResult(nativeEyeTracker, calibrationPoints, sampleCount, ref sampleCount));

                NormalizedPoint2D currentPoint = null;
                List<CalibrationSample> currentPositionSamples = new List<CalibrationSample>();
                // sampleCount may have been rewritten by the second call, so the loop reads only
                // as many records as the native side says it wrote.
                for (int i = 0; i < sampleCount.ToInt64(); i++)
                {
                    // The address is computed in 64-bit arithmetic so that offsets stay correct
                    // for high addresses on 64-bit processes.
                    var ptr = new IntPtr(calibrationPoints.ToInt64() + (i * size));
                    var currentSample = (InteropCalibrationPoint)Marshal.PtrToStructure(ptr, typeof(InteropCalibrationPoint));

                    var currentSamplePosition = new NormalizedPoint2D(currentSample.PositionOnDisplayArea[0], currentSample.PositionOnDisplayArea[1]);
                    // Samples for the same target arrive one after another. A change in position,
                    // judged by NormalizedPoint2D's != operator, closes the previous group. For
                    // example, positions A, A, B give a point A with 2 samples and then a point B
                    // with 1. A position that returns later starts a new point.
                    if (currentPoint != null && currentPoint != currentSamplePosition)
                    {
                        // We have a new position, so create a new point.
                        result.Add(new CalibrationPoint(currentPoint, new CalibrationSampleCollection(currentPositionSamples)));
                        currentPositionSamples = new List<CalibrationSample>();
                    }

                    currentPositionSamples.Add(new CalibrationSample(
                        new CalibrationEyeData(new NormalizedPoint2D(currentSample.LeftMappedGazeOnDisplayArea[0], currentSample.LeftMappedGazeOnDisplayArea[1]), currentSample.LeftValidity),
                        new CalibrationEyeData(new NormalizedPoint2D(currentSample.RightMappedGazeOnDisplayArea[0], currentSample.RightMappedGazeOnDisplayArea[1]), currentSample.RightValidity)));

                    currentPoint = currentSamplePosition;
                }

                // The loop only closes a group when the position changes, so the last group is
                // added here. It is never empty, because sampleCount is above zero and every pass
                // adds a sample.
                result.Add(new CalibrationPoint(currentPoint, new CalibrationSampleCollection(currentPositionSamples)));
            }
            finally
            {
                // The zero check covers an AllocHGlobal failure, in which case no buffer exists to
                // free.
                if (calibrationPoints != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(calibrationPoints);
                }
            }
            return result;
        }

        /// <summary>
        /// The first native call reports how many bytes the calibration blob needs. An unmanaged
        /// buffer of that size is filled and copied into a managed array that belongs to the
        /// returned CalibrationData.
        /// </summary>
        public CalibrationData RetrieveCalibrationData(IntPtr nativeEyeTracker)
        {
            var bufferSize = GetCalibrationDataSize(nativeEyeTracker);

            // The managed array is sized from the first query, while the copy uses the size the
            // second call writes back. The copy covers only what the native side reported as
            // written.
            var data = new byte[bufferSize.ToInt64()];
            var buffer = Marshal.AllocHGlobal((int)bufferSize);

            try
            {
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.RetrieveCalibrationData(nativeEyeTracker, buffer, bufferSize, ref bufferSize));
                Marshal.Copy(buffer, data, 0, (int)bufferSize);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return new CalibrationData(data);
        }

        /// <summary>
        /// The calibration blob is copied into unmanaged memory for the duration of the native
        /// call, with its length passed as IntPtr to match the native size type. The buffer is
        /// freed whether or not the call succeeds.
        /// </summary>
        public void ApplyCalibrationData(IntPtr nativeEyeTracker, CalibrationData calibrationData)
        {
            IntPtr buffer = Marshal.AllocHGlobal(calibrationData.Data.Length);
            try
            {
                Marshal.Copy(calibrationData.Data, 0, buffer, calibrationData.Data.Length);
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.ApplyCalibrationData(nativeEyeTracker, buffer, (IntPtr)calibrationData.Data.Length));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The native side fills a caller-allocated InteropDisplayArea, which is then converted to
        /// the managed DisplayArea before the unmanaged block is freed.
        /// </summary>
        public DisplayArea GetDisplayArea(IntPtr nativeEyeTracker)
        {
            DisplayArea displayArea = null;
            IntPtr displayAreaPtr = IntPtr.Zero;

            try
            {
                displayAreaPtr = Marshal.AllocHGlobal(Marshal.SizeOf(new InteropDisplayArea()));
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetDisplayArea(nativeEyeTracker, displayAreaPtr));
                displayArea = new DisplayArea((InteropDisplayArea)Marshal.PtrToStructure(displayAreaPtr, typeof(InteropDisplayArea)));
            }
            finally
            {
                if (displayAreaPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(displayAreaPtr);
                }
            }

            return displayArea;
        }

        /// <summary>
        /// The setter marshals only the coordinate form of the display area
        /// (InteropDisplayAreaCoordinates), not the full struct read by GetDisplayArea.
        /// </summary>
        public void SetDisplayArea(IntPtr nativeEyeTracker, DisplayArea displayArea)
        {
            IntPtr displayAreaPtr = IntPtr.Zero;

            try
            {
                InteropDisplayAreaCoordinates area = new InteropDisplayAreaCoordinates(displayArea);
                displayAreaPtr = Marshal.AllocHGlobal(Marshal.SizeOf(area));

                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure whose references would need releasing.
                Marshal.StructureToPtr(area, displayAreaPtr, false);
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SetDisplayAreaCoordinates(nativeEyeTracker, displayAreaPtr));
            }
            finally
            {
                if (displayAreaPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(displayAreaPtr);
                }
            }
        }

        /// <summary>
        /// Log subscription is process-wide, not tied to a device handle, and unsubscribing
        /// discards the native status like the other unsubscribe calls.
        /// </summary>
        public void UnsubscribeFromLogs()
        {
            InteropNativeMethods.UnsubscribeFromLogs();
        }

        public void SubscribeToLogs(TobiiProLogCallback callback)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToLogs(callback));
        }

        /// <summary>
        /// Copies each key into its own unmanaged block and passes parallel arrays of pointers,
        /// sizes and result slots to one native call. Only keys whose result is not Ok come back,
        /// so an empty collection means every key was accepted.
        /// </summary>
        public FailedLicenseCollection ApplyLicenses(IntPtr nativeEyeTracker, LicenseCollection licenseKeyRing)
        {
            // Both arrays start as IntPtr.Zero, which lets the finally block tell which keys were
            // allocated if copying fails partway through.
            IntPtr[] keyData = new IntPtr[licenseKeyRing.Count];
            IntPtr[] sizes = new IntPtr[licenseKeyRing.Count];

            List<FailedLicense> failedLicenses = new List<FailedLicense>();
            try
            {
                for (int i = 0; i < keyData.Length; i++)
                {
                    byte[] key = licenseKeyRing[i].Key;
                    sizes[i] = (IntPtr)key.Length;
                    // Each key gets a separate allocation that holds exactly its length in bytes,
                    // with the size recorded at the same index in sizes.
                    keyData[i] = Marshal.AllocHGlobal(key.Length);
                    Marshal.Copy(key, 0, keyData[i], key.Length);
                }

                LicenseValidationResult[] validationResults = new LicenseValidationResult[keyData.Length];

                // validationResults is filled by the native side, one entry per key, in the same
                // order as licenseKeyRing.
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.ApplyLicenses(nativeEyeTracker, keyData, sizes, validationResults, (IntPtr)keyData.Length));

                for (int i = 0; i < keyData.Length; i++)
                {
                    // The index ties each result back to its original LicenseKey, so FailedLicense
                    // pairs the exact key with its rejection reason.
                    if (validationResults[i] != LicenseValidationResult.Ok)
                    {
                        failedLicenses.Add(new FailedLicense(licenseKeyRing[i], validationResults[i]));
                    }
                }
            }
            finally
            {
                // Frees every key block that was allocated, even when the native call or a copy
                // failed. Slots still at zero were never allocated and are skipped.
                foreach (var ptr in keyData)
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
            return new FailedLicenseCollection(failedLicenses);
        }

        public void ClearAppliedLicenses(IntPtr nativeEyeTracker)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.ClearAppliedLicenses(nativeEyeTracker));
        }

        /// <summary>
        /// The whole firmware image is copied into one unmanaged block for the native call, and the
        /// block is freed afterwards whatever the outcome.
        /// </summary>
        public void UpdateFirmware(IntPtr nativeEyeTracker, byte[] firmware)
        {
            IntPtr buffer = IntPtr.Zero;

            try
            {
                buffer = Marshal.AllocHGlobal(firmware.Length);
                Marshal.Copy(firmware, 0, buffer, firmware.Length);

                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.UpgradeFirmware(nativeEyeTracker, buffer, (IntPtr)firmware.Length));
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// The native clock is read into an out parameter, and its value is returned only if the
        /// status passes ExceptionFactory.
        /// </summary>
        public long GetSystemTimeStamp()
        {
            long result;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetSystemTimeStamp(out result));
            return result;
        }

        public void SubscribeToExternalSignalReceivedEvent(IntPtr nativeEyeTracker, TobiiProExternalSignalReceivedCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToExternalSignal(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromExternalSignalReceivedEvent(IntPtr nativeEyeTracker, TobiiProExternalSignalReceivedCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromExternalSignal(nativeEyeTracker, callback);
        }

        /// <summary>
        /// Same pattern as GetDisplayArea: a caller-allocated InteropTrackBox is filled by the
        /// native side and converted to a managed TrackBox before the block is freed.
        /// </summary>
        public TrackBox GetTrackBox(IntPtr nativeEyeTracker)
        {
            TrackBox trackBox = null;
            IntPtr trackBoxPtr = IntPtr.Zero;

            try
            {
                trackBoxPtr = Marshal.AllocHGlobal(Marshal.SizeOf(new InteropTrackBox()));
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetTrackBox(nativeEyeTracker, trackBoxPtr));
                trackBox = new TrackBox((InteropTrackBox)Marshal.PtrToStructure(trackBoxPtr, typeof(InteropTrackBox)));
            }
            finally
            {
                if (trackBoxPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(trackBoxPtr);
                }
            }

            return trackBox;
        }

        /// <summary>
        /// Two calls through the same InteropDiagnostics block. The first sends the request
        /// settings and receives the needed Size. The second supplies a Data buffer of that size
        /// and receives the package bytes. A Size of zero after the first call returns an empty
        /// array.
        /// </summary>
        public byte[] GetDiagnosticsPackage(IntPtr nativeEyeTracker, Int32 imageCount, Int32 frequency, Boolean includeImages)
        {
            IntPtr diagnosticsPtr = IntPtr.Zero;
            IntPtr dataPtr = IntPtr.Zero;
            byte[] result = new byte[0];

            try
            {
                var diagnostics = new InteropDiagnostics();
                diagnostics.ImageCount = imageCount;
                diagnostics.Frequency = frequency;
                // The native struct holds the flag as an integer, so true becomes 1 and false
                // becomes 0.
                diagnostics.IncludeImages = includeImages ? 1 : 0;
                diagnosticsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(diagnostics));
                Marshal.StructureToPtr(diagnostics, diagnosticsPtr, false);

                // On this call Data and Capacity are still at their defaults, so the native side
                // only reports how large the package is in Size.
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetDiagnosticsPackage(nativeEyeTracker, diagnosticsPtr));
                // The struct is read back from unmanaged memory because the native side wrote Size
                // into the block, not into the managed copy.
                diagnostics = (InteropDiagnostics)Marshal.PtrToStructure(diagnosticsPtr, typeof(InteropDiagnostics));

                // Without a positive size there is nothing to fetch, and result keeps its
                // empty-array initial value.
                if (diagnostics.Size.ToInt64() > 0L)
                {
                    // The data buffer is allocated to exactly Size bytes and announced through
                    // Data and Capacity, then the struct is written back so the second native call
                    // can see them.
                    dataPtr = Marshal.AllocHGlobal((int)diagnostics.Size);
                    diagnostics.Data = dataPtr;
                    diagnostics.Capacity = diagnostics.Size;
                    Marshal.StructureToPtr(diagnostics, diagnosticsPtr, false);

                    ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetDiagnosticsPackage(nativeEyeTracker, diagnosticsPtr));
                    diagnostics = (InteropDiagnostics)Marshal.PtrToStructure(diagnosticsPtr, typeof(InteropDiagnostics));

                    result = new byte[diagnostics.Size.ToInt64()];
                    // The copy uses the Size from the second call, which tells how many bytes the
                    // native side actually wrote into Data.
                    Marshal.Copy(diagnostics.Data, result, 0, (int)diagnostics.Size);
                }
            }
            finally
            {
                // The two blocks are freed independently, so a failure between the allocations
                // still frees whichever block exists.
                if (diagnosticsPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(diagnosticsPtr);
                }
                if (dataPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dataPtr);
                }
            }

            return result;
        }

        public void SubscribeToEyeImageReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToEyeImage(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromEyeImageReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromEyeImage(nativeEyeTracker, callback);
        }

        public void SubscribeToEyeImageRawReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageRawCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToEyeImageRaw(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromEyeImageRawReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageRawCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromEyeImageRaw(nativeEyeTracker, callback);
        }

        public void SubscribeToNotifications(IntPtr nativeEyeTracker, TobiiProNotificationCallback callback, IntPtr userData)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SubscribeToNotifications(nativeEyeTracker, callback, userData));
        }

        public void UnsubscribeFromNotifications(IntPtr nativeEyeTracker, TobiiProNotificationCallback callback)
        {
            InteropNativeMethods.UnsubscribeFromNotifications(nativeEyeTracker, callback);
        }

        /// <summary>
        /// The key is copied to unmanaged memory, and the device's verdict comes back through the
        /// out result.
        /// </summary>
        public LicenseValidationResult SaveLicenseOnDevice(IntPtr nativeEyeTracker, LicenseKey licenseKey)
        {
            LicenseValidationResult result;

            IntPtr ptr = Marshal.AllocHGlobal(licenseKey.Key.Length);
            try
            {
                Marshal.Copy(licenseKey.Key, 0, ptr, licenseKey.Key.Length);
                var retval = InteropNativeMethods.SaveLicenseOnDevice(nativeEyeTracker, ptr, (IntPtr)licenseKey.Key.Length, out result);
                // InvalidParameter is turned into StatusOk before the check, so in that case no
                // error is raised and the caller receives whatever the native side wrote to
                // result.
                if (retval == InteropStatus.InvalidParameter)
                {
                    retval = InteropStatus.StatusOk;
                }
                ExceptionFactory.IfErrorCreateAndThrowException(retval);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return result;
        }

        /// <summary>
        /// Uses the same size-query-then-fill sequence as RetrieveCalibrationData. A size of zero
        /// means no license is stored, and the out key is null.
        /// </summary>
        public void ReadLicenseFromDevice(IntPtr nativeEyeTracker, out LicenseKey licenseKey)
        {
            var bufferSize = GetSavedLicenseSize(nativeEyeTracker);
            // The early return also avoids a zero-byte allocation and a second native call.
            if (bufferSize.ToInt64() == 0)
            {
                // There is no saved license.
                licenseKey = null;
                return;
            }

            var data = new byte[bufferSize.ToInt64()];
            var buffer = Marshal.AllocHGlobal((int)bufferSize);

            try
            {
                // bufferSize is both the capacity and the ref output, so after the call it holds
                // the number of bytes written, and the copy uses that value.
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.ReadLicenseFromDevice(nativeEyeTracker, buffer, bufferSize, ref bufferSize));
                Marshal.Copy(buffer, data, 0, (int)bufferSize);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            licenseKey = new LicenseKey(data);
        }

        public void ClearSavedLicenseFromDevice(IntPtr nativeEyeTracker)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.ClearSavedLicenseFromDevice(nativeEyeTracker));
        }

        /// <summary>
        /// The managed string goes directly to the native call, which depends on its interop
        /// signature to marshal the text.
        /// </summary>
        public void SetDeviceName(IntPtr nativeEyeTracker, string deviceName)
        {
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SetDeviceName(nativeEyeTracker, deviceName));
        }

        /// <summary>
        /// A caller-allocated InteropHMDLensConfiguration is filled by the native side and
        /// converted to the managed type before the block is freed.
        /// </summary>
        public HMDLensConfiguration GetHMDLensConfiguration(IntPtr nativeEyeTracker)
        {
            HMDLensConfiguration config = null;
            IntPtr configPtr = IntPtr.Zero;

            try
            {
                configPtr = Marshal.AllocHGlobal(Marshal.SizeOf(new InteropHMDLensConfiguration()));
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetHMDLensConfiguration(nativeEyeTracker, configPtr));
                config = new HMDLensConfiguration((InteropHMDLensConfiguration)Marshal.PtrToStructure(configPtr, typeof(InteropHMDLensConfiguration)));
            }
            finally
            {
                if (configPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(configPtr);
                }
            }

            return config;
        }

        /// <summary>
        /// Converts the managed lens configuration to its interop struct, writes it into a fresh
        /// unmanaged block and passes that block to the native setter.
        /// </summary>
        public void SetHMDLensConfiguration(IntPtr nativeEyeTracker, HMDLensConfiguration hmdLensConfiguration)
        {
            IntPtr configPtr = IntPtr.Zero;

            try
            {
                InteropHMDLensConfiguration config = new InteropHMDLensConfiguration(hmdLensConfiguration);
                configPtr = Marshal.AllocHGlobal(Marshal.SizeOf(config));

                Marshal.StructureToPtr(config, configPtr, false);
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.SetHMDLensConfiguration(nativeEyeTracker, configPtr));
            }
            finally
            {
                if (configPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(configPtr);
                }
            }
        }

        /// <summary>
        /// The level comes from an out parameter and is returned only after the status check.
        /// </summary>
        public LicenseLevel GetLicenseLevel(IntPtr nativeEyeTracker)
        {
            LicenseLevel level;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetLicenseLevel(nativeEyeTracker, out level));
            return level;
        }

        /// <summary>
        /// State strings use a 512-byte ASCII buffer, and trailing NUL padding is trimmed as in the
        /// other string getters.
        /// </summary>
        public string GetStateString(IntPtr nativeEyeTracker, StateStringType stateType)
        {
            var result = new byte[512];
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetStateString(nativeEyeTracker, stateType, result));
            return Encoding.ASCII.GetString(result).TrimEnd('\0');
        }

        /// <summary>
        /// Allocates separate blocks for the package bytes and the result struct, runs the native
        /// check, then builds the managed result from the struct.
        /// </summary>
        public FirmwarePackageCompatibility CheckFirmwarePackageCompatibility(IntPtr nativeEyeTracker, byte[] firmwarePackage)
        {
            FirmwarePackageCompatibility output = null;
            IntPtr packageCompatibilityPtr = IntPtr.Zero;
            IntPtr packagePtr = IntPtr.Zero;

            try
            {
                packageCompatibilityPtr = Marshal.AllocHGlobal(Marshal.SizeOf(new InteropFirmwarePackageCompatibility()));
                packagePtr = Marshal.AllocHGlobal(firmwarePackage.Length);
                Marshal.Copy(firmwarePackage, 0, packagePtr, firmwarePackage.Length);

                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.CheckFirmwarePackageCompatibility(nativeEyeTracker, packagePtr, (IntPtr)firmwarePackage.Length, packageCompatibilityPtr));
                var firmwareInfo = (InteropFirmwarePackageCompatibility)Marshal.PtrToStructure(packageCompatibilityPtr, typeof(InteropFirmwarePackageCompatibility));
                // MatchModel is an integer flag, so any nonzero value means true. The version byte
                // arrays are decoded as ASCII without trimming, so any NUL padding they carry
                // stays in the strings.
                output = new FirmwarePackageCompatibility(
                    firmwareInfo.MatchModel != 0,
                    Encoding.ASCII.GetString(firmwareInfo.FirmwareVersionOnDevice),
                    Encoding.ASCII.GetString(firmwareInfo.FirmwareVersionInPackage),
                    firmwareInfo.VersionComparison);
            }
            finally
            {
                if (packageCompatibilityPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(packageCompatibilityPtr);
                }

                if (packagePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(packagePtr);
                }
            }

            return output;
        }

        /// <summary>
        /// The native side fills an InteropSdkVersion struct, whose four numeric fields are copied
        /// into a System.Version.
        /// </summary>
        public Version GetSdkVersion()
        {
            Version output;
            IntPtr versionPtr = IntPtr.Zero;

            try
            {
                versionPtr = Marshal.AllocHGlobal(Marshal.SizeOf(new InteropSdkVersion()));
                ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetSdkVersion(versionPtr));
                InteropSdkVersion sdkVersion = (InteropSdkVersion)Marshal.PtrToStructure(versionPtr, typeof(InteropSdkVersion));
                output = new Version(sdkVersion.Major, sdkVersion.Minor, sdkVersion.Revision, sdkVersion.Build);
            }
            finally
            {
                if (versionPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(versionPtr);
                }
            }

            return output;
        }

        /// <summary>
        /// Subscribe to notification of new eye trackers
        /// </summary>
        /// <param name="observer">The observer to be informed of new eye trackers</param>
        /// <returns>IDisposable that can be used to unsubscribe to eye tracker changes</returns>
        public IDisposable Subscribe(ITobiiObserver<InteropEyeTrackerData> observer)
        {
            // Subscribing twice is harmless: the observer is stored once, but each call returns a
            // new DataUnsubscriber, and disposing any one of them removes the single entry.
            lock (dataChangeObserversLock)
            {
                if (!dataChangeObservers.ContainsKey(observer))
                {
                    dataChangeObservers.Add(observer, observer);
                }
                // The unsubscriber gets the shared dictionary and lock, so disposing it removes
                // the observer under the same lock that Subscribe and AddEyeTrackerData use.
                return new DataUnsubscriber(dataChangeObservers, dataChangeObserversLock, observer);
            }
        }

        /// <summary>
        /// Notify all data change subscribers, used to allow observers to update information about this instance, which may be invalid
        /// after e.g. initial calibration retrieved from eye tracker
        /// </summary>
        /// <param name="nativeEyeTracker">The native eye tracker instance</param>
        /// <param name="changeSource">The instance that will provide information about the eye tracker who changed</param>
        public void RefreshData(IntPtr nativeEyeTracker, IEyeTracker changeSource)
        {
            // This local has the same name as the static cache but is a new record built from the
            // managed eye tracker's current properties. The cache is updated only through
            // AddEyeTrackerData.
            var eyeTrackerData = new InteropEyeTrackerData()
            {
                Address = changeSource.Address,
                DeviceName = changeSource.DeviceName,
                SerialNumber = changeSource.SerialNumber,
                Model = changeSource.Model,
                FirmwareVersion = changeSource.FirmwareVersion,
                RuntimeVersion = changeSource.RuntimeVersion,
                DeviceCapabilities = changeSource.DeviceCapabilities,
                NativeEyeTracker = nativeEyeTracker
            };

            // If the handle is already cached, its stored record is refreshed and every observer
            // is notified. If not, the record is simply added and no one is notified.
            AddEyeTrackerData(nativeEyeTracker, eyeTrackerData);
        }

        /// <summary>
        /// Passing a null array and a capacity of zero makes the native call write back only how
        /// many eye trackers it found.
        /// </summary>
        private static UInt32 FindAndReturnNumberOfEyeTrackers()
        {
            IntPtr numberOfEyeTrackersIn = (IntPtr)0;
            // The same IntPtr is the capacity argument by value and the count output by ref, and
            // the output is narrowed to UInt32.
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.FindAllEyeTrackers(null, numberOfEyeTrackersIn, ref numberOfEyeTrackersIn));
            return (UInt32)numberOfEyeTrackersIn;
        }

        /// <summary>
        /// Asks for exactly as many handles as the earlier count. The array is returned as
        /// allocated, so its length follows that count, not the second call's output.
        /// </summary>
        private static IntPtr[] FindEyeTrackers(UInt32 numberOfEyeTrackers)
        {
            IntPtr[] eyeTrackers = new IntPtr[numberOfEyeTrackers];
            // With no devices, the native call is skipped and an empty array is returned, so
            // FindAllEyeTrackers yields an empty list.
            if (numberOfEyeTrackers == 0)
            {
                return eyeTrackers;
            }
            IntPtr numberOfEyeTrackersIn = (IntPtr)numberOfEyeTrackers;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.FindAllEyeTrackers(eyeTrackers, numberOfEyeTrackersIn, ref numberOfEyeTrackersIn));
            return eyeTrackers;
        }

        /// <summary>
        /// A zero pointer and zero capacity make RetrieveCalibrationData write back only the
        /// required byte count.
        /// </summary>
        private static IntPtr GetCalibrationDataSize(IntPtr nativeEyeTracker)
        {
            IntPtr size = (IntPtr)0;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.RetrieveCalibrationData(nativeEyeTracker, IntPtr.Zero, (IntPtr)0, ref size));
            return size;
        }

        /// <summary>
        /// Uses the same size-only query as GetCalibrationDataSize, against the saved-license
        /// store. Zero means nothing is saved.
        /// </summary>
        private static IntPtr GetSavedLicenseSize(IntPtr nativeEyeTracker)
        {
            IntPtr size = (IntPtr)0;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.ReadLicenseFromDevice(nativeEyeTracker, IntPtr.Zero, (IntPtr)0, ref size));
            return size;
        }

        /// <summary>
        /// Every property is read into a 256-byte ASCII buffer, with trailing NULs trimmed.
        /// </summary>
        private static String GetPropertyValue(IntPtr eyeTracker, InteropProperty property)
        {
            byte[] propertyValue = new byte[256];
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetProperty(eyeTracker, property, propertyValue));
            return Encoding.ASCII.GetString(propertyValue).TrimEnd('\0');
        }

        private static Capabilities GetCapabilities(IntPtr eyeTracker)
        {
            Capabilities capabilities;
            ExceptionFactory.IfErrorCreateAndThrowException(InteropNativeMethods.GetCapabilities(eyeTracker, out capabilities));
            return capabilities;
        }

        /// <summary>
        /// On first sight of a handle the new record is stored and returned. For a known handle the
        /// stored record is updated in place, observers are notified, and the stored record is
        /// returned, so callers always share one object per handle.
        /// </summary>
        private static InteropEyeTrackerData AddEyeTrackerData(IntPtr eyeTracker, InteropEyeTrackerData data)
        {
            var returnable = data;

            lock (eyeTrackerDataLock)
            {
                // The ContainsKey check and the update happen under one lock, so two discoveries
                // of the same handle cannot both insert it.
                if (eyeTrackerData.ContainsKey(eyeTracker))
                {
                    // Only these four fields are copied. SerialNumber, Model, DeviceCapabilities
                    // and NativeEyeTracker keep their first-seen values.
                    eyeTrackerData[eyeTracker].Address = data.Address;
                    eyeTrackerData[eyeTracker].DeviceName = data.DeviceName;
                    eyeTrackerData[eyeTracker].FirmwareVersion = data.FirmwareVersion;
                    eyeTrackerData[eyeTracker].RuntimeVersion = data.RuntimeVersion;

                    // Observers are notified while both locks are held, so an OnNext that
                    // subscribes, disposes or triggers another refresh runs inside these locks.
                    lock (dataChangeObserversLock)
                    {
                        foreach (var observer in dataChangeObservers.Keys)
                        {
                            // Each observer receives the cached record, not the incoming data
                            // object, so what it sees matches what later lookups return.
                            observer.OnNext(eyeTrackerData[eyeTracker]);
                        }
                    }

                    returnable = eyeTrackerData[eyeTracker];
                }
                else
                {
                    // A first insert sends no notification, because there is no earlier record
                    // whose data could have become stale.
                    eyeTrackerData.Add(eyeTracker, data);
                }
            }

            return returnable;
        }

        /// <summary>
        /// Reads the address, device name, serial number, model and both version strings as native
        /// properties, plus the capability flags, and records the handle. Any failed read raises
        /// through ExceptionFactory before the record is cached.
        /// </summary>
        private static InteropEyeTrackerData EyeTrackerDataFromEyeTracker(IntPtr eyeTracker)
        {
            // The address string is parsed with new Uri, so a string that is not a valid absolute
            // URI throws a UriFormatException during discovery.
            var data = new InteropEyeTrackerData()
            {
                Address = new Uri(GetPropertyValue(eyeTracker, InteropProperty.Address)),
                DeviceName = GetPropertyValue(eyeTracker, InteropProperty.DeviceName),
                SerialNumber = GetPropertyValue(eyeTracker, InteropProperty.SerialNumber),
                Model = GetPropertyValue(eyeTracker, InteropProperty.Model),
                FirmwareVersion = GetPropertyValue(eyeTracker, InteropProperty.FirmwareVersion),
                RuntimeVersion = GetPropertyValue(eyeTracker, InteropProperty.RuntimeVersion),
                DeviceCapabilities = GetCapabilities(eyeTracker),
                NativeEyeTracker = eyeTracker
            };

            return AddEyeTrackerData(eyeTracker, data);
        }

        /// <summary>
        /// Clears the observers first so that nothing is notified while the native session shuts
        /// down. Only the instance whose constructor initialized the native side is hooked here.
        /// </summary>
        private void OnProcessExit(object sender, EventArgs e)
        {
            lock (dataChangeObserversLock)
            {
                dataChangeObservers.Clear();
            }

            InteropNativeMethods.Terminate();
        }

        /// <summary>
        /// Used to enable unsubscription of data change observers
        /// </summary>
        private class DataUnsubscriber : IDisposable
        {
            /// <summary>
            /// These fields refer to the shared static dictionary and its lock, not copies, so
            /// Dispose changes the live subscriber set.
            /// </summary>
            private Dictionary<ITobiiObserver<InteropEyeTrackerData>, ITobiiObserver<InteropEyeTrackerData>> observers;
            private object observersLock;
            private ITobiiObserver<InteropEyeTrackerData> observer;

            internal DataUnsubscriber(Dictionary<ITobiiObserver<InteropEyeTrackerData>, ITobiiObserver<InteropEyeTrackerData>> observers, object observersLock, ITobiiObserver<InteropEyeTrackerData> observer)
            {
                this.observers = observers;
                this.observersLock = observersLock;
                this.observer = observer;
            }

            /// <summary>
            /// Dispose can be called more than once: after the first call the key is gone and later
            /// calls do nothing. It also removes the observer if it was subscribed again through
            /// another Subscribe call.
            /// </summary>
            public void Dispose()
            {
                lock (observersLock)
                {
                    if (observers.ContainsKey(observer))
                    {
                        observers.Remove(observer);
                    }
                }
            }
        }
    }
}
