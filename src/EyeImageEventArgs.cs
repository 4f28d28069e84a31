using System;
using System.IO;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the data passed in an EyeImageReceived event.
    /// </summary>
    public class EyeImageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the type of the image.
        /// </summary>
        public EyeImageType ImageType { get; private set; }

        /// <summary>
        /// Gets the camera id.
        /// </summary>
        public int CameraId { get; private set; }

        /// <summary>
        /// Gets the image.
        /// </summary>
        public Stream ImageStream { get; private set; }

        /// <summary>
        /// Gets the device time stamp associated with the image.
        /// </summary>
        /// <remarks>
        /// Is relative to the device internal clock. I.e. it is only comparable to other device time stamps
        /// related to this eye tracker, and not to system time stamps for example.
        /// </remarks>
        public Int64 DeviceTimeStamp { get; private set; }

        /// <summary>
        /// Gets the system time stamp associated with the image.
        /// </summary>
        /// <remarks>
        /// Is relative to the system clock. I.e. it is only comparable to other system time stamps,
        /// and not to device time stamps for example.
        /// </remarks>
        public Int64 SystemTimeStamp { get; private set; }

        /// <summary>
        /// Internal, so only this assembly creates image args.
        /// </summary>
        internal EyeImageEventArgs(EyeImageType imageType, int cameraId, Stream imageStream, Int64 deviceTimeStamp, Int64 systemTimeStamp)
        {
            this.ImageType = imageType;
            this.CameraId = cameraId;
            // The stream is stored as given, not copied or rewound. Everyone holding these args
            // shares this one stream object, so reading it moves its position for every later
            // reader.
            this.ImageStream = imageStream;
            // The device and system time stamps come from different clocks and must not be
            // compared with each other.
            this.DeviceTimeStamp = deviceTimeStamp;
            this.SystemTimeStamp = systemTimeStamp;
        }
    }
}
