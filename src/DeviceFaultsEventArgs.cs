using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a DeviceFaults event.
    /// </summary>
    public class DeviceFaultsEventArgs : EventArgs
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
        /// Gets what faults the device has.
        /// </summary>
        /// <remarks>
        /// A string containing faults that are presented to the user,
        /// separated by new line.
        /// This is mostly hardware setup faults that the user must correct,
        /// and faults that the maintenance team needs.
        /// </remarks>
        public string Faults { get; private set; }

        /// <summary>
        /// Internal, so these args are created only inside this assembly.
        /// </summary>
        internal DeviceFaultsEventArgs(long systemTimeStamp, string faults)
        {
            this.SystemTimeStamp = systemTimeStamp;
            // Stored as received. No splitting or trimming happens here, so the newline separators
            // stay inside the one string.
            this.Faults = faults;
        }
    }
}
