/*
 * Declares the managed mirrors of the native eye-tracker library's status codes, structs and
 * callback signatures, along with the P/Invoke entry points that carry them across. Every extern
 * returns an InteropStatus, so each call's outcome arrives as a value that the caller checks. Most
 * getters fill caller-owned memory, passed either as an IntPtr or as an array together with a
 * capacity and sometimes a ref count of what was written. Subscriptions hand native code a Cdecl
 * delegate plus an opaque userData pointer; the callbacks later receive raw pointers that the
 * managed side marshals into the structs declared here. A few calls are global and take no handle,
 * such as Initialize, Terminate, logging, the system clock and the SDK version. Most others take
 * an IntPtr eyeTracker handle of the kind Get returns through its out parameter.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;

namespace Tobii.Research.TobiiProInterop
{
    #region Interop structs

    #region Status structs

    /// <summary>
    /// The numbers are the contract with the native library. The marshaler reinterprets each
    /// returned native int as this enum, so renumbering a member silently attaches a code to the
    /// wrong name. A code that is not listed still arrives as an unnamed enum value, and a switch
    /// over the names sends it to its default case.
    /// </summary>
    internal enum InteropStatus
    {
        /// <summary>
        /// StatusOk is zero, so a default-initialized InteropStatus, such as a field never
        /// assigned, reads as StatusOk.
        /// </summary>
        StatusOk = 0,
        FatalError = 1,
        InitializeFailed = 2,
        TerminateFailed = 3,
        LocalBrowserCreateFailed = 4,
        LocalBrowserPollFailed = 5,
        ZeroConfBrowserCreateFailed = 6,
        ZeroConfBrowserPollFailed = 7,
        FileBrowserCreateFailed = 8,
        FileBrowserPollFailed = 9,
        InvalidParameter = 10,
        InvalidOperation = 11,
        Uninitialized = 12,
        OutOfBounds = 13,
        DisplayAreaNotValid = 14,
        BufferTooSmall = 15,
        NotInitialized = 16,
        AlreadyInitialized = 17,
        SavedLicenseFailedToApplyException = 18,
        /// <summary>
        /// No members fall between 19 and 199. The Se block starts here and runs from 200 to 220.
        /// </summary>
        SeInternal = 200,
        SeInsufficientLicense = 201,
        SeNotSupported = 202,
        SeNotAvailable = 203,
        SeConnectionFailed = 204,
        SeTimedOut = 205,
        SeAllocationFailed = 206,
        SeAlreadyInitialized = 207,
        SeNotInitialized = 208,
        SeInvalidParameter = 209,
        SeCalibrationAlreadyStarted = 210,
        SeCalibrationNotStarted = 211,
        SeAlreadySubscribed = 212,
        SeNotSubscribed = 213,
        SeOperationFailed = 214,
        SeConflictingApiInstances = 215,
        SeCalibrationBusy = 216,
        SeCallbackInProgress = 217,
        SeTooManySubscribers = 218,
        SeBufferTooSmall = 219,
        SeFirmwareNoResponse = 220,
        /// <summary>
        /// Firmware-upgrade codes occupy 400 to 409. SeUnknown sits apart at 1000, so a range test
        /// such as value &gt;= 200 &amp;&amp; value &lt;= 220 would not include it even though it
        /// shares the Se prefix.
        /// </summary>
        FirmwareUpgradeInternalError = 400,
        FirmwareUpgradeNotSupported = 401,
        FirmwareUpgradeUnknownFirmwareVersion = 402,
        FirmwareUpgradeConnectionFailed = 403,
        FirmwareUpgradeInvalidParameter = 404,
        FirmwareUpgradeDeviceMismatch = 405,
        FirmwareUpgradeParseResponse = 406,
        FirmwareUpgradeOperationFailed = 407,
        FirmwareUpgradeAllocationFailed = 408,
        FirmwareUpgradeFirmwareNoResponse = 409,
        SeUnknown = 1000
    }

    #endregion Status structs

    #region TrackBox structs

    /// <summary>
    /// Holds eight corners, each embedded inline as three floats, because ByValArray with SizeConst
    /// 3 places the elements in the struct itself rather than a pointer to them. That gives 8 × 3 ×
    /// 4 = 96 bytes. Field order fixes which 12-byte slice is which corner: FrontUpperRight is at
    /// offset 0 and BackLowerRight at offset 7 × 12 = 84.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InteropTrackBox
    {
        #region Interop fields 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] FrontUpperRight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] FrontUpperLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] FrontLowerLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] FrontLowerRight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] BackUpperRight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] BackUpperLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] BackLowerLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] BackLowerRight;
        #endregion Interop fields
    }

    #endregion TrackBox structs

    #region StreamError structs

    /// <summary>
    /// Sequential layout places the 64-bit SystemTimeStamp first, then the two enum fields, then a
    /// pointer. When the struct is marshaled from native memory, LPStr turns that pointer into a
    /// managed string by reading null-terminated ANSI text; a null pointer yields a null Message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InteropStreamErrorData
    {
        #region Interop fields 
        internal long SystemTimeStamp;
        internal EventErrorType ErrorType;
        internal EventErrorSource ErrorSource;
        [MarshalAs(UnmanagedType.LPStr)]
        internal string Message;
        #endregion Interop fields 
    }

    #endregion StreamError structs

    #region Notification structs

    /// <summary>
    /// Members take implicit values 0 to 11 in declaration order, and it is the number that crosses
    /// the boundary. Inserting or reordering a member shifts every later value; for example,
    /// Unknown is 11 only because eleven members precede it.
    /// </summary>
    internal enum InteropNotificationType
    {
        ConnectionLost,
        ConnectionRestored,
        CalibrationModeEntered,
        CalibrationModeLeft,
        CalibrationChanged,
        TrackBoxChanged,
        DisplayAreaChanged,
        GazeOutputFrequencyChanged,
        EyeTrackingModeChanged,
        DeviceFaults,
        DeviceWarnings,
        Unknown
    };

    /// <summary>
    /// Explicit offsets lay this out as a tagged union. The 8-byte timestamp is at 0, the 4-byte
    /// type at 8, and the payload at 12, directly after them. GazeOutputFrequency and DisplayArea
    /// are overlaid at that payload position. Only NotificationType tells a reader which overlay
    /// holds meaningful data, so the field to read has to be chosen from that tag.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct InteropNotification
    {
        #region Interop fields
        [FieldOffset(0)] internal long SystemTimeStamp;
        [FieldOffset(8)] internal InteropNotificationType NotificationType;
        /// <summary>
        /// Shares offset 12 with DisplayArea, so writing one overwrites the start of the other.
        /// GazeOutputFrequency occupies the same four bytes as DisplayArea.BottomLeftX.
        /// </summary>
        [FieldOffset(12)] internal float GazeOutputFrequency;
        [FieldOffset(12)] internal InteropDisplayArea DisplayArea;
        #endregion Interop fields
    }

    #endregion Notification structs

    #region UserPositionGuide structs

    /// <summary>
    /// For each eye, three inline floats (12 bytes) are followed by its Validity value, left first
    /// and then right. Any reordering breaks the match with the native struct's field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InteropUserPositionGuide
    {
        #region Interop fields
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] LeftUserPosition;
        internal Validity LeftUserPositionValidity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] RightUserPosition;
        internal Validity RightUserPositionValidity;
        #endregion Interop fields
    }

    #endregion UserPositionGuide structs

    /// <summary>
    /// Values 0 to 5 in declaration order select what GetProperty writes into its byte buffer.
    /// Reordering these members changes which property a given name fetches.
    /// </summary>
    internal enum InteropProperty
    {
        Address,
        DeviceName,
        SerialNumber,
        Model,
        FirmwareVersion,
        RuntimeVersion
    }

    #region TimeSyncData structs

    /// <summary>
    /// Holds three 64-bit timestamps at offsets 0, 8 and 16, 24 bytes in all. Sequential layout
    /// means the field order here must match the native record exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InteropTimeSyncData
    {
        #region Parameters
        internal long SystemRequestTimeStamp;
        internal long DeviceTimeStamp;
        internal long SystemResponseTimeStamp;
        #endregion Parameters
    }

    #endregion TimeSyncData structs

    #region SdkVersion structs

    /// <summary>
    /// Holds four 32-bit ints at offsets 0, 4, 8 and 12, 16 bytes in all. GetSdkVersion takes only
    /// a raw pointer, so the caller allocates, reads back and frees that unmanaged memory itself.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InteropSdkVersion
    {
        #region Interop fields 
        internal int Major;
        internal int Minor;
        internal int Revision;
        internal int Build;
        #endregion Interop fields 
    }

    #endregion SdkVersion structs

    #region Interop delegates

    /// <summary>
    /// Cdecl matches the convention the native side uses to call back. Native code holds only a
    /// function pointer, not the delegate, so the delegate instance must stay referenced from
    /// managed code for as long as the subscription lasts. If the garbage collector collects it,
    /// the next callback jumps into freed code. The data pointer is raw, so the handler marshals it
    /// itself.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TobiiProGazeDataCallback([In] IntPtr coreGazeDataRaw, IntPtr userData);

    /// <summary>
    /// Has the same two-pointer Cdecl shape and the same lifetime rule as the gaze callback. Each
    /// delegate type here matches exactly one subscribe and unsubscribe pair below.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TobiiProEventErrorCallback([In] IntPtr streamErrorDataRaw, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TobiiProExternalSignalReceivedCallback([In] IntPtr externalSignalDataRaw, IntPtr userData);

    /// <summary>
    /// Eye images have two subscriptions. This delegate goes with the
    /// tobii_pro_subscribe_to_eye_image_as_gif entry point, and the raw variant goes with
    /// tobii_pro_subscribe_to_eye_image. The distinct delegate types keep a handler for one from
    /// being registered for the other.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TobiiProEyeImageCallback([In] IntPtr eyeImageDataRaw, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TobiiProEyeImageRawCallback([In] IntPtr eyeImageRawDataRaw, IntPtr userData);


    #endregion Interop delegates

    #endregion Interop structs

    /// <summary>
    /// Contains only extern declarations. Each binds by EntryPoint to an export of dllName using
    /// Cdecl. The runtime loads the library on the first call to any of them, not when the class is
    /// first touched, so a missing library surfaces as DllNotFoundException at that first call.
    /// </summary>
    internal static class InteropNativeMethods
    {
        #region Native library

        /// <summary>
        /// This is a bare file name, so the runtime's normal library search decides which copy gets
        /// loaded.
        /// </summary>
        private const string dllName = "tobii_pro.dll";

        #endregion Native library

        #region Global functions

        /// <summary>
        /// The caller supplies the array and its capacity, and Out copies native writes back into
        /// the array. The ref argument returns how many handles were produced. The capacity and the
        /// count are pointer-sized IntPtr values: 4 bytes in a 32-bit process and 8 in a 64-bit
        /// one.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_find_all_eyetrackers", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus FindAllEyeTrackers([Out] IntPtr[] eyeTrackers, IntPtr eyeTrackersArrayLength, ref IntPtr numberOfEyeTrackersReturned);

        /// <summary>
        /// address is marshaled as a null-terminated ANSI string. With BestFitMapping off and
        /// ThrowOnUnmappableChar on, a character with no ANSI mapping throws ArgumentException
        /// before native code runs, instead of being replaced by a lookalike character.
        /// </summary>
        [DllImport(dllName, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "tobii_pro_get_eyetracker", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus Get([param: MarshalAs(UnmanagedType.LPStr)] string address, out IntPtr eyeTracker);

        /// <summary>
        /// Takes no arguments and acts on the library as a whole, like Terminate below.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_initialize", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus Initialize();

        #endregion Global functions

        #region EyeTracker functions

        [DllImport(dllName, EntryPoint = "tobii_pro_terminate", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus Terminate();

        /// <summary>
        /// Every subscribe and unsubscribe pair in this class follows this shape: the same delegate
        /// type on both sides, with userData passed only on subscribe. The caller keeps the
        /// delegate alive in a field at least until the matching unsubscribe returns.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_gaze_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToGazeData(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProGazeDataCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_gaze_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromGazeData(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProGazeDataCallback callback);

        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_user_position_guide", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToUserPositionGuide(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProUserPositionGuideCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_user_position_guide", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromUserPositionGuide(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProUserPositionGuideCallback callback);

        ///<remarks>HMD only function</remarks>
        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_hmd_gaze_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToHMDGazeData(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProHMDGazeDataCallback callback, IntPtr userData);

        ///<remarks>HMD only function</remarks>
        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_hmd_gaze_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromHMDGazeData(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProHMDGazeDataCallback callback);

        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_external_signal_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToExternalSignal(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProExternalSignalReceivedCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_external_signal_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromExternalSignal(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProExternalSignalReceivedCallback callback);

        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_time_synchronization_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToTimeSyncData(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProTimeSyncDataCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_time_synchronization_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromTimeSyncData(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProTimeSyncDataCallback callback);

        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_stream_errors", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToEventErrors(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProEventErrorCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_stream_errors", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromEventErrors(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProEventErrorCallback callback);

        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_eye_image_as_gif", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToEyeImage(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProEyeImageCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_eye_image_as_gif", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromEyeImage(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProEyeImageCallback callback);

        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_eye_image", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToEyeImageRaw(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProEyeImageRawCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_eye_image", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromEyeImageRaw(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProEyeImageRawCallback callback);
        
        [DllImport(dllName, EntryPoint = "tobii_pro_subscribe_to_notifications", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToNotifications(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProNotificationCallback callback, IntPtr userData);

        [DllImport(dllName, EntryPoint = "tobii_pro_unsubscribe_from_notifications", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromNotifications(IntPtr eyeTracker, [MarshalAs(UnmanagedType.FunctionPtr)]TobiiProNotificationCallback callback);

        #region GazeOutputFrequency

        /// <summary>
        /// Unlike FindAllEyeTrackers, the capacity and the returned count here are plain int, so
        /// they stay 32-bit in any process. float[] is blittable, so the marshaler pins it and
        /// native writes land directly in the managed array.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_all_gaze_output_frequencies", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetAllGazeOutputFrequencies(IntPtr eyeTracker, [Out] float[] gazeOutputFrequencies, int gazeOutputFrequenciesArrayLength, ref int numberOfGazeOutputFrequenciesReturned);

        [DllImport(dllName, EntryPoint = "tobii_pro_get_gaze_output_frequency", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetGazeOutputFrequency(IntPtr eyeTracker, ref float gazeOutputFrequency);

        [DllImport(dllName, EntryPoint = "tobii_pro_set_gaze_output_frequency", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SetGazeOutputFrequency(IntPtr eyeTracker, float gazeOutputFrequency);

        #endregion GazeOutputFrequency

        #region EyeTrackingMode

        /// <summary>
        /// A rectangular byte array marshals as one contiguous row-major block. For example, a
        /// byte[4, 64] becomes 256 bytes, with row 2 starting at offset 128, so each row gives a
        /// fixed-width slot in the native buffer.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_all_eye_tracking_modes", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetAllEyeTrackingModes(IntPtr eyeTracker, [Out] byte[,] eyeTrackingModes, int eyeTrackingModesArrayLength, ref int numberOfEyeTrackingModesReturned);

        /// <summary>
        /// No length is passed with the byte array, so it must be at least as large as anything
        /// native code writes. Turning the bytes into text is left to the caller.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_eye_tracking_mode", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetEyeTrackingMode(IntPtr eyeTracker, [Out] byte[] eyeTrackingMode);

        /// <summary>
        /// Applies the same ANSI conversion and unmappable-character rule as Get.
        /// </summary>
        [DllImport(dllName, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "tobii_pro_set_eye_tracking_mode", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SetEyeTrackingMode(IntPtr eyeTracker, [param: MarshalAs(UnmanagedType.LPStr)] string eyeTrackingMode);
        
        #endregion EyeTrackingMode


        #region Calibration
        /// <summary>
        /// The collect, discard and compute calls below pass only the handle and coordinates. Any
        /// calibration state between those calls therefore lives on the native side, tied to the
        /// handle, and these mode calls sit around that sequence.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_calibration_enter_calibration_mode", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus EnterCalibrationMode(IntPtr eyeTracker);

        [DllImport(dllName, EntryPoint = "tobii_pro_calibration_leave_calibration_mode", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus LeaveCalibrationMode(IntPtr eyeTracker);

        [DllImport(dllName, EntryPoint = "tobii_pro_screen_based_calibration_collect_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus CollectCalibrationData(IntPtr eyeTracker, float x, float y);

        /// <summary>
        /// The eye actually collected comes back separately through out collectedEyes, rather than
        /// being implied by the eyeToCalibrate value passed in.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_screen_based_monocular_calibration_collect_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus CollectMonocularCalibrationData(IntPtr eyeTracker, float x, float y, SelectedEye eyeToCalibrate, out SelectedEye collectedEyes);

        /// <summary>
        /// Takes a third coordinate, z, where the screen-based collect and discard calls take only
        /// x and y.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_hmd_based_calibration_collect_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus HMDCollectCalibrationData(IntPtr eyeTracker, float x, float y, float z);

        [DllImport(dllName, EntryPoint = "tobii_pro_screen_based_calibration_discard_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus DiscardCalibrationData(IntPtr eyeTracker, float x, float y);
        
        [DllImport(dllName, EntryPoint = "tobii_pro_screen_based_monocular_calibration_discard_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus DiscardMonocularCalibrationData(IntPtr eyeTracker, float x, float y, SelectedEye eyeToCalibrate);

        [DllImport(dllName, EntryPoint = "tobii_pro_calibration_compute_and_apply", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ComputeAndApplyCalibration(IntPtr eyeTracker);

        [DllImport(dllName, EntryPoint = "tobii_pro_monocular_calibration_compute_and_apply", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ComputeAndApplyMonocularCalibration(IntPtr eyeTracker, out SelectedEye calibratedEyes);

        /// <summary>
        /// The caller allocates the unmanaged points buffer and passes its capacity as
        /// pointer-width IntPtr. numberOfPoints comes back by ref, after which the caller reads
        /// that many entries from the buffer and frees it.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_screen_based_calibration_get_calibration_points", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetCalibrationResult(IntPtr eyeTracker, IntPtr points, IntPtr pointsSize, ref IntPtr numberOfPoints);

        #endregion Calibration

        #region Retrieve/Apply calibration data

        /// <summary>
        /// Follows the capacity-in, length-out pattern: dataSize is what the buffer holds, and
        /// sizeOfDataReturned is what was written. ApplyCalibrationData takes only a pointer and a
        /// length, so the bytes must be copied back into unmanaged memory before applying.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_retrieve_calibration_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus RetrieveCalibrationData(IntPtr eyeTracker, IntPtr data, IntPtr dataSize, ref IntPtr sizeOfDataReturned);


        [DllImport(dllName, EntryPoint = "tobii_pro_apply_calibration_data", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ApplyCalibrationData(IntPtr eyeTracker, IntPtr data, IntPtr dataSize);

        #endregion Retrieve/Apply calibration data

        #region DisplayArea

        /// <summary>
        /// All three display-area calls take a raw pointer. The caller moves the data through
        /// unmanaged memory it owns, for example with Marshal.StructureToPtr before Set and
        /// Marshal.PtrToStructure after a Get.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_display_area_coordinates", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetDisplayAreaCoordinates(IntPtr eyeTracker, IntPtr displayArea);

        [DllImport(dllName, EntryPoint = "tobii_pro_set_display_area_coordinates", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SetDisplayAreaCoordinates(IntPtr eyeTracker, IntPtr displayArea);

        [DllImport(dllName, EntryPoint = "tobii_pro_get_display_area", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetDisplayArea(IntPtr eyeTracker, IntPtr displayArea);

        #endregion DisplayArea

        #endregion EyeTracker functions

        #region Global functions

        [DllImport(dllName, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "tobii_pro_logging_unsubscribe", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UnsubscribeFromLogs();

        /// <summary>
        /// Global, with no handle and no userData, so the log handler gets no per-subscription
        /// context. The delegate must stay referenced until UnsubscribeFromLogs is called.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_logging_subscribe", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SubscribeToLogs([MarshalAs(UnmanagedType.FunctionPtr)]TobiiProLogCallback callback);

        #endregion Global functions

        #region Licensing

        /// <summary>
        /// One numberOfLicenses value describes all three arrays, which line up by index: key
        /// pointer i, key size i and result i. [Out] copies the validation results back into the
        /// managed array after the call.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_apply_licenses", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ApplyLicenses(IntPtr eyeTracker,[In, Out]IntPtr[] licenseKeyRing, [In, Out]IntPtr[] licenseKeysSize, [Out] LicenseValidationResult[] validationResults, IntPtr numberOfLicenses);

        [DllImport(dllName, EntryPoint = "tobii_pro_clear_applied_licenses", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ClearAppliedLicenses(IntPtr eyeTracker);

        /// <summary>
        /// The firmware image goes in as a raw pointer and a pointer-width size. The memory must
        /// remain allocated for the whole call.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_upgrade_firmware", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus UpgradeFirmware(IntPtr eyeTracker, IntPtr data, IntPtr dataSize);

        #endregion Licensing
        
        #region Firmware handling

        /// <summary>
        /// Needs no eye-tracker handle. out long means native code writes the value, so the caller
        /// need not initialize it.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_system_time_stamp", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetSystemTimeStamp(out long timeStamp);

        /// <summary>
        /// A caller reading this buffer as InteropTrackBox needs Marshal.SizeOf of that struct,
        /// which is 96 bytes, and frees the buffer afterward.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_track_box", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetTrackBox(IntPtr eyeTracker, IntPtr trackBox);

        /// <summary>
        /// The message is converted to ANSI with the same rule as Get: unmappable characters throw
        /// rather than being substituted.
        /// </summary>
        [DllImport(dllName, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "tobii_pro_report_stream_error", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ReportEventError(IntPtr eyeTracker, [param: MarshalAs(UnmanagedType.LPStr)] string message);

        [DllImport(dllName, EntryPoint = "tobii_pro_get_diagnostics_package", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetDiagnosticsPackage(IntPtr eyeTracker, IntPtr diagnostics);

        /// <summary>
        /// Single-key counterpart of ApplyLicenses: one key pointer and size go in, and one
        /// validation result comes out through out.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_save_license_on_device", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SaveLicenseOnDevice(IntPtr eyeTracker, IntPtr licenseKey, IntPtr licenseKeySize, out LicenseValidationResult validationResult);

        /// <summary>
        /// licenseKeyCapacity is the size of the caller's buffer. licenseKeySize comes back by ref
        /// with the number of bytes of key actually read.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_read_license_from_device", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ReadLicenseFromDevice(IntPtr eyeTracker, IntPtr licenseKey, IntPtr licenseKeyCapacity, ref IntPtr licenseKeySize);

        [DllImport(dllName, EntryPoint = "tobii_pro_clear_saved_license_from_device", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus ClearSavedLicenseFromDevice(IntPtr eyeTracker);

        /// <summary>
        /// Uses the same ANSI marshaling and throw-on-unmappable rule as Get.
        /// </summary>
        [DllImport(dllName, BestFitMapping = false, ThrowOnUnmappableChar = true, EntryPoint = "tobii_pro_set_device_name", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SetDeviceName(IntPtr eyeTracker, [param: MarshalAs(UnmanagedType.LPStr)] string deviceName);

        /// <summary>
        /// The lens configuration travels through caller-owned unmanaged memory for both the get
        /// and the set.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_hmd_lens_configuration", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetHMDLensConfiguration(IntPtr eyeTracker, IntPtr hmdLensConfiguration);

        [DllImport(dllName, EntryPoint = "tobii_pro_set_hmd_lens_configuration", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus SetHMDLensConfiguration(IntPtr eyeTracker, IntPtr hmdLensConfiguration);

        [DllImport(dllName, EntryPoint = "tobii_pro_get_license_level", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetLicenseLevel(IntPtr eyeTracker, out LicenseLevel licenseLevel);

        /// <summary>
        /// Takes the package bytes the same way UpgradeFirmware does and writes its answer to the
        /// caller-supplied packageCompatibility pointer.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_check_firmware_package_compatibility", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus CheckFirmwarePackageCompatibility(IntPtr eyeTracker, IntPtr data, IntPtr dataSize, IntPtr packageCompatibility);

        [DllImport(dllName, EntryPoint = "tobii_pro_get_sdk_version", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetSdkVersion(IntPtr sdkVersion);
        #endregion Firmware handling

        #region Eyetracker information
        /// <summary>
        /// InteropProperty crosses as its integer value. The result lands in the caller's byte
        /// array, whose length is not passed, so the array must be large enough, and decoding it is
        /// the caller's job.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_property", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetProperty(IntPtr eyeTracker, InteropProperty property, [Out] byte[] propertyValue);

        #endregion Eyetracker information

        #region Capabilities

        /// <summary>
        /// Capabilities arrives through out, written by native code, with no buffer for the caller
        /// to manage.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_capabilities", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetCapabilities(IntPtr eyeTracker, out Capabilities capabilities);

        #endregion Capabilities

        /// <summary>
        /// Follows the GetProperty pattern: a selector enum plus a byte array with no length
        /// argument, so the array has to be sized ahead of time.
        /// </summary>
        [DllImport(dllName, EntryPoint = "tobii_pro_get_state_string", CallingConvention = CallingConvention.Cdecl)]
        internal static extern InteropStatus GetStateString(IntPtr eyeTracker, StateStringType stateType, [Out] byte[] state);
    }
}
