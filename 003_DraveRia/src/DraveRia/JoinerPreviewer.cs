/*
 * Requests preview images of one joiner from a peer through a playback controller and draws them
 * on an ImageCanvas. Init must run first: it fetches the data service from the controller and
 * registers OnDataEvent2, and the ticket it gets back is sent as RxTicket with every preview
 * request. StartPreview, Refresh and the timer tick each issue the same PM_DTS_CMD_GetPreview2
 * command and reset the receive state to Start. Incoming data is reassembled on the dispatcher
 * thread in three steps: an 8-byte big-endian length header, body buffers of at most 32 KB
 * appended to a MemoryStream, and, once that length is reached, a render of the stream before the
 * state returns to Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using System.Net;
using System.Windows;


using PeerMedia;

using System.Runtime.InteropServices;

using System.Collections.Generic;
using System.Windows.Threading;

using com.talvivel.licensekey;


namespace DraveRia
{
    public class JoinerPreviewer
    {

        /// <summary>
        /// Three seconds in milliseconds, the same period as the DispatcherTimer interval set in
        /// StartPreview.
        /// </summary>
        public const int REFRESH_INTERVAL = 3000;


        PMPBCManaged    m_PlaybackController;
        PMPlayerManaged m_Player;
        DataServiceManaged m_DataService;
        AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);
        UInt32 m_MsgExchangeID;
        UInt32 m_DataExchangeID;
        /// <summary>
        /// Receiver ticket returned by RegisterDataReceiver in Init; zero counts as a failed
        /// registration.
        /// </summary>
        uint m_DataTicket;
        /// <summary>
        /// Error code from the last GetPreview2 reply, stored by OnGetPreviewReturn; negative
        /// values are failures.
        /// </summary>
        int m_WorkingResult = 0;

        ImageCanvas m_Canvas;

        /// <summary>
        /// Set by StartPreview and cleared by StopPreview; data callbacks and Refresh do nothing
        /// while it is false.
        /// </summary>
        bool m_bRunning = false;

        System.Windows.Threading.DispatcherTimer m_Timer;
        int m_RefreshScheme;   // 0: per timer, 1: per Refresh, <0: just preview once

        /// <summary>
        /// Stages of reassembling one preview: Start resets the buffers, Header expects the 8-byte
        /// length, Body collects image bytes, and Trailer marks that the whole length has arrived.
        /// </summary>
        enum FileReceivetate
        {
            kFileReceiveOperationStateStart,
            kFileReceiveOperationStateHeader,
            kFileReceiveOperationStateBody,
            kFileReceiveOperationStateTrailer,
        };

        FileReceivetate m_ReceiveState;
        /// <summary>
        /// Upper bound for one body buffer; a 70000-byte image arrives as buffers of 32768, 32768
        /// and 4464 bytes.
        /// </summary>
        int kFileReceiveOperationBufferSize = (32 * 1024);
        /// <summary>
        /// m_BufferOffset is how many bytes of the current buffer are filled, m_BufferLength its
        /// target size, m_DataOffset how many body bytes are stored so far, and m_DataLen the total
        /// announced by the header.
        /// </summary>
        long m_BufferOffset;
        long m_BufferLength;
        long m_DataOffset;
        long m_DataLen;
        /// <summary>
        /// Accumulates the body bytes; created anew at each Start and rendered whole once
        /// m_DataOffset reaches m_DataLen.
        /// </summary>
        MemoryStream m_ReadStream;
        /// <summary>
        /// Buffer being filled; reallocated whenever a new buffer begins or its size changes, so
        /// its length always equals m_BufferLength.
        /// </summary>
        byte[] m_RecvBuffer;

      public string m_JoinerID;

 
        public JoinerPreviewer(string JoinerID, PMPlayerManaged Player, PMPBCManaged PlaybackController)
        {
            m_Player = Player;
            m_PlaybackController = PlaybackController;
            m_JoinerID = JoinerID;
        }

        /// <summary>
        /// Returns false if the controller has no data service or if the ticket it returns is zero.
        /// </summary>
        public bool Init()
        {
            bool bRet = true;
            string strServiceName = "PlayerService_DataService";
            Object ServiceEntry = null;

            // 注册DataService Callback
            bRet = m_PlaybackController.GetServiceProvider(strServiceName, out ServiceEntry);
            if (bRet)
            {
                m_DataService = (DataServiceManaged)ServiceEntry;
                m_DataTicket = m_DataService.RegisterDataReceiver(0, OnDataEvent2);
                if (m_DataTicket <= 0)
                    bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Starting again on the same canvas returns true without a new request; a different canvas
        /// stops the current preview first. The running flag and, for scheme 0, the timer are set
        /// even when the command fails, and the command's result is returned.
        /// </summary>
        public bool StartPreview(ImageCanvas Canvas, int RefreshScheme)
        {

            if (m_bRunning)
            {
                if (m_Canvas == Canvas)
                    return true;

                StopPreview();
            }

            m_Canvas = Canvas; 

            m_RefreshScheme = RefreshScheme;

            Dictionary<string, Object> CMD_InParams = new Dictionary<string, Object>();
            // Width, height and a fixed quality of 5 describe the image asked of the peer; Refresh
            // and OnTimedEvent build the same five parameters.
            CMD_InParams["Width"] = m_Canvas.Width; 
            CMD_InParams["Height"] = m_Canvas.Height;
            CMD_InParams["Quality"] = 5;
            CMD_InParams["RxTicket"] = m_DataTicket;
            CMD_InParams["ExchangeID"] = m_DataExchangeID;

            bool bRet = m_PlaybackController.IssueCommand2Peer("PM_DTS_CMD_GetPreview2", CMD_InParams, OnGetPreviewReturn, m_MsgExchangeID);
            if (bRet)
            {
                // Resetting here makes the next data chunk start a fresh header and discards any
                // partly received preview.
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
            }

            // Scheme 0 polls every three seconds on the dispatcher thread, scheme 1 waits for
            // Refresh, and any other value makes this the only request.
            if (m_RefreshScheme == 0)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Tick += new EventHandler(OnTimedEvent);
                m_Timer.Interval = new TimeSpan(0, 0, 3);
                m_Timer.Start();
            }

            m_bRunning = true;
            return bRet;
        }

        /// <summary>
        /// The running flag is cleared before the canvas is handed a null stream, so callbacks that
        /// arrive later return early.
        /// </summary>
        public void StopPreview()
        {
            if (!m_bRunning)
                return;

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            m_bRunning = false;

            MemoryStream ReadStream = null;

            m_Canvas.Render(ref ReadStream);

        }

        /// <summary>
        /// Only sends a new request while running in scheme 1; returns false otherwise or when the
        /// command cannot be sent.
        /// </summary>
        public bool Refresh()
        {
            if (!m_bRunning)
                return false;

            if (m_RefreshScheme != 1)
                return false;

            Dictionary<string, Object> CMD_InParams = new Dictionary<string, Object>();
            CMD_InParams["Width"] = m_Canvas.Width;
            CMD_InParams["Height"] = m_Canvas.Height;
            CMD_InParams["Quality"] = 5;
            CMD_InParams["RxTicket"] = m_DataTicket;
            CMD_InParams["ExchangeID"] = m_DataExchangeID;

            bool bRet = m_PlaybackController.IssueCommand2Peer("PM_DTS_CMD_GetPreview2", CMD_InParams, OnGetPreviewReturn, m_MsgExchangeID);
            if (bRet)
            {
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
            }

            return bRet;
        }

        public bool isPreviewRunning()
        {
            return m_bRunning;
        }

        /// <summary>
        /// Treats each received chunk as one complete image and renders it directly, with no length
        /// header.
        /// </summary>
        private void OnDataEvent(Dictionary<string, Object> InData)
        {
            uint uiTicket;
            uint uiEvent;

            if (!m_bRunning)
                return;

            uiTicket = (uint)InData["Ticket"];
            uiEvent = (uint)InData["Event"];

            switch (uiEvent)
            {
                case 2: //OnReceiveData
                    {
                        uint uiDataLen = (uint)InData["DataLen"];
                        byte[] bytes64 = new byte[uiDataLen];
                        IntPtr bufferptr = (IntPtr)InData["Data"];
                        Marshal.Copy(bufferptr, bytes64, 0, (Int32)uiDataLen);
                        MemoryStream ReadStream = new MemoryStream(bytes64, false);

                        // Invoke blocks until the canvas has drawn; the running check is repeated
                        // because StopPreview may have run in between.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            if (!m_bRunning)
                                return;

                            m_Canvas.Render(ref ReadStream);
                        }), DispatcherPriority.Render, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Registered by Init. Event 2 carries a native pointer and a length, and all parsing runs
        /// inside a synchronous dispatcher call at Render priority, so chunk handling is serialized
        /// with the DispatcherTimer ticks.
        /// </summary>
        private void OnDataEvent2(Dictionary<string, Object> InData)
        {
            uint uiTicket;
            uint uiEvent;

            if (!m_bRunning)
                return;

            uiTicket = (uint)InData["Ticket"];
            uiEvent = (uint)InData["Event"];

            switch (uiEvent)
            {
                case 2: //OnReceiveData
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        uint uiDataLen = (uint)InData["DataLen"];

                        // The first chunk after a request sets up an 8-byte buffer for the length
                        // header.
                        if (m_ReceiveState == FileReceivetate.kFileReceiveOperationStateStart)
                        {
                            m_BufferOffset = 0L;
                            m_BufferLength = 0L;
                            m_DataOffset = 0L;
                            m_ReadStream = new MemoryStream();


                            m_BufferLength = 8L;
                            m_ReceiveState = FileReceivetate.kFileReceiveOperationStateHeader;
                        }

                        if (uiDataLen < 0)
                            return;
                        else if (uiDataLen == 0)
                            return;

                        // A chunk must fit in the space left in the current buffer; one that
                        // overruns, such as 10 bytes when the header needs 8, drops the transfer,
                        // and the next chunk is read as a new header.
                        if (uiDataLen > m_BufferLength - m_BufferOffset)
                        {
                            m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
                            return;
                        }

                        if (m_BufferOffset == 0L || m_RecvBuffer == null || m_RecvBuffer.Length != m_BufferLength)
                            m_RecvBuffer = new byte[m_BufferLength];

                        IntPtr bufferptr = (IntPtr)InData["Data"];
                        Marshal.Copy(bufferptr, m_RecvBuffer, (Int32)m_BufferOffset, (Int32)uiDataLen);
                        m_BufferOffset += uiDataLen;

                        byte[] bytes64 = m_RecvBuffer;

                        // A buffer is processed only when it is exactly full; smaller chunks
                        // accumulate across callbacks, so two 4-byte chunks complete the header.
                        if (m_BufferOffset == m_BufferLength)
                        {

                            m_BufferOffset = 0L;
                            switch (m_ReceiveState)
                            {
                                case FileReceivetate.kFileReceiveOperationStateHeader:
                                    if (bytes64.Length < sizeof(UInt64))
                                    {
                                        m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
                                        break;
                                    }
                                    // The header fixes the total length, and
                                    // SetupNextReceiveBuffer sizes the first body buffer.
                                    ProcessHeaderBuffer(bytes64);
                                    SetupNextReceiveBuffer();
                                    break;
                                case FileReceivetate.kFileReceiveOperationStateBody:
                                    ProcessBodyBuffer(bytes64);
                                    SetupNextReceiveBuffer();
                                    break;
                                case FileReceivetate.kFileReceiveOperationStateTrailer:
                                    // The trailer stage consumes no bytes; while running,
                                    // SetupNextReceiveBuffer moves on to Start right after setting
                                    // it.
                                    ProcessTrailerBuffer(bytes64);
                                    break;
                            }
                        }
                    }), DispatcherPriority.Render, null);

                    break;
            }
        }


        /// <summary>
        /// Reads the first 8 bytes as a big-endian length: BitConverter reads them in machine
        /// order, and NetworkToHostOrder swaps them on little-endian hosts.
        /// </summary>
        private void ProcessHeaderBuffer(byte[] byteBuffer)
        {
            UInt64 ui64Val;
            ui64Val = BitConverter.ToUInt64(byteBuffer, 0);
            m_DataLen = IPAddress.NetworkToHostOrder((Int64)ui64Val);
            m_DataOffset = 0L;


        }


        /// <summary>
        /// Appends the full array; its length equals m_BufferLength because the buffer is
        /// reallocated at that size.
        /// </summary>
        private void ProcessBodyBuffer(byte[] byteBuffer)
        {
            int iWrited = byteBuffer.Count<byte>();
            m_ReadStream.Write(byteBuffer, 0, iWrited);
            m_DataOffset += m_BufferLength;
        }


        private void ProcessTrailerBuffer(byte[] byteBuffer)
        {
        }


        /// <summary>
        /// Called after each header or body buffer. While bytes remain, it asks for min(remaining,
        /// 32 KB), so the last buffer is 4464 bytes after 65536 of 70000. Once all bytes have
        /// arrived, it rewinds and renders the stream, then resets for the next preview; a header
        /// of 0 renders an empty stream at once.
        /// </summary>
        private void SetupNextReceiveBuffer()
        {
            if (m_DataOffset < m_DataLen)
            {
                long length = m_DataLen - m_DataOffset;
                if (length > kFileReceiveOperationBufferSize)
                    length = kFileReceiveOperationBufferSize;

                m_BufferLength = length;
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateBody;
            }
            else
            {
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateTrailer;

                // If the preview was stopped, the state stays at Trailer and nothing is drawn.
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
        /// Reply to the GetPreview2 command; only its error code is kept, and negative codes are
        /// logged to the console.
        /// </summary>
        private void OnGetPreviewReturn(Dictionary<string, Object> InData, Dictionary<string, Object> OutData)
        {
            m_WorkingResult = (int)InData["ErrorCode"];
            if (m_WorkingResult < 0)
            {
                Console.WriteLine("GetPreview return failed!!!");
            }
        }

        /// <summary>
        /// Timer handler for scheme 0; it sends the same request as Refresh without the running or
        /// scheme checks and relies on StopPreview to stop the timer.
        /// </summary>
        private void OnTimedEvent(Object sender, EventArgs e)
        {
            Dictionary<string, Object> CMD_InParams = new Dictionary<string, Object>();
            CMD_InParams["Width"] = m_Canvas.Width;
            CMD_InParams["Height"] = m_Canvas.Height;
            CMD_InParams["Quality"] = 5;
            CMD_InParams["RxTicket"] = m_DataTicket;
            CMD_InParams["ExchangeID"] = m_DataExchangeID;

            bool bRet = m_PlaybackController.IssueCommand2Peer("PM_DTS_CMD_GetPreview2", CMD_InParams, OnGetPreviewReturn, m_MsgExchangeID);
            if (bRet)
            {
                m_ReceiveState = FileReceivetate.kFileReceiveOperationStateStart;
            }
        }// OnTimedEvent
    }
}
