using System;
using System.Runtime.InteropServices;
using Tobii.Research;

namespace Tobii.Research.TobiiProInterop
{
	/// <summary>
	/// Callback returning a notification.
	/// </summary>
	/// <param name="notificationRaw">The notification.</param>
	/// <param name="userData">The user defined data (given to the subscribe method).</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void TobiiProNotificationCallback(IntPtr notificationRaw, IntPtr userData);
}
