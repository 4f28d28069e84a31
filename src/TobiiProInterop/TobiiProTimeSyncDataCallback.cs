using System;
using System.Runtime.InteropServices;
using Tobii.Research;

namespace Tobii.Research.TobiiProInterop
{
	/// <summary>
	/// Callback returning a time synchronization data sample.
	/// </summary>
	/// <param name="timeSyncDataRaw">the time synchronization data</param>
	/// <param name="userData">The user defined data (given to the subscribe method).</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void TobiiProTimeSyncDataCallback(IntPtr timeSyncDataRaw, IntPtr userData);

}
