using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a CalibrationModeLeft event.
    /// </summary>
    /// <remarks>
    /// At the moment this event args is essentially empty since the event it used for notifications only.
    /// </remarks>
    public class CalibrationModeLeftEventArgs : EventArgs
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
        internal CalibrationModeLeftEventArgs(long systemTimeStamp)
        {
            // The system time stamp is stored unchanged and cannot be compared with device time
            // stamps.
            this.SystemTimeStamp = systemTimeStamp;
        }
    }
}
