/*
 * Connects native eye tracker streams to managed EyeTracker objects by reference-counting
 * subscriptions per stream type and native handle. SubscribeTo and UnsubscribeFrom update a
 * shared, lock-guarded table. They make the native subscribe call only when the first subscriber
 * for a (type, handle) pair arrives, and the unsubscribe call only when the last one leaves. When
 * native code invokes one of the static delegates, CallCallbacks takes a snapshot of the
 * subscribers for that handle. It then marshals the raw pointer into a struct once, builds one
 * event args object and hands it to each tracker in turn. An exception thrown by a tracker's
 * handler is reported back to native code as an event error instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tobii.Research.TobiiProInterop
{
    internal static class InteropCallbacks
    {
        /// <summary>
        /// Each value maps to exactly one native subscribe call and one unsubscribe call in
        /// Subscribe and Unsubscribe.
        /// </summary>
        internal enum SubscriberType
        {
            GazeData,
            UserPositionGuide,
            HMDGazeData,
            TimeSynchronization,
            ExternalSignal,
            EventError,
            EyeImage,
            EyeImageRaw,
            Notification,
        };

        /// <summary>
        /// The table is read from native callbacks through GetSubscribers and changed by the
        /// subscribe methods, so every access to it goes through this lock.
        /// </summary>
        private static object subscribersLock = new object();
        /// <summary>
        /// Maps stream type to native handle to a list of managed trackers. A tracker appears once
        /// per SubscribeTo call, so the list works as a reference count. An emptied list and an
        /// emptied inner dictionary are both removed.
        /// </summary>
        private static Dictionary<SubscriberType, Dictionary<IntPtr, IList<EyeTracker>>> subscribers = new Dictionary<SubscriberType, Dictionary<IntPtr, IList<EyeTracker>>>();

        /// <summary>
        /// Compares by object identity, so Distinct collapses repeated entries of the same tracker
        /// whatever EyeTracker's own Equals does.
        /// </summary>
        class EyeTrackerReferenceEqualityComparer : IEqualityComparer<EyeTracker>
        {
            public bool Equals(EyeTracker obj1, EyeTracker obj2)
            {
                return object.ReferenceEquals(obj1, obj2);
            }

            public int GetHashCode(EyeTracker obj)
            {
                // RuntimeHelpers.GetHashCode gives the identity hash, which is consistent with the
                // reference equality above.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Drops every entry of one tracker for one native handle across all stream types. Example:
        /// a GazeData list [A, A, B] with A removed becomes [B], and the native subscription stays.
        /// A list [A, A] empties, so the handle is removed and GazeData is queued for native
        /// unsubscribe.
        /// </summary>
        internal static void RemoveEyeTracker(IntPtr nativeEyeTracker, EyeTracker eyeTracker)
        {
            // No more EyeTracker objects - remove from all.
            var subscriptionsToRemove = new List<SubscriberType>();
            // Outer keys cannot be removed while the dictionary is being enumerated, so they are
            // collected here and removed after the loop.
            var subscriberTypesToRemove = new List<SubscriberType>();
            lock (subscribersLock)
            {
                foreach (var subscriberType in subscribers)
                {
                    if (subscriberType.Value.ContainsKey(nativeEyeTracker))
                    {
                        // Remove deletes one occurrence per call, so this loop repeats until the
                        // tracker's entries are gone. The break is required because, once the key
                        // is removed, the next loop test would index the missing key and throw.
                        while (subscriberType.Value[nativeEyeTracker].Remove(eyeTracker))
                        {
                            if (subscriberType.Value[nativeEyeTracker].Count == 0)
                            {
                                subscriberType.Value.Remove(nativeEyeTracker);
                                subscriptionsToRemove.Add(subscriberType.Key);
                                break;
                            }
                        }


                        // An inner dictionary left empty marks the whole stream type for removal.
                        if (subscriberType.Value.Count == 0)
                        {
                            subscriberTypesToRemove.Add(subscriberType.Key);
                        }
                    }
                }
                foreach (var subscriberType in subscriberTypesToRemove)
                {
                    subscribers.Remove(subscriberType);
                }
            }

            // Native unsubscribes run after the lock is released, so the lock is never held across
            // a native call.
            foreach (var subscriptionToRemove in subscriptionsToRemove)
            {
                Unsubscribe(nativeEyeTracker, subscriptionToRemove);
            }
        }

        /// <summary>
        /// Adds one reference for the tracker. Example: A subscribes to GazeData on handle H,
        /// giving list [A] and a native subscribe; B then subscribes, giving [A, B] and no native
        /// call. Subscribing A twice gives [A, A], which needs two UnsubscribeFrom calls before the
        /// native subscription is released.
        /// </summary>
        internal static void SubscribeTo(EyeTracker eyeTracker, IntPtr nativeEyeTracker, SubscriberType subscriberType)
        {
            bool subscribe = false;
            lock (subscribersLock)
            {
                if (!subscribers.ContainsKey(subscriberType))
                {
                    subscribers[subscriberType] = new Dictionary<IntPtr, IList<EyeTracker>>();
                }
                if (!subscribers[subscriberType].ContainsKey(nativeEyeTracker))
                {
                    subscribers[subscriberType][nativeEyeTracker] = new List<EyeTracker>();
                    subscribers[subscriberType][nativeEyeTracker].Add(eyeTracker);
                    subscribe = true;
                }
                else
                {
                    subscribers[subscriberType][nativeEyeTracker].Add(eyeTracker);
                }
            }
            if (subscribe)
            {
                // Called outside the lock. The table entry is already in place, so callbacks
                // arriving as soon as the native subscription starts find their subscriber.
                Subscribe(nativeEyeTracker, subscriberType);
            }
        }

        /// <summary>
        /// Removes a single reference. The &amp;&amp; chain stops at the first failing test, so an
        /// unknown type, handle or tracker changes nothing and makes no native call. The native
        /// side is released only when the list reaches zero.
        /// </summary>
        internal static void UnsubscribeFrom(EyeTracker eyeTracker, IntPtr nativeEyeTracker, SubscriberType subscriberType)
        {
            bool unsubscribe = false;
            lock (subscribersLock)
            {
                if (subscribers.ContainsKey(subscriberType) &&
                    subscribers[subscriberType].ContainsKey(nativeEyeTracker) &&
                    subscribers[subscriberType][nativeEyeTracker].Remove(eyeTracker) &&
                    subscribers[subscriberType][nativeEyeTracker].Count == 0)
                {
                    subscribers[subscriberType].Remove(nativeEyeTracker);
                    unsubscribe = true;

                    // Dropping an empty type dictionary keeps the table free of stale keys,
                    // matching what RemoveEyeTracker does.
                    if (subscribers[subscriberType].Count == 0)
                    {
                        subscribers.Remove(subscriberType);
                    }
                }
            }
            if (unsubscribe)
            {
                Unsubscribe(nativeEyeTracker, subscriberType);
            }
        }

        /// <summary>
        /// Selects the native subscribe call for a stream type. It passes the matching static
        /// delegate and also passes the handle as the last argument; each callback treats its
        /// second parameter as that handle when looking up subscribers. Unlisted values fall
        /// through to default and do nothing.
        /// </summary>
        private static void Subscribe(IntPtr nativeEyeTracker, SubscriberType subscriberType)
        {
            switch (subscriberType)
            {
                case SubscriberType.GazeData:
                    EyeTrackingOperations.Interop.SubscribeToGazeData(nativeEyeTracker, gazeDataCallback, nativeEyeTracker);
                    break;
                case SubscriberType.UserPositionGuide:
                    EyeTrackingOperations.Interop.SubscribeToUserPositionGuide(nativeEyeTracker, userPositionGuideCallback, nativeEyeTracker);
                    break;
                case SubscriberType.HMDGazeData:
                    EyeTrackingOperations.Interop.SubscribeToHMDGazeData(nativeEyeTracker, hmdGazeDataCallback, nativeEyeTracker);
                    break;
                case SubscriberType.TimeSynchronization:
                    EyeTrackingOperations.Interop.SubscribeToTimeSynchronizationEvent(nativeEyeTracker, timeSyncDataCallback, nativeEyeTracker);
                    break;
                case SubscriberType.ExternalSignal:
                    EyeTrackingOperations.Interop.SubscribeToExternalSignalReceivedEvent(nativeEyeTracker, externalSignalReceivedCallback, nativeEyeTracker);
                    break;
                case SubscriberType.EventError:
                    EyeTrackingOperations.Interop.SubscribeToEventErrorOccurredEvent(nativeEyeTracker, eventErrorCallback, nativeEyeTracker);
                    break;
                case SubscriberType.EyeImage:
                    EyeTrackingOperations.Interop.SubscribeToEyeImageReceivedEvent(nativeEyeTracker, eyeImageCallback, nativeEyeTracker);
                    break;
                case SubscriberType.EyeImageRaw:
                    EyeTrackingOperations.Interop.SubscribeToEyeImageRawReceivedEvent(nativeEyeTracker, eyeImageRawCallback, nativeEyeTracker);
                    break;
                case SubscriberType.Notification:
                    EyeTrackingOperations.Interop.SubscribeToNotifications(nativeEyeTracker, notificationCallback, nativeEyeTracker);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same static delegate fields as Subscribe, so the native side receives the same
        /// instance it was registered with.
        /// </summary>
        private static void Unsubscribe(IntPtr nativeEyeTracker, SubscriberType subscriberType)
        {
            switch (subscriberType)
            {
                case SubscriberType.GazeData:
                    EyeTrackingOperations.Interop.UnsubscribeFromGazeData(nativeEyeTracker, gazeDataCallback);
                    break;
                case SubscriberType.UserPositionGuide:
                    EyeTrackingOperations.Interop.UnsubscribeFromUserPositionGuide(nativeEyeTracker, userPositionGuideCallback);
                    break;
                case SubscriberType.HMDGazeData:
                    EyeTrackingOperations.Interop.UnsubscribeFromHMDGazeData(nativeEyeTracker, hmdGazeDataCallback);
                    break;
                case SubscriberType.TimeSynchronization:
                    EyeTrackingOperations.Interop.UnsubscribeFromTimeSynchronizationEvent(nativeEyeTracker, timeSyncDataCallback);
                    break;
                case SubscriberType.ExternalSignal:
                    EyeTrackingOperations.Interop.UnsubscribeFromExternalSignalReceivedEvent(nativeEyeTracker, externalSignalReceivedCallback);
                    break;
                case SubscriberType.EventError:
                    EyeTrackingOperations.Interop.UnsubscribeFromEventErrorOccurredEvent(nativeEyeTracker, eventErrorCallback);
                    break;
                case SubscriberType.EyeImage:
                    EyeTrackingOperations.Interop.UnsubscribeFromEyeImageReceivedEvent(nativeEyeTracker, eyeImageCallback);
                    break;
                case SubscriberType.EyeImageRaw:
                    EyeTrackingOperations.Interop.UnsubscribeFromEyeImageRawReceivedEvent(nativeEyeTracker, eyeImageRawCallback);
                    break;
                case SubscriberType.Notification:
                    EyeTrackingOperations.Interop.UnsubscribeFromNotifications(nativeEyeTracker, notificationCallback);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a new list of the subscribers with duplicates removed by identity, or null when
        /// the type or handle has no entry. Building the copy under the lock lets the caller
        /// iterate it without the lock while the table changes. Example: stored [A, A, B] yields
        /// [A, B], so A is notified once per sample even if it subscribed twice.
        /// </summary>
        private static IList<EyeTracker> GetSubscribers(SubscriberType subscriberType, IntPtr nativeEyeTracker)
        {
            IList<EyeTracker> results = null;
            lock (subscribersLock)
            {
                if (subscribers.ContainsKey(subscriberType))
                {
                    if (subscribers[subscriberType].ContainsKey(nativeEyeTracker))
                    {
                        var subscribersOfType = subscribers[subscriberType][nativeEyeTracker];
                        results = new List<EyeTracker>(subscribersOfType.Distinct(new EyeTrackerReferenceEqualityComparer()));
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Shared path for every native callback. It takes a snapshot of the subscribers and
        /// returns early when there are none, which also skips marshaling. Otherwise it marshals
        /// the native struct, builds the event args once and delivers that same object to each
        /// tracker.
        /// </summary>
        private static void CallCallbacks<TEventArgs, TInteropData>(SubscriberType subscriberType, IntPtr dataRaw, IntPtr nativeEyeTracker, Func<TInteropData, TEventArgs> createEventArgs, Action<EyeTracker, TEventArgs> callback, string callbackName)
        {
            var callbackSubscribers = GetSubscribers(subscriberType, nativeEyeTracker);
            if (callbackSubscribers == null) { return; }

            // PtrToStructure copies the native struct into a managed value of TInteropData; the
            // cast requires that type to match the layout the native side sends.
            var interopData = (TInteropData)Marshal.PtrToStructure(dataRaw, typeof(TInteropData));
            var eventArgs = createEventArgs(interopData);
            foreach (var eyeTracker in callbackSubscribers)
            {
                // A throwing subscriber must not stop delivery to the remaining trackers or let
                // the exception escape into the native caller. The exception's type and message
                // are formatted with the invariant culture and reported through the native event
                // error channel.
                try
                {
                    callback(eyeTracker, eventArgs);
                }
                catch (Exception e)
                {
                    var errorMessage = String.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception thrown in {0} callback. Type: {1} Message: {2}", callbackName, e.GetType().Name, e.Message);
                    InteropNativeMethods.ReportEventError(nativeEyeTracker, errorMessage);
                }
            }
        }

        /// <summary>
        /// Copies ImageSize bytes from native memory into a managed array wrapped in a
        /// MemoryStream. A size of zero or less gives an empty stream and skips Marshal.Copy
        /// entirely.
        /// </summary>
        static EyeImageEventArgs CreateEyeImageFromInteropData(InteropEyeImage interopData)
        {
            Stream data;
            int imageSize = (int)interopData.ImageSize;
            if (imageSize > 0)
            {
                byte[] imageBytes = new byte[imageSize];
                Marshal.Copy(interopData.ImageData, imageBytes, 0, imageSize);
                data = new MemoryStream(imageBytes);
            }
            else
            {
                data = new MemoryStream();
            }
            return new EyeImageEventArgs(interopData.ImageType, interopData.CameraId, data, interopData.DeviceTimeStamp, interopData.SystemTimeStamp);
        }

        /// <summary>
        /// Handles raw images the same way but produces a byte array; a non-positive DataSize
        /// yields an empty array. Bit depth, padding, width, height, type, camera and timestamps
        /// are passed through unchanged.
        /// </summary>
        static EyeImageRawEventArgs CreateEyeImageRawFromInteropData(InteropEyeImageRaw interopData)
        {
            byte[] imageBytes;
            int imageSize = (int)interopData.DataSize;
            if (imageSize > 0)
            {
                imageBytes = new byte[imageSize];
                Marshal.Copy(interopData.Data, imageBytes, 0, imageSize);
            }
            else
            {
                imageBytes = new byte[0];
            }
            return new EyeImageRawEventArgs(interopData.BitsPerPixel, interopData.PaddingBitsPerPixel, interopData.Width, interopData.Height, interopData.ImageType, interopData.CameraId, imageBytes, interopData.DeviceTimeStamp, interopData.SystemTimeStamp);
        }

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays referenced and is not
        /// garbage collected while it is registered. Unsubscribe passes this same instance.
        /// </summary>
        static TobiiProGazeDataCallback gazeDataCallback = new TobiiProGazeDataCallback(GazeDataCallback);
        /// <summary>
        /// Native entry point for gaze samples. It wraps each sample in GazeDataEventArgs and
        /// forwards it to every subscribed tracker.
        /// </summary>
        static void GazeDataCallback(IntPtr gazeDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<GazeDataEventArgs, InteropGazeData>(SubscriberType.GazeData, gazeDataRaw, nativeEyeTracker,
                (InteropGazeData interopData) =>
                {
                    return new GazeDataEventArgs(interopData);
                },
                (EyeTracker eyeTracker, GazeDataEventArgs data) =>
                {
                    eyeTracker.GazeDataSubscribeCallback(data);
                }, "GazeData");
        }

        /// <summary>
        /// Static for the same reason as gazeDataCallback: the delegate must outlive its native
        /// registration.
        /// </summary>
        static TobiiProUserPositionGuideCallback userPositionGuideCallback = new TobiiProUserPositionGuideCallback(UserPositionGuideCallback);
        /// <summary>
        /// Native entry point for user position guide samples; it follows the same
        /// convert-then-forward pattern.
        /// </summary>
        static void UserPositionGuideCallback(IntPtr userPositionGuideRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<UserPositionGuideEventArgs, InteropUserPositionGuide>(SubscriberType.UserPositionGuide, userPositionGuideRaw, nativeEyeTracker,
                (InteropUserPositionGuide interopData) =>
                {
                    return new UserPositionGuideEventArgs(interopData);
                },
                (EyeTracker eyeTracker, UserPositionGuideEventArgs data) =>
                {
                    eyeTracker.UserPositionGuideSubscribeCallback(data);
                }, "UserPositionGuide");
        }

        static TobiiProHMDGazeDataCallback hmdGazeDataCallback = new TobiiProHMDGazeDataCallback(HMDGazeDataCallback);
        /// <summary>
        /// Native entry point for head-mounted gaze samples.
        /// </summary>
        static void HMDGazeDataCallback(IntPtr hmdGazeDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<HMDGazeDataEventArgs, InteropHMDGazeData>(SubscriberType.HMDGazeData, hmdGazeDataRaw, nativeEyeTracker,
                (InteropHMDGazeData interopData) =>
                {
                    return new HMDGazeDataEventArgs(interopData);
                },
                (EyeTracker eyeTracker, HMDGazeDataEventArgs data) =>
                {
                    eyeTracker.HMDGazeDataSubscribeCallback(data);
                }, "HMDGazeData");
        }

        static TobiiProTimeSyncDataCallback timeSyncDataCallback = new TobiiProTimeSyncDataCallback(TimeSyncDataCallback);
        /// <summary>
        /// Native entry point for time synchronization references. The callback name in error
        /// messages is "TimeSynchronization".
        /// </summary>
        static void TimeSyncDataCallback(IntPtr timeSyncDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<TimeSynchronizationReferenceEventArgs, InteropTimeSyncData>(SubscriberType.TimeSynchronization, timeSyncDataRaw, nativeEyeTracker,
                (InteropTimeSyncData interopData) =>
                {
                    return new TimeSynchronizationReferenceEventArgs(interopData);
                },
                (EyeTracker eyeTracker, TimeSynchronizationReferenceEventArgs data) =>
                {
                    eyeTracker.TimeSynchronizationCallback(data);
                }, "TimeSynchronization");
        }

        static TobiiProExternalSignalReceivedCallback externalSignalReceivedCallback = new TobiiProExternalSignalReceivedCallback(ExternalSignalReceivedCallback);
        /// <summary>
        /// Native entry point for external signal values. Errors from handlers are reported under
        /// the name "ExternalSignalValue".
        /// </summary>
        static void ExternalSignalReceivedCallback(IntPtr externalSignalDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<ExternalSignalValueEventArgs, InteropExternalSignalData>(SubscriberType.ExternalSignal, externalSignalDataRaw, nativeEyeTracker,
                (InteropExternalSignalData interopData) =>
                {
                    return new ExternalSignalValueEventArgs(interopData);
                },
                (EyeTracker eyeTracker, ExternalSignalValueEventArgs data) =>
                {
                    eyeTracker.ExternalSignalReceivedCallback(data);
                }, "ExternalSignalValue");
        }

        static TobiiProEyeImageCallback eyeImageCallback = new TobiiProEyeImageCallback(EyeImageCallback);
        /// <summary>
        /// Uses CreateEyeImageFromInteropData, so each event carries its own managed copy of the
        /// image bytes.
        /// </summary>
        static void EyeImageCallback(IntPtr eyeImageDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<EyeImageEventArgs, InteropEyeImage>(SubscriberType.EyeImage, eyeImageDataRaw, nativeEyeTracker,
                (InteropEyeImage interopData) =>
                {
                    return CreateEyeImageFromInteropData(interopData);
                },
                (EyeTracker eyeTracker, EyeImageEventArgs data) =>
                {
                    eyeTracker.EyeImageReceivedCallback(data);
                }, "EyeImage");
        }

        static TobiiProEyeImageRawCallback eyeImageRawCallback = new TobiiProEyeImageRawCallback(EyeImageRawCallback);
        /// <summary>
        /// Uses CreateEyeImageRawFromInteropData, which copies the pixel buffer into a managed byte
        /// array.
        /// </summary>
        static void EyeImageRawCallback(IntPtr eyeImageRawDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<EyeImageRawEventArgs, InteropEyeImageRaw>(SubscriberType.EyeImageRaw, eyeImageRawDataRaw, nativeEyeTracker,
                (InteropEyeImageRaw interopData) =>
                {
                    return CreateEyeImageRawFromInteropData(interopData);
                },
                (EyeTracker eyeTracker, EyeImageRawEventArgs data) =>
                {
                    eyeTracker.EyeImageRawReceivedCallback(data);
                }, "EyeImageRaw");
        }

        static TobiiProNotificationCallback notificationCallback = new TobiiProNotificationCallback(NotificationCallback);
        /// <summary>
        /// Notifications are forwarded as the marshaled InteropNotification struct itself, so the
        /// factory returns its input unchanged and the tracker decodes it.
        /// </summary>
        static void NotificationCallback(IntPtr notificationRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<InteropNotification, InteropNotification>(SubscriberType.Notification, notificationRaw, nativeEyeTracker,
                (InteropNotification interopData) =>
                {
                    return interopData;
                },
                (EyeTracker eyeTracker, InteropNotification data) =>
                {
                    eyeTracker.NotificationReceivedCallback(data);
                }, "Notification");
        }

        static TobiiProEventErrorCallback eventErrorCallback = new TobiiProEventErrorCallback(EventErrorCallback);
        /// <summary>
        /// Stream errors take the same path. A handler that throws here is itself reported through
        /// ReportEventError, under the name "StreamError".
        /// </summary>
        static void EventErrorCallback(IntPtr streamErrorDataRaw, IntPtr nativeEyeTracker)
        {
            CallCallbacks<EventErrorEventArgs, InteropStreamErrorData>(SubscriberType.EventError, streamErrorDataRaw, nativeEyeTracker,
                (InteropStreamErrorData interopData) =>
                {
                    return new EventErrorEventArgs(interopData);
                },
                (EyeTracker eyeTracker, EventErrorEventArgs data) =>
                {
                    eyeTracker.EventErrorOccurredCallback(data);
                }, "StreamError");
        }
    }
}
