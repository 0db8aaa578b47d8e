using System;
using System.Threading;
using System.Windows.Threading;

namespace NSSModel
{
    /// <summary>
    /// Helpers shared by the service classes.
    /// </summary>
    public static class NSSModelUtils
    {
        public static readonly TimeSpan InfiniteTimeout = Timeout.InfiniteTimeSpan;

        /// <summary>
        /// Milliseconds since 0001-01-01 (UTC), for ordering events in time.
        /// </summary>
        public static long CurrentTimeStamp
        {
            get
            {
                return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Waits for the event and returns false on timeout. On a thread that has a dispatcher,
        /// the dispatcher keeps processing while waiting, so a result that is marshalled back to
        /// this thread with Invoke can still arrive and set the event.
        /// </summary>
        public static bool Wait(EventWaitHandle WaitEvent, TimeSpan timeout)
        {
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher == null)
            {
                return WaitEvent.WaitOne(timeout);
            }

            bool bSignaled = false;
            DispatcherFrame frame = new DispatcherFrame();
            // The wait runs on the thread pool. Its end is posted to this thread's dispatcher,
            // which ends the frame there, and PushFrame returns.
            RegisteredWaitHandle waitHandle = ThreadPool.RegisterWaitForSingleObject(WaitEvent,
                delegate(object state, bool bTimedOut)
                {
                    bSignaled = !bTimedOut;
                    dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate { frame.Continue = false; }));
                }, null, timeout, true);

            Dispatcher.PushFrame(frame);
            waitHandle.Unregister(null);
            return bSignaled;
        }
    }
}
