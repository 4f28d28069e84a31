using System;
using System.Runtime.Serialization;

namespace Tobii.Research
{
    /// <summary>
    /// The exception that is thrown when the connection to the eye tracker failed or was lost.
    /// </summary>
    [Serializable]
    public class ConnectionFailedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConnectionFailedException()
        {
        }

        /// <summary>
        /// Constructor using a message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ConnectionFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor using a message and an inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner Exception.</param>
        public ConnectionFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor using serialization.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected ConnectionFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
