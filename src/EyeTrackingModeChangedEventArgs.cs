using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a EyeTrackingModeChanged event.
    /// </summary>
    public class EyeTrackingModeChangedEventArgs : EventArgs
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
        /// Internal, so only this assembly raises the event with these args.
        /// </summary>
        internal EyeTrackingModeChangedEventArgs(long systemTimeStamp)
        {
            // The system time stamp is stored unchanged.
            this.SystemTimeStamp = systemTimeStamp;
        }
    }
}
