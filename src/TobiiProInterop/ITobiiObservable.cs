/*
 * Push source whose Subscribe returns a disposable subscription handle.
 */
using System;

namespace Tobii.Research.TobiiProInterop
{
    internal interface ITobiiObservable<out T>
    {
        IDisposable Subscribe(ITobiiObserver<T> observer);
    }
}
