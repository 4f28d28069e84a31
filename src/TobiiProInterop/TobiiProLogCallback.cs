using System;
using System.Runtime.InteropServices;

namespace Tobii.Research.TobiiProInterop
{
	/// <summary>
	/// Callback for the log system.
	/// </summary>
	/// <param name="systemTimeStamp">The system time stamp.</param>
	/// <param name="logSource">Origin for the log entry.</param>
	/// <param name="logLevel">Log entry level.</param>
	/// <param name="message">The log message.</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void TobiiProLogCallback(Int64 systemTimeStamp, LogSource logSource, LogLevel logLevel, [MarshalAsAttribute(UnmanagedType.LPStr)] string message);
}
