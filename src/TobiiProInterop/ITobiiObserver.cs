/*
 * Receives pushed values through OnNext only, with no completion signal.
 */
namespace Tobii.Research.TobiiProInterop
{
    internal interface ITobiiObserver<in T>
    {
        void OnNext(T value);
    }
}
