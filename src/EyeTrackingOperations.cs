/*
 * Serves as the static entry point to the eye tracker SDK. Every call is forwarded to one shared
 * interop object, created on first use and replaceable internally. Discovery results are wrapped
 * as EyeTracker objects, and log messages from native code reach managed handlers through a native
 * subscription counted across all LogReceived handlers. ExceptionFactory turns a native status
 * into a typed exception with a localized message. TrackBox compares by its eight corners, and the
 * event-args classes copy fields out of interop structs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tobii.Research;
using Tobii.Research.Properties;
using Tobii.Research.TobiiProInterop;

[assembly: AssemblyVersion(Tobii.Internal.BuildInfo.VersionInfo.BuildName)]

namespace Tobii.Research
{
  // Public API

  public static class EyeTrackingOperations
  {
    /// <summary>
    /// Backing field for Interop, so every public method uses whatever instance is current at the
    /// time of the call.
    /// </summary>
    static IEyeTrackerInterop eyeTrackerInterop;

    /// <summary>
    /// Counts handlers attached through LogReceived and is read and changed only under
    /// logReceivedLock, so add and remove cannot interleave their count changes with the native
    /// subscribe and unsubscribe calls.
    /// </summary>
    static int numberOfLogDataSubscribers = 0;
    static Object logReceivedLock = new Object();

    /// <summary>
    /// Holds the managed handler list that LogCallback raises; the public LogReceived accessors are
    /// the only writers.
    /// </summary>
    static event EventHandler<LogEventArgs> LogReceivedInternal;

    /// <summary>
    /// Keeps the delegate passed to native code referenced by a static field, so the garbage
    /// collector cannot reclaim it while the native side can still call it.
    /// </summary>
    static TobiiProLogCallback logCallback = LogCallback;

    public static event EventHandler<LogEventArgs> LogReceived
    {
      add
      {
        lock (logReceivedLock)
        {
          LogReceivedInternal += value;

          // The post-increment tests the count before adding, so only the 0 to 1 step subscribes
          // natively; for example, a second handler moves the count from 1 to 2 and makes no
          // native call.
          if (numberOfLogDataSubscribers++ == 0)
          {
            Interop.SubscribeToLogs(logCallback);
          }
        }
      }
      remove
      {
        lock (logReceivedLock)
        {
          // Delegates are immutable, so this reference still holds the list as it was before the
          // removal and can be compared afterwards.
          var before = LogReceivedInternal;
          LogReceivedInternal -= value;

          // Unsubscribes natively only when the count returns to zero. The count drops only when
          // the remove took a handler away, so a handler never added, or removed twice, leaves it.
          if (LogReceivedInternal != before && --numberOfLogDataSubscribers == 0)
          {
            Interop.UnsubscribeFromLogs();
          }
        }
      }
    }

    public static Version SdkVersion
    {
      get { return Interop.GetSdkVersion(); }
    }

    /// <summary>
    /// Returns the instance given to the setter, or creates an EyeTrackerInterop on the first read
    /// when none is set; setting null makes the next read create a new one.
    /// </summary>
    internal static IEyeTrackerInterop Interop
    {
      get
      {
        if (eyeTrackerInterop == null)
        {
          eyeTrackerInterop = new EyeTrackerInterop();
        }

        return eyeTrackerInterop;
      }
      set
      {
        eyeTrackerInterop = value;
      }
    }

    /// <summary>
    /// Returns null when the interop finds no tracker at the address; otherwise wraps the returned
    /// data in an EyeTracker.
    /// </summary>
    public static IEyeTracker GetEyeTracker(Uri address)
    {
      var eyeTrackerData = Interop.Get(address);

      if (eyeTrackerData == null)
      {
        return null;
      }

      return new EyeTracker(eyeTrackerData);
    }

    public static IEyeTracker GetEyeTracker(string address)
    {
      // The Uri constructor throws for a null or malformed string before any interop call is made.
      return GetEyeTracker(new Uri(address));
    }

    public static EyeTrackerCollection FindAllEyeTrackers()
    {
      return CreateListOfEyeTrackerDevices(Interop.FindAllEyeTrackers());
    }

    public static async Task<EyeTrackerCollection> FindAllEyeTrackersAsync()
    {
      // Runs the blocking discovery on a thread-pool thread and returns the same collection the
      // synchronous call would.
      return await Task.Run(() => FindAllEyeTrackers());
    }

    public static long GetSystemTimeStamp()
    {
      return Interop.GetSystemTimeStamp();
    }

    // Non-public methods

    static EyeTrackerCollection CreateListOfEyeTrackerDevices(ICollection<InteropEyeTrackerData> eyeTrackerDiscoveryResults)
    {
      var eyeTrackers = new List<IEyeTracker>();

      // Builds one EyeTracker per result, in enumeration order; an empty result gives an empty
      // collection.
      foreach (var eyeTrackerData in eyeTrackerDiscoveryResults)
      {
        eyeTrackers.Add(new EyeTracker(eyeTrackerData));
      }

      return new EyeTrackerCollection(eyeTrackers);
    }

    /// <summary>
    /// Invoked by native code with the message marshalled from a null-terminated ANSI string; the
    /// sender is null because the event is static.
    /// </summary>
    static void LogCallback(long systemTimeStamp, LogSource logSource, LogLevel logLevel, [MarshalAs(UnmanagedType.LPStr)]string message)
    {
      try
      {
        // Reading the event into a local means the null check and the invocation use the same
        // delegate, even if a handler is removed on another thread in between.
        var receivedEvent = LogReceivedInternal;

        if (receivedEvent != null)
        {
          receivedEvent(null, new LogEventArgs(systemTimeStamp, logSource, logLevel, message));
        }
      }
      catch (Exception)
      {
        // Do nothing, log is called from callback and exceptions will not make it out from this method.
      }
    }
  }

  internal static class ExceptionFactory
  {
    /// <summary>
    /// Returns only for StatusOk; every other status throws. The exception type is chosen by
    /// status, and the message is the matching resource text formatted with the status. For
    /// example, SeFirmwareNoResponse, SeConnectionFailed and FirmwareUpgradeConnectionFailed all
    /// give ConnectionFailedException, and any status not listed gives InternalErrorException.
    /// </summary>
    internal static void IfErrorCreateAndThrowException(InteropStatus status)
    {
      switch (status)
      {
        case InteropStatus.StatusOk:
          return;

        case InteropStatus.SeInsufficientLicense:
          throw new InsufficientLicenseException(FormatErrorMessage(Resource.InsufficientLicenseException, status));

        case InteropStatus.SeNotSupported:
          throw new FeatureNotSupportedException(FormatErrorMessage(Resource.FeatureNotSupportedException, status));

        case InteropStatus.SeNotAvailable:
          throw new EyeTrackerUnavailableException(FormatErrorMessage(Resource.EyeTrackerUnavailableException, status));

        case InteropStatus.SeFirmwareNoResponse:
        case InteropStatus.SeConnectionFailed:
          throw new ConnectionFailedException(FormatErrorMessage(Resource.ConnectionFailedException, status));

        case InteropStatus.SeCalibrationAlreadyStarted:
          throw new AlreadyInCalibrationModeException(FormatErrorMessage(Resource.AlreadyInCalibrationModeException, status));

        case InteropStatus.SeCalibrationNotStarted:
          throw new NotInCalibrationModeException(FormatErrorMessage(Resource.NotInCalibrationModeException, status));

        case InteropStatus.InvalidOperation:
          throw new InvalidOperationException(FormatErrorMessage(Resource.InvalidOperationException, status));

        case InteropStatus.DisplayAreaNotValid:
          throw new DisplayAreaNotValidException(FormatErrorMessage(Resource.DisplayAreaNotValid, status));

        case InteropStatus.OutOfBounds:
          throw new ArgumentOutOfRangeException(FormatErrorMessage(Resource.ArgumentOutOfRangeException, status));

        case InteropStatus.InvalidParameter:
        // All three invalid-parameter statuses throw ArgumentException with the same message text.
        case InteropStatus.SeInvalidParameter:
        case InteropStatus.FirmwareUpgradeInvalidParameter:
          throw new ArgumentException(FormatErrorMessage(Resource.ArgumentOutOfRangeException, status));

        case InteropStatus.SavedLicenseFailedToApplyException:
          throw new SavedLicenseFailedToApplyException(FormatErrorMessage(Resource.SavedLicenseFailedToApplyException, status));

        case InteropStatus.FirmwareUpgradeNotSupported:
          throw new FirmwareUpgradeNotSupportedException(FormatErrorMessage(Resource.FirmwareUpgradeNotSupportedException, status));

        case InteropStatus.FirmwareUpgradeConnectionFailed:
          throw new ConnectionFailedException(FormatErrorMessage(Resource.ConnectionFailedException, status));

        case InteropStatus.FirmwareUpgradeUnknownFirmwareVersion:
          throw new UnknownFirmwareVersionException(FormatErrorMessage(Resource.UnknownFirmwareVersionException, status));

        case InteropStatus.FirmwareUpgradeDeviceMismatch:
          throw new IncompatibleFirmwarePackageException(FormatErrorMessage(Resource.IncompatibleFirmwarePackageException, status));

        default:
          throw new InternalErrorException(FormatErrorMessage(Resource.InternalErrorException, status));
      }
    }

    /// <summary>
    /// Formats with the current culture, so a placeholder in the resource text receives the status
    /// value.
    /// </summary>
    static string FormatErrorMessage(string errorMessage, InteropStatus status)
    {
      return string.Format(CultureInfo.CurrentCulture, errorMessage, status);
    }
  }

  /// <summary>
  /// Describes a box in 3D space by its eight corner points. The corners are set only by the
  /// internal constructors, and equality compares all eight.
  /// </summary>
  public class TrackBox : IEquatable<TrackBox>
  {
    public Point3D BackLowerLeft { get; }

    public Point3D BackLowerRight { get; }

    public Point3D BackUpperLeft { get; }

    public Point3D BackUpperRight { get; }

    public Point3D FrontLowerLeft { get; }

    public Point3D FrontLowerRight { get; }

    public Point3D FrontUpperLeft { get; }

    public Point3D FrontUpperRight { get; }

    internal TrackBox(Point3D backLowerLeft,
                      Point3D backLowerRight,
                      Point3D backUpperLeft,
                      Point3D backUpperRight,
                      Point3D frontLowerLeft,
                      Point3D frontLowerRight,
                      Point3D frontUpperLeft,
                      Point3D frontUpperRight)
    {
      BackLowerLeft = backLowerLeft;
      BackLowerRight = backLowerRight;
      BackUpperLeft = backUpperLeft;
      BackUpperRight = backUpperRight;
      FrontLowerLeft = frontLowerLeft;
      FrontLowerRight = frontLowerRight;
      FrontUpperLeft = frontUpperLeft;
      FrontUpperRight = frontUpperRight;
    }

    /// <summary>
    /// Converts each interop corner into a Point3D, one per property.
    /// </summary>
    internal TrackBox(InteropTrackBox interopTrackBox)
    {
      BackLowerLeft = new Point3D(interopTrackBox.BackLowerLeft);
      BackLowerRight = new Point3D(interopTrackBox.BackLowerRight);
      BackUpperLeft = new Point3D(interopTrackBox.BackUpperLeft);
      BackUpperRight = new Point3D(interopTrackBox.BackUpperRight);
      FrontLowerLeft = new Point3D(interopTrackBox.FrontLowerLeft);
      FrontLowerRight = new Point3D(interopTrackBox.FrontLowerRight);
      FrontUpperLeft = new Point3D(interopTrackBox.FrontUpperLeft);
      FrontUpperRight = new Point3D(interopTrackBox.FrontUpperRight);
    }

    /// <summary>
    /// Handles a null left operand here; a null right operand is handled by Equals.
    /// </summary>
    public static bool operator ==(TrackBox obj1, TrackBox obj2)
    {
      if (object.ReferenceEquals(obj1, null))
      {
        if (object.ReferenceEquals(obj2, null))
        {
          return true;
        }

        return false;
      }

      return obj1.Equals(obj2);
    }

    public static bool operator !=(TrackBox obj1, TrackBox obj2)
    {
      if (object.ReferenceEquals(obj1, null))
      {
        if (object.ReferenceEquals(obj2, null))
        {
          return false;
        }

        return true;
      }

      return !obj1.Equals(obj2);
    }

    /// <summary>
    /// The null test goes through operator==. For a non-null other it calls other.Equals(null),
    /// whose own null test returns true at once, so the recursion stops one level deep.
    /// </summary>
    public bool Equals(TrackBox other)
    {
      if (other == null)
      {
        return false;
      }

      return this.BackLowerLeft == other.BackLowerLeft &&
             this.BackLowerRight == other.BackLowerRight &&
             this.BackUpperLeft == other.BackUpperLeft &&
             this.BackUpperRight == other.BackUpperRight &&
             this.FrontLowerLeft == other.FrontLowerLeft &&
             this.FrontLowerRight == other.FrontLowerRight &&
             this.FrontUpperLeft == other.FrontUpperLeft &&
             this.FrontUpperRight == other.FrontUpperRight;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      // An object of another type becomes null through as, so the result is false.
      return Equals(obj as TrackBox);
    }

    public override int GetHashCode()
    {
      // Each corner's hash is weighted by a different prime, from 1 up to 41, so boxes whose
      // corners are swapped usually hash differently.
      return this.BackLowerLeft.GetHashCode() +
             this.BackLowerRight.GetHashCode() * 17 +
             this.BackUpperLeft.GetHashCode() * 19 +
             this.BackUpperRight.GetHashCode() * 23 +
             this.FrontLowerLeft.GetHashCode() * 29 +
             this.FrontLowerRight.GetHashCode() * 31 +
             this.FrontUpperLeft.GetHashCode() * 37 +
             this.FrontUpperRight.GetHashCode() * 41;
    }
  }

  public class ExternalSignalValueEventArgs : EventArgs
  {
    public long Value { get; }

    public long DeviceTimeStamp { get; }

    public long SystemTimeStamp { get; }

    public ExternalSignalChangeType ChangeType { get; }

    /// <summary>
    /// Copies the value, both timestamps and the change type from the interop struct.
    /// </summary>
    internal ExternalSignalValueEventArgs(InteropExternalSignalData externalSignalData)
    {
      Value = externalSignalData.Value;
      DeviceTimeStamp = externalSignalData.DeviceTimeStamp;
      SystemTimeStamp = externalSignalData.SystemTimeStamp;
      ChangeType = externalSignalData.ChangeType;
    }
  }

  public class TrackBoxEventArgs : EventArgs
  {
    /// <summary>
    /// Carries only the system timestamp of the change.
    /// </summary>
    internal TrackBoxEventArgs(long systemTimeStamp)
    {
      SystemTimeStamp = systemTimeStamp;
    }

    public long SystemTimeStamp { get; }
  }
}
