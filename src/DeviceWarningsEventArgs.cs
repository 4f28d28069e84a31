using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a DeviceWarnings event.
    /// </summary>
    public class DeviceWarningsEventArgs : EventArgs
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
        /// Gets what warnings the device has.
        /// </summary>
        /// <value>The warnings as a string.</value>
        /// <remarks>
        /// A string containing warnings that are presented to the user,
        /// separated by new line.
        /// This is mostly lost user proximity and usage faults.
        /// </remarks>
        public string Warnings { get; private set; }

        /// <summary>
        /// Internal, so these args are created only inside this assembly.
        /// </summary>
        internal DeviceWarningsEventArgs(long systemTimeStamp, string warnings)
        {
            this.SystemTimeStamp = systemTimeStamp;
            // Stored as received. No splitting or trimming happens here, so the newline separators
            // stay inside the one string.
            this.Warnings = warnings;
        }
    }
}
