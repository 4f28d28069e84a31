using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the data passed in a UserPositionGuideChanged event.
    /// </summary>
    public class UserPositionGuideEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the data related to the left eye's relative position within the TrackBox.
        /// </summary>
        public UserPositionGuide LeftEye { get; private set; }

        /// <summary>
        /// Gets the data related to the right eye's relative position within the TrackBox.
        /// </summary>
        public UserPositionGuide RightEye { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPositionGuideEventArgs"/> class.
        /// </summary>
        /// <param name="leftEye">Data related to the left eye's relative position within the TrackBox</param>
        /// <param name="rightEye">Data related to the right eye's relative position within the TrackBox</param>
        public UserPositionGuideEventArgs(UserPositionGuide leftEye, UserPositionGuide rightEye)
        {
            // The public constructor stores both guides as given, with no validation.
            this.LeftEye = leftEye;
            this.RightEye = rightEye;
        }

        /// <summary>
        /// These args carry no time stamp, only one position and validity per eye.
        /// </summary>
        internal UserPositionGuideEventArgs(Research.TobiiProInterop.InteropUserPositionGuide data)
        {
            // Each user position array must hold at least three elements, which are read as the
            // three normalized coordinates in order.
            this.LeftEye = new UserPositionGuide(
                new NormalizedPoint3D(
                    data.LeftUserPosition[0],
                    data.LeftUserPosition[1],
                    data.LeftUserPosition[2]
                    ),
                data.LeftUserPositionValidity
                );

            // Mirror of the left eye block, using only Right fields. Both blocks must change
            // together.
            this.RightEye = new UserPositionGuide(
                new NormalizedPoint3D(
                    data.RightUserPosition[0],
                    data.RightUserPosition[1],
                    data.RightUserPosition[2]
                    ),
                data.RightUserPositionValidity
                );
        }
    }
}
