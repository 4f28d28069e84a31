using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Tobii.Research;
using Xunit;

// All tests share one process and one device stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EyeTrackerClient.Tests
{
    /// <summary>
    /// The stand-in's control functions (hardware events), and the two simulated trackers.
    /// </summary>
    internal static class StandIn
    {
        internal const string ScreenAddress = "standin://screen-1";
        internal const string HmdAddress = "standin://hmd-1";
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        [DllImport("tobii_pro.dll", EntryPoint = "standin_set_connected")]
        internal static extern int SetConnected(string address, int connected);

        [DllImport("tobii_pro.dll", EntryPoint = "standin_set_state_string")]
        internal static extern int SetStateString(string address, int type, string text);

        [DllImport("tobii_pro.dll", EntryPoint = "standin_set_external_signal")]
        internal static extern int SetExternalSignal(string address, uint value);

        [DllImport("tobii_pro.dll", EntryPoint = "standin_shift_track_box")]
        internal static extern int ShiftTrackBox(string address, float dz);

        internal static IEyeTracker Screen() => EyeTrackingOperations.GetEyeTracker(ScreenAddress);

        internal static IEyeTracker Hmd() => EyeTrackingOperations.GetEyeTracker(HmdAddress);

        /// <summary>Takes the next item, failing the test when none arrives in time.</summary>
        internal static T Next<T>(this BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out T item, Timeout), "nothing arrived in time");
            return item;
        }
    }
}
