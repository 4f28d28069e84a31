/*
 * Declares the managed contract over a device library reached through IntPtr handles, plus the
 * structs its data records are marshaled into. Nearly every per-device member takes the device
 * handle as its first argument; FindAllEyeTrackers and Get are the members that return device
 * records without one. Event streams come as Subscribe/Unsubscribe pairs that take the same
 * callback type, and the structs below carry gaze, image, calibration, diagnostics, firmware and
 * display-area values across the boundary in fixed layouts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tobii.Research.TobiiProInterop
{
    /// <summary>
    /// The interface also extends ITobiiObservable of InteropEyeTrackerData, so an implementation
    /// is a push source of eye-tracker records as well as a set of calls.
    /// </summary>
    internal interface IEyeTrackerInterop : ITobiiObservable<InteropEyeTrackerData>
    {
        void Terminate();

        ICollection<InteropEyeTrackerData> FindAllEyeTrackers();
        InteropEyeTrackerData Get(Uri address);
        /// <summary>
        /// Subscribe takes a userData pointer but Unsubscribe does not, so a subscription is
        /// matched only by device handle and callback; the caller should pass the same callback on
        /// both calls.
        /// </summary>
        void SubscribeToGazeData(IntPtr nativeEyeTracker, TobiiProGazeDataCallback callback, IntPtr userData);
        void UnsubscribeFromGazeData(IntPtr nativeEyeTracker, TobiiProGazeDataCallback callback);
        void SubscribeToUserPositionGuide(IntPtr nativeEyeTracker, TobiiProUserPositionGuideCallback callback, IntPtr userData);
        void UnsubscribeFromUserPositionGuide(IntPtr nativeEyeTracker, TobiiProUserPositionGuideCallback callback);
        void SubscribeToHMDGazeData(IntPtr nativeEyeTracker, TobiiProHMDGazeDataCallback callback, IntPtr userData);
        void UnsubscribeFromHMDGazeData(IntPtr nativeEyeTracker, TobiiProHMDGazeDataCallback callback);
        void SubscribeToTimeSynchronizationEvent(IntPtr nativeEyeTracker, TobiiProTimeSyncDataCallback callback, IntPtr userData);
        void UnsubscribeFromTimeSynchronizationEvent(IntPtr nativeEyeTracker, TobiiProTimeSyncDataCallback callback);
        void SubscribeToEventErrorOccurredEvent(IntPtr nativeEyeTracker, TobiiProEventErrorCallback callback, IntPtr userData);
        void UnsubscribeFromEventErrorOccurredEvent(IntPtr nativeEyeTracker, TobiiProEventErrorCallback callback);
        /// <summary>
        /// The list of supported frequencies is the natural source of values for
        /// SetGazeOutputFrequency; the float is passed as given.
        /// </summary>
        IList<float> GetAllGazeOutputFrequencies(IntPtr nativeEyeTracker);
        float GetGazeOutputFrequency(IntPtr nativeEyeTracker);
        void SetGazeOutputFrequency(IntPtr nativeEyeTracker, float gazeOutputFrequency);
        IList<string> GetAllEyeTrackingModes(IntPtr nativeEyeTracker);
        string GetEyeTrackingMode(IntPtr nativeEyeTracker);
        void SetEyeTrackingMode(IntPtr nativeEyeTracker, string eyeTrackingMode);
        void EnterCalibrationMode(IntPtr nativeEyeTracker);
        void LeaveCalibrationMode(IntPtr nativeEyeTracker);
        /// <summary>
        /// The three collect variants differ in input: monocular adds a SelectedEye, and the HMD
        /// variant takes a third coordinate z instead of an eye choice.
        /// </summary>
        CalibrationStatus CollectCalibrationData(IntPtr nativeEyeTracker, float x, float y);
        CalibrationStatus CollectMonocularCalibrationData(IntPtr nativeEyeTracker, float x, float y, SelectedEye eyeToCalibrate);
        CalibrationStatus HMDCollectCalibrationData(IntPtr nativeEyeTracker, float x, float y, float z);
        /// <summary>
        /// Discarding takes the same x and y as collecting but reports no CalibrationStatus.
        /// </summary>
        void DiscardCalibrationData(IntPtr nativeEyeTracker, float x, float y);
        void DiscardMonocularCalibrationData(IntPtr nativeEyeTracker, float x, float y, SelectedEye eyeToCalibrate);
        CalibrationStatus ComputeAndApplyCalibration(IntPtr nativeEyeTracker);
        CalibrationStatus ComputeAndApplyMonocularCalibration(IntPtr nativeEyeTracker);
        IList<CalibrationPoint> GetCalibrationResult(IntPtr nativeEyeTracker);
        /// <summary>
        /// RetrieveCalibrationData returns the same CalibrationData type that ApplyCalibrationData
        /// accepts, so a result can be stored and passed back later.
        /// </summary>
        CalibrationData RetrieveCalibrationData(IntPtr nativeEyeTracker);
        void ApplyCalibrationData(IntPtr nativeEyeTracker, CalibrationData calibrationData);
        DisplayArea GetDisplayArea(IntPtr nativeEyeTracker);
        void SetDisplayArea(IntPtr nativeEyeTracker, DisplayArea displayArea);
        /// <summary>
        /// Log subscription is process-wide: neither call takes a device handle, and unsubscribing
        /// takes no callback.
        /// </summary>
        void UnsubscribeFromLogs();
        void SubscribeToLogs(TobiiProLogCallback callback);
        FailedLicenseCollection ApplyLicenses(IntPtr nativeEyeTracker, LicenseCollection licenseKeyRing);
        void ClearAppliedLicenses(IntPtr nativeEyeTracker);
        void UpdateFirmware(IntPtr nativeEyeTracker, byte[] firmware);
        /// <summary>
        /// Needs no device handle; the long result has the same type as the SystemTimeStamp fields
        /// in the record structs below.
        /// </summary>
        long GetSystemTimeStamp();
        void SubscribeToExternalSignalReceivedEvent(IntPtr nativeEyeTracker, TobiiProExternalSignalReceivedCallback callback, IntPtr userData);
        void UnsubscribeFromExternalSignalReceivedEvent(IntPtr nativeEyeTracker, TobiiProExternalSignalReceivedCallback callback);
        TrackBox GetTrackBox(IntPtr nativeEyeTracker);
        /// <summary>
        /// The three input parameters match the first three fields of InteropDiagnostics, with
        /// includeImages passed as bool where the struct holds an int.
        /// </summary>
        byte[] GetDiagnosticsPackage(IntPtr nativeEyeTracker, int imageCount, int frequency, bool includeImages);
        void SubscribeToEyeImageReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageCallback callback, IntPtr userData);
        void UnsubscribeFromEyeImageReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageCallback callback);
        void SubscribeToEyeImageRawReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageRawCallback callback, IntPtr userData);
        void UnsubscribeFromEyeImageRawReceivedEvent(IntPtr nativeEyeTracker, TobiiProEyeImageRawCallback callback);
        void SubscribeToNotifications(IntPtr nativeEyeTracker, TobiiProNotificationCallback callback, IntPtr userData);
        void UnsubscribeFromNotifications(IntPtr nativeEyeTracker, TobiiProNotificationCallback callback);
        LicenseValidationResult SaveLicenseOnDevice(IntPtr nativeEyeTracker, LicenseKey licenseKey);
        /// <summary>
        /// The key is returned through an out parameter rather than as the return value.
        /// </summary>
        void ReadLicenseFromDevice(IntPtr nativeEyeTracker, out LicenseKey licenseKey);
        void ClearSavedLicenseFromDevice(IntPtr nativeEyeTracker);
        void SetDeviceName(IntPtr nativeEyeTracker, string deviceName);
        HMDLensConfiguration GetHMDLensConfiguration(IntPtr nativeEyeTracker);
        void SetHMDLensConfiguration(IntPtr nativeEyeTracker, HMDLensConfiguration hmdLensConfiguration);
        LicenseLevel GetLicenseLevel(IntPtr nativeEyeTracker);
        string GetStateString(IntPtr nativeEyeTracker, StateStringType stateType);
        FirmwarePackageCompatibility CheckFirmwarePackageCompatibility(IntPtr nativeEyeTracker, byte[] firmwarePackage);
        Version GetSdkVersion();
        void RefreshData(IntPtr nativeEyeTracker, IEyeTracker changeSource);
    }

    /// <summary>
    /// Each float[] marked ByValArray is marshaled as an inline run of SizeConst floats inside the
    /// struct rather than as a pointer, so every position here takes exactly two floats.
    /// </summary>
    internal struct InteropCalibrationPoint
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] PositionOnDisplayArea;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] LeftMappedGazeOnDisplayArea;
        internal CalibrationEyeValidity LeftValidity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] RightMappedGazeOnDisplayArea;
        internal CalibrationEyeValidity RightValidity;
    }

    /// <summary>
    /// Data, Capacity and Size are pointer-sized, so this struct grows from 24 to 36 bytes on a
    /// 64-bit process (three 4-byte ints, padded to 16 before the pointers, then three 8-byte
    /// fields... ) in line with the platform word size.
    /// </summary>
    internal struct InteropDiagnostics
    {
        internal int ImageCount;
        internal int Frequency;
        /// <summary>
        /// IncludeImages is an int field carrying what GetDiagnosticsPackage receives as bool.
        /// </summary>
        internal int IncludeImages;

        internal IntPtr Data;
        internal IntPtr Capacity;
        internal IntPtr Size;
    }

    /// <summary>
    /// Explicit layout pins fourteen floats at 4-byte steps from offset 0 to 52, 56 bytes in total;
    /// changing any offset changes what the other side reads.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct InteropDisplayArea
    {
        [FieldOffset(0)]
        internal float BottomLeftX;
        [FieldOffset(4)]
        internal float BottomLeftY;
        [FieldOffset(8)]
        internal float BottomLeftZ;

        [FieldOffset(12)]
        internal float BottomRightX;
        [FieldOffset(16)]
        internal float BottomRightY;
        [FieldOffset(20)]
        internal float BottomRightZ;

        /// <summary>
        /// Height sits between the corner groups rather than after them: bottom-right Z ends at 24,
        /// Height fills 24, and the top-left group starts at 28.
        /// </summary>
        [FieldOffset(24)]
        internal float Height;

        [FieldOffset(28)]
        internal float TopLeftX;
        [FieldOffset(32)]
        internal float TopLeftY;
        [FieldOffset(36)]
        internal float TopLeftZ;

        [FieldOffset(40)]
        internal float TopRightX;
        [FieldOffset(44)]
        internal float TopRightY;
        [FieldOffset(48)]
        internal float TopRightZ;

        /// <summary>
        /// Width comes last at 52, after the top-right corner.
        /// </summary>
        [FieldOffset(52)]
        internal float Width;
    }

    internal struct InteropExternalSignalData
    {
        internal long DeviceTimeStamp;
        internal long SystemTimeStamp;
        internal uint Value;
        internal ExternalSignalChangeType ChangeType;
    }

    internal struct InteropEyeImage
    {
        internal long DeviceTimeStamp;
        internal long SystemTimeStamp;
        internal EyeImageType ImageType;
        internal int CameraId;
        /// <summary>
        /// The image bytes are not held in the struct; they are reached through the ImageData
        /// pointer, with ImageSize as a pointer-sized value.
        /// </summary>
        internal IntPtr ImageSize;
        internal IntPtr ImageData;
    }

    internal struct InteropEyeImageRaw
    {
        internal long DeviceTimeStamp;
        internal long SystemTimeStamp;
        internal int BitsPerPixel;
        internal int PaddingBitsPerPixel;
        internal int Width;
        internal int Height;
        internal EyeImageType ImageType;
        internal int CameraId;
        /// <summary>
        /// As in InteropEyeImage, the pixel data is referenced by pointer, and DataSize is
        /// pointer-sized rather than int.
        /// </summary>
        internal IntPtr DataSize;
        internal IntPtr Data;
    }

    /// <summary>
    /// The two version fields are fixed 512-byte inline buffers, so together they add 1024 bytes to
    /// the struct regardless of the text they hold.
    /// </summary>
    internal struct InteropFirmwarePackageCompatibility
    {
        /// <summary>
        /// MatchModel is an int, not a bool.
        /// </summary>
        internal int MatchModel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        internal byte[] FirmwareVersionOnDevice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        internal byte[] FirmwareVersionInPackage;
        internal VersionComparison VersionComparison;
    }

    /// <summary>
    /// Each eye holds a 2-float display-area point, 3-float user-space point, origins in user and
    /// trackbox space, and a pupil diameter, each with its own Validity.
    /// </summary>
    internal struct InteropGazeData
    {
        internal long DeviceTimeStamp;
        internal long SystemTimeStamp;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] LeftGazePointOnDisplayArea;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] LeftGazePointInUserCoordinateSystem;
        internal Validity LeftGazePointValidity;
        internal float LeftPupilDiameter;
        internal Validity LeftPupilValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] LeftGazeOriginInUserCoordinateSystem;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] LeftGazeOriginInTrackboxCoordinateSystem;
        internal Validity LeftGazeOriginValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] RightGazePointOnDisplayArea;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] RightGazePointInUserCoordinateSystem;
        internal Validity RightGazePointValidity;
        internal float RightPupilDiameter;
        internal Validity RightPupilValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] RightGazeOriginInUserCoordinateSystem;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] RightGazeOriginInTrackboxCoordinateSystem;
        internal Validity RightGazeOriginValidity;
    }

    /// <summary>
    /// The HMD record has no display-area point; each eye instead carries a 3-float direction,
    /// 3-float origin in HMD space and a 2-float pupil position, each with its own Validity.
    /// </summary>
    internal struct InteropHMDGazeData
    {
        internal long DeviceTimeStamp;
        internal long SystemTimeStamp;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] LeftGazeDirectionUnitVector;
        internal Validity LeftGazeDirectionValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] LeftGazeOriginPositionInHMDCoordinates;
        internal Validity LeftGazeOriginValidity;

        internal float LeftPupilDiameter;
        internal Validity LeftPupilValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] LeftPupilPositionInTrackingArea;
        internal Validity LeftPupilPositionValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] RightGazeDirectionUnitVector;
        internal Validity RightGazeDirectionValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] RightGazeOriginPositionInHMDCoordinates;
        internal Validity RightGazeOriginValidity;

        internal float RightPupilDiameter;
        internal Validity RightPupilValidity;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        internal float[] RightPupilPositionInTrackingArea;
        internal Validity RightPupilPositionValidity;
    }
}
