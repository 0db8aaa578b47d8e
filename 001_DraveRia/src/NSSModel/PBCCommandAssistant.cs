/*
 * Sends commands and jobs to a peer through PMPBCManaged, and can block until the peer replies.
 * Each Issue method first resets the shared m_WorkingResult and, when waiting, the single
 * AutoResetEvent. It then passes one of the private handlers as the callback; that handler turns
 * the reply's ErrorCode into the result and sets the event. The result is 0 on success, -10 on
 * failure, or the peer's own error code. The field and the event belong to the instance, so
 * overlapping waited calls on one instance share them. CancelWait, called from elsewhere, ends a
 * wait with failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace NSSModel
{
    public class PBCCommandAssistant
    {
        private const int ResultOk = 0;
        private const int ResultFailed = -10;
        /// <summary>
        /// Every handler turns a peer error code of 10 into ResultFailed, so callers never receive
        /// 10.
        /// </summary>
        private const int PeerTimeoutCode = 10;

        /// <summary>
        /// Auto-reset: one Set releases a single waiter, and the event then resets itself.
        /// </summary>
        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written by the handlers, possibly on another thread, and read by the Issue method once
        /// its wait ends.
        /// </summary>
        private int m_WorkingResult = ResultOk;

        /// <summary>
        /// Without bWait no callback is registered, and the result only tells whether
        /// IssueCommand2Peer accepted the command.
        /// </summary>
        public int IssueTo(PeerMedia.PMPBCManaged Target, string Command, Dictionary<string, object> Argument, uint ExchangeID, bool bWait, bool bLockThread)
        {
            if (Target == null) return ResultFailed;

            m_WorkingResult = ResultOk;

            PeerMedia.PBCReturnHandler CallBack = null;

            if (bWait)
            {
                CallBack = OnCmdReturn;
                // The reset happens before the command is issued, so a reply that arrives before
                // the wait starts still leaves the event signalled.
                m_CMDReturnEvent.Reset();
            }

            bool result = Target.IssueCommand2Peer(Command, Argument, CallBack, ExchangeID);

            if (result == false)
            {
                m_WorkingResult = ResultFailed;
            }
            else
            {

                if (bWait)
                {
                    Console.WriteLine("Issue cmd, {0} and wait for result", Command);
                    // bLockThread waits with WaitOne; otherwise the wait goes through
                    // NSSModelUtils.Wait with InfiniteTimeout, so neither path has a time limit.
                    if (bLockThread)
                    {
                        m_CMDReturnEvent.WaitOne();
                    }
                    else
                    {
                        NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                    }
                }
            }
            return m_WorkingResult;
        }

        /// <summary>
        /// The caller's Callback is passed on to IssueCommand2Peer, and the internal handlers call
        /// any PBCReturnHandler they find under the reply's UserData key.
        /// </summary>
        public int IssueTo(PeerMedia.PMPBCManaged Target, string Command, Dictionary<string, object> Argument, PeerMedia.PBCReturnHandler Callback, uint ExchangeID, bool bWait, bool bLockThread)
        {
            if (Target == null) return ResultFailed;

            m_WorkingResult = ResultOk;

            PeerMedia.PBCReturnHandler ReturnHandler = null;

            if (bWait)
            {
                ReturnHandler = OnCmdReturn_NotifyTarget_Signal;
                m_CMDReturnEvent.Reset();
            }
            else
            {
                // Without waiting, this handler only forwards the reply, so the returned value
                // reflects only whether the command was issued.
                ReturnHandler = OnCmdReturn_NotifyTarget;
            }

            bool result = Target.IssueCommand2Peer(Command, Argument, ReturnHandler, ExchangeID, Callback);

            if (result == false)
            {
                m_WorkingResult = ResultFailed;
            }
            else
            {
                if (bWait)
                {
                    if (bLockThread)
                    {
                        m_CMDReturnEvent.WaitOne();
                    }
                    else
                    {
                        NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                    }
                }

            }

            return m_WorkingResult;
        }

        /// <summary>
        /// outJob is assigned only when the result is ResultOk; on failure the caller's ref
        /// variable keeps its previous value.
        /// </summary>
        public int IssueJobTo(PeerMedia.PMPBCManaged Target, string JobName, Dictionary<string, object> Argument, ref PeerMedia.PMJobManaged outJob, bool bWait, bool bLockThread)
        {
            if (Target == null) return ResultFailed;

            PeerMedia.PMJobManaged JobResult = null;
            m_WorkingResult = ResultOk;


            PeerMedia.JobEventHandler CallBack = null;

            if (bWait)
            {
                CallBack = OnJobEvent;
                m_CMDReturnEvent.Reset();
            }

            JobResult = Target.IssueJob2Peer(JobName, Argument, CallBack);

            if (JobResult == null)
            {
                m_WorkingResult = ResultFailed;
            }
            else
            {
                if (bWait)
                {
                    if (bLockThread)
                    {
                        m_CMDReturnEvent.WaitOne();
                    }
                    else
                    {
                        NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                    }
                }
                // When bWait is false, nothing changes the result after a non-null job, so outJob
                // receives the job at once.
                if (m_WorkingResult == ResultOk)
                {
                    outJob = JobResult;
                }
            }

            return m_WorkingResult;
        }

        public int IssueJobTo(PeerMedia.PMPBCManaged Target, string JobName, Dictionary<string, object> Argument, ref PeerMedia.PMJobManaged outJob, bool bWait, bool bLockThread, int TimeOutSec) 
        {
            if (Target == null) return ResultFailed;

            PeerMedia.PMJobManaged JobResult = null;
            m_WorkingResult = ResultOk;

            PeerMedia.JobEventHandler CallBack = null;
            // TimeOutSec 30 gives a 30-second limit, but it applies only on the non-locking path;
            // bLockThread still waits without a limit.
            TimeSpan timeout = TimeSpan.FromSeconds(TimeOutSec);
            bool bTimedOut = false;
            object waitGate = new object();

            if (bWait)
            {
                // The handler and the timeout flag share waitGate, so a job event that arrives
                // after the timeout is dropped and cannot overwrite ResultFailed.
                CallBack = (InData, OutData) =>
                {
                    lock (waitGate)
                    {
                        if (!bTimedOut) OnJobEvent(InData, OutData);
                    }
                };
                m_CMDReturnEvent.Reset();
            }

            JobResult = Target.IssueJob2Peer(JobName, Argument, CallBack);

            if (JobResult == null)
            {
                m_WorkingResult = ResultFailed;
            }
            else
            {
                if (bWait)
                {

                    if (bLockThread)
                    {
                        m_CMDReturnEvent.WaitOne();
                    }
                    else if (NSSModelUtils.Wait(m_CMDReturnEvent, timeout) == false)
                    {
                        lock (waitGate) { bTimedOut = true; }
                        m_WorkingResult = ResultFailed;
                    }
                }

                if (m_WorkingResult == ResultOk)
                {
                    outJob = JobResult;
                }
            }

            return m_WorkingResult;
        }

        /// <summary>
        /// Stores ResultFailed and then releases a waiting Issue call, which returns -10. If no
        /// call is waiting, the event stays set until the next waited Issue call resets it.
        /// </summary>
        public void CancelWait()
        {
            m_WorkingResult = ResultFailed;
            m_CMDReturnEvent.Set();
        }

        private void OnCmdReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            System.Console.WriteLine("cmd return");
            // A reply without ErrorCode counts as success. A present value is unboxed with (int),
            // so it must be a boxed int or the cast throws.
            if (InData.ContainsKey("ErrorCode"))
            {
                m_WorkingResult = (int)InData["ErrorCode"];
            }
            else
            {
                m_WorkingResult = ResultOk;
            }

            if (PeerTimeoutCode == m_WorkingResult)
            {
                m_WorkingResult = ResultFailed;
            }

            m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Same result logic as OnCmdReturn, without the console line.
        /// </summary>
        private void OnJobEvent(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            if (InData.ContainsKey("ErrorCode"))
            {
                m_WorkingResult = (int)InData["ErrorCode"];
            }
            else
            {
                m_WorkingResult = ResultOk;
            }

            if (PeerTimeoutCode == m_WorkingResult)
            {
                m_WorkingResult = ResultFailed;
            }

            m_CMDReturnEvent.Set();
        }

        private void OnCmdReturn_NotifyTarget_Signal(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            if (InData.ContainsKey("ErrorCode"))
            {
                m_WorkingResult = (int)InData["ErrorCode"];
            }
            else
            {
                m_WorkingResult = ResultOk;
            }

            if (PeerTimeoutCode == m_WorkingResult)
            {
                m_WorkingResult = ResultFailed;
            }

            // UserData is removed before the caller's handler runs, so that handler sees the reply
            // without it. The event is set only afterwards, so the waiting IssueTo returns after
            // that handler finishes.
            if (InData.ContainsKey("UserData"))
            {
                PeerMedia.PBCReturnHandler CallBack = (PeerMedia.PBCReturnHandler)InData["UserData"];
                InData.Remove("UserData");

                CallBack(InData, OutData);
            }

            m_CMDReturnEvent.Set();
        }

        private void OnCmdReturn_NotifyTarget(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            // Only forwards the reply; it leaves m_WorkingResult and the event untouched.
            if (InData.ContainsKey("UserData"))
            {
                PeerMedia.PBCReturnHandler CallBack = (PeerMedia.PBCReturnHandler)InData["UserData"];
                InData.Remove("UserData");

                CallBack(InData, OutData);
            }
        }

    }

}
