// Stands in for UnityThreading's UnityThreadHelper: the dispatcher to the frame loop's thread.
using UnityThreading;

public static class UnityThreadHelper
{
    private static readonly Dispatcher dispatcher = new Dispatcher();

    public static Dispatcher Dispatcher
    {
        get { return dispatcher; }
    }
}
