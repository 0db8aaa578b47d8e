using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxroVo;
using TalviVel;
using System.IO;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for OverlayWindow.xaml
    /// </summary>
    public partial class OverlayWindow : Window
    {
        /// <summary>
        /// Attendees whose preview canvas was realised on the last scroll pass. It is replaced
        /// wholesale on each AttendeeListScrollChanged and is null until the first one.
        /// </summary>
        List<AttendeeInfoForListBox> m_CurrentVisualAttendee = null;

        /// <summary>
        /// Maps each overlay border to the view record it outlines. SetWallViews, ViewAcquired,
        /// ViewRelease and ChangeViewAppearance look records up by ID, so a linear scan is needed,
        /// not a key lookup.
        /// </summary>
        Dictionary<Border, NSInformViewInformManaged> m_dicViewBorders = new Dictionary<Border, NSInformViewInformManaged>();
        /// <summary>
        /// Set only when EnterFullViewMode returns 0. While it is non-null, double clicks on
        /// borders are ignored and the close image leaves full view instead of toggling a view.
        /// </summary>
        private NSInformViewInformManaged m_FullViewInfo = null;
        /// <summary>
        /// The border whose close image is showing. imClose_MouseLeftButtonDown indexes
        /// m_dicViewBorders with it, so it must still be a key there when the close image can be
        /// clicked.
        /// </summary>
        private Border m_BorderClose = null;
        private bool m_bShowCloseBtn = false;
        /// <summary>
        /// Flips on every close click that is not in full view, so successive clicks alternate
        /// between disabling and enabling, whatever view is targeted.
        /// </summary>
        private bool testViewEnable = true;

        bool m_bActionMenuExpand = false;

        /// <summary>
        /// Set on mouse down over the menu icon and cleared only in imActionMenu_MouseLeftButtonUp.
        /// While it is true, every window mouse move drags the action group.
        /// </summary>
        bool m_bDragActionMenuStart = false;
        /// <summary>
        /// Cursor offset inside brActionGroup at press time. It keeps the grab point under the
        /// cursor during a drag.
        /// </summary>
        Point m_pointInActionGroup;

        /// <summary>
        /// Press position in window coordinates. A release at exactly this point counts as a click,
        /// and any movement counts as a drag.
        /// </summary>
        Point m_StartPointInOverlayWindow;

        bool m_bActionMenuSingleClicking = false;

        /// <summary>
        /// true for handle mouse event, false for ignore mouse event
        /// </summary>
        bool m_bWindowHandleMouseEvent = true;

        NSSModel.NSSService m_Service = null;
       
        // Process.Start 返回的对象
        public System.Diagnostics.Process AnnotatorProcess;
        /// <summary>
        /// Wires every handler in code, not in XAML. The grid-mode handlers for the hot zones and
        /// the list are attached later, in OnConferenceControlModeChanged.
        /// </summary>
        public OverlayWindow()
        {
            InitializeComponent();
            //解决用alt+tab切换时托盘上图标闪烁问题
            this.Loaded += new RoutedEventHandler(OnLoaded);

            // Loads the icons before any hover handler can swap them.
            InitLayout();
            imActionMenu.MouseEnter += new System.Windows.Input.MouseEventHandler(imActionMenu_MouseEnter);
            imActionMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(imActionMenu_MouseLeave);
            imActionMenu.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imActionMenu_MouseLeftButtonDown);
            imActionMenu.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(imActionMenu_MouseLeftButtonUp);

            MouseMove += new MouseEventHandler(StandbyMouseMove);

            MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OverlayWindow_MouseLeftButtonDown);

            imConferenceAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imConferenceAction_MouseEnter);
            imConferenceAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imConferenceAction_MouseLeave);
            imConferenceAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imConferenceAction_MouseLeftButtonDown);

            imAnnotatorAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imAnnotatorAction_MouseEnter);
            imAnnotatorAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imAnnotatorAction_MouseLeave);
            imAnnotatorAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imAnnotatorAction_MouseLeftButtonDown);

            imEnableUsbBackChannelAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imEnableUsbBackChannelAction_MouseEnter);
            imEnableUsbBackChannelAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imEnableUsbBackChannelAction_MouseLeave);
            imEnableUsbBackChannelAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imEnableUsbBackChannelAction_MouseLeftButtonDown);

            imDocumentShareAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imDocumentShareAction_MouseEnter);
            imDocumentShareAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imDocumentShareAction_MouseLeave);
            imDocumentShareAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imDocumentShareAction_MouseLeftButtonDown);

            imStopAllAction.MouseEnter += new System.Windows.Input.MouseEventHandler(imStopAllAction_MouseEnter);
            imStopAllAction.MouseLeave += new System.Windows.Input.MouseEventHandler(imStopAllAction_MouseLeave);
            imStopAllAction.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imStopAllAction_MouseLeftButtonDown);

            imMin.MouseEnter += new System.Windows.Input.MouseEventHandler(imMin_MouseEnter);
            imMin.MouseLeave += new System.Windows.Input.MouseEventHandler(imMin_MouseLeave);
            imMin.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imMin_MouseLeftButtonDown);

            imClose.MouseEnter += new System.Windows.Input.MouseEventHandler(imClose_MouseEnter);
            imClose.MouseLeave += new System.Windows.Input.MouseEventHandler(imClose_MouseLeave);
            imClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imClose_MouseLeftButtonDown);
            imSetting.MouseEnter += new System.Windows.Input.MouseEventHandler(imSetting_MouseEnter);
            imSetting.MouseLeave += new System.Windows.Input.MouseEventHandler(imSetting_MouseLeave);
            imSetting.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imSetting_MouseLeftButtonDown);

            imCloseApp.MouseEnter += new System.Windows.Input.MouseEventHandler(imCloseApp_MouseEnter);
            imCloseApp.MouseLeave += new System.Windows.Input.MouseEventHandler(imCloseApp_MouseLeave);
            imCloseApp.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imCloseApp_MouseLeftButtonDown);

            AttendeeList.MouseEnter += new System.Windows.Input.MouseEventHandler(AttendeeList_MouseEnter);
            AttendeeList.MouseLeave += new System.Windows.Input.MouseEventHandler(AttendeeList_MouseLeave);

            // Service events can fire as soon as these subscriptions exist, so the list and the
            // controls must already be built by this point.
            m_Service = NSSModel.NSSService.GetDefaultNSSService();
            m_Service.ConferenceControlModeChanged += new NSSModel.NSSService.ConferenceControlModeChangedEventHandler(OnConferenceControlModeChanged);
            m_Service.JoinersEntered += new NSSModel.NSSService.JoinerEnterEventHandler(OnJoinersEntered);
            m_Service.JoinerLeaving += new NSSModel.NSSService.JoinerLeaveEventHandler(OnJoinerLeaving);
        }

        /// <summary>
        /// Adds WS_EX_TOOLWINDOW once the native handle exists. The handle is not there in the
        /// constructor, so this cannot move into it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper((Window)(this));
            int exStyle = (int)TalviVel.User32Api.GetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            // OR keeps every style bit already set and adds only the tool-window bit.
            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            TalviVel.User32Api.SetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
        }

        /// <summary>
        /// Each icon path is BaseDirectory plus a relative path. A missing file throws, and the
        /// empty catch then leaves that icon and every later one without a source.
        /// </summary>
        public void InitLayout()
        {
            try
            {
                Uri myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\ActionMenu.png", UriKind.Absolute);
                ImageSource imgSource = new BitmapImage(myImgUri);
                imActionMenu.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\ConferenceEnable.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imConferenceAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\Annotator.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imAnnotatorAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\BackchannelEnable.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imEnableUsbBackChannelAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\DocumentShare.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imDocumentShareAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\StopAll.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imStopAllAction.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\MinApp.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imMin.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\Setting.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imSetting.Source = imgSource;

                myImgUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                    + "\\UI\\Default\\ActionShortCut\\CloseApp.png", UriKind.Absolute);
                imgSource = new BitmapImage(myImgUri);
                imCloseApp.Source = imgSource;
            }
            catch
            {
            }

        }

        private void AttendeeList_MouseLeave(object sender, MouseEventArgs e)
        {
            m_bWindowHandleMouseEvent = true;
        }

        private void AttendeeList_MouseEnter(object sender, MouseEventArgs e)
        {
            m_bWindowHandleMouseEvent = false;
        }

        private void AttendeeList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // -1 means nothing is selected, for example on a double click over empty list space.
            if (AttendeeList.SelectedIndex == -1)
                return;

            AttendeeInfoForListBox attendeeBox = (AttendeeInfoForListBox)AttendeeList.SelectedItem;
            m_Service.StartMirror(attendeeBox.Joiner);
        }

        private void AttendeeList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void brLefHotZone_MouseEnter(object sender, MouseEventArgs e)
        {
            if (AttendeeList.IsVisible)
                return;

            AttendeeList.Visibility = Visibility.Visible;
        }

        private void brRightHotZone_MouseEnter(object sender, MouseEventArgs e)
        {
            if (AttendeeList.IsVisible)
                return;

            AttendeeList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Matches on JoinerName, which OnJoinersEntered fills with JoinerID. Only the first match
        /// is removed, and an unknown ID does nothing.
        /// </summary>
        private void OnJoinerLeaving(object Sender, String JoinerID)
        {
            AttendeeInfoForListBox foundBox = null;

            bool bFound = false;
            foreach (Object item in AttendeeList.Items)
            {
                foundBox = (AttendeeInfoForListBox)item;
                if (foundBox.JoinerName == JoinerID)
                {
                    bFound = true;
                    break;
                }
            }

            if (bFound == false)
                return;

            // Stops the preview before the item leaves the list, so no preview keeps drawing into
            // a canvas whose container is about to go.
            if (foundBox.JoinerPreviewer != null)
            {
                foundBox.JoinerPreviewer.StopPreview();
                foundBox.JoinerPreviewer = null;
            }

            foundBox.Joiner = null;

            AttendeeList.Items.Remove(foundBox);
        }

        /// <summary>
        /// Only grid mode adds attendees. Joiners who enter in other modes never show up in the
        /// list.
        /// </summary>
        private void OnJoinersEntered(Object Sender, NSSModel.NSSHostJoiner info)
        {
            if( m_Service.ConferenceControlMode == NSSModel.NSSConferenceControlMode.MODE_GRID_CONTROL )
            {
                AttendeeInfoForListBox joinerInfo = new AttendeeInfoForListBox();
                joinerInfo.JoinerName = info.JoinerID;
                joinerInfo.Joiner = info;

                AttendeeList.Items.Add(joinerInfo);

                // The new item's container may not exist yet. If the containers are generated, the
                // layout is forced and the previewer starts on a later dispatcher pass. Otherwise
                // it starts once the generator reports ContainersGenerated.
                if (AttendeeList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // Forces container creation for the new item, so FindCanvasFromAttendeeList
                    // can find its canvas.
                    AttendeeList.UpdateLayout();

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ImageCanvas cv = FindCanvasFromAttendeeList(joinerInfo);
                        // A null canvas means the item is not realised, for example when it has
                        // been virtualised out of view. AttendeeListScrollChanged starts its
                        // preview later.
                        if (cv == null)
                            return;

                        JoinerPreviewer NewPreviewer = new JoinerPreviewer(info.JoinerID, m_Service.GetPMSystem().m_PMPlayer, info.JoinerPBC);
                        Boolean bOK = NewPreviewer.Init();

                        // On failure the item keeps a null previewer, and a later scroll pass
                        // retries.
                        if (bOK == false)
                        {
                            NewPreviewer = null;
                            NSSModel.PMSystem.OutputDebugMessage("Create joiner previewer failed");
                            return;
                        }

                        joinerInfo.JoinerPreviewer = NewPreviewer;

                        NewPreviewer.StartPreview(cv);
                    
                    }));
                }
                else
                {
                    // The handler detaches itself the first time containers are generated, so it
                    // runs at most once per joiner. Until then it stays attached.
                    EventHandler eh = null;
                    eh = (param0, param1) =>
                    {
                        if (AttendeeList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            AttendeeList.ItemContainerGenerator.StatusChanged -= eh;

                            ImageCanvas cv = FindCanvasFromAttendeeList(joinerInfo);
                            if (cv == null)
                                return;

                            JoinerPreviewer NewPreviewer = new JoinerPreviewer(info.JoinerID, m_Service.GetPMSystem().m_PMPlayer, info.JoinerPBC);
                            Boolean bOK = NewPreviewer.Init();

                            if (bOK == false)
                            {
                                NewPreviewer = null;
                                NSSModel.PMSystem.OutputDebugMessage("Create joiner previewer failed");
                                return;
                            }

                            joinerInfo.JoinerPreviewer = NewPreviewer;

                            NewPreviewer.StartPreview(cv);
                        }
                    };
                    AttendeeList.ItemContainerGenerator.StatusChanged += eh;
                }
            }

        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type childItem. It returns null
        /// when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfchild = FindVisualChild<childItem>(child);
                    if (childOfchild != null)
                        return childOfchild;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the item has no realised container, which is how callers tell visible
        /// items from virtualised ones.
        /// </summary>
        private ImageCanvas FindCanvasFromAttendeeList( AttendeeInfoForListBox item )
        {
            ListBoxItem lb = AttendeeList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (lb == null)
                return null;

            ContentPresenter cp = FindVisualChild<ContentPresenter>(lb);
            if (cp == null)
                return null;

            DataTemplate dt = cp.ContentTemplate;

            // The canvas is named inside the DataTemplate, so FindName is called with the template
            // and its presenter, not through the window's name scope.
            ImageCanvas cv = (ImageCanvas)dt.FindName("cvPreview", cp);

            return cv;
        }

       
        /// <summary>
        /// Starts previews for items with a realised canvas and stops running previews for items
        /// without one. This keeps decoding limited to what can be seen.
        /// </summary>
        private void AttendeeListScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            List<AttendeeInfoForListBox> NewVisualAttendee = new List<AttendeeInfoForListBox>(); 

            foreach (AttendeeInfoForListBox attendeeBox in AttendeeList.Items)
            {
                ImageCanvas cv = FindCanvasFromAttendeeList(attendeeBox);

                if (cv != null)
                {
                    //1. new a previewer, and record in item.
                    if (attendeeBox.JoinerPreviewer == null)
                    {
                        JoinerPreviewer NewPreviewer = new JoinerPreviewer(attendeeBox.Joiner.JoinerID, m_Service.GetPMSystem().m_PMPlayer, attendeeBox.Joiner.JoinerPBC);
                        Boolean bOK = NewPreviewer.Init();

                        if (bOK == false)
                        {
                            NewPreviewer = null;
                            NSSModel.PMSystem.OutputDebugMessage("Create joiner previewer failed");
                            // Returns at once, so items after this one are neither started nor
                            // stopped, and m_CurrentVisualAttendee keeps its old value until the
                            // next scroll.
                            return;
                        }

                        attendeeBox.JoinerPreviewer = NewPreviewer;

                        NewPreviewer.StartPreview(cv);
                    }
                    else if (attendeeBox.JoinerPreviewer.isPreviewRunning() == false)
                    {
                        attendeeBox.JoinerPreviewer.StartPreview(cv);
                    }

                    //2. add to temp list.
                    NewVisualAttendee.Add(attendeeBox);
                }
                else
                {
                    if (attendeeBox.JoinerPreviewer != null && attendeeBox.JoinerPreviewer.isPreviewRunning())
                        attendeeBox.JoinerPreviewer.StopPreview();
                }

                // Runs inside the loop but only acts the first time through, because the field is
                // set to null there.
                if (m_CurrentVisualAttendee != null)
                {
                    m_CurrentVisualAttendee.Clear();
                    m_CurrentVisualAttendee = null;
                }                
            }
               
            m_CurrentVisualAttendee = NewVisualAttendee;
        }

        /// <summary>
        /// Parent must derive from visual.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : System.Windows.Media.Visual
        {
            List<T> visualCollection = new List<T>();

            GetVisualChildCollection(parent as DependencyObject, visualCollection);

            return visualCollection;
        }

        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : System.Windows.Media.Visual
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection(child, visualCollection);
                }
            }
        }

        /// <summary>
        /// Handlers are added in grid mode and removed in free or auto mode. Entering grid mode
        /// twice in a row would attach them twice, because += does not deduplicate.
        /// </summary>
        void OnConferenceControlModeChanged(Object Sender, int oldValue, int newValue)
        {
            if (newValue == NSSModel.NSSConferenceControlMode.MODE_GRID_CONTROL)
            {
                brLefHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(brLefHotZone_MouseEnter);
                brRightHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(brRightHotZone_MouseEnter);
                AttendeeList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(AttendeeList_SelectionChanged);
                AttendeeList.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(AttendeeList_MouseDoubleClick);
                return;
            }
            else if ( (newValue == NSSModel.NSSConferenceControlMode.MODE_FREE_CONTROL) ||(newValue == NSSModel.NSSConferenceControlMode.MODE_AUTO_CONTROL))
            {
                
                // Removing with a new delegate works because delegate equality compares the target
                // and the method.
                brLefHotZone.MouseEnter -= new System.Windows.Input.MouseEventHandler(brLefHotZone_MouseEnter);
                brRightHotZone.MouseEnter -= new System.Windows.Input.MouseEventHandler(brRightHotZone_MouseEnter);
                AttendeeList.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(AttendeeList_SelectionChanged);
                AttendeeList.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(AttendeeList_MouseDoubleClick);
                // Hides the list when leaving grid mode. Its items and previewers stay as they
                // are.
                AttendeeList.Visibility = Visibility.Collapsed;
                return;
            }
        }

        private void imActionMenu_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void imActionMenu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// A press may start either a drag or a click. Mouse up tells them apart by comparing
        /// positions.
        /// </summary>
        private void imActionMenu_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_bDragActionMenuStart = true;

            m_pointInActionGroup = Mouse.GetPosition(brActionGroup);

            m_StartPointInOverlayWindow = Mouse.GetPosition(this);

            m_bActionMenuSingleClicking = true;
        }

        private void imActionMenu_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ignores a release that had no press on the icon, such as a drag that started
            // elsewhere.
            if (m_bActionMenuSingleClicking == false)
                return;

            m_bDragActionMenuStart = false;
            m_bActionMenuSingleClicking = false;

            Point currentPointInOverlayWindow = Mouse.GetPosition(this);
            // Any movement between press and release, even one unit, makes this a drag, and the
            // menu keeps its state.
            if (currentPointInOverlayWindow != m_StartPointInOverlayWindow)
                return;

            if (m_bActionMenuExpand)
            {
                imConferenceAction.Visibility = Visibility.Collapsed;
                imAnnotatorAction.Visibility = Visibility.Collapsed;
                imEnableUsbBackChannelAction.Visibility = Visibility.Collapsed;
                imDocumentShareAction.Visibility = Visibility.Collapsed;
                imStopAllAction.Visibility = Visibility.Collapsed;
                imMin.Visibility = Visibility.Collapsed;
                imSetting.Visibility = Visibility.Collapsed;
                imCloseApp.Visibility = Visibility.Collapsed;

                m_bActionMenuExpand = false;
            }
            else
            {
                imConferenceAction.Visibility = Visibility.Visible;
                imAnnotatorAction.Visibility = Visibility.Visible;
                imEnableUsbBackChannelAction.Visibility = Visibility.Visible;
                imDocumentShareAction.Visibility = Visibility.Visible;
                imStopAllAction.Visibility = Visibility.Visible;
                imMin.Visibility = Visibility.Visible;
                imSetting.Visibility = Visibility.Visible;
                imCloseApp.Visibility = Visibility.Visible;

                m_bActionMenuExpand = true;
            }
        }

        /// <summary>
        /// Moves the group so the grab offset stays under the cursor. For a cursor at (300,200) and
        /// a grab at (10,20), the margin becomes Left 290, Top 180.
        /// </summary>
        private void StandbyMouseMove(object sender, MouseEventArgs e)
        {
            if (m_bDragActionMenuStart == false)
                return;

            Point currentPointInOverlayWindow = Mouse.GetPosition(this);
            Thickness thkActionGroup = brActionGroup.Margin;

            thkActionGroup.Top = currentPointInOverlayWindow.Y - m_pointInActionGroup.Y;
            thkActionGroup.Left = currentPointInOverlayWindow.X - m_pointInActionGroup.X;

            brActionGroup.Margin = thkActionGroup;
        }

        private void OverlayWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_bWindowHandleMouseEvent == false)
                return;

            Point currentPointInOverlayWindow = Mouse.GetPosition(this);
            Thickness thkActionGroup = brActionGroup.Margin;

            // Centres the menu icon on the cursor. For a cursor at (300,200) and a 48-unit icon at
            // margin 0, the margin becomes Left 276, Top 176.
            thkActionGroup.Top = currentPointInOverlayWindow.Y - (imActionMenu.Margin.Top + imActionMenu.Height / 2);
            thkActionGroup.Left = currentPointInOverlayWindow.X - (imActionMenu.Margin.Left + imActionMenu.Width / 2);

            brActionGroup.Margin = thkActionGroup;
        }

        private void OverlayWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_bWindowHandleMouseEvent == false)
                return;

            // One click collapses the attendee list, and a triple click moves the menu to the
            // cursor. Double clicks do nothing here.
            if (e.ClickCount == 1)
            {

                if (AttendeeList.IsVisible)
                {
                    AttendeeList.Visibility = Visibility.Collapsed;
                }
            }
            else if (e.ClickCount == 3)
            {
                Point currentPointInOverlayWindow = Mouse.GetPosition(this);
                Thickness thkActionGroup = brActionGroup.Margin;

                // Same centring as OverlayWindow_MouseDoubleClick: the cursor minus the icon's
                // offset and half its size.
                thkActionGroup.Top = currentPointInOverlayWindow.Y - (imActionMenu.Margin.Top + imActionMenu.Height / 2);
                thkActionGroup.Left = currentPointInOverlayWindow.X - (imActionMenu.Margin.Left + imActionMenu.Width / 2);

                brActionGroup.Margin = thkActionGroup;
            }

        }

        private void imConferenceAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\ConferenceEnable_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imConferenceAction.Source = imgSource;
        }

        private void imConferenceAction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\ConferenceEnable.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imConferenceAction.Source = imgSource;

        }

        /// <summary>
        /// Toggles only between free and grid. In any other mode, clicking does nothing.
        /// </summary>
        private void imConferenceAction_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (m_Service.ConferenceControlMode == NSSModel.NSSConferenceControlMode.MODE_FREE_CONTROL)
            {
                m_Service.SetConferenceControlMode(NSSModel.NSSConferenceControlMode.MODE_GRID_CONTROL);
            }
            else if (m_Service.ConferenceControlMode == NSSModel.NSSConferenceControlMode.MODE_GRID_CONTROL)
            {
                m_Service.SetConferenceControlMode(NSSModel.NSSConferenceControlMode.MODE_FREE_CONTROL);
            }
        }

        private void imAnnotatorAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\Annotator_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imAnnotatorAction.Source = imgSource;
        }

        private void imAnnotatorAction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\Annotator.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imAnnotatorAction.Source = imgSource;
        }

        /// <summary>
        /// Starts the annotator only when no process named PMAnnotator is running and the
        /// executable exists. Without Functions.ini it returns silently and shows no message.
        /// </summary>
        private void imAnnotatorAction_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 如果已经存在进程，提示已经启动Annotator，如果文件不存在提示
            System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName("PMAnnotator");

            //判断文件Functions.ini是否存在
            if (File.Exists(InitWindow.UiFolder + "\\Functions.ini") == false)
                return;

            GetIniFile gif = new GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            // Each string comes from an ini key with a default, looked up through the language
            // service with a fallback text.
            string strWarning = GuiService.GetDefaultGuiService().GetLanuageString(gif.GetStrValue("PanelForm", "WARNING", "WARNING"), "PanelForm", "Warning");
            string strInstalledWarning = GuiService.GetDefaultGuiService().GetLanuageString(gif.GetStrValue("PanelForm", "MESSAGEBOX_ANNOTATOR_UNAVAILABLE_WARNING", "ANNOTATOR_UNAVAILABLE_WARNING"), "PanelForm", "Annotator.exe is not available");
            string strStartedWarning = GuiService.GetDefaultGuiService().GetLanuageString(gif.GetStrValue("PanelForm", "MESSAGEBOX_ANNOTATOR_RUNNING_WARNING", "ANNOTATOR_RUNNING_WARNING"), "PanelForm", "Annotator.exe is running");

            if (process.Length == 0)
            {
                System.Diagnostics.ProcessStartInfo p1 = new System.Diagnostics.ProcessStartInfo();
                // Built from the Windows Forms startup path, unlike the icon paths, which use
                // AppDomain BaseDirectory.
                p1.FileName = System.Windows.Forms.Application.StartupPath + "\\Annotator\\PMAnnotator.exe";
                if (File.Exists(p1.FileName) == true)
                {
                   AnnotatorProcess= System.Diagnostics.Process.Start(p1);
                }
                else
                {
                    System.Windows.MessageBox.Show(strInstalledWarning, strWarning);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(strStartedWarning, strWarning);
            }
        }

        private void imEnableUsbBackChannelAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\BackchannelEnable_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imEnableUsbBackChannelAction.Source = imgSource;
        }

        private void imEnableUsbBackChannelAction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\BackchannelEnable.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imEnableUsbBackChannelAction.Source = imgSource;
        }

        private void imEnableUsbBackChannelAction_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void imCloseApp_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NSSModel.PMSystem.OutputDebugMessage("Exit");
            // Kills the process outright, so no shutdown handlers or finally blocks run.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void imCloseApp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
               + "\\UI\\Default\\ActionShortCut\\CloseApp.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imCloseApp.Source = imgSource;
        }

        private void imCloseApp_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
               + "\\UI\\Default\\ActionShortCut\\CloseApp_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imCloseApp.Source = imgSource;
        }

        private void imSetting_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\Setting.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imSetting.Source = imgSource;
        }

        private void imSetting_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\Setting_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imSetting.Source = imgSource;
        }

        private void imMin_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\MinApp.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imMin.Source = imgSource;
        }

        private void imMin_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\MinApp_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imMin.Source = imgSource;
        }

        private void imStopAllAction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\StopAll.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imStopAllAction.Source = imgSource;
        }

        private void imStopAllAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\StopAll_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imStopAllAction.Source = imgSource;
        }

        private void imDocumentShareAction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\DocumentShare.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imDocumentShareAction.Source = imgSource;
        }

        private void imDocumentShareAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
                + "\\UI\\Default\\ActionShortCut\\DocumentShare_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imDocumentShareAction.Source = imgSource;
        }

        /// <summary>
        /// Rebuilds the borders for a new layout. Borders are reused by view ID, disabled views
        /// lose theirs, and borders with IDs missing from the new list are removed. Any shown close
        /// image is reset first.
        /// </summary>
        public void SetWallViews(List<NSInformViewInformManaged> ViewInformList)
        {
            ///1. remove ui info for the old layout.
            m_BorderClose = null;
            m_bShowCloseBtn = false;
            imClose.Visibility = Visibility.Collapsed;

            //2. create ui for new layout.
            if (ViewInformList.Count == 0)
            {
                foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
                {
                    Border border = pair.Key;
                    border.Visibility = Visibility.Collapsed;
                    gdWinContainer.Children.Remove(border);
                }

                m_dicViewBorders.Clear();

                return;
            }

            Dictionary<Border, NSInformViewInformManaged> dicNewViewBorders = new Dictionary<Border, NSInformViewInformManaged>();

            for (int i = 0; i < ViewInformList.Count; i++)
            {
                NSInformViewInformManaged viewInformOfNewLayout = ViewInformList[i];
                // Takes the matching entry out of m_dicViewBorders, so whatever is left after the
                // loop belongs to views that are no longer in the layout.
                KeyValuePair<Border, NSInformViewInformManaged> pair = PopInformViewInfromFrom(m_dicViewBorders, viewInformOfNewLayout.ID);
                Border border = null;
                NSInformViewInformManaged viewInformRecord = null;

                border = pair.Key;
                viewInformRecord = pair.Value;

                // A disabled view gets no border. The border that was popped is detached and
                // removed, and it is not carried over.
                if (viewInformOfNewLayout.isEnable == false)
                {
                    if ( border != null)
                    {
                        border.Visibility = System.Windows.Visibility.Collapsed;
                        border.MouseEnter -= new MouseEventHandler(Border_MouseEnter);
                        border.MouseLeave -= new MouseEventHandler(Border_MouseLeave);
                        border.MouseLeftButtonDown -= new MouseButtonEventHandler(Border_MouseLeftButtonDown);
                        gdWinContainer.Children.Remove(border);
                    }

                    continue;
                }

                //1. border
                if (border == null)
                {
                    border = new Border();
                    gdWinContainer.Children.Add(border);
                    border.BorderBrush = Brushes.Black;
                    border.Background = Brushes.Transparent;
                    border.Visibility = Visibility.Collapsed;
                    border.MouseEnter += new MouseEventHandler(Border_MouseEnter);
                    border.MouseLeave += new MouseEventHandler(Border_MouseLeave);
                    border.MouseLeftButtonDown += new MouseButtonEventHandler(Border_MouseLeftButtonDown);
                }

                //2. viewInformRecord
                if (viewInformRecord == null)
                {
                    // A new view stores the caller's object itself, so later changes to either one
                    // are seen by both.
                    viewInformRecord = viewInformOfNewLayout;
                }
                else
                {
                    viewInformRecord.Format = viewInformOfNewLayout.Format;
                    viewInformRecord.isOccuppied = viewInformOfNewLayout.isOccuppied;
                    viewInformRecord.Rect.x = viewInformOfNewLayout.Rect.x;
                    viewInformRecord.Rect.y = viewInformOfNewLayout.Rect.y;
                    viewInformRecord.Rect.width = viewInformOfNewLayout.Rect.width;
                    viewInformRecord.Rect.height = viewInformOfNewLayout.Rect.height;
                }

                NSRectManaged RectInScreen = viewInformOfNewLayout.Rect;

                border.Width = RectInScreen.width;
                border.Height = RectInScreen.height;
                border.VerticalAlignment = VerticalAlignment.Top;
                border.HorizontalAlignment = HorizontalAlignment.Left;
                // Screen coordinates are converted to grid coordinates, so borders line up with
                // the screen under any window offset or DPI scaling.
                Point pt = gdWinContainer.PointFromScreen(new Point(RectInScreen.x, RectInScreen.y));
                border.Margin = new Thickness(pt.X, pt.Y, 0, 0);

                border.BorderThickness = new Thickness(0);
                border.Visibility = Visibility.Visible;
                border.Background = Brushes.Transparent;

                dicNewViewBorders[border] = viewInformRecord;
            }

            // Whatever is left in the old map had no matching ID in the new layout.
            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                Border border = pair.Key;
                border.Visibility = Visibility.Collapsed;
                gdWinContainer.Children.Remove(border);
            }
            m_dicViewBorders.Clear();
            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in dicNewViewBorders)
            {
                m_dicViewBorders[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Removes and returns the first entry with this ID, or a pair of nulls when there is none.
        /// It reads m_dicViewBorders and ignores its parameter. Returning straight after Remove
        /// keeps the enumerator from being advanced after the change.
        /// </summary>
        private KeyValuePair<Border, NSInformViewInformManaged> PopInformViewInfromFrom(Dictionary<Border, NSInformViewInformManaged> dicViewBorders, uint ID)
        {
            KeyValuePair<Border, NSInformViewInformManaged> returnValue;

            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                if (pair.Value.ID == ID)
                {
                    m_dicViewBorders.Remove(pair.Key);
                    returnValue = pair;
                    return returnValue;
                }
            }

            return new KeyValuePair<Border, NSInformViewInformManaged>(null, null);
        }

        /// <summary>
        /// Updates and shows the view's border, or creates one when the ID is unknown. On a border
        /// that already exists, the handlers are added again.
        /// </summary>
        public void ViewAcquired(NSInformViewInformManaged viewInform)
        {
            bool bFound = false;
            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                if (pair.Value.ID == viewInform.ID)
                {
                    NSInformViewInformManaged viewInformRecord = pair.Value;
                    viewInformRecord.isOccuppied = viewInform.isOccuppied;
                    viewInformRecord.Rect.x = viewInform.Rect.x;
                    viewInformRecord.Rect.y = viewInform.Rect.y;
                    viewInformRecord.Rect.width = viewInform.Rect.width;
                    viewInformRecord.Rect.height = viewInform.Rect.height;

                    Border border = pair.Key;
                    border.Width = viewInformRecord.Rect.width;
                    border.Height = viewInformRecord.Rect.height;
                    Point pt = gdWinContainer.PointFromScreen(new Point(viewInformRecord.Rect.x, viewInformRecord.Rect.y));
                    border.Margin = new Thickness(pt.X, pt.Y, 0, 0);

                    border.BorderThickness = new Thickness(0);
                    border.Visibility = Visibility.Visible;
                    border.Background = Brushes.Transparent;
                    // Handlers are added on each acquisition and removed in ViewRelease. Acquiring
                    // twice without a release makes each event fire twice.
                    border.MouseEnter += new MouseEventHandler(Border_MouseEnter);
                    border.MouseLeave += new MouseEventHandler(Border_MouseLeave);
                    border.MouseLeftButtonDown += new MouseButtonEventHandler(Border_MouseLeftButtonDown);

                    bFound = true;
                    break;
                }
            }

            if (bFound == false)
            {
                Border border = null;
                NSInformViewInformManaged viewInformRecord = null;
                border = new Border();
                gdWinContainer.Children.Add(border);
                border.BorderBrush = Brushes.Black;
                border.Background = Brushes.Transparent;
                border.Visibility = Visibility.Collapsed;
                viewInformRecord = viewInform;


                NSRectManaged RectInScreen = viewInform.Rect;

                border.Width = RectInScreen.width;
                border.Height = RectInScreen.height;
                border.VerticalAlignment = VerticalAlignment.Top;
                border.HorizontalAlignment = HorizontalAlignment.Left;
                Point pt = gdWinContainer.PointFromScreen(new Point(RectInScreen.x, RectInScreen.y));
                border.Margin = new Thickness(pt.X, pt.Y, 0, 0);

                border.Visibility = Visibility.Visible;
                border.Background = Brushes.Transparent;
                border.MouseEnter += new MouseEventHandler(Border_MouseEnter);
                border.MouseLeave += new MouseEventHandler(Border_MouseLeave);
                border.MouseLeftButtonDown += new MouseButtonEventHandler(Border_MouseLeftButtonDown);

                m_dicViewBorders[border] = viewInformRecord;

            }
        }


        /// <summary>
        /// Hides the border and detaches its handlers but keeps it in the map, so ViewAcquired can
        /// reuse it.
        /// </summary>
        public void ViewRelease(NSInformViewInformManaged viewInform)
        {
            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                if (pair.Value.ID == viewInform.ID)
                {
                    NSInformViewInformManaged viewInformRecord = pair.Value;
                    viewInformRecord.isOccuppied = viewInform.isOccuppied;

                    Border border = pair.Key;
                    border.Visibility = Visibility.Collapsed;
                    border.MouseEnter -= new MouseEventHandler(Border_MouseEnter);
                    border.MouseLeave -= new MouseEventHandler(Border_MouseLeave);
                    border.MouseLeftButtonDown -= new MouseButtonEventHandler(Border_MouseLeftButtonDown);
                    break;
                }
            }
        }

        /// <summary>
        /// Moves and resizes the border only. Its visibility and occupancy stay the same.
        /// </summary>
        public void ChangeViewAppearance(NSInformViewInformManaged viewInform)
        {
            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                if (pair.Value.ID == viewInform.ID)
                {
                    NSInformViewInformManaged viewInformRecord = pair.Value;
                    viewInformRecord.Rect.x = viewInform.Rect.x;
                    viewInformRecord.Rect.y = viewInform.Rect.y;
                    viewInformRecord.Rect.width = viewInform.Rect.width;
                    viewInformRecord.Rect.height = viewInform.Rect.height;

                    Border border = pair.Key;
                    border.Width = viewInformRecord.Rect.width;
                    border.Height = viewInformRecord.Rect.height;
                    Point pt = gdWinContainer.PointFromScreen(new Point(viewInformRecord.Rect.x, viewInformRecord.Rect.y));
                    border.Margin = new Thickness(pt.X, pt.Y, 0, 0);

                    border.Background = Brushes.Transparent;

                    break;
                }
            }
        }

        /// <summary>
        /// The hover outline is only a 3-unit black border, since the background stays transparent.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;

            border.BorderThickness = new Thickness(3);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;

            border.BorderThickness = new Thickness(0);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // A single click toggles the close image at the view's top-left corner, and a double
            // click asks for full view of this view.
            if (e.ClickCount == 1)
            {
                Border border = (Border)sender;

                // Clicking another border drops the toggle state, so the close image moves there
                // and does not hide.
                if (m_BorderClose != null && m_BorderClose != border)
                {
                    m_bShowCloseBtn = false;
                }

                if (m_bShowCloseBtn)
                {
                    m_BorderClose = null;
                    m_bShowCloseBtn = false;
                    imClose.Visibility = Visibility.Collapsed;
                    return;
                }

                NSInformViewInformManaged viewInformRecord = m_dicViewBorders[border];
                Point pt = gdWinContainer.PointFromScreen(new Point(viewInformRecord.Rect.x, viewInformRecord.Rect.y));
                imClose.Margin = new Thickness(pt.X, pt.Y, 0, 0);
                m_BorderClose = border;
                m_bShowCloseBtn = true;
                imClose.Visibility = Visibility.Visible;
            }
            else if (e.ClickCount == 2)
            {
                Border border = (Border)sender;
                NSInformViewInformManaged viewInformRecord = m_dicViewBorders[border];

                // Only one view can be in full view at a time.
                if (m_FullViewInfo != null)
                {
                    return;
                }

                NSInformWallManagerManaged pmInformWallManager = m_Service.m_InformWallManager;
                int n = pmInformWallManager.EnterFullViewMode(viewInformRecord.ID);
                // A return of 0 is treated as success. On any other value no state changes.
                if (n == 0)
                {
                    m_FullViewInfo = viewInformRecord;
                }
            }
        }

        private void imClose_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
               + "\\UI\\Default\\ActionShortCut\\CloseApp_O.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imClose.Source = imgSource;
        }

        private void imClose_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri aUri = new Uri(System.AppDomain.CurrentDomain.BaseDirectory
               + "\\UI\\Default\\ActionShortCut\\CloseApp.png", UriKind.Absolute);
            ImageSource imgSource = new BitmapImage(aUri);
            imClose.Source = imgSource;
        }

        /// <summary>
        /// In full view this leaves full view. Otherwise it flips the enable state of the view
        /// under m_BorderClose, alternating through testViewEnable.
        /// </summary>
        private void imClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NSInformWallManagerManaged pmInformWallManager = m_Service.m_InformWallManager;

            if (m_FullViewInfo != null)
            {
                int n = pmInformWallManager.LeaveFullViewMode();
                if (n == 0)
                {
                    m_FullViewInfo = null;
                }

                // The close image hides even when leaving full view fails, and m_FullViewInfo then
                // stays set.
                imClose.Visibility = Visibility.Collapsed;
                return;
            }
            NSInformViewInformManaged viewInformRecord = m_dicViewBorders[m_BorderClose];

            if (testViewEnable)
            {
                pmInformWallManager.EnableView(viewInformRecord.ID, false);
                testViewEnable = false;
            }
            else
            {
                pmInformWallManager.EnableView(viewInformRecord.ID, true);
                testViewEnable = true;
            }

            imClose.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Sets whether mouse events pass through the window.
        /// 解决点击overlaywindow后充许OverlayWindow及其控件屏蔽底层窗口的鼠标事件,
        /// 但wpf机制本身是可以再次点击OverlayWindow使它获得焦点。
        /// </summary>
        /// <param name="bIgnore"></param>
        public void IgnoreMouseEvent(bool bIgnore)
        {
            var helper = new WindowInteropHelper((Window)(this));
            int exStyle = (int)TalviVel.User32Api.GetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            if (bIgnore)
            {
                exStyle |= (int)ExtendedWindowStyles.WS_EX_TRANSPARENT;
                TalviVel.User32Api.SetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
            }
            else
            {
                exStyle &= ~(int)ExtendedWindowStyles.WS_EX_TRANSPARENT;
                TalviVel.User32Api.SetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
            }
        }

       
    }
}
