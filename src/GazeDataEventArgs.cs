using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the data passed in a GazeDataReceived event.
    /// </summary>
    public class GazeDataEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the data related to the left eye.
        /// </summary>
        public EyeData LeftEye { get; private set; }

        /// <summary>
        /// Gets the data related to the right eye.
        /// </summary>
        public EyeData RightEye { get; private set; }

        /// <summary>
        /// Gets the device time stamp associated with this collection of data.
        /// </summary>
        /// <remarks>
        /// Is relative to the device internal clock. I.e. it is only comparable to other device time stamps
        /// related to this eye tracker, and not to system time stamps for example.
        /// </remarks>
        public Int64 DeviceTimeStamp { get; private set; }

        /// <summary>
        /// Gets the system time stamp associated with this collection of data.
        /// </summary>
        /// <remarks>
        /// Is relative to the system clock. I.e. it is only comparable to other system time stamps,
        /// and not to device time stamps for example.
        /// </remarks>
        public Int64 SystemTimeStamp { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GazeDataEventArgs"/> class.
        /// </summary>
        /// <param name="leftEye">The left eye data.</param>
        /// <param name="rightEye">The right eye data.</param>
        /// <param name="deviceTimestamp">The device timestamp.</param>
        /// <param name="systemTimestamp">The system timestamp.</param>
        public GazeDataEventArgs(EyeData leftEye, EyeData rightEye, long deviceTimestamp, long systemTimestamp)
        {
            // The public constructor stores the given eye data as is, with no validation.
            this.LeftEye = leftEye;
            this.RightEye = rightEye;
            this.DeviceTimeStamp = deviceTimestamp;
            this.SystemTimeStamp = systemTimestamp;
        }

        /// <summary>
        /// Interop arrays are read by fixed index. Display points use elements 0 and 1, and 3D
        /// points use elements 0 to 2. A shorter array throws IndexOutOfRangeException.
        /// </summary>
        internal GazeDataEventArgs(Research.TobiiProInterop.InteropGazeData data)
        {
            // The left eye is built only from Left fields. The right eye block below mirrors it,
            // and both must change together, or one eye gets the other's data.
            this.LeftEye = new EyeData(
                new GazePoint(
                    new NormalizedPoint2D(
                        data.LeftGazePointOnDisplayArea[0],
                        data.LeftGazePointOnDisplayArea[1]),
                    new Point3D(
                        data.LeftGazePointInUserCoordinateSystem[0],
                        data.LeftGazePointInUserCoordinateSystem[1],
                        data.LeftGazePointInUserCoordinateSystem[2]),
                    data.LeftGazePointValidity
                    ),
                new PupilData(
                    data.LeftPupilDiameter,
                    data.LeftPupilValidity
                ),
                new GazeOrigin(
                    new Point3D(
                        data.LeftGazeOriginInUserCoordinateSystem[0],
                        data.LeftGazeOriginInUserCoordinateSystem[1],
                        data.LeftGazeOriginInUserCoordinateSystem[2]),
                    new NormalizedPoint3D(
                        data.LeftGazeOriginInTrackboxCoordinateSystem[0],
                        data.LeftGazeOriginInTrackboxCoordinateSystem[1],
                        data.LeftGazeOriginInTrackboxCoordinateSystem[2]),
                    data.LeftGazeOriginValidity));

            // Mirror of the left eye block, using only Right fields.
            this.RightEye = new EyeData(
                new GazePoint(
                    new NormalizedPoint2D(
                        data.RightGazePointOnDisplayArea[0],
                        data.RightGazePointOnDisplayArea[1]),
                    new Point3D(
                        data.RightGazePointInUserCoordinateSystem[0],
                        data.RightGazePointInUserCoordinateSystem[1],
                        data.RightGazePointInUserCoordinateSystem[2]),
                    data.RightGazePointValidity
                    ),
                new PupilData(
                    data.RightPupilDiameter,
                    data.RightPupilValidity
                ),
                new GazeOrigin(
                    new Point3D(
                        data.RightGazeOriginInUserCoordinateSystem[0],
                        data.RightGazeOriginInUserCoordinateSystem[1],
                        data.RightGazeOriginInUserCoordinateSystem[2]),
                    new NormalizedPoint3D(
                        data.RightGazeOriginInTrackboxCoordinateSystem[0],
                        data.RightGazeOriginInTrackboxCoordinateSystem[1],
                        data.RightGazeOriginInTrackboxCoordinateSystem[2]),
                    data.RightGazeOriginValidity));

            // The device and system time stamps come from different clocks and are copied as
            // given.
            this.DeviceTimeStamp = data.DeviceTimeStamp;
            this.SystemTimeStamp = data.SystemTimeStamp;
        }
    }
}
