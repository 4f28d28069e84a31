using System;
using System.Runtime.Serialization;

namespace Tobii.Research
{
    /// <summary>
    /// The exception that is thrown when the eye tracker does not support the requested feature.
    /// </summary>
    [Serializable]
    public class FeatureNotSupportedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FeatureNotSupportedException()
        {
        }

        /// <summary>
        /// Constructor using a message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor using a message and an inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner Exception.</param>
        public FeatureNotSupportedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor using serialization.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected FeatureNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
