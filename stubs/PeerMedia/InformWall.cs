// Stand-in for the PeerMedia media engine's managed wrapper (a renderer, device and network server
// that cannot be had here): the inform wall manager, which hands out display views on the program's
// wall window. It renders nothing. It keeps the wall, the views it hands out, the layout, the
// full-view and auto-layout state and the statistics callback, and tells the wall (IInformWall) of
// each change. Results go to the NSIWReturnHandler later, through the caller's synchronization
// context (the WPF dispatcher on the GUI thread) or the thread pool when there is none, as the
// engine answers after the call has returned.
using System;
using System.Collections.Generic;
using System.Threading;

namespace PeerMedia
{
    public class NSRectManaged
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public NSRectManaged(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class NSInformViewInformManaged : IDisposable
    {
        // Values of ViewModeChanged; 0 means only the view's rect changed.
        public static class ViewMode
        {
            public const int FullView = 1;
            public const int MultiView = 2;
        }

        public readonly uint ID;
        public int Format;
        public NSRectManaged Rect;
        public bool isEnable = true;
        public bool isOccuppied;
        public int ViewModeChanged;

        internal NSInformViewInformManaged(uint id, int format, NSRectManaged rect)
        {
            ID = id;
            Format = format;
            Rect = rect;
        }

        public void Dispose()
        {
        }
    }

    public class NSInformWallManagerManaged : IDisposable
    {
        private IInformWall m_Wall;
        private List<NSInformViewInformManaged> m_Views = new List<NSInformViewInformManaged>();
        private uint m_LastViewID = 0;
        private int m_Layout = 0;
        private bool m_bAutoChangeLayout = false;
        private bool m_bStarted = false;
        private NSInformViewInformManaged m_FullView;
        private DataHandler m_StatisticsHandler;

        public static bool CreateInstance(ref NSInformWallManagerManaged Manager)
        {
            Manager = new NSInformWallManagerManaged();
            return true;
        }

        public bool Init()
        {
            return true;
        }

        public bool Start()
        {
            m_bStarted = true;
            return true;
        }

        public void Dispose()
        {
            m_bStarted = false;
            m_Views.Clear();
            m_FullView = null;
            m_StatisticsHandler = null;
            m_Wall = null;
        }

        public bool SetInformWall(IInformWall Wall)
        {
            m_Wall = Wall;
            return Wall != null;
        }

        public bool EnableAutoChangeLayout(bool bEnable)
        {
            m_bAutoChangeLayout = bEnable;
            return true;
        }

        public bool IsAutoChangeLayout()
        {
            return m_bAutoChangeLayout;
        }

        public int GetCurrentLayout()
        {
            return m_Layout;
        }

        // Statistics come from the renderer; none runs here, so the callback is only kept.
        public void EnableStatistics(bool bEnable, DataHandler Handler)
        {
            m_StatisticsHandler = bEnable ? Handler : null;
        }

        public int GetInformViewCount()
        {
            return m_Views.Count;
        }

        public List<NSInformViewInformManaged> GetInformViewInformList()
        {
            return new List<NSInformViewInformManaged>(m_Views);
        }

        // The view handle is the IntPtr AcquireDisplayView answered with.
        public NSInformViewInformManaged GetInformViewInform(object ViewHandle)
        {
            if (!(ViewHandle is IntPtr))
                return null;
            return FindView((uint)((IntPtr)ViewHandle).ToInt64());
        }

        public void AcquireDisplayView(int ViewID, NSIWReturnHandler Handler)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            object viewHandle = null;
            if (!AcquireDisplayView(ViewID, ref viewHandle))
            {
                result["ErrorCode"] = -1;
                Answer(Handler, result);
                return;
            }

            result["ErrorCode"] = 0;
            result["ViewHandle"] = viewHandle;
            Answer(Handler, result);
        }

        // A new view takes the whole wall rect and the current layout; ViewID -1 asks for any view.
        // The view handle is the view's ID as an IntPtr.
        public bool AcquireDisplayView(int ViewID, ref object ViewHandle)
        {
            if (m_Wall == null || !m_bStarted)
                return false;

            NSInformViewInformManaged view = new NSInformViewInformManaged(++m_LastViewID, m_Layout, WallRect());
            view.isOccuppied = true;
            m_Views.Add(view);
            if (m_bAutoChangeLayout)
                m_Wall.LayoutDidChanged(m_Layout);
            m_Wall.ViewAcquired(view);

            ViewHandle = new IntPtr(view.ID);
            return true;
        }

        public void ReleaseDisplayView(int ViewID, NSIWReturnHandler Handler)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            NSInformViewInformManaged view = FindView((uint)ViewID);
            if (view == null)
            {
                result["ErrorCode"] = -1;
                Answer(Handler, result);
                return;
            }

            m_Views.Remove(view);
            if (m_FullView == view)
                m_FullView = null;
            view.isOccuppied = false;
            if (m_Wall != null)
            {
                m_Wall.ViewRelease(view);
                if (m_bAutoChangeLayout)
                    m_Wall.LayoutDidChanged(m_Layout);
            }

            result["ErrorCode"] = 0;
            Answer(Handler, result);
        }

