using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a CalibrationChanged event.
    /// </summary>
    /// <remarks>
    /// At the moment this event args is essentially empty since the event it used for notifications only.
    /// </remarks>
    public class CalibrationChangedEventArgs : EventArgs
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
        /// The constructor is internal, so these args are created only inside this assembly.
        /// Handlers only read them.
        /// </summary>
        internal CalibrationChangedEventArgs(long systemTimeStamp)
        {
            // The time stamp is stored as given, with no conversion between clocks.
            this.SystemTimeStamp = systemTimeStamp;
        }
    }
}
