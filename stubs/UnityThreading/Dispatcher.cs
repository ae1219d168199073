// Stands in for UnityThreading's Dispatcher: hands actions to the frame loop's thread.
using System;

namespace UnityThreading
{
    public class Dispatcher
    {
        /// <summary>
        /// Queues the action to run on the frame thread at the start of the next frame, also when
        /// called on that thread. Callers use both forms alike, from response callbacks that touch
        /// UI, and rely on no result; the flag changes nothing here.
        /// </summary>
        public void Dispatch(Action action, bool flag)
        {
            UnityEngine.StandIn.Post(action);
        }

        public void Dispatch(Action action)
        {
            Dispatch(action, false);
        }
    }
}
