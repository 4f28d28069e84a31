using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a GazeOutputFrequencyChanged event.
    /// </summary>
    public class GazeOutputFrequencyEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the system time stamp associated with this notification.
        /// </summary>
        /// <remarks>
        /// Is relative to the system clock. I.e. it is relative to other system time stamps,
        /// but not comparable to device time stamps.
        /// </remarks>
        public long SystemTimeStamp { get; private set; }

        /// <summary>
        /// Gets the output frequency rate.
        /// </summary>
        /// <remarks>
        /// This is the rate of data sent from the device. Note that it is not the measurement frequency.
        /// </remarks>
        public float GazeOutputFrequency { get; private set; }

        /// <summary>
        /// Internal, so only this assembly raises the event with these args.
        /// </summary>
        internal GazeOutputFrequencyEventArgs(long systemTimeStamp, float gazeOutputFrequency)
        {
            this.SystemTimeStamp = systemTimeStamp;
            // Stored as received, with no range check. This notification carries no device time
            // stamp.
            this.GazeOutputFrequency = gazeOutputFrequency;
        }
    }
}
