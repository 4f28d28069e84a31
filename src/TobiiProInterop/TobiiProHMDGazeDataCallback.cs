using System;
using System.Runtime.InteropServices;
using Tobii.Research;

namespace Tobii.Research.TobiiProInterop
{
	/// <summary>
	/// Callback returning a HMD gaze sample.
	/// </summary>
	/// <param name="coreHMDGazeDataRaw">the gaze sample</param>
	/// <param name="userData">The user defined data (given to the subscribe method).</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void TobiiProHMDGazeDataCallback(IntPtr coreHMDGazeDataRaw, IntPtr userData);

}
