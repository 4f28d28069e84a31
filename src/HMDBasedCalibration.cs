namespace Tobii.Research
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides access to calibration for Head Mounted Displays. Contains CollectData, ComputeAndApply, etc.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Errors ignored in Dispose. Suppress finalizer (called).")]
    public class HMDBasedCalibration : IDisposable
    {
        /// <summary>
        /// Set only after entering calibration mode succeeds, so Dispose knows whether it has to
        /// leave the mode.
        /// </summary>
        private bool isInCalibrationMode;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="HMDBasedCalibration"/> class.
        /// </summary>
        /// <param name="eyeTracker">The eye tracker to use.</param>
        /// <exception cref="System.ArgumentException">If the eye tracker does not support HMD-based calibration</exception>
        public HMDBasedCalibration(IEyeTracker eyeTracker)
        {
            // The capability is checked before any handle is taken. If an unsupported tracker
            // throws here, the finalizer later finds isInCalibrationMode false and does nothing.
            var et = eyeTracker as EyeTracker;
            if ((et.DeviceCapabilities & Capabilities.CanDoHMDBasedCalibration) == 0)
            {
                throw new ArgumentException(Properties.Resource.CalibrationModeNotSupported);
            }

            // The native handle is only borrowed. This class never releases it.
            this.NativeEyeTracker = et.NativeEyeTracker;
            // The address is kept only to name this object in ObjectDisposedException.
            this.EyeTrackerAddress = eyeTracker.Address;
        }

        private Uri EyeTrackerAddress { get; }

        private IntPtr NativeEyeTracker { get; }

        /// <summary>
        /// Finalizes an instance of the <see cref="HMDBasedCalibration"/> class.
        /// </summary>
        ~HMDBasedCalibration()
        {
            // Dispose does not check its disposing flag, so a finalizer run still calls the native
            // LeaveCalibrationMode if calibration mode was entered.
            Dispose(false);
        }

        /// <summary>
        /// Adds HMD calibration data for the specified location.
        /// </summary>
        /// <param name="positionInHMDCoordinates">The position where the user is asked to look in HMD coordinates.</param>
        /// <returns>Given the validity of the gaze data, the predicted speed of convergence and the number of collected data points when HMD-based calibration is used, this enum signals recommended action that should be taken if the client application wants a narrower confidence interval.</returns>
        public CalibrationStatus CollectData(Point3D positionInHMDCoordinates)
        {
            // Checked before every native call, so a disposed instance throws instead of reaching
            // the tracker.
            this.ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.HMDCollectCalibrationData(this.NativeEyeTracker, positionInHMDCoordinates.X, positionInHMDCoordinates.Y, positionInHMDCoordinates.Z);
        }

        /// <summary>
        /// Adds HMD calibration data for the specified location asynchronously.
        /// </summary>
        /// <param name="positionInHMDCoordinates">The position where the user is asked to look in HMD coordinates.</param>
        /// <returns>Given the validity of the gaze data, the predicted speed of convergence and the number of collected data points when HMD-based calibration is used, this enum signals recommended action that should be taken if the client application wants a narrower confidence interval.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "This lambda will only execute as long as this object exist.")]
        public async Task<CalibrationStatus> CollectDataAsync(Point3D positionInHMDCoordinates)
        {
            // Runs the synchronous method on the thread pool. The disposed check runs there too,
            // so ObjectDisposedException surfaces from the awaited task.
            return await Task.Run(() => { return this.CollectData(positionInHMDCoordinates); });
        }

        /// <summary>
        /// Computes and apply the calibration.
        /// </summary>
        /// <returns>The result of the calibration computation.</returns>
        public HMDCalibrationResult ComputeAndApply()
        {
            this.ThrowExceptionIfDisposed();

            // Only the status from the native call is kept in the result.
            return new HMDCalibrationResult(EyeTrackingOperations.Interop.ComputeAndApplyCalibration(this.NativeEyeTracker));
        }

        /// <summary>
        /// Computes and apply the calibration asynchronously.
        /// </summary>
        /// <returns>The result of the calibration computation.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "This lambda will only execute as long as this object exist.")]
        public async Task<HMDCalibrationResult> ComputeAndApplyAsync()
        {
            return await Task.Run(() => { return this.ComputeAndApply(); });
        }

        /// <summary>
        /// Sets the eye tracker into calibration mode.
        /// </summary>
        /// <remarks>
        /// This will stop the eye tracker from streaming data.
        /// </remarks>
        public void EnterCalibrationMode()
        {
            this.ThrowExceptionIfDisposed();
            // The native call comes first, so a failure leaves the flag unset and Dispose will not
            // try to leave the mode.
            EyeTrackingOperations.Interop.EnterCalibrationMode(this.NativeEyeTracker);
            this.isInCalibrationMode = true;
        }

        /// <summary>
        /// Sets the eye tracker into calibration mode asynchronously.
        /// </summary>
        /// <remarks>
        /// This will stop the eye tracker from streaming data.
        /// </remarks>
        public async Task EnterCalibrationModeAsync()
        {
            // Runs the synchronous method on the thread pool, and its exceptions surface when the
            // task is awaited.
            await Task.Run(() => this.EnterCalibrationMode());
        }

        /// <summary>
        /// Places the eye tracker in operation mode again. Typically used when the calibration is setup.
        /// </summary>
        public void LeaveCalibrationMode()
        {
            this.ThrowExceptionIfDisposed();
            // Calls the native leave even if this instance never entered calibration mode.
            this.LeaveCalibrationModeInternal();
        }

        /// <summary>
        /// Places the eye tracker in operation mode again. Typically used when the calibration is setup.
        /// </summary>
        public async Task LeaveCalibrationModeAsync()
        {
            await Task.Run(() => this.LeaveCalibrationMode());
        }

        /// <summary>
        /// Disposes instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization after disposing keeps the finalizer from repeating the
            // work.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes instance.
        /// </summary>
        /// <param name="disposing">True if explicit disposal.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (!this.disposed)
            {
                // Any error from leaving calibration mode is swallowed so that Dispose never
                // throws. The instance is still marked disposed, even if the tracker stays in
                // calibration mode.
                try
                {
                    if (this.isInCalibrationMode)
                    {
                        this.LeaveCalibrationModeInternal();
                    }
                }
                catch
                {
                }

                this.disposed = true;
            }
        }

        private void ThrowExceptionIfDisposed()
        {
            if (this.disposed)
            {
                // The exception message is the tracker's address text.
                throw new ObjectDisposedException(this.EyeTrackerAddress.OriginalString);
            }
        }

        private void LeaveCalibrationModeInternal()
        {
            // The flag is cleared only after the native call succeeds, so after a failed leave an
            // explicit Dispose tries again.
            EyeTrackingOperations.Interop.LeaveCalibrationMode(this.NativeEyeTracker);
            this.isInCalibrationMode = false;
        }
    }
}
