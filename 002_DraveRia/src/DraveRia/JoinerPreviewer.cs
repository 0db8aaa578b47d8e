/*
 * Fetches preview images of a remote joiner through the PeerMedia playback controller and draws
 * them on an ImageCanvas. Init obtains the data service. StartPreview registers a data receiver
 * and asks the peer for a preview sized to the canvas; later requests come from a DispatcherTimer
 * or from Refresh, depending on the scheme. OnDataEvent2 copies each native chunk and defers it to
 * the UI dispatcher. There a state machine reads an 8-byte length header and then body chunks into
 * a MemoryStream, renders the result and returns to the start state. Timer and Refresh requests
 * are skipped while a transfer is under way, so they never overlap one.
 */
#define TESTING

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Net;
using System.Runtime.InteropServices;

using PeerMedia;
namespace DraveRia
{
    public class JoinerPreviewer
    {
        public const int REFRESH_INTERVAL = 3000;

        private PMPBCManaged m_PlaybackController = null;
        private PMPlayerManaged m_Player = null;
        /// <summary>
        /// Filled by Init; StartPreview and StopPreview dereference it, so Init has to succeed
        /// before either is called.
        /// </summary>
        private DataServiceManaged m_DataService = null;
        public string m_JoinerID;

        /// <summary>
        /// Passed with every GetPreview2 command; nothing in this class changes it or
        /// m_DataExchangeID, so both stay 0.
        /// </summary>
        private uint m_MsgExchangeID = 0;
        private uint m_DataExchangeID = 0;
        /// <summary>
        /// Ticket returned by RegisterDataReceiver, with 0 meaning no receiver. Events that carry
        /// any other ticket are ignored, which discards data still queued for a receiver that was
        /// replaced.
        /// </summary>
        private uint m_DataTicket = 0;

        /// <summary>
        /// Last ErrorCode from the peer's reply; it is only logged when negative.
        /// </summary>
        private int m_WorkingResult = 0;

        private ImageCanvas m_Canvas = null;

        private bool m_bRunning = false;
        private DispatcherTimer m_Timer = null;
        private int m_RefreshScheme = 0; // 0: refresh by timer; 1: refresh by caller; 2: canvas width/height changed
       
        /// <summary>
        /// Start means no transfer is in progress, and it is the only state in which the timer or
        /// Refresh may send a new request.
        /// </summary>
        private FileReceivetate m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
        private int kFileReceiveOperationBufferSize = 32768; // The buffer size which is set by FileReceiveOperation in MacOSX

        /// <summary>
        /// Bytes counted toward the buffer currently expected; reset to 0 each time a full buffer
        /// is consumed.
        /// </summary>
        private long m_BufferOffset = 0;
        /// <summary>
        /// Size the next event must deliver: 8 for the header, then at most
        /// kFileReceiveOperationBufferSize per body chunk.
        /// </summary>
        private long m_BufferLength = 0;
        /// <summary>
        /// Body bytes received so far; compared with m_DataLen to decide when the image is
        /// complete.
        /// </summary>
        private long m_DataOffset = 0;
        /// <summary>
        /// Total body length taken from the header.
        /// </summary>
        private long m_DataLen = 0;

        /// <summary>
        /// A new stream is created at each transfer start and rewound before it is rendered.
        /// </summary>
        private MemoryStream m_ReadStream = null;

        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);

        /// <summary>
        /// Whole seconds, because it is passed as the seconds argument of TimeSpan.
        /// </summary>
        private int m_RefreshInterval = 3;

        public JoinerPreviewer(string JoinerID, PMPlayerManaged Player, PMPBCManaged PlaybackController)
        {
            m_Player = Player;
            m_PlaybackController = PlaybackController;
            m_JoinerID = JoinerID;
        }

