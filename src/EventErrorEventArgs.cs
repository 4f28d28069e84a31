using System;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the event args passed in an EventError event.
    /// </summary>
    public class EventErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so these args are built only from interop error data inside this assembly.
        /// </summary>
        internal EventErrorEventArgs(Research.TobiiProInterop.InteropStreamErrorData streamErrorData)
        {
            this.ErrorType = streamErrorData.ErrorType;
            // The interop field ErrorSource is exposed under the name Source.
            this.Source = streamErrorData.ErrorSource;
            this.Message = streamErrorData.Message;
            // This is a system time stamp, so it can be compared with other system time stamps but
            // not with device ones.
            this.SystemTimeStamp = streamErrorData.SystemTimeStamp;
        }

        /// <summary>
        /// Gets the error type.
        /// </summary>
        /// <value>The error type.</value>
        public EventErrorType ErrorType { get; private set; }

        /// <summary>
        /// Gets the error source.
        /// </summary>
        /// <value>The error source.</value>
        public EventErrorSource Source { get; private set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the system timestamp.
        /// </summary>
        /// <value>The system timestamp</value>
        public Int64 SystemTimeStamp { get; private set; }
    }
}
