/*
 * Wraps one native eye tracker handle as a managed object, and forwards settings, calibration,
 * license, track box, lens and firmware calls to EyeTrackingOperations.Interop with that handle,
 * each after a disposal check. Event subscriptions are kept in private delegate fields. Each add
 * or remove also registers or unregisters a subscriber type with InteropCallbacks, and the
 * internal callback methods hand incoming data to the stored delegates. Every notification-style
 * event shares one subscriber type and is routed by a switch on the notification kind. Cached
 * identity properties are refreshed by a nested observer and after name or firmware changes,
 * raising PropertyChanged only when a value differs. Disposal detaches the observer and removes
 * the tracker from InteropCallbacks, after which public members throw and callbacks are dropped.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace Tobii.Research
{
    /// <summary>
    /// Implements the public tracker interface, the maintenance interface (explicitly, so those
    /// members are reachable only through an IEyeTrackerMaintenance reference), change notification
    /// and disposal over a single native handle.
    /// </summary>
    internal class EyeTracker : IEyeTracker, IDisposable, INotifyPropertyChanged, IEyeTrackerMaintenance
    {
        /// <summary>
        /// Raised by OnPropertyChanged for DeviceName, FirmwareVersion, RuntimeVersion and Address
        /// when UpdateProperty sees a new value, but never while disposing or after disposal.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing delegates for the public events; the public add and remove accessors change
        /// these and also tell InteropCallbacks, and the callback methods below read them to
        /// dispatch data.
        /// </summary>
        private event EventHandler<GazeDataEventArgs> GazeDataReceivedInternal;
        private event EventHandler<UserPositionGuideEventArgs> UserPositionGuideReceivedInternal;
        private event EventHandler<HMDGazeDataEventArgs> HMDGazeDataReceivedInternal;
        private event EventHandler<TimeSynchronizationReferenceEventArgs> TimeSynchronizationReferenceReceivedInternal;
        private event EventHandler<ExternalSignalValueEventArgs> ExternalSignalReceivedInternal;
        private event EventHandler<EventErrorEventArgs> EventErrorOccurredInternal;
        private event EventHandler<EyeImageEventArgs> EyeImageReceivedInternal;
        private event EventHandler<EyeImageRawEventArgs> EyeImageRawReceivedInternal;
        private event EventHandler<GazeOutputFrequencyEventArgs> GazeOutputFrequencyChangedInternal;
        private event EventHandler<CalibrationModeEnteredEventArgs> CalibrationModeEnteredInternal;
        private event EventHandler<CalibrationModeLeftEventArgs> CalibrationModeLeftInternal;
        private event EventHandler<CalibrationChangedEventArgs> CalibrationChangedInternal;
        private event EventHandler<DisplayAreaEventArgs> DisplayAreaChangedInternal;
        private event EventHandler<ConnectionLostEventArgs> ConnectionLostInternal;
        private event EventHandler<ConnectionRestoredEventArgs> ConnectionRestoredInternal;
        private event EventHandler<TrackBoxEventArgs> TrackBoxChangedInternal;
        private event EventHandler<EyeTrackingModeChangedEventArgs> EyeTrackingModeChangedInternal;
        private event EventHandler<DeviceFaultsEventArgs> DeviceFaultsInternal;
        private event EventHandler<DeviceWarningsEventArgs> DeviceWarningsInternal;
        
        /// <summary>
        /// Set once by Dispose and never cleared; together with isDisposing it gates every public
        /// member and every callback.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// True only for the duration of a Dispose call; read and written only through the locked
        /// IsDisposing property.
        /// </summary>
        private bool isDisposing = false;

        /// <summary>
        /// The address is stored as its original string and turned back into a new Uri on each read
        /// of Address.
        /// </summary>
        private string addressInternal;
        private string deviceNameInternal;
        private string firmwareVersionInternal;
        private string runtimeVersionInternal;

        /// <summary>
        /// Keeps cached identity properties in step with device data pushed by the interop layer;
        /// set to null by Dispose after unsubscribing.
        /// </summary>
        private DataChangeObserver dataChangeObserver;

        /// <summary>
        /// Guards reads and writes of isDisposing so callback threads and the disposing thread see
        /// a consistent value.
        /// </summary>
        private object disposeLock = new object();

        /// <summary>
        /// Native handle passed to every interop call; fixed at construction and never replaced.
        /// </summary>
        internal IntPtr NativeEyeTracker { get; }

        /// <summary>
        /// Copies the discovery data into the cached properties, keeps the native handle, then
        /// starts the change observer. The setters go through UpdateProperty, but PropertyChanged
        /// can have no subscribers yet, so no notifications reach anyone here.
        /// </summary>
        internal EyeTracker(TobiiProInterop.InteropEyeTrackerData eyeTrackerData)
        {
            Address = eyeTrackerData.Address;
            DeviceName = eyeTrackerData.DeviceName;
            SerialNumber = eyeTrackerData.SerialNumber;
            Model = eyeTrackerData.Model;
            FirmwareVersion = eyeTrackerData.FirmwareVersion;
            RuntimeVersion = eyeTrackerData.RuntimeVersion;
            DeviceCapabilities = eyeTrackerData.DeviceCapabilities;

            // The handle must be set before the observer is created, because the observer may call
            // back into this instance as soon as it subscribes.
            NativeEyeTracker = eyeTrackerData.NativeEyeTracker;

            // Created last so that every cached field it compares or overwrites, SerialNumber in
            // particular, is already filled.
            dataChangeObserver = new DataChangeObserver(this);
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization; it still
        /// unsubscribes the observer and removes the tracker from InteropCallbacks.
        /// </summary>
        ~EyeTracker()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returned as a fresh Uri each time, so callers cannot alter the cached value; the stored
        /// string must parse as a Uri or every read throws.
        /// </summary>
        public Uri Address
        {
            get { return new Uri(addressInternal); }

            private set
            {
                // Compares and stores OriginalString, so two Uri values with the same text count
                // as equal and raise no notification; a null value throws here.
                UpdateProperty(ref addressInternal, value.OriginalString, nameof(Address));
            }
        }

        public string DeviceName
        {
            get { return deviceNameInternal; }

            private set
            {
                UpdateProperty(ref deviceNameInternal, value, nameof(DeviceName));
            }
        }

        /// <summary>
        /// Not refreshed by UpdatePropertiesFromDevice or the observer; the observer uses it to
        /// recognise data for this device.
        /// </summary>
        public string SerialNumber { get; private set; }

        public string Model { get; private set; }

        public string FirmwareVersion
        {
            get { return firmwareVersionInternal; }

            private set
            {
                UpdateProperty(ref firmwareVersionInternal, value, nameof(FirmwareVersion));
            }
        }

        public string RuntimeVersion
        {
            get { return runtimeVersionInternal; }

            private set
            {
                UpdateProperty(ref runtimeVersionInternal, value, nameof(RuntimeVersion));
            }
        }

        /// <summary>
        /// Updated by the observer without raising PropertyChanged, unlike the string-backed
        /// properties.
        /// </summary>
        public Capabilities DeviceCapabilities { get; private set; }
        
        /// <summary>
        /// Each data event follows one pattern: check disposal, change the private delegate, then
        /// call InteropCallbacks with the matching subscriber type.
        /// </summary>
        public event EventHandler<GazeDataEventArgs> GazeDataReceived
        {
            add
            {
                // Adding or removing handlers on a disposed tracker throws ObjectDisposedException
                // instead of changing the subscription.
                ThrowExceptionIfDisposed();
                GazeDataReceivedInternal += value;
                // The handler is attached before native registration, so data delivered right
                // after registration already has a target and is not dropped by the null check in
                // the callback.
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.GazeData);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                GazeDataReceivedInternal -= value;
                // UnsubscribeFrom runs on every removal, whether or not other handlers remain on
                // this event; how remaining subscribers are counted is left to InteropCallbacks.
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.GazeData);
            }
        }

        public event EventHandler<UserPositionGuideEventArgs> UserPositionGuideReceived
        {
            add
            {
                ThrowExceptionIfDisposed();
                UserPositionGuideReceivedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.UserPositionGuide);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                UserPositionGuideReceivedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.UserPositionGuide);
            }
        }

        public event EventHandler<HMDGazeDataEventArgs> HMDGazeDataReceived
        {
            add
            {
                ThrowExceptionIfDisposed();
                HMDGazeDataReceivedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.HMDGazeData);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                HMDGazeDataReceivedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.HMDGazeData);
            }
        }

        public event EventHandler<TimeSynchronizationReferenceEventArgs> TimeSynchronizationReferenceReceived
        {
            add
            {
                ThrowExceptionIfDisposed();
                TimeSynchronizationReferenceReceivedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.TimeSynchronization);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                TimeSynchronizationReferenceReceivedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.TimeSynchronization);
            }
        }

        public event EventHandler<ExternalSignalValueEventArgs> ExternalSignalReceived
        {
            add
            {
                ThrowExceptionIfDisposed();
                ExternalSignalReceivedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.ExternalSignal);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                ExternalSignalReceivedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.ExternalSignal);
            }
        }

        public event EventHandler<EventErrorEventArgs> EventErrorOccurred
        {
            add
            {
                ThrowExceptionIfDisposed();
                EventErrorOccurredInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.EventError);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                EventErrorOccurredInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.EventError);
            }
        }

        public event EventHandler<EyeImageEventArgs> EyeImageReceived
        {
            add
            {
                ThrowExceptionIfDisposed();
                EyeImageReceivedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.EyeImage);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                EyeImageReceivedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.EyeImage);
            }
        }

        public event EventHandler<EyeImageRawEventArgs> EyeImageRawReceived
        {
            add
            {
                ThrowExceptionIfDisposed();
                EyeImageRawReceivedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.EyeImageRaw);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                EyeImageRawReceivedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.EyeImageRaw);
            }
        }

        /// <summary>
        /// This event and every later event use the shared Notification subscriber type;
        /// NotificationReceivedCallback picks the delegate to raise from the notification kind.
        /// </summary>
        public event EventHandler<GazeOutputFrequencyEventArgs> GazeOutputFrequencyChanged
        {
            add
            {
                ThrowExceptionIfDisposed();
                GazeOutputFrequencyChangedInternal += value;
                // Several events register the same Notification type, so one event's add or remove
                // also reaches the registration that the other notification events depend on.
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                GazeOutputFrequencyChangedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<CalibrationModeEnteredEventArgs> CalibrationModeEntered
        {
            add
            {
                ThrowExceptionIfDisposed();
                CalibrationModeEnteredInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                CalibrationModeEnteredInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<CalibrationModeLeftEventArgs> CalibrationModeLeft
        {
            add
            {
                ThrowExceptionIfDisposed();
                CalibrationModeLeftInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                CalibrationModeLeftInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<CalibrationChangedEventArgs> CalibrationChanged
        {
            add
            {
                ThrowExceptionIfDisposed();
                CalibrationChangedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                CalibrationChangedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<DisplayAreaEventArgs> DisplayAreaChanged
        {
            add
            {
                ThrowExceptionIfDisposed();
                DisplayAreaChangedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                DisplayAreaChangedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<ConnectionLostEventArgs> ConnectionLost
        {
            add
            {
                ThrowExceptionIfDisposed();
                ConnectionLostInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                ConnectionLostInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<ConnectionRestoredEventArgs> ConnectionRestored
        {
            add
            {
                ThrowExceptionIfDisposed();
                ConnectionRestoredInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                ConnectionRestoredInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<TrackBoxEventArgs> TrackBoxChanged
        {
            add
            {
                ThrowExceptionIfDisposed();
                TrackBoxChangedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                TrackBoxChangedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }
        
        public event EventHandler<DeviceFaultsEventArgs> DeviceFaults
        {
            add
            {
                ThrowExceptionIfDisposed();
                DeviceFaultsInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                DeviceFaultsInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<DeviceWarningsEventArgs> DeviceWarnings
        {
            add
            {
                ThrowExceptionIfDisposed();
                DeviceWarningsInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                DeviceWarningsInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        public event EventHandler<EyeTrackingModeChangedEventArgs> EyeTrackingModeChanged
        {
            add
            {
                ThrowExceptionIfDisposed();
                EyeTrackingModeChangedInternal += value;
                TobiiProInterop.InteropCallbacks.SubscribeTo(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }

            remove
            {
                ThrowExceptionIfDisposed();
                EyeTrackingModeChangedInternal -= value;
                TobiiProInterop.InteropCallbacks.UnsubscribeFrom(this, NativeEyeTracker, TobiiProInterop.InteropCallbacks.SubscriberType.Notification);
            }
        }

        /// <summary>
        /// Wraps the raw frequency list from the interop layer in a GazeOutputFrequencyCollection.
        /// </summary>
        public GazeOutputFrequencyCollection GetAllGazeOutputFrequencies()
        {
            ThrowExceptionIfDisposed();
            return new GazeOutputFrequencyCollection(EyeTrackingOperations.Interop.GetAllGazeOutputFrequencies(NativeEyeTracker));
        }

        public float GetGazeOutputFrequency()
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.GetGazeOutputFrequency(NativeEyeTracker);
        }

        public void SetGazeOutputFrequency(float gazeOutputFrequency)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.SetGazeOutputFrequency(NativeEyeTracker, gazeOutputFrequency);
        }

        public EyeTrackingModeCollection GetAllEyeTrackingModes()
        {
            ThrowExceptionIfDisposed();
            return new EyeTrackingModeCollection(EyeTrackingOperations.Interop.GetAllEyeTrackingModes(NativeEyeTracker));
        }

        public string GetEyeTrackingMode()
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.GetEyeTrackingMode(NativeEyeTracker);
        }

        public void SetEyeTrackingMode(string eyeTrackingMode)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.SetEyeTrackingMode(NativeEyeTracker, eyeTrackingMode);
        }

        public CalibrationData RetrieveCalibrationData()
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.RetrieveCalibrationData(NativeEyeTracker);
        }

        public void ApplyCalibrationData(CalibrationData calibrationData)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.ApplyCalibrationData(NativeEyeTracker, calibrationData);
        }

        public DisplayArea GetDisplayArea()
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.GetDisplayArea(NativeEyeTracker);
        }

        public void SetDisplayArea(DisplayArea displayArea)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.SetDisplayArea(NativeEyeTracker, displayArea);
        }

        /// <summary>
        /// Returns true only when the interop layer reports no failed licenses. failedLicenses is
        /// always assigned, even on success, where it is empty.
        /// </summary>
        public bool TryApplyLicenses(LicenseCollection licenses, out FailedLicenseCollection failedLicenses)
        {
            ThrowExceptionIfDisposed();
            failedLicenses = EyeTrackingOperations.Interop.ApplyLicenses(NativeEyeTracker, licenses);
            // For example, applying three licenses with one rejected yields a collection of Count
            // 1 and a false result.
            return failedLicenses.Count == 0;
        }

        public void ClearAppliedLicenses()
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.ClearAppliedLicenses(NativeEyeTracker);
        }

        /// <summary>
        /// After flashing, re-reads name and versions from the device by address, then asks the
        /// interop layer to refresh its data for this tracker.
        /// </summary>
        void IEyeTrackerMaintenance.UpdateFirmware(byte[] firmware)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.UpdateFirmware(NativeEyeTracker, firmware);
            // Firmware changes FirmwareVersion and possibly RuntimeVersion, so the cache is
            // refreshed here, raising PropertyChanged for each value that changed.
            UpdatePropertiesFromDevice();
            EyeTrackingOperations.Interop.RefreshData(NativeEyeTracker, this);
        }

        /// <summary>
        /// Runs the blocking overload on the thread pool; exceptions from the flash surface when
        /// the returned task is awaited.
        /// </summary>
        async Task IEyeTrackerMaintenance.UpdateFirmwareAsync(byte[] firmware)
        {
            await Task.Run(() => ((IEyeTrackerMaintenance)this).UpdateFirmware(firmware));
        }

        /// <summary>
        /// Loads the whole stream into memory and delegates to the byte-array overload.
        /// firmware.Length must be available, which in practice needs a seekable stream, and it
        /// must fit in an int-sized array.
        /// </summary>
        void IEyeTrackerMaintenance.UpdateFirmware(Stream firmware)
        {
            // Easier to stream from the stream than it is to create a stream
            // and pass it on to the methods.
            var byteArray = new byte[firmware.Length];
            // Read may return fewer bytes than asked, so the loop continues from offset. For
            // Length 10 with reads of 4 then 6, offset goes 0, 4, 10 and the loop ends.
            int offset = 0;
            int read;
            // Stops when the buffer is full or Read returns 0; if the stream ends early, the
            // unread tail of the array stays zero-filled.
            while (offset < byteArray.Length && (read = firmware.Read(byteArray, offset, byteArray.Length - offset)) > 0)
                offset += read;
            ((IEyeTrackerMaintenance)this).UpdateFirmware(byteArray);
        }

        /// <summary>
        /// The stream is read on the thread-pool thread as well, so the caller must not use or
        /// close it until the task completes.
        /// </summary>
        async Task IEyeTrackerMaintenance.UpdateFirmwareAsync(Stream firmware)
        {
            await Task.Run(() => ((IEyeTrackerMaintenance)this).UpdateFirmware(firmware));
        }

        /// <summary>
        /// Passes the image count, frequency and image flag straight to the interop layer and
        /// returns the package bytes it builds.
        /// </summary>
        byte[] IEyeTrackerMaintenance.GetDiagnosticsPackage(int imageCount, int frequency, bool includeImages)
        {
            ThrowExceptionIfDisposed();

            return EyeTrackingOperations.Interop.GetDiagnosticsPackage(NativeEyeTracker, imageCount, frequency, includeImages);
        }

        async Task<byte[]> IEyeTrackerMaintenance.GetDiagnosticsPackageAsync(int imageCount, int frequency, bool includeImages)
        {
            return await Task.Run(() => ((IEyeTrackerMaintenance)this).GetDiagnosticsPackage(imageCount, frequency, includeImages));
        }

        /// <summary>
        /// True only when the device validation result is Ok; the result is returned through
        /// validationResult in every case, so callers can see why saving failed.
        /// </summary>
        bool IEyeTrackerMaintenance.TrySaveLicenseOnDevice(LicenseKey licenseKey, out LicenseValidationResult validationResult)
        {
            ThrowExceptionIfDisposed();
            validationResult = EyeTrackingOperations.Interop.SaveLicenseOnDevice(NativeEyeTracker, licenseKey);
            return validationResult == LicenseValidationResult.Ok;
        }

        /// <summary>
        /// Success is judged only by whether the interop layer produced a non-null key.
        /// </summary>
        bool IEyeTrackerMaintenance.TryReadLicenseFromDevice(out LicenseKey licenseKey)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.ReadLicenseFromDevice(NativeEyeTracker, out licenseKey);
            // A null licenseKey means no saved license was returned, and the method reports false.
            return licenseKey != null;
        }

        void IEyeTrackerMaintenance.ClearSavedLicenseFromDevice()
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.ClearSavedLicenseFromDevice(NativeEyeTracker);
        }

        public TrackBox GetTrackBox()
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.GetTrackBox(NativeEyeTracker);
        }

        /// <summary>
        /// After renaming, re-reads cached properties so DeviceName reflects what the device
        /// actually stored, then refreshes interop data for this tracker.
        /// </summary>
        public void SetDeviceName(string deviceName)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.SetDeviceName(NativeEyeTracker, deviceName);
            // The name is not written to deviceNameInternal directly; it changes only if the
            // device reports the new value when read back.
            UpdatePropertiesFromDevice();
            EyeTrackingOperations.Interop.RefreshData(NativeEyeTracker, this);
        }

        public HMDLensConfiguration GetHMDLensConfiguration()
        {
            ThrowExceptionIfDisposed();

            return EyeTrackingOperations.Interop.GetHMDLensConfiguration(NativeEyeTracker);
        }

        public void SetHMDLensConfiguration(HMDLensConfiguration hmdLensConfiguration)
        {
            ThrowExceptionIfDisposed();

            EyeTrackingOperations.Interop.SetHMDLensConfiguration(NativeEyeTracker, hmdLensConfiguration);
        }

        LicenseLevel IEyeTrackerMaintenance.GetLicenseLevel()
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.GetLicenseLevel(NativeEyeTracker);
        }

        FirmwarePackageCompatibility IEyeTrackerMaintenance.CheckFirmwarePackageCompatibility(byte[] firmwarePackage)
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.CheckFirmwarePackageCompatibility(NativeEyeTracker, firmwarePackage);
        }

        /// <summary>
        /// GC.SuppressFinalize stops the finalizer from running Dispose again after an explicit
        /// call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Each data callback copies the delegate field first, then checks state, so an unsubscribe
        /// on another thread between the check and the call cannot turn the invocation into a null
        /// dereference.
        /// </summary>
        internal void GazeDataSubscribeCallback(GazeDataEventArgs data)
        {
            EventHandler<GazeDataEventArgs> handler = GazeDataReceivedInternal;

            // Data arriving during or after disposal, or with no handler attached, is dropped
            // silently.
            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void UserPositionGuideSubscribeCallback(UserPositionGuideEventArgs data)
        {
            EventHandler<UserPositionGuideEventArgs> handler = UserPositionGuideReceivedInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void HMDGazeDataSubscribeCallback(HMDGazeDataEventArgs data)
        {
            EventHandler<HMDGazeDataEventArgs> handler = HMDGazeDataReceivedInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void TimeSynchronizationCallback(TimeSynchronizationReferenceEventArgs data)
        {
            EventHandler<TimeSynchronizationReferenceEventArgs> handler = TimeSynchronizationReferenceReceivedInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void ExternalSignalReceivedCallback(ExternalSignalValueEventArgs data)
        {
            EventHandler<ExternalSignalValueEventArgs> handler = ExternalSignalReceivedInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void EventErrorOccurredCallback(EventErrorEventArgs data)
        {
            EventHandler<EventErrorEventArgs> handler = EventErrorOccurredInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void EyeImageReceivedCallback(EyeImageEventArgs data)
        {
            EventHandler<EyeImageEventArgs> handler = EyeImageReceivedInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        internal void EyeImageRawReceivedCallback(EyeImageRawEventArgs data)
        {
            EventHandler<EyeImageRawEventArgs> handler = EyeImageRawReceivedInternal;

            if (IsDisposing || disposed || handler == null)
                return;

            handler(this, data);
        }

        /// <summary>
        /// Turns one native notification into the matching public event. The timestamp is taken
        /// from the notification, plus frequency or display area where the event carries one.
        /// </summary>
        internal void NotificationReceivedCallback(TobiiProInterop.InteropNotification notification)
        {
            // Checked once for every notification kind, so no branch fires while disposing or
            // after disposal.
            if (IsDisposing || disposed)
                return;

            // Notification kinds without a case here are ignored.
            switch (notification.NotificationType)
            {
                case TobiiProInterop.InteropNotificationType.GazeOutputFrequencyChanged:
                    EventHandler<GazeOutputFrequencyEventArgs> gazeOutputFrequencyChangedHandler = GazeOutputFrequencyChangedInternal;

                    if (gazeOutputFrequencyChangedHandler != null)
                        gazeOutputFrequencyChangedHandler(this,
                                                          new GazeOutputFrequencyEventArgs(notification.SystemTimeStamp,
                                                                                           notification.GazeOutputFrequency));
                    break;
                case TobiiProInterop.InteropNotificationType.CalibrationModeEntered:
                    EventHandler<CalibrationModeEnteredEventArgs> calibrationModeEnteredHandler = CalibrationModeEnteredInternal;

                    if (calibrationModeEnteredHandler != null)
                        calibrationModeEnteredHandler(this,
                                                      new CalibrationModeEnteredEventArgs(notification.SystemTimeStamp));
                    break;
                case TobiiProInterop.InteropNotificationType.CalibrationModeLeft:
                    EventHandler<CalibrationModeLeftEventArgs> calibrationModeLeftHandler = CalibrationModeLeftInternal;

                    if (calibrationModeLeftHandler != null)
                        calibrationModeLeftHandler(this,
                                                   new CalibrationModeLeftEventArgs(notification.SystemTimeStamp));
                    break;
                case TobiiProInterop.InteropNotificationType.DisplayAreaChanged:
                    EventHandler<DisplayAreaEventArgs> displayAreaChangedHandler = DisplayAreaChangedInternal;

                    if (displayAreaChangedHandler != null)
                        displayAreaChangedHandler(this,
                                                  new DisplayAreaEventArgs(notification.SystemTimeStamp,
                                                                           notification.DisplayArea));
                    break;
                case TobiiProInterop.InteropNotificationType.ConnectionLost:
                    EventHandler<ConnectionLostEventArgs> connectionLostHandler = ConnectionLostInternal;

                    if (connectionLostHandler != null)
                        connectionLostHandler(this,
                                              new ConnectionLostEventArgs(notification.SystemTimeStamp));
                    break;
                case TobiiProInterop.InteropNotificationType.ConnectionRestored:
                    EventHandler<ConnectionRestoredEventArgs> connectionRestoredHandler = ConnectionRestoredInternal;

                    if (connectionRestoredHandler != null)
                        connectionRestoredHandler(this,
                                                  new ConnectionRestoredEventArgs(notification.SystemTimeStamp));
                    break;
                case TobiiProInterop.InteropNotificationType.TrackBoxChanged:
                    EventHandler<TrackBoxEventArgs> trackBoxChangedHandler = TrackBoxChangedInternal;

                    if (trackBoxChangedHandler != null)
                        trackBoxChangedHandler(this, new TrackBoxEventArgs(notification.SystemTimeStamp));
                    break;
                case TobiiProInterop.InteropNotificationType.CalibrationChanged:
                    EventHandler<CalibrationChangedEventArgs> calibrationChangedHandler = CalibrationChangedInternal;

                    if (calibrationChangedHandler != null)
                        calibrationChangedHandler(this, new CalibrationChangedEventArgs(notification.SystemTimeStamp));
                    break;
                case TobiiProInterop.InteropNotificationType.EyeTrackingModeChanged:
                    EventHandler<EyeTrackingModeChangedEventArgs> eyeTrackingModeChangedHandler = EyeTrackingModeChangedInternal;

                    if (eyeTrackingModeChangedHandler != null)
                        eyeTrackingModeChangedHandler(this, new EyeTrackingModeChangedEventArgs(notification.SystemTimeStamp));
                    break;
                // Fault and warning notifications carry no text; the text is fetched from the
                // device only when someone is listening, so no native query happens without a
                // handler.
                case TobiiProInterop.InteropNotificationType.DeviceFaults:
                    EventHandler<DeviceFaultsEventArgs> deviceFaultsChangedHandler = DeviceFaultsInternal;

                    if (deviceFaultsChangedHandler != null)
                    {
                        // Reads the current fault state as a string at the time the notification
                        // is handled, not a value captured with the notification.
                        string faults = EyeTrackingOperations.Interop.GetStateString(NativeEyeTracker, StateStringType.Fault);
                        deviceFaultsChangedHandler(this, new DeviceFaultsEventArgs(notification.SystemTimeStamp, faults));
                    }
                    break;
                case TobiiProInterop.InteropNotificationType.DeviceWarnings:
                    EventHandler<DeviceWarningsEventArgs> deviceWarningsChangedHandler = DeviceWarningsInternal;

                    if (deviceWarningsChangedHandler != null)
                    {
                        string warnings = EyeTrackingOperations.Interop.GetStateString(NativeEyeTracker, StateStringType.Warning);
                        deviceWarningsChangedHandler(this, new DeviceWarningsEventArgs(notification.SystemTimeStamp, warnings));
                    }
                    break;
            }
        }

        /// <summary>
        /// Marks the tracker as disposing, and on the first call only, stops the observer and
        /// removes this tracker from InteropCallbacks before setting disposed. Later calls only
        /// toggle IsDisposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Raised first so callbacks arriving on other threads stop dispatching while
                // teardown runs.
                IsDisposing = true;

                // Makes repeated Dispose calls, or the finalizer after a missed SuppressFinalize,
                // do nothing beyond toggling IsDisposing.
                if (!disposed)
                {
                    if (dataChangeObserver != null)
                    {
                        dataChangeObserver.Unsubscribe();
                        dataChangeObserver = null;
                    }

                    // Removes this instance from the interop callback registry, so native data no
                    // longer reaches this object.
                    TobiiProInterop.InteropCallbacks.RemoveEyeTracker(NativeEyeTracker, this);

                    // Set before the finally clears IsDisposing, so the checks never see both
                    // flags false once teardown succeeded.
                    disposed = true;
                }
            }
            finally
            {
                // Cleared even if teardown throws; in that case disposed stays false and a later
                // Dispose retries the whole sequence.
                IsDisposing = false;
            }
        }

        /// <summary>
        /// Lock-guarded access to isDisposing; disposed itself is read without the lock.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                lock (disposeLock)
                    return isDisposing;
            }

            set
            {
                lock (disposeLock)
                    isDisposing = value;
            }
        }

        /// <summary>
        /// Guards every public operation. It throws while disposal is running as well as after it.
        /// </summary>
        private void ThrowExceptionIfDisposed()
        {
            if (IsDisposing || disposed)
            {
                // Uses the address text as the ObjectDisposedException object name, so the message
                // identifies which tracker was disposed.
                throw new ObjectDisposedException(Address.OriginalString);
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs by string equality, so
        /// repeated updates with the same text, including null to null, stay silent.
        /// </summary>
        private void UpdateProperty(ref string property, string value, string propertyName)
        {
            if (property == value)
                return;

            property = value;

            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string name)
        {
            // Suppressing notifications during teardown keeps subscribers from being called on an
            // object that is being disposed.
            if (IsDisposing || disposed)
                return;

            // Copied to a local so a concurrent unsubscribe cannot null the event between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Fetches fresh device data by the current address and overwrites only DeviceName,
        /// FirmwareVersion and RuntimeVersion.
        /// </summary>
        private void UpdatePropertiesFromDevice()
        {
            // Looks up by Address, so this depends on the cached address still being current.
            TobiiProInterop.InteropEyeTrackerData data = EyeTrackingOperations.Interop.Get(Address);

            // When the device can no longer be found, the cached values are left as they were.
            if (data != null)
            {
                DeviceName = data.DeviceName;
                FirmwareVersion = data.FirmwareVersion;
                RuntimeVersion = data.RuntimeVersion;
            }
        }

        /// <summary>
        /// Receives pushed device data from the interop layer and writes matching records into the
        /// owning tracker.
        /// </summary>
        private class DataChangeObserver : TobiiProInterop.ITobiiObserver<TobiiProInterop.InteropEyeTrackerData>
        {
            /// <summary>
            /// Held weakly so the observer, which is handed to the interop subscription, does not
            /// by itself keep the tracker reachable; that lets the finalizer run and unsubscribe.
            /// </summary>
            private WeakReference weakEyeTracker;
            /// <summary>
            /// Subscription handle returned by Interop.Subscribe; disposing it ends delivery to
            /// OnNext.
            /// </summary>
            private IDisposable cancellation;

            /// <summary>
            /// Subscribes immediately, so OnNext may run before the owning constructor returns.
            /// </summary>
            internal DataChangeObserver(EyeTracker eyeTracker)
            {
                weakEyeTracker = new WeakReference(eyeTracker);
                cancellation = EyeTrackingOperations.Interop.Subscribe(this);
            }

            /// <summary>
            /// Copies address, name, versions and capabilities from a matching record into the
            /// tracker, with each string-backed setter raising PropertyChanged only for changed
            /// values.
            /// </summary>
            public void OnNext(TobiiProInterop.InteropEyeTrackerData data)
            {
                // Target becomes null once the tracker has been collected; the update is then
                // skipped.
                EyeTracker eyeTracker = weakEyeTracker.Target as EyeTracker;

                // Compare serial numbers to make sure we don't set incorrect information on the device.
                if (eyeTracker != null && eyeTracker.SerialNumber == data.SerialNumber)
                {
                    // Updating Address here keeps UpdatePropertiesFromDevice and the disposal
                    // message using the device's latest address.
                    eyeTracker.Address = data.Address;
                    eyeTracker.DeviceName = data.DeviceName;
                    eyeTracker.FirmwareVersion = data.FirmwareVersion;
                    eyeTracker.RuntimeVersion = data.RuntimeVersion;
                    // Set last and without notification, since this property has a plain
                    // auto-setter.
                    eyeTracker.DeviceCapabilities = data.DeviceCapabilities;
                }
            }

            /// <summary>
            /// Called only from Dispose; disposes the subscription handle so the interop layer
            /// stops pushing data to this observer.
            /// </summary>
            internal void Unsubscribe()
            {
                cancellation.Dispose();
            }
        }
    }
}