        /// <summary>
        /// Looks up the data service by name; on failure it returns false and leaves m_DataService
        /// null.
        /// </summary>
        public bool Init()
        {
            bool bRet = true;
            string sService = "PlayerService_DataService";

            object o = null;
            bRet = m_PlaybackController.GetServiceProvider(sService, ref o);
            if (bRet)
            {
                m_DataService = (DataServiceManaged)o;
                m_DataTicket = 0;
            }

            return bRet;
        }

        /// <summary>
        /// Calling again with the same canvas while running returns true and does nothing else; a
        /// different canvas stops the current preview first. If registration fails it returns false
        /// with no state change. Otherwise it returns whether the first request was issued, yet the
        /// preview is marked running either way.
        /// </summary>
        public bool StartPreview(ImageCanvas Canvas, int RefreshScheme, int RefreshInterval)
        {
            if (m_bRunning)
            {
                if (m_Canvas == Canvas)
                    return true;

                this.StopPreview();
            }

            m_DataTicket = m_DataService.RegisterDataReceiver(0, new PeerMedia.DataHandler(OnDataEvent2));
            if (m_DataTicket <= 0)
                return false;

            m_Canvas = Canvas;
            m_RefreshScheme = RefreshScheme;
            m_RefreshInterval = RefreshInterval;

            // Asks for an image at the canvas's current size with quality 5, and names the
            // receiver ticket so the peer's data reaches OnDataEvent2.
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData["Width"] = m_Canvas.Width;
            InData["Height"] = m_Canvas.Height;
            InData["Quality"] = 5;
            InData["RxTicket"] = m_DataTicket;
            InData["ExchangeID"] = m_DataExchangeID;

            bool bRet = m_PlaybackController.IssueCommand2Peer("PM_DTS_CMD_GetPreview2", InData, new PBCReturnHandler(OnGetPreviewReturn), m_MsgExchangeID);
            if (bRet)
            {
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
            }

            // Only scheme 0 with a positive interval gets a timer; the other schemes depend on
            // Refresh being called.
            if (m_RefreshScheme == 0 && RefreshInterval > 0)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Tick += new EventHandler(OnTimedEvent);
                m_Timer.Interval = new TimeSpan(0, 0, m_RefreshInterval);
                m_Timer.Start();
            }

            m_bRunning = true;

