using System;
using System.Runtime.Serialization;

namespace Tobii.Research
{
    /// <summary>
    /// The exception that is thrown when a call to an <see cref="IEyeTracker"/>'s ApplyDisplayArea() fails.
    /// Typically this happens when trying to set a display area that does not cover the entire trackbox at 630 millimeters distance.
    /// </summary>
    [Serializable]
    public class DisplayAreaNotValidException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.DisplayAreaNotValidException" /> class.
        /// </summary>
        public DisplayAreaNotValidException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.DisplayAreaNotValidException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DisplayAreaNotValidException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.DisplayAreaNotValidException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public DisplayAreaNotValidException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.DisplayAreaNotValidException" /> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="System.Exception.HResult" /> is zero (0).</exception>
        protected DisplayAreaNotValidException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown if the firmware package is not compatible with the device.
    /// </summary>
    [Serializable]
    public class IncompatibleFirmwarePackageException : ArgumentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.IncompatibleFirmwarePackageException"/> class.
        /// </summary>
        public IncompatibleFirmwarePackageException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.IncompatibleFirmwarePackageException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public IncompatibleFirmwarePackageException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.IncompatibleFirmwarePackageException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public IncompatibleFirmwarePackageException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.IncompatibleFirmwarePackageException" /> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="System.Exception.HResult" /> is zero (0).</exception>
        protected IncompatibleFirmwarePackageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown if the device does not have internal flash, needed for firmware upgrade.
    /// </summary>
    [Serializable]
    public class FirmwareUpgradeNotSupportedException : InvalidOperationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.FirmwareUpgradeNotSupportedException"/> class.
        /// </summary>
        public FirmwareUpgradeNotSupportedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.FirmwareUpgradeNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public FirmwareUpgradeNotSupportedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.FirmwareUpgradeNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public FirmwareUpgradeNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.FirmwareUpgradeNotSupportedException" /> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="System.Exception.HResult" /> is zero (0).</exception>
        protected FirmwareUpgradeNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown if the device did not have a previously saved license that is valid.
    /// </summary>
    [Serializable]
    public class SavedLicenseFailedToApplyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.SavedLicenseFailedToApplyException"/> class.
        /// </summary>
        public SavedLicenseFailedToApplyException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.SavedLicenseFailedToApplyException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SavedLicenseFailedToApplyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.SavedLicenseFailedToApplyException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public SavedLicenseFailedToApplyException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.SavedLicenseFailedToApplyException" /> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="System.Exception.HResult" /> is zero (0).</exception>
        protected SavedLicenseFailedToApplyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown if the firmware version could not be read from the firmware package.
    /// </summary>
    [Serializable]
    public class UnknownFirmwareVersionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.UnknownFirmwareVersionException"/> class.
        /// </summary>
        public UnknownFirmwareVersionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.UnknownFirmwareVersionException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public UnknownFirmwareVersionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.UnknownFirmwareVersionException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public UnknownFirmwareVersionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tobii.Research.UnknownFirmwareVersionException" /> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="System.Exception.HResult" /> is zero (0).</exception>
        protected UnknownFirmwareVersionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
