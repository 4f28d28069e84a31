using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in a DisplayAreaChanged event.
    /// </summary>
    public class DisplayAreaEventArgs : EventArgs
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
        /// Gets the display area for the eye tracker.
        /// </summary>
        public DisplayArea DisplayArea { get; private set; }

        /// <summary>
        /// Internal, so only this assembly builds these args from interop data.
        /// </summary>
        internal DisplayAreaEventArgs(long systemTimeStamp, Research.TobiiProInterop.InteropDisplayArea displayArea)
        {
            this.SystemTimeStamp = systemTimeStamp;

            // The interop data is converted here, so the area keeps the device's own width, height
            // and bottom right corner instead of recomputing them.
            this.DisplayArea = new DisplayArea(displayArea);
        }
    }
}
