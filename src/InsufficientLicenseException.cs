using System;
using System.Runtime.Serialization;

namespace Tobii.Research
{
    /// <summary>
    /// The exception that is thrown when a subscribe fails because the license doesn't allow the requested data stream.
    /// </summary>
    [Serializable]
    public class InsufficientLicenseException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public InsufficientLicenseException()
        {
        }

        /// <summary>
        /// Constructor using a message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InsufficientLicenseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor using a message and an inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner Exception.</param>
        public InsufficientLicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor using serialization.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected InsufficientLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