            return bRet;
        }

        /// <summary>
        /// The receiver is unregistered first, so events still queued no longer match m_DataTicket
        /// and are dropped; then the timer stops.
        /// </summary>
        public void StopPreview()
        {
            if (!m_bRunning)
                return;

            if (m_DataTicket > 0)
            {
                m_DataService.UnregisterDataReceiver(m_DataTicket);
                m_DataTicket = 0;
            }

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            m_bRunning = false;

            MemoryStream ms = null;
            // Passes a null stream to the canvas's Render as the last step of stopping.
            m_Canvas.Render(ref ms);
        }

        /// <summary>
        /// Restarts the timer with the new period in seconds; does nothing when not running or when
        /// no timer exists, as under scheme 1.
        /// </summary>
        public void ResetPreviewInterval(int RefreshInterval)
        {
            if (!m_bRunning)
                return;

            if (m_Timer != null)
            {
                m_RefreshInterval = RefreshInterval;
                m_Timer.Stop();
                m_Timer.Interval = new TimeSpan(0, 0, m_RefreshInterval);
                m_Timer.Start();
            }

        }

        /// <summary>
        /// Manual refresh, for scheme 1 only. It returns true without sending while a transfer is
        /// still running, so callers cannot stack requests.
        /// </summary>
        public bool Refresh()
        {
            if (!m_bRunning)
                return false;

            if (m_RefreshScheme != 1)
                return false;

            if(m_ReceiveState != FileReceivetate.kFileReceiveOperationStateStart)
                return true;

            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData["Width"] = m_Canvas.Width;
            InData["Height"] = m_Canvas.Height;
            InData["Quality"] = 5;
            InData["RxTicket"] = m_DataTicket;
            InData["ExchangeID"] = m_DataExchangeID;

            bool bRet = m_PlaybackController.IssueCommand2Peer("PM_DTS_CMD_GetPreview2", InData, new PBCReturnHandler(OnGetPreviewReturn), m_MsgExchangeID);

            return bRet;
        }

        public bool isPreviewRunning()
        {
            return m_bRunning;
        }

        /// <summary>
        /// Runs in the data service's callback. The native buffer is copied into a managed array
        /// here, before the rest is deferred to the UI thread with BeginInvoke at Render priority.
        /// </summary>
        private void OnDataEvent2(Dictionary<string, object> InData)
        {
            if (!m_bRunning)
                return;

            UInt32 dataTicket = (UInt32)InData["Ticket"];
            UInt32 theEvent = (UInt32)InData["Event"];
            UInt32 bytesRead = (UInt32)InData["DataLen"];

            Byte[] byteArray = null;
            if (bytesRead > 0)
            {
                byteArray = new byte[bytesRead];
                IntPtr dataPtr = (IntPtr)InData["Data"];
                Marshal.Copy(dataPtr, byteArray, 0, (int)bytesRead);
            }

            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Checked on the UI thread, so events queued before a re-registration are
                    // ignored.
                    if (dataTicket != m_DataTicket)
                        return;

                    switch (theEvent)
                    {
                        // Host-disconnect and error events change no state here.
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_HOST_DISCONNECTED:
                            break;
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_READ_FINISH:
                            {
                                // First event of a transfer: reset the counters, open a fresh
                                // stream and expect an 8-byte header.
                                if (m_ReceiveState == FileReceivetate.kFileReceiveOperationStateStart)
                                {
                                    m_BufferOffset = 0;
                                    m_BufferLength = 0;
                                    m_DataOffset = 0;

                                    m_ReadStream = new MemoryStream();

                                    m_BufferLength = sizeof(UInt64); // Receive header buffer
                                    m_ReceiveState = FileReceivetate.kFileReceiveOperationStateHeader;
                                }

                                if (bytesRead < 0)
                                    return;
                                else if (bytesRead == 0)
                                    return;
                                else
                                    m_BufferOffset += bytesRead;

                                // Processing happens only when the accumulated count equals the
                                // expected size, and only this event's bytes are passed on. For
                                // example, a 70000-byte image arrives as an 8-byte header followed
                                // by chunks of 32768, 32768 and 4464 bytes, each matching the
                                // m_BufferLength set by SetupNextReceiveBuffer.
                                if (m_BufferOffset == m_BufferLength)
                                {
                                    m_BufferOffset = 0;
                                    switch (m_ReceiveState)
                                    {
                                        case FileReceivetate.kFileReceiveOperationStateHeader:
                                            {
                                                ProcessHeaderBuffer(byteArray);
                                                SetupNextReceiveBuffer();
                                            }
                                            break;
                                        case FileReceivetate.kFileReceiveOperationStateBody:
                                            {
                                                ProcessBodyBuffer(byteArray);
                                                SetupNextReceiveBuffer();
                                            }
                                            break;
                                        case FileReceivetate.kFileReceiveOperationStateTrailer:
                                            {
                                                ProcessTrailerBuffer(byteArray);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    //Should not be here, just in case
                                    NSSModel.PMSystem.OutputDebugMessage("OnDataEvent - receive inconsistent data, drop this");

                                    // On a size mismatch the receiver is re-registered under a new
                                    // ticket, so the rest of the broken transfer, still tagged
                                    // with the old ticket, is ignored, and the state goes back to
                                    // Start.
                                    if (m_DataTicket > 0)
                                    {
                                        m_DataService.UnregisterDataReceiver(m_DataTicket);
                                        m_DataTicket = 0;

                                        m_DataTicket = m_DataService.RegisterDataReceiver(0, new PeerMedia.DataHandler(OnDataEvent2));
                                        if (m_DataTicket <= 0)
                                        {
                                            NSSModel.PMSystem.OutputDebugMessage("OnDataEvent - Register data ticket failed!!!");
                                            return;
                                        }
                                        else
                                        {
                                            m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
                                        }
                                    }
                                }
                            }
                            break;

                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_FILE_OPEN_ERROR:
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_WRITE_ERROR:
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_READ_ERROR:
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_FILE_SIZE_ERROR:
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_FILE_OTHER_ERROR:
                        case (UInt32)PM_PBC_EventStream.PM_PBC_STS_FILE_HEADER_ERROR:
                            break;
                    }
                }), DispatcherPriority.Render);
        }

        /// <summary>
        /// The header is an 8-byte big-endian length. BitConverter reads it in host order, and
        /// NetworkToHostOrder swaps the bytes on little-endian machines.
        /// </summary>
        private void ProcessHeaderBuffer(byte[] byteBuffer)
        {
            UInt64 temp = BitConverter.ToUInt64(byteBuffer, 0);
            m_DataLen = IPAddress.NetworkToHostOrder((long)temp);

            m_DataOffset = 0;
        }

        /// <summary>
        /// Advances m_DataOffset by the expected chunk size, which equals the array length whenever
        /// this is reached.
        /// </summary>
        private void ProcessBodyBuffer(byte[] byteBuffer)
        {
            m_ReadStream.Write(byteBuffer, 0, byteBuffer.Count());
            m_DataOffset += m_BufferLength;
        }

        private void ProcessTrailerBuffer(byte[] byteBuffer)
        {
        }

        /// <summary>
        /// Either expects the rest of the body, capped at kFileReceiveOperationBufferSize, or, once
        /// everything has arrived, renders the image and returns to Start so the next request may
        /// be sent. With a header of 0 the empty stream is rendered at once.
        /// </summary>
        private void SetupNextReceiveBuffer()
        {
            if (m_DataOffset < m_DataLen)
            {
                long bufferLength = m_DataLen - m_DataOffset;
                if (bufferLength > kFileReceiveOperationBufferSize)
                {
                    bufferLength = kFileReceiveOperationBufferSize;
                }

                m_BufferLength = bufferLength;
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateBody;
            }
            else
            {
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateTrailer;

                // If the preview was stopped in the meantime, the state stays at Trailer and
                // nothing is rendered.
                if (!m_bRunning)
                    return;

                m_ReadStream.Position = 0;
                m_Canvas.Render(ref m_ReadStream);

                m_BufferOffset = 0;
                m_BufferLength = 0;
                m_DataOffset = 0;

                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
            }
        }

        /// <summary>
        /// Reply handler for GetPreview2. It records the ErrorCode and logs negative values but
        /// does not touch the receive state.
        /// </summary>
        private void OnGetPreviewReturn(Dictionary<string, object> InData, Dictionary<string, object> OutData)
        {
            m_WorkingResult = (int)InData["ErrorCode"];
            if (m_WorkingResult < 0)
            {
                Console.WriteLine("GetPreview return failed!!!");
            }
        }

        /// <summary>
        /// Timer tick under scheme 0. It is skipped while a transfer is in progress, so a slow
        /// image delays the next request instead of overlapping it.
        /// </summary>
        private void OnTimedEvent(Object sender, EventArgs e)
        {
            if (m_ReceiveState != FileReceivetate.kFileReceiveOperationStateStart)
                return;

            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData["Width"] = m_Canvas.Width;
            InData["Height"] = m_Canvas.Height;
            InData["Quality"] = 5;
            InData["RxTicket"] = m_DataTicket;
            InData["ExchangeID"] = m_DataExchangeID;

            bool bRet = m_PlaybackController.IssueCommand2Peer("PM_DTS_CMD_GetPreview2", InData, new PBCReturnHandler(OnGetPreviewReturn), m_MsgExchangeID);
            if (bRet)
            {
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
            }
        }
    }
}
