/*
 * Holds the data shapes passed between managed code and the native eye tracker library: a property
 * bag describing one tracker together with its native handle, and two marshalable structs that
 * copy vector fields into fixed three-element float arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Research.TobiiProInterop
{
    internal class InteropEyeTrackerData
    {
        internal Uri Address { get; set; }
        internal string DeviceName { get; set; }
        internal string SerialNumber { get; set; }
        internal string Model { get; set; }
        internal string FirmwareVersion { get; set; }
        internal string RuntimeVersion { get; set; }
        internal Capabilities DeviceCapabilities { get; set; }
        /// <summary>
        /// Opaque native handle; it is only stored here, never interpreted.
        /// </summary>
        internal IntPtr NativeEyeTracker { get; set; }
    }

    internal struct InteropHMDLensConfiguration
    {
        /// <summary>
        /// ByValArray with SizeConst 3 lays each array out inline as exactly three floats when
        /// marshaled, so the constructor allocates arrays of that exact length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] Left;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] Right;

        /// <summary>
        /// Copies X, Y and Z of each lens point into indexes 0, 1 and 2. Chaining to this()
        /// zero-initializes every field before they are assigned.
        /// </summary>
        internal InteropHMDLensConfiguration(HMDLensConfiguration hmdLensConfiguration)
            : this()
        {
            Left = new float[3];
            Left[0] = hmdLensConfiguration.Left.X;
            Left[1] = hmdLensConfiguration.Left.Y;
            Left[2] = hmdLensConfiguration.Left.Z;

            Right = new float[3];
            Right[0] = hmdLensConfiguration.Right.X;
            Right[1] = hmdLensConfiguration.Right.Y;
            Right[2] = hmdLensConfiguration.Right.Z;
        }
    }

    internal struct InteropDisplayAreaCoordinates
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] TopLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] BottomLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        internal float[] TopRight;

        /// <summary>
        /// Uses the same X/Y/Z to 0/1/2 layout for three display corners; no bottom-right corner is
        /// carried.
        /// </summary>
        internal InteropDisplayAreaCoordinates(DisplayArea displayArea)
            : this()
        {
            TopLeft = new float[3];
            TopLeft[0] = displayArea.TopLeft.X;
            TopLeft[1] = displayArea.TopLeft.Y;
            TopLeft[2] = displayArea.TopLeft.Z;

            BottomLeft = new float[3];
            BottomLeft[0] = displayArea.BottomLeft.X;
            BottomLeft[1] = displayArea.BottomLeft.Y;
            BottomLeft[2] = displayArea.BottomLeft.Z;

            TopRight = new float[3];
            TopRight[0] = displayArea.TopRight.X;
            TopRight[1] = displayArea.TopRight.Y;
            TopRight[2] = displayArea.TopRight.Z;
        }
    }
}
