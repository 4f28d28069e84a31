using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the data passed in a GazeDataReceived event.
    /// </summary>
    public class HMDGazeDataEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the data related to the left eye.
        /// </summary>
        public HMDEyeData LeftEye { get; private set; }

        /// <summary>
        /// Gets the data related to the right eye.
        /// </summary>
        public HMDEyeData RightEye { get; private set; }

        /// <summary>
        /// Gets the device time stamp associated with this collection of data.
        /// </summary>
        /// <remarks>
        /// Is relative to the device internal clock. I.e. it is only comparable to other device time stamps
        /// related to this eye tracker, and not to system time stamps for example.
        /// </remarks>
        public long DeviceTimeStamp { get; private set; }

        /// <summary>
        /// Gets the system time stamp associated with this collection of data.
        /// </summary>
        /// <remarks>
        /// Is relative to the system clock. I.e. it is only comparable to other system time stamps,
        /// and not to device time stamps for example.
        /// </remarks>
        public long SystemTimeStamp { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HMDGazeDataEventArgs"/> class.
        /// </summary>
        /// <param name="leftEye">The left eye data.</param>
        /// <param name="rightEye">The right eye data.</param>
        /// <param name="deviceTimestamp">The device timestamp.</param>
        /// <param name="systemTimestamp">The system timestamp.</param>
        public HMDGazeDataEventArgs(
            HMDEyeData leftEye,
            HMDEyeData rightEye,
            long deviceTimestamp,
            long systemTimestamp)
        {
            // The public constructor stores both eyes and both time stamps as given, with no
            // validation.
            this.LeftEye = leftEye;
            this.RightEye = rightEye;
            this.DeviceTimeStamp = deviceTimestamp;
            this.SystemTimeStamp = systemTimestamp;
        }

        /// <summary>
        /// Interop arrays are read by fixed index. The direction and origin use elements 0 to 2,
        /// and the pupil position uses elements 0 and 1. A shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal HMDGazeDataEventArgs(Research.TobiiProInterop.InteropHMDGazeData data)
        {
            // The left eye is built only from Left fields. The right eye block below mirrors it,
            // and both must change together, or one eye gets the other's data.
            this.LeftEye = new HMDEyeData(
                new HMDGazeDirection(
                    new NormalizedPoint3D(
                        data.LeftGazeDirectionUnitVector[0],
                        data.LeftGazeDirectionUnitVector[1],
                        data.LeftGazeDirectionUnitVector[2]),
                    data.LeftGazeDirectionValidity
                    ),
                new PupilData(
                    data.LeftPupilDiameter,
                    data.LeftPupilValidity
                ),
                new HMDGazeOrigin(
                    new Point3D(
                        data.LeftGazeOriginPositionInHMDCoordinates[0],
                        data.LeftGazeOriginPositionInHMDCoordinates[1],
                        data.LeftGazeOriginPositionInHMDCoordinates[2]),
                    data.LeftGazeOriginValidity),
                new HMDPupilPosition(
                    new NormalizedPoint2D(
                        data.LeftPupilPositionInTrackingArea[0],
                        data.LeftPupilPositionInTrackingArea[1]),
                    data.LeftPupilPositionValidity));

            // Mirror of the left eye block, using only Right fields.
            this.RightEye = new HMDEyeData(
                new HMDGazeDirection(
                    new NormalizedPoint3D(
                        data.RightGazeDirectionUnitVector[0],
                        data.RightGazeDirectionUnitVector[1],
                        data.RightGazeDirectionUnitVector[2]),
                    data.RightGazeDirectionValidity
                    ),
                new PupilData(
                    data.RightPupilDiameter,
                    data.RightPupilValidity
                ),
                new HMDGazeOrigin(
                    new Point3D(
                        data.RightGazeOriginPositionInHMDCoordinates[0],
                        data.RightGazeOriginPositionInHMDCoordinates[1],
                        data.RightGazeOriginPositionInHMDCoordinates[2]),
                    data.RightGazeOriginValidity),
                new HMDPupilPosition(
                    new NormalizedPoint2D(
                        data.RightPupilPositionInTrackingArea[0],
                        data.RightPupilPositionInTrackingArea[1]),
                    data.RightPupilPositionValidity));

            // The device and system time stamps come from different clocks and are copied as
            // given.
            this.DeviceTimeStamp = data.DeviceTimeStamp;
            this.SystemTimeStamp = data.SystemTimeStamp;
        }
    }
}
