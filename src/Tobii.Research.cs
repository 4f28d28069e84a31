/*
 * Holds the data types an eye-tracking client passes around, and two calibration sessions that
 * drive a native tracker handle. Gaze, pupil, lens, license and calibration values are immutable
 * objects. Each one gets value equality from the same pattern: the == and != operators handle null
 * and then hand off to a typed Equals, which compares components through their own operators.
 * Read-only collections and event-argument classes wrap lists and native structures built
 * elsewhere. Each calibration class must be entered before data is collected. It remembers whether
 * it is in calibration mode, so that Dispose or the finalizer can leave that mode if the caller
 * did not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Resources;
using Tobii.Research.TobiiProInterop;

namespace Tobii.Research
{
    /// <summary>
    /// Gaze origin in HMD coordinates plus its validity. Both values are fixed at construction, so
    /// equality and the hash stay stable while an instance sits in a set or dictionary.
    /// </summary>
    public class HMDGazeOrigin : IEquatable<HMDGazeOrigin>
    {
        public HMDGazeOrigin(Point3D positionInHMDCoordinates, Validity validity)
        {
            PositionInHMDCoordinates = positionInHMDCoordinates;
            Validity = validity;
        }

        public Point3D PositionInHMDCoordinates { get; }
        public Validity Validity { get; }

        /// <summary>
        /// Two null references are equal, and null never equals an instance. With a non-null left
        /// side, the result is whatever Equals decides, so the operator and Equals cannot disagree.
        /// </summary>
        public static bool operator ==(HMDGazeOrigin obj1, HMDGazeOrigin obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Mirrors == exactly, including the null cases, so that a != b is always the negation of a
        /// == b.
        /// </summary>
        public static bool operator !=(HMDGazeOrigin obj1, HMDGazeOrigin obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(HMDGazeOrigin other)
        {
            // This calls the overloaded ==, not a reference check. For a non-null other, the
            // operator calls other.Equals(null), which reaches this same check with null, gets
            // true from ReferenceEquals(null, null) and returns false. The recursion therefore
            // ends after one extra step.
            if (other == null)
            {
                return false;
            }

            return PositionInHMDCoordinates == other.PositionInHMDCoordinates && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            // A non-null object of another type becomes null through the as cast, and the typed
            // Equals then returns false for it.
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as HMDGazeOrigin);
        }

        public override int GetHashCode()
        {
            // The position hash is weighted by 19 before the validity hash is added. A change in
            // either component usually moves the result, and equal instances produce equal hashes
            // because both components take part in Equals.
            return PositionInHMDCoordinates.GetHashCode() * 19 + Validity.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Left and right lens positions as a pair. Equality needs both sides to match, so swapping
    /// left and right gives an unequal configuration.
    /// </summary>
    public class HMDLensConfiguration : IEquatable<HMDLensConfiguration>
    {
        public HMDLensConfiguration(Point3D left, Point3D right)
        {
            Left = left;
            Right = right;
        }
        /// <summary>
        /// Builds the two points from the interop structure by reading indices 0, 1 and 2 of each
        /// array as x, y and z. Arrays shorter than three elements throw IndexOutOfRangeException,
        /// and any extra elements are ignored.
        /// </summary>
        internal HMDLensConfiguration(InteropHMDLensConfiguration interopHMDLensConfiguration)
        {
            Left = new Point3D(interopHMDLensConfiguration.Left[0], interopHMDLensConfiguration.Left[1], interopHMDLensConfiguration.Left[2]);
            Right = new Point3D(interopHMDLensConfiguration.Right[0], interopHMDLensConfiguration.Right[1], interopHMDLensConfiguration.Right[2]);
        }

        public Point3D Left { get; }
        public Point3D Right { get; }

        public static bool operator ==(HMDLensConfiguration obj1, HMDLensConfiguration obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(HMDLensConfiguration obj1, HMDLensConfiguration obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(HMDLensConfiguration other)
        {
            if (other == null)
            {
                return false;
            }

            return (Left == other.Left && Right == other.Right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as HMDLensConfiguration);
        }

        public override int GetHashCode()
        {
            // Both sides are weighted, by 19 and 17, so a configuration whose Left and Right are
            // swapped usually hashes differently from the original.
            return Left.GetHashCode() * 19 + Right.GetHashCode() * 17;
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Pupil position inside the HMD tracking area, as a normalized 2D point with a validity.
    /// </summary>
    public class HMDPupilPosition : IEquatable<HMDPupilPosition>
    {
        public HMDPupilPosition(NormalizedPoint2D positionInTrackingArea, Validity validity)
        {
            PositionInTrackingArea = positionInTrackingArea;
            Validity = validity;
        }

        public NormalizedPoint2D PositionInTrackingArea { get; }
        public Validity Validity { get; }

        public static bool operator ==(HMDPupilPosition obj1, HMDPupilPosition obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(HMDPupilPosition obj1, HMDPupilPosition obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(HMDPupilPosition other)
        {
            if (other == null)
            {
                return false;
            }

            // The position comparison uses the NormalizedPoint2D operator, so two separate points
            // with the same X and Y count as equal.
            return PositionInTrackingArea == other.PositionInTrackingArea && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as HMDPupilPosition);
        }

        public override int GetHashCode()
        {
            return PositionInTrackingArea.GetHashCode() * 19 + Validity.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Wraps a license as raw bytes. Equality and hashing go by the byte contents, not the array
    /// reference.
    /// </summary>
    [DataContract]
    public class LicenseKey : IEquatable<LicenseKey>
    {
        /// <summary>
        /// The array is stored as given, without a copy. Later writes to the caller's array change
        /// this key's equality and hash.
        /// </summary>
        public LicenseKey(byte[] key)
        {
            Key = key;
        }

        [DataMember]
        public byte[] Key { get; }

        public static bool operator ==(LicenseKey obj1, LicenseKey obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(LicenseKey obj1, LicenseKey obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(LicenseKey other)
        {
            if (other == null)
            {
                return false;
            }

            // SequenceEqual compares byte by byte in order, so keys of different length, or with
            // the same bytes in a different order, are unequal.
            return Key.SequenceEqual(other.Key);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as LicenseKey);
        }

        public override int GetHashCode()
        {
            // The rolling hash relies on overflow wrapping for long keys, which is why the block
            // is explicitly unchecked. For the key {1, 2}: 17*31+1 = 528, then 528*31+2 = 16370.
            // An empty key hashes to 17.
            unchecked
            {
                int hash = 17;
                foreach (var b in Key)
                {
                    hash = hash * 31 + b;
                }

                return hash;
            }
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Mutable list of license keys that can also take raw byte arrays directly.
    /// </summary>
    public class LicenseCollection : Collection<LicenseKey>
    {
        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it. Adds and removals here
        /// show in that list, and changes to the list show here.
        /// </summary>
        public LicenseCollection(IList<LicenseKey> licenseKeys)
            : base(licenseKeys)
        {
        }

        /// <summary>
        /// Lets callers add raw license bytes, which are wrapped in a new LicenseKey before going
        /// into the underlying list.
        /// </summary>
        public void Add(byte[] license)
        {
            Add(new LicenseKey(license));
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Carries one log message with its system timestamp, source and level. The constructor is
    /// internal, so only library code creates these.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        internal LogEventArgs(long systemTimeStamp, LogSource source, LogLevel level, string message)
        {
            SystemTimeStamp = systemTimeStamp;
            Source = source;
            Level = level;
            Message = message;
        }

        public long SystemTimeStamp { get; }
        public LogSource Source { get; }
        public LogLevel Level { get; }
        public string Message { get; }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Follows the standard exception constructor set. Deriving from InvalidOperationException lets
    /// callers catch it together with other invalid-state errors.
    /// </summary>
    [Serializable]
    public class NotInCalibrationModeException : InvalidOperationException
    {
        public NotInCalibrationModeException()
        {
        }

        public NotInCalibrationModeException(string message)
            : base(message)
        {
        }

        public NotInCalibrationModeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor required for a [Serializable] exception, so the exception can
        /// be rebuilt from SerializationInfo.
        /// </summary>
        protected NotInCalibrationModeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Same constructor set as the not-in-calibration exception, and also an
    /// InvalidOperationException, so a single catch of the base type handles both mode errors.
    /// </summary>
    [Serializable]
    public class AlreadyInCalibrationModeException : InvalidOperationException
    {
        public AlreadyInCalibrationModeException()
        {
        }

        public AlreadyInCalibrationModeException(string message)
            : base(message)
        {
        }

        public AlreadyInCalibrationModeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected AlreadyInCalibrationModeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Derives directly from Exception rather than InvalidOperationException, so catching
    /// InvalidOperationException does not catch it.
    /// </summary>
    [Serializable]
    public class InternalErrorException : Exception
    {
        public InternalErrorException()
        {
        }

        public InternalErrorException(string message)
            : base(message)
        {
        }

        public InternalErrorException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InternalErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// One raw eye image with its pixel layout, camera, type and two timestamps, all taken
    /// unchanged from the constructor.
    /// </summary>
    public class EyeImageRawEventArgs : EventArgs
    {
        internal EyeImageRawEventArgs(int bitsPerPixel, int paddingBitsPerPixel, int width, int height, EyeImageType imageType, int cameraId, byte[] imageData, long deviceTimeStamp, long systemTimeStamp)
        {
            BitsPerPixel = bitsPerPixel;
            PaddingBitsPerPixel = paddingBitsPerPixel;
            Width = width;
            Height = height;
            ImageType = imageType;
            CameraId = cameraId;
            // The pixel buffer is kept by reference, not copied, so any handler holding these
            // arguments sees later writes to that array.
            ImageData = imageData;
            DeviceTimeStamp = deviceTimeStamp;
            SystemTimeStamp = systemTimeStamp;
        }

        public int BitsPerPixel { get; }
        public int PaddingBitsPerPixel { get; }
        public int Width { get; }
        public int Height { get; }
        public EyeImageType ImageType { get; }
        public int CameraId { get; }
        public byte[] ImageData { get; }
        public long DeviceTimeStamp { get; }
        public long SystemTimeStamp { get; }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Binocular screen-based calibration session over a native tracker handle. Typical use is to
    /// enter calibration mode, collect (or discard) data per point, compute and apply, then leave.
    /// Every public operation first checks for disposal.
    /// </summary>
    public class ScreenBasedCalibration : IDisposable
    {
        /// <summary>
        /// Set only after the native enter call returns, and cleared after the native leave call
        /// returns. Dispose uses it to decide whether it must leave the mode itself.
        /// </summary>
        private bool isInCalibrationMode;
        /// <summary>
        /// Once true it stays true. Every later public call then throws ObjectDisposedException.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Needs the concrete EyeTracker, because the capability flags and native handle are read
        /// from it rather than from the interface.
        /// </summary>
        public ScreenBasedCalibration(IEyeTracker eyeTracker)
        {
            var et = eyeTracker as EyeTracker;

            // Bitmask test: if the screen-based calibration bit is not set in DeviceCapabilities,
            // construction fails with ArgumentException before any handle is stored.
            if ((et.DeviceCapabilities & Capabilities.CanDoScreenBasedCalibration) == 0)
            {
                throw new ArgumentException(Properties.Resource.CalibrationModeNotSupported);
            }

            // Copies the handle and the address into read-only properties. Later calls use these
            // copies and never read the EyeTracker again.
            NativeEyeTracker = et.NativeEyeTracker;
            EyeTrackerAddress = eyeTracker.Address;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization. It still
        /// tries to leave calibration mode on the native handle.
        /// </summary>
        ~ScreenBasedCalibration()
        {
            Dispose(false);
        }

        private Uri EyeTrackerAddress { get; }
        private IntPtr NativeEyeTracker { get; }

        /// <summary>
        /// Sends the display-area point's X and Y to the native collector and returns its status
        /// unchanged. Nothing here checks that calibration mode was entered.
        /// </summary>
        public CalibrationStatus CollectData(NormalizedPoint2D positionOnDisplayArea)
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.CollectCalibrationData(NativeEyeTracker, positionOnDisplayArea.X, positionOnDisplayArea.Y);
        }

        /// <summary>
        /// Runs the blocking call on the thread pool. The disposal check and any native exception
        /// surface when the returned task is awaited.
        /// </summary>
        public async Task<CalibrationStatus> CollectDataAsync(NormalizedPoint2D positionOnDisplayArea)
        {
            return await Task.Run(() => CollectData(positionOnDisplayArea));
        }

        /// <summary>
        /// Computes and applies the calibration in one native call. Point results are read back
        /// only on success.
        /// </summary>
        public CalibrationResult ComputeAndApply()
        {
            ThrowExceptionIfDisposed();
            var status = EyeTrackingOperations.Interop.ComputeAndApplyCalibration(NativeEyeTracker);
            // Only Success reads the per-point results. Any other status skips the native result
            // query.
            if (status == CalibrationStatus.Success)
            {
                return new CalibrationResult(
                    new CalibrationPointCollection(
                        EyeTrackingOperations.Interop.GetCalibrationResult(NativeEyeTracker)),
                    status
                );
            }

            // On failure the result still carries a status and an empty, non-null point
            // collection, so callers can enumerate it without a null check.
            return new CalibrationResult(new CalibrationPointCollection(new List<CalibrationPoint>()), status);
        }

        public async Task<CalibrationResult> ComputeAndApplyAsync()
        {
            return await Task.Run(() => ComputeAndApply());
        }

        /// <summary>
        /// Drops data collected for the given point, so the point can be collected again.
        /// </summary>
        public void DiscardData(NormalizedPoint2D positionOnDisplayArea)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.DiscardCalibrationData(NativeEyeTracker, positionOnDisplayArea.X, positionOnDisplayArea.Y);
        }

        /// <summary>
        /// Marks the session as in calibration mode so that leaving can be done automatically on
        /// disposal.
        /// </summary>
        public void EnterCalibrationMode()
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.EnterCalibrationMode(NativeEyeTracker);
            // Assigned after the native call, so if entering throws, the flag stays false and
            // Dispose will not try to leave a mode that was never entered.
            isInCalibrationMode = true;
        }

        public async Task EnterCalibrationModeAsync()
        {
            await Task.Run(() =>
            {
                EnterCalibrationMode();
            });
        }

        /// <summary>
        /// Checks for disposal first. After Dispose this throws instead of reaching the native
        /// handle.
        /// </summary>
        public void LeaveCalibrationMode()
        {
            ThrowExceptionIfDisposed();
            LeaveCalibrationModeInternal();
        }

        public async Task LeaveCalibrationModeAsync()
        {
            await Task.Run(() =>
            {
                LeaveCalibrationMode();
            });
        }

        /// <summary>
        /// Leaves calibration mode if needed and suppresses the finalizer, so the cleanup runs
        /// once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not read. The finalizer and explicit Dispose both take the same
        /// path and try to leave calibration mode.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Any exception from leaving is caught and dropped, so disposal and finalization
                // do not throw, and the object is still marked disposed.
                try
                {
                    if (isInCalibrationMode)
                    {
                        LeaveCalibrationModeInternal();
                    }
                }
                catch
                {

                }

                // Set even when leaving failed, so a second Dispose does nothing and does not
                // retry the native call.
                disposed = true;
            }
        }

        /// <summary>
        /// Uses the tracker address's original string as the object name in the
        /// ObjectDisposedException.
        /// </summary>
        private void ThrowExceptionIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(EyeTrackerAddress.OriginalString);
            }
        }

        /// <summary>
        /// Shared by the public leave method and by Dispose. It has no disposal check, because
        /// Dispose runs it before setting the disposed flag.
        /// </summary>
        private void LeaveCalibrationModeInternal()
        {
            EyeTrackingOperations.Interop.LeaveCalibrationMode(NativeEyeTracker);
            isInCalibrationMode = false;
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Gaze point, pupil and gaze origin for a single eye.
    /// </summary>
    public class EyeData : IEquatable<EyeData>
    {
        public EyeData(GazePoint gazePoint, PupilData pupil, GazeOrigin gazeOrigin)
        {
            GazePoint = gazePoint;
            Pupil = pupil;
            GazeOrigin = gazeOrigin;
        }

        public GazePoint GazePoint { get; }
        public PupilData Pupil { get; }
        public GazeOrigin GazeOrigin { get; }

        public static bool operator ==(EyeData obj1, EyeData obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(EyeData obj1, EyeData obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(EyeData other)
        {
            if (other == null)
            {
                return false;
            }

            // Each component is compared with its own == operator, so the comparison is by value
            // down to the points, and a component that is null on both sides counts as equal.
            return GazePoint == other.GazePoint && Pupil == other.Pupil && GazeOrigin == other.GazeOrigin;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as EyeData);
        }

        public override int GetHashCode()
        {
            // Weights 19 and 17 on the first two components keep equal hashes from simply swapping
            // between components. The hash reads every component, so none of them may be null when
            // it is called.
            return GazePoint.GetHashCode() * 19 + Pupil.GetHashCode() * 17 + GazeOrigin.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Normalized user position together with its validity.
    /// </summary>
    public class UserPositionGuide : IEquatable<UserPositionGuide>
    {
        public UserPositionGuide(NormalizedPoint3D userPosition, Validity validity)
        {
            UserPosition = userPosition;
            Validity = validity;
        }

        public NormalizedPoint3D UserPosition { get; }
        public Validity Validity { get; }

        public static bool operator ==(UserPositionGuide obj1, UserPositionGuide obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(UserPositionGuide obj1, UserPositionGuide obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(UserPositionGuide other)
        {
            if (other == null)
            {
                return false;
            }

            // The position comparison goes through the Point3D operator that NormalizedPoint3D
            // inherits, and validity is compared directly.
            return UserPosition == other.UserPosition && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as UserPositionGuide);
        }

        public override int GetHashCode()
        {
            return UserPosition.GetHashCode() * 19 + UserPosition.GetHashCode() * 17 + Validity.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Origin of the gaze, in both user coordinates and normalized track-box coordinates, with one
    /// validity shared by both.
    /// </summary>
    public class GazeOrigin : IEquatable<GazeOrigin>
    {
        public GazeOrigin(Point3D positionInUserCoordinates, NormalizedPoint3D positionInTrackBoxCoordinates, Validity validity)
        {
            PositionInUserCoordinates = positionInUserCoordinates;
            PositionInTrackBoxCoordinates = positionInTrackBoxCoordinates;
            Validity = validity;
        }

        public Point3D PositionInUserCoordinates { get; }
        public NormalizedPoint3D PositionInTrackBoxCoordinates { get; }
        public Validity Validity { get; }

        public static bool operator ==(GazeOrigin obj1, GazeOrigin obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(GazeOrigin obj1, GazeOrigin obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(GazeOrigin other)
        {
            if (other == null)
            {
                return false;
            }

            // All three members must match. The track-box position is compared through the Point3D
            // operator, because NormalizedPoint3D does not declare its own.
            return PositionInUserCoordinates == other.PositionInUserCoordinates && PositionInTrackBoxCoordinates == other.PositionInTrackBoxCoordinates && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as GazeOrigin);
        }

        public override int GetHashCode()
        {
            return PositionInUserCoordinates.GetHashCode() * 19 + PositionInTrackBoxCoordinates.GetHashCode() * 17 + Validity.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Gaze position both on the display area (normalized) and in user coordinates, with a single
    /// validity.
    /// </summary>
    public class GazePoint : IEquatable<GazePoint>
    {
        public GazePoint(NormalizedPoint2D positionOnDisplayArea, Point3D positionInUserCoordinates, Validity validity)
        {
            PositionOnDisplayArea = positionOnDisplayArea;
            PositionInUserCoordinates = positionInUserCoordinates;
            Validity = validity;
        }

        public NormalizedPoint2D PositionOnDisplayArea { get; }
        public Point3D PositionInUserCoordinates { get; }
        public Validity Validity { get; }

        public static bool operator ==(GazePoint obj1, GazePoint obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(GazePoint obj1, GazePoint obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(GazePoint other)
        {
            if (other == null)
            {
                return false;
            }

            // The user-coordinate position is compared first, so the display-area comparison runs
            // only when it matches.
            return PositionInUserCoordinates == other.PositionInUserCoordinates && PositionOnDisplayArea == other.PositionOnDisplayArea && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as GazePoint);
        }

        public override int GetHashCode()
        {
            return PositionInUserCoordinates.GetHashCode() * 19 + PositionOnDisplayArea.GetHashCode() * 17 + Validity.GetHashCode();
        }

    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Read-only view over the tracking-mode names. Only library code can build it, because the
    /// constructor is internal.
    /// </summary>
    public class EyeTrackingModeCollection : ReadOnlyCollection<string>
    {
        internal EyeTrackingModeCollection(IList<string> eyeTrackingModes)
            : base(eyeTrackingModes)
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Read-only view over the supported gaze output frequencies. The wrapped list is not copied.
    /// </summary>
    public class GazeOutputFrequencyCollection : ReadOnlyCollection<float>
    {
        internal GazeOutputFrequencyCollection(IList<float> gazeOutputFrequencies)
            : base(gazeOutputFrequencies)
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Read-only view over discovered trackers, exposed through the IEyeTracker interface.
    /// </summary>
    public class EyeTrackerCollection : ReadOnlyCollection<IEyeTracker>
    {
        internal EyeTrackerCollection(IList<IEyeTracker> eyeTrackers)
            :base(eyeTrackers)
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Per-eye screen-based calibration. It follows the same session flow as the binocular class,
    /// but collection and discarding name an eye.
    /// </summary>
    public class ScreenBasedMonocularCalibration : IDisposable
    {
        private bool isInCalibrationMode;
        private bool disposed;

        public ScreenBasedMonocularCalibration(IEyeTracker eyeTracker)
        {
            var et = eyeTracker as EyeTracker;

            // Both the monocular bit and the screen-based bit must be set. Missing either one
            // makes construction throw.
            if ((et.DeviceCapabilities & Capabilities.CanDoMonocularCalibration) == 0 ||
                (et.DeviceCapabilities & Capabilities.CanDoScreenBasedCalibration) == 0)
            {
                throw new ArgumentException(Properties.Resource.CalibrationModeNotSupported);
            }
            NativeEyeTracker = et.NativeEyeTracker;
            EyeTrackerAddress = eyeTracker.Address;
        }

        ~ScreenBasedMonocularCalibration()
        {
            Dispose(false);
        }

        private Uri EyeTrackerAddress { get; }
        private IntPtr NativeEyeTracker { get; }

        /// <summary>
        /// Passes the selected eye to the native monocular collector together with the point, so
        /// each eye can be sampled separately.
        /// </summary>
        public CalibrationStatus CollectData(NormalizedPoint2D positionOnDisplayArea, SelectedEye eyeToCalibrate)
        {
            ThrowExceptionIfDisposed();
            return EyeTrackingOperations.Interop.CollectMonocularCalibrationData(NativeEyeTracker, positionOnDisplayArea.X, positionOnDisplayArea.Y, eyeToCalibrate);
        }

        public async Task<CalibrationStatus> CollectDataAsync(NormalizedPoint2D positionOnDisplayArea, SelectedEye eyeToCalibrate)
        {
            return await Task.Run(() => CollectData(positionOnDisplayArea, eyeToCalibrate));
        }

        public CalibrationResult ComputeAndApply()
        {
            ThrowExceptionIfDisposed();
            var status = EyeTrackingOperations.Interop.ComputeAndApplyMonocularCalibration(NativeEyeTracker);
            // Unlike the binocular class, any status other than Failure reads back the point
            // results. Only Failure returns an empty collection.
            if (status != CalibrationStatus.Failure)
            {
                return new CalibrationResult(
                    new CalibrationPointCollection(
                        EyeTrackingOperations.Interop.GetCalibrationResult(NativeEyeTracker)),
                    status
                );
            }

            return new CalibrationResult(new CalibrationPointCollection(new List<CalibrationPoint>()), status);
        }

        public async Task<CalibrationResult> ComputeAndApplyAsync()
        {
            return await Task.Run(() => ComputeAndApply());
        }

        /// <summary>
        /// Discards only the selected eye's data for the given point.
        /// </summary>
        public void DiscardData(NormalizedPoint2D positionOnDisplayArea, SelectedEye eyeToCalibrate)
        {
            ThrowExceptionIfDisposed();
            EyeTrackingOperations.Interop.DiscardMonocularCalibrationData(NativeEyeTracker, positionOnDisplayArea.X, positionOnDisplayArea.Y, eyeToCalibrate);
        }

        public void EnterCalibrationMode()
        {
            ThrowExceptionIfDisposed();
            // Uses the same native enter call as the binocular class. Only collect, discard and
            // compute differ per eye.
            EyeTrackingOperations.Interop.EnterCalibrationMode(NativeEyeTracker);
            isInCalibrationMode = true;
        }

        public async Task EnterCalibrationModeAsync()
        {
            await Task.Run(() =>
            {
                EnterCalibrationMode();
            });
        }

        public void LeaveCalibrationMode()
        {
            ThrowExceptionIfDisposed();
            LeaveCalibrationModeInternal();
        }

        public async Task LeaveCalibrationModeAsync()
        {
            await Task.Run(() =>
            {
                LeaveCalibrationMode();
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same disposal rules as the binocular class: the disposing flag is unused, leave failures
        /// are swallowed, and the object is marked disposed either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    if (isInCalibrationMode)
                    {
                        LeaveCalibrationModeInternal();
                    }
                }
                catch { }

                disposed = true;
            }
        }

        private void ThrowExceptionIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(EyeTrackerAddress.OriginalString);
            }
        }

        /// <summary>
        /// Leaves through the same native call as the binocular session. The flag is cleared only
        /// if that call returns normally.
        /// </summary>
        private void LeaveCalibrationModeInternal()
        {
            EyeTrackingOperations.Interop.LeaveCalibrationMode(NativeEyeTracker);
            isInCalibrationMode = false;
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Pupil diameter paired with its validity.
    /// </summary>
    public class PupilData : IEquatable<PupilData>
    {
        public PupilData(float pupilDiameter, Validity validity)
        {
            PupilDiameter = pupilDiameter;
            Validity = validity;
        }

        public float PupilDiameter { get; }
        public Validity Validity { get; }

        public static bool operator ==(PupilData obj1, PupilData obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(PupilData obj1, PupilData obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(PupilData other)
        {
            if (other == null)
            {
                return false;
            }

            // Uses float ==, so a NaN diameter never equals anything, not even itself, while 0.0
            // and -0.0 compare equal.
            return PupilDiameter == other.PupilDiameter && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as PupilData);
        }

        public override int GetHashCode()
        {
            return PupilDiameter.GetHashCode() * 17 + Validity.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Contains the calibration data for one of the eyes.
    /// </summary>
    public class CalibrationEyeData : IEquatable<CalibrationEyeData>
    {
        /// <summary>
        /// Only the library creates these, because the constructor is internal.
        /// </summary>
        internal CalibrationEyeData(NormalizedPoint2D positionOnDisplayArea, CalibrationEyeValidity validity)
        {
            PositionOnDisplayArea = positionOnDisplayArea;
            Validity = validity;
        }

        /// <summary>
        /// Get the point that was requested to be calibrated in a normalized coordinate space.
        /// The top left corner is (0, 0) and the bottom right is (1, 1).
        /// </summary>
        public NormalizedPoint2D PositionOnDisplayArea { get; }

        /// <summary>
        /// Gets the validity of this calibration sample.
        /// </summary>
        public CalibrationEyeValidity Validity { get; }

        public static bool operator ==(CalibrationEyeData obj1, CalibrationEyeData obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(CalibrationEyeData obj1, CalibrationEyeData obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(CalibrationEyeData other)
        {
            if (other == null)
            {
                return false;
            }

            // Both the requested point and the validity must match. The point is compared by X and
            // Y values, not by reference.
            return PositionOnDisplayArea == other.PositionOnDisplayArea && Validity == other.Validity;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as CalibrationEyeData);
        }

        public override int GetHashCode()
        {
            return PositionOnDisplayArea.GetHashCode() * 17 + Validity.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// Contains the calibration data for both eyes.
    /// </summary>
    public class CalibrationSample : IEquatable<CalibrationSample>
    {
        /// <summary>
        /// Takes the two per-eye records as given. Either one may be null, since nothing here
        /// checks.
        /// </summary>
        internal CalibrationSample(CalibrationEyeData leftEye, CalibrationEyeData rightEye)
        {
            LeftEye = leftEye;
            RightEye = rightEye;
        }

        /// <summary>
        /// Gets the <see cref="CalibrationEyeData"/> for the left eye.
        /// </summary>
        public CalibrationEyeData LeftEye { get; }

        /// <summary>
        /// Gets the <see cref="CalibrationEyeData"/> for the right eye.
        /// </summary>
        public CalibrationEyeData RightEye { get; }

        public static bool operator ==(CalibrationSample obj1, CalibrationSample obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(CalibrationSample obj1, CalibrationSample obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(CalibrationSample other)
        {
            if (other == null)
            {
                return false;
            }

            // Uses the CalibrationEyeData operator for each side, so two samples whose left eyes
            // are both null are equal on that side.
            return LeftEye == other.LeftEye && RightEye == other.RightEye;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as CalibrationSample);
        }

        public override int GetHashCode()
        {
            return LeftEye.GetHashCode() * 17 + RightEye.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// The collection of calibration samples gathered during calibration.
    /// </summary>
    public class CalibrationSampleCollection : ReadOnlyCollection<CalibrationSample>
    {
        /// <summary>
        /// Read-only, non-copying view of the samples gathered during calibration.
        /// </summary>
        internal CalibrationSampleCollection(IList<CalibrationSample> calibrationSamples)
            : base(calibrationSamples)
        {

        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// A point where both x and y are normalized.
    /// </summary>
    public class NormalizedPoint2D : IEquatable<NormalizedPoint2D>
    {
        /// <summary>
        /// Nothing here restricts x and y to 0..1. Values outside that range are stored as given.
        /// </summary>
        public NormalizedPoint2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        public static bool operator ==(NormalizedPoint2D obj1, NormalizedPoint2D obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(NormalizedPoint2D obj1, NormalizedPoint2D obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return !ReferenceEquals(obj2, null);
            }

            return !obj1.Equals(obj2);
        }

        public bool Equals(NormalizedPoint2D other)
        {
            if (other == null)
            {
                return false;
            }

            // Exact float comparison with no tolerance: 0.5f and 0.50001f are unequal.
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as NormalizedPoint2D);
        }

        public override int GetHashCode()
        {
            // X's hash is weighted by 17 before Y's is added. If X hashed to 3 and Y to 5, the
            // result would be 3*17+5 = 56, while swapping the two would give 5*17+3 = 88.
            return X.GetHashCode() * 17 + Y.GetHashCode();
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// A Point3D by type. It adds no fields, range checks or equality of its own, so comparison
    /// uses the Point3D rules.
    /// </summary>
    public class NormalizedPoint3D : Point3D
    {
        public NormalizedPoint3D(float x, float y, float z)
            : base(x, y, z)
        {
        }
        /// <summary>
        /// Reads elements 0, 1 and 2 as x, y and z. An array with fewer than three elements throws
        /// before the base constructor runs.
        /// </summary>
        internal NormalizedPoint3D(float[] coordinates)
            : base(coordinates[0], coordinates[1], coordinates[2])
        {
        }
    }
}
namespace Tobii.Research
{
    /// <summary>
    /// The system time of the computer or device which is used to generate a timestamp.
    /// </summary>
    public class TimeSynchronizationReferenceEventArgs : EventArgs
    {
        /// <summary>
        /// Copies the three timestamps out of the interop structure, so the event arguments hold no
        /// reference to it.
        /// </summary>
        internal TimeSynchronizationReferenceEventArgs(InteropTimeSyncData interopData)
        {
            SystemRequestTimeStamp = interopData.SystemRequestTimeStamp;
            DeviceTimeStamp = interopData.DeviceTimeStamp;
            SystemResponseTimeStamp = interopData.SystemResponseTimeStamp;
        }

        /// <summary>
        /// Gets the system time on the computer at the point of sending the request.
        /// </summary>
        public long SystemRequestTimeStamp { get; }

        /// <summary>
        /// Gets the timestamp on the device.
        /// </summary>
        public long DeviceTimeStamp { get; }

        /// <summary>
        /// Gets the system time on the computer last timestamp request.
        /// </summary>
        public long SystemResponseTimeStamp { get; }
    }
}
