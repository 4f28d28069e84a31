using System;
using System.Runtime.InteropServices;
using Tobii.Research;

namespace Tobii.Research.TobiiProInterop
{
	/// <summary>
	/// Callback returning a UserPositionGuide sample.
	/// </summary>
	/// <param name="coreUserPositionGuideRaw">the UserPositionGuide sample</param>
	/// <param name="userData">The user defined data (given to the subscribe method).</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void TobiiProUserPositionGuideCallback(IntPtr coreUserPositionGuideRaw, IntPtr userData);
}
