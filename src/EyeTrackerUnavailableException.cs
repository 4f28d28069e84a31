using System;
using System.Runtime.Serialization;

namespace Tobii.Research
{
    /// <summary>
    /// The exception that is thrown when a subscribe fails because the eye tracker cannot send the requested data.
    /// </summary>
    [Serializable]
    public class EyeTrackerUnavailableException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EyeTrackerUnavailableException()
        {
        }

        /// <summary>
        /// Constructor using a message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public EyeTrackerUnavailableException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor using a message and an inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner Exception.</param>
        public EyeTrackerUnavailableException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor using serialization.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected EyeTrackerUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