        // The display mode is the wall layout; every view takes it as its format.
        public bool ChangeDisplayMode(int NewModeID, NSIWReturnHandler Handler)
        {
            m_Layout = NewModeID;
            foreach (NSInformViewInformManaged view in m_Views)
                view.Format = NewModeID;
            if (m_Wall != null)
                m_Wall.LayoutDidChanged(NewModeID);

            Dictionary<string, object> result = new Dictionary<string, object>();
            result["ErrorCode"] = 0;
            Answer(Handler, result);
            return true;
        }

        public bool ChangeAppearance(int ViewID, Dictionary<string, object> Info)
        {
            NSInformViewInformManaged view = FindView((uint)ViewID);
            if (view == null)
                return false;

            view.ViewModeChanged = 0;
            if (m_Wall != null)
                m_Wall.ViewAppearanceChanged(view);
            return true;
        }

        public int EnterFullViewMode(uint ViewID)
        {
            NSInformViewInformManaged view = FindView(ViewID);
            if (view == null)
                return -1;

            m_FullView = view;
            view.ViewModeChanged = NSInformViewInformManaged.ViewMode.FullView;
            if (m_Wall != null)
                m_Wall.ViewAppearanceChanged(view);
            return 0;
        }

        public int LeaveFullViewMode()
        {
            if (m_FullView == null)
                return -1;

            NSInformViewInformManaged view = m_FullView;
            m_FullView = null;
            view.ViewModeChanged = NSInformViewInformManaged.ViewMode.MultiView;
            if (m_Wall != null)
                m_Wall.ViewAppearanceChanged(view);
            return 0;
        }

        public void EnableView(uint ViewID, bool bEnable)
        {
            NSInformViewInformManaged view = FindView(ViewID);
            if (view == null)
                return;

            view.isEnable = bEnable;
            if (m_Wall != null)
                m_Wall.LayoutDidChanged(m_Layout);
        }

        private NSRectManaged WallRect()
        {
            NSRectManaged wallRect = m_Wall.GetWallRect();
            if (wallRect == null)
                return new NSRectManaged(0, 0, 0, 0);
            return new NSRectManaged(wallRect.x, wallRect.y, wallRect.width, wallRect.height);
        }

        private NSInformViewInformManaged FindView(uint ViewID)
        {
            return m_Views.Find(v => v.ID == ViewID);
        }

        private static void Answer(NSIWReturnHandler Handler, Dictionary<string, object> InData)
        {
            if (Handler != null)
                Reply.Post(() => Handler(InData, new Dictionary<string, object>()));
        }
    }

    internal static class Reply
    {
        // Runs an answer after the current call has returned, as the engine does.
        internal static void Post(Action Answer)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
                context.Post(state => Answer(), null);
            else
                ThreadPool.QueueUserWorkItem(state => Answer());
        }
    }
}
