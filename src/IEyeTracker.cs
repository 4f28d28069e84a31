namespace Tobii.Research
{
    /// <summary>
    /// An eye tracker.
    /// </summary>
    public interface IEyeTracker : System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when gaze data was received.
        /// </summary>
        event System.EventHandler<GazeDataEventArgs> GazeDataReceived;

        /// <summary>
        /// Occurs when user position guide was received.
        /// </summary>
        event System.EventHandler<UserPositionGuideEventArgs> UserPositionGuideReceived;

        /// <summary>
        /// Occurs when HMD gaze data was received.
        /// </summary>
        event System.EventHandler<HMDGazeDataEventArgs> HMDGazeDataReceived;

        /// <summary>
        /// Occurs when time synchronization data reference was received.
        /// </summary>
        event System.EventHandler<TimeSynchronizationReferenceEventArgs> TimeSynchronizationReferenceReceived;

        /// <summary>
        /// Occurs when an external signal value was received.
        /// </summary>
        event System.EventHandler<ExternalSignalValueEventArgs> ExternalSignalReceived;

        /// <summary>
        /// Occurs when an error has occurred in an event subscription.
        /// </summary>
        event System.EventHandler<EventErrorEventArgs> EventErrorOccurred;

        /// <summary>
        /// Occurs when an eye image was received.
        /// </summary>
        event System.EventHandler<EyeImageEventArgs> EyeImageReceived;

        /// <summary>
        /// Occurs when an "raw" eye image (uncompressed) was received.
        /// </summary>
        event System.EventHandler<EyeImageRawEventArgs> EyeImageRawReceived;

        /// <summary>
        /// Occurs when gaze output frequency has changed.
        /// </summary>
        event System.EventHandler<GazeOutputFrequencyEventArgs> GazeOutputFrequencyChanged;

        /// <summary>
        /// Occurs when a client has entered calibration mode.
        /// </summary>
        event System.EventHandler<CalibrationModeEnteredEventArgs> CalibrationModeEntered;

        /// <summary>
        /// Occurs when a client leaves calibration mode.
        /// </summary>
        event System.EventHandler<CalibrationModeLeftEventArgs> CalibrationModeLeft;

        /// <summary>
        /// Occurs when the calibration was changed (e.g. when a new calibration is applied).
        /// </summary>
        event System.EventHandler<CalibrationChangedEventArgs> CalibrationChanged;

        /// <summary>
        /// Occurs when display area for eye tracker was changed.
        /// </summary>
        event System.EventHandler<DisplayAreaEventArgs> DisplayAreaChanged;

        /// <summary>
        /// Occurs when the connection with the eye tracker was lost.
        /// </summary>
        event System.EventHandler<ConnectionLostEventArgs> ConnectionLost;

        /// <summary>
        /// Occurs when the connection with the eye tracker is restored after being lost.
        /// </summary>
        event System.EventHandler<ConnectionRestoredEventArgs> ConnectionRestored;

        /// <summary>
        /// Occurs when the track box for eye tracker was changed.
        /// </summary>
        event System.EventHandler<TrackBoxEventArgs> TrackBoxChanged;

        /// <summary>
        /// Occurs when the eye tracking mode has changed.
        /// </summary>
        event System.EventHandler<EyeTrackingModeChangedEventArgs> EyeTrackingModeChanged;

        /// <summary>
        /// Occurs when there has been a change in the faults on the device.
        /// </summary>
        event System.EventHandler<DeviceFaultsEventArgs> DeviceFaults;

        /// <summary>
        /// Occurs when there has been a change in the warnings on the device.
        /// </summary>
        event System.EventHandler<DeviceWarningsEventArgs> DeviceWarnings;

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        System.Uri Address { get; }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        string DeviceName { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        string Model { get; }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        string FirmwareVersion { get; }

        /// <summary>
        /// Gets the runtime version.
        /// </summary>
        /// <value>
        /// The runtime version.
        /// </value>
        string RuntimeVersion { get; }

        /// <summary>
        /// Gets the device capabilities.
        /// </summary>
        /// <value>
        /// The device capabilities.
        /// </value>
        Capabilities DeviceCapabilities { get; }

        /// <summary>
        /// Gets the available gaze output frequencies for this eye tracker.
        /// </summary>
        /// <returns>
        /// The available gaze output frequencies for this eye tracker.
        /// </returns>
        GazeOutputFrequencyCollection GetAllGazeOutputFrequencies();

        /// <summary>
        /// Gets the current gaze output frequency in frames per second.
        /// </summary>
        /// <returns>
        /// The current gaze output frequency in frames per second.
        /// </returns>
        float GetGazeOutputFrequency();

        /// <summary>
        /// Sets the current gaze output frequency in frames per second. Set gaze output frequency in frames per second.
        /// </summary>
        /// <param name="gazeOutputFrequency">The desired gaze output frequency in frames per second.</param>
        /// <returns>
        /// Does not return anything.
        /// </returns>
        void SetGazeOutputFrequency(float gazeOutputFrequency);

        /// <summary>
        /// Gets all available eye tracking modes, such as full, gazePoint or eyePosition
        /// </summary>
        /// <returns>
        /// The available eye tracking modes.
        /// </returns>
        EyeTrackingModeCollection GetAllEyeTrackingModes();

        /// <summary>
        /// Gets the current eye tracking mode, such as full, gazePoint or eyePosition
        /// </summary>
        /// <returns>
        /// The current eye tracking mode.
        /// </returns>
        string GetEyeTrackingMode();

        /// <summary>
        /// Sets the current eye tracking mode.
        /// </summary>
        /// <param name="eyeTrackingMode">The desired eye tracking mode.</param>
        /// <returns>
        /// Does not return anything.
        /// </returns>
        void SetEyeTrackingMode(string eyeTrackingMode);

        /// <summary>
        /// Retrieves the calibration state on the eye tracker in a binary format.
        /// </summary>
        /// <returns>Calibration data retrieved from the Eye Tracker, or null on error.</returns>
        /// <exception cref="Tobii.Research.StateRetrievalFailedException">Thrown when the operation failed.</exception>
        CalibrationData RetrieveCalibrationData();

        /// <summary>
        /// Applies the given calibration data to the eye tracker.
        /// </summary>
        /// <param name="calibrationData">Calibration data retrieved from eye tracker.</param> 
        /// <exception cref="System.ArgumentException">Thrown when calibration could not be applied.</exception>
        void ApplyCalibrationData(CalibrationData calibrationData);

        /// <summary>
        /// Try to apply licenses to eye tracker and returns true if licence(s) could be applied. If everything could not be applied, then failed licenses are in
        /// the out parameter failedLicenseKeys.
        /// This method is only available for eye trackers with a native license model (not upgraded 1.X).
        /// </summary>
        /// <param name="licenses">License keys to apply.</param>
        /// <param name="failedLicenses">Returns licenses that failed. It is only available for eye trackers with a native license model (not upgraded 1.X).</param>
        /// <returns>True if the all the licenses were applied to eye tracker. False if a license(s) were not accepted.</returns>
        bool TryApplyLicenses(LicenseCollection licenses, out FailedLicenseCollection failedLicenses);

        /// <summary>
        /// Clears all applied licenses to the current session. Licenses saved to ET device are not affected, need to call ClearSavedLicenseFromDevice on the device interface to remove them.
        /// This method is only available for eye trackers with a native license model (not upgraded 1.X).
        /// </summary>
        void ClearAppliedLicenses();

        /// <summary>
        /// Gets the area where the user's eyes can be tracked by an eye tracker. It might be useful for positioning the user. It is only available for eye trackers with
        /// a native license model (not upgraded 1.X).
        /// </summary>
        /// <returns>An area where the user's eyes can be tracked by an eye tracker.</returns>
        /// <exception cref="Tobii.Research.StateRetrievalFailedException">Thrown when the track box could not be retrieved from the eye tracker.</exception>
        TrackBox GetTrackBox();

        /// <summary>
        /// Gets the display area used in the coordinate system for tracking.
        /// </summary>
        /// <returns>The display area used in the coordinate system for tracking.</returns>
        /// <exception cref="Tobii.Research.StateRetrievalFailedException">Thrown when the display area could not be retrieved from the eye tracker.</exception>
        DisplayArea GetDisplayArea();

        /// <summary>
        /// Specifies the display area used in the coordinate system for tracking. This is only available for eye trackers with a native license model (not upgraded 1.X).
        /// </summary>
        /// <param name="displayArea">
        /// Defines the display area used in the coordinate system for tracking.
        /// </param>
        /// <returns>
        /// Does not return anything.
        /// </returns>
        void SetDisplayArea(DisplayArea displayArea);

        /// <summary>
        /// Sets the device name.
        /// </summary>
        /// <param name="deviceName">Name of the device as an UTF-8 encoded String.</param>
        void SetDeviceName(string deviceName);

        /// <summary>
        /// Gets the current HMD lens configuration.
        /// </summary>
        /// <returns>HMD lens configuration.</returns>
        /// <exception cref="Tobii.Research.StateRetrievalFailedException">Thrown when the configuration could not be retrieved from the eye tracker.</exception>
        HMDLensConfiguration GetHMDLensConfiguration();

        /// <summary>
        /// Sets the current HMD lens configuration. It can be used to help the eye tracker track eyes accurately and deliver better data quality.
        /// </summary>
        /// <param name="hmdLensConfiguration">The desired HMD lens configuration.</param>
        /// <exception cref="System.ArgumentException">Thrown when the configuration could not be applied to the eye tracker.</exception>
        void SetHMDLensConfiguration(HMDLensConfiguration hmdLensConfiguration);
    }

    /// <summary>
    /// Enumeration of calibration eye validity values.
    /// </summary>
    public enum CalibrationEyeValidity
    {
        /// <summary>
        /// The data is invalid and not used.
        /// </summary>
        InvalidAndNotUsed = -1,
        /// <summary>
        /// The data is valid but not used.
        /// </summary>
        ValidButNotUsed = 0,
        /// <summary>
        /// The data is valid and used.
        /// </summary>
        ValidAndUsed = 1
    }

    /// <summary>
    /// Enumeration of calibration status values.
    /// </summary>
    public enum CalibrationStatus
    {
        /// <summary>
        /// The calibration failed.
        /// </summary>
        Failure = 0,
        /// <summary>
        /// Only calibration for left eye succeeded.
        /// </summary>
        SuccessLeftEye = 2,
        /// <summary>
        /// Only calibration for right eye succeeded.
        /// </summary>
        SuccessRightEye = 3,
        /// <summary>
        /// The calibration succeeded.
        /// </summary>
        Success = 1
    }

    /// <summary>
    /// Enums specifying capabilities.
    /// </summary>
    [System.Flags]
    public enum Capabilities
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,
        /// <summary>
        /// The eye tracker supports the display area parameter.
        /// </summary>
        CanSetDisplayArea = 1 << 0,
        /// <summary>
        /// The eye tracker has an external signal connector.
        /// </summary>
        HasExternalSignal = 1 << 1,
        /// <summary>
        /// The eye tracker supports subscription of the eye images.
        /// </summary>
        HasEyeImages = 1 << 2,
        /// <summary>
        /// The eye tracker supports subscription of the gaze data parameter.
        /// </summary>
        HasGazeData = 1 << 3,
        /// <summary>
        /// The eye tracker supports streaming HMD gaze data.
        /// </summary>
        HasHMDGazeData = 1 << 4,
        /// <summary>
        /// The eye tracker supports screen based calibration.
        /// </summary>
        CanDoScreenBasedCalibration = 1 << 5,
        /// <summary>
        /// The eye tracker supports HMD based calibration.
        /// </summary>
        CanDoHMDBasedCalibration = 1 << 6,
        /// <summary>
        /// The eye tracker supports HMD lens configuration.
        /// </summary>
        HasHMDLensConfig = 1 << 7,
        /// <summary>
        /// The eye tracker supports monocular calibration.
        /// </summary>
        CanDoMonocularCalibration = 1 << 8
    }

    /// <summary>
    /// Enumerates event errors sources.
    /// </summary>
    public enum EventErrorSource
    {
        /// <summary>
        /// A user error when calling user non driven callback method.
        /// </summary>
        User,
        /// <summary>
        /// An error related to the event pump.
        /// </summary>
        EventPump,
        /// <summary>
        /// An error related to the gaze data subscription.
        /// </summary>
        SubscriptionGazeData,
        /// <summary>
        /// An error related to the external signal subscription.
        /// </summary>
        SubscriptionExternalSignal,
        /// <summary>
        /// An error related to the time synchronization subscription.
        /// </summary>
        SubscriptionTimeSynchronizationData,
        /// <summary>
        /// An error related to the eye images subscription.
        /// </summary>
        SubscriptionEyeImage,
        /// <summary>
        /// An error related to the notifications subscription.
        /// </summary>
        SubscriptionNotification,
        /// <summary>
        /// An error related to the user position guide subscription.
        /// </summary>
        SubscriptionUserPositionGuide
    }

    /// <summary>
    /// Enumerates event error types.
    /// </summary>
    public enum EventErrorType
    {
        /// <summary>
        /// The eye tracker has been unplugged or shut down.
        /// </summary>
        ConnectionLost,
        /// <summary>
        /// The version of the device firmware or the license does not provide the requested data.
        /// </summary>
        InsufficientLicense,
        /// <summary>
        /// The version of the device firmware or the license does not provide the requested data.
        /// </summary>
        NotSupported,
        /// <summary>
        /// Too many different subscriptions are made on the same eye tracker, the limit is 10.
        /// </summary>
        TooManySubscribers,
        /// <summary>
        /// An internal error has occurred, please contact technical support.
        /// Possibly a still on-going sequence of callbacks.
        /// </summary>
        InternalError,
        /// <summary>
        /// A user has thrown an exception in one of the callbacks subscribing to streams.
        /// </summary>
        UserError
    }

    /// <summary>
    /// Enumerates external signal change types.
    /// </summary>
    public enum ExternalSignalChangeType
    {
        /// <summary>
        /// The external signal value has changed.
        /// </summary>
        ValueChanged,
        /// <summary>
        /// Either when first subscribing and eye tracker can determine initial value or connection was restored.
        /// </summary>
        InitialValue,
        /// <summary>
        /// Sent when the connection to the eye tracker is restored.
        /// </summary>
        ConnectionRestored
    }

    /// <summary>
    /// Enumerates the different types of eye image.
    /// </summary>
    public enum EyeImageType
    {
        /// <summary>
        /// Full image.
        /// </summary>
        Full,
        /// <summary>
        /// Cropped image.
        /// </summary>
        Cropped,
        /// <summary>
        /// Unknown image.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Logging levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Error.
        /// </summary>
        Error,
        /// <summary>
        /// Warning.
        /// </summary>
        Warning,
        /// <summary>
        /// Information.
        /// </summary>
        Information,
        /// <summary>
        /// Debug.
        /// </summary>
        Debug,
        /// <summary>
        /// Trace.
        /// </summary>
        Trace
    };

    /// <summary>
    /// Logging sources.
    /// </summary>
    public enum LogSource
    {
        /// <summary>
        /// From the shared library containing performance critical code for managing eye trackers.
        /// </summary>
        StreamEngine,
        /// <summary>
        /// From the managed code part of the SDK, the wrapper layer.
        /// </summary>
        SDK
    };

    /// <summary>
    /// Enumeration of selected eye values.
    /// </summary>
    public enum SelectedEye
    {
        /// <summary>
        /// The left eye.
        /// </summary>
        LeftEye = 0,
        /// <summary>
        /// The right eye.
        /// </summary>
        RightEye = 1,
        /// <summary>
        /// Both eyes.
        /// </summary>
        BothEyes = 2
    }

    /// <summary>
    /// Selects whether a device state string is read as a fault or a warning.
    /// </summary>
    internal enum StateStringType
    {
        Fault,
        Warning
    }

    /// <summary>
    /// Enumeration of validity values.
    /// </summary>
    public enum Validity
    {
        /// <summary>
        /// The value is invalid.
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// The value is valid.
        /// </summary>
        Valid = 1
    }

    /// <summary>
    /// Results from comparing version strings.
    /// </summary>
    public enum VersionComparison
    {
        /// <summary>
        /// Specified version is later than other version.
        /// </summary>
        Upgrade,

        /// <summary>
        /// Specified version is older than the other version.
        /// </summary>
        Downgrade,

        /// <summary>
        /// Specified version is the same as the other version.
        /// </summary>
        Same,

        /// <summary>
        /// Either specified version or other version is invalid.
        /// </summary>
        Invalid
    }
}
