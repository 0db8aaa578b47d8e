/*
 * Drives the overlay's mouse-reachable controls: edge hot zones that reveal an attendee list and a
 * timed information bar, a draggable action menu that expands into shortcut images, and the
 * handlers for the conference, annotator and backchannel shortcuts. Attendee list entries are
 * created when joiners enter or when the mode switches to grid or auto control. Each entry also
 * waits in m_UnvisualAttendeeInfosInListBox until the ListBox generates its container, and then a
 * JoinerPreviewer is started on the entry's cvPreview canvas. Scrolling starts previews for
 * entries with realized containers and stops the rest, while leaving joiners and list cleanup stop
 * and release previewers. Conference mode changes attach or detach the hot-zone and list handlers,
 * so the hot zones show the list in grid and auto control but not after a switch to free control.
 * Shortcut images are swapped between normal, _O hover and _P pressed files under
 * InitWindow.UiFolder, mostly gated by the matching _Enable flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Interop;

namespace DraveRia
{
    #region usings for host service and GUI
    using System.Security.Principal;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NSSModel;
    using PeerMedia;
    using System.Windows.Media.Effects;
    #endregion

    /// <summary>
    /// Summary description for OverlayWindow
    /// </summary>
    public partial class OverlayWindow : Window, IPMOperationExecutor
    {
        /// <summary>
        /// Docks the attendee list to the left edge, then reveals it only if it is hidden. The
        /// alignment is set before the visibility check, so entering the left zone while the list
        /// is already shown from the right moves it across without refreshing its play buttons;
        /// updateAttendeeListPlayButton runs only when the list goes from hidden to visible.
        /// </summary>
        private void brLefHotZone_MouseEnter(object sender, MouseEventArgs e)
        {
            AttendeeList.HorizontalAlignment = HorizontalAlignment.Left;
            if (AttendeeList.IsVisible)
            {
                return;
            }
            AttendeeList.Visibility = Visibility.Visible;
            updateAttendeeListPlayButton();
        }

        /// <summary>
        /// Tick handler for m_LeftHotZone_Timer: stops the timer and clears the field so a single
        /// start produces a single tick, then collapses the attendee list. The null check keeps it
        /// from throwing if the field was already cleared.
        /// </summary>
        private void LeftHotZone_Timeout(object sender, EventArgs e)
        {
            if (m_LeftHotZone_Timer != null)
            {
                m_LeftHotZone_Timer.Stop();
                m_LeftHotZone_Timer = null;
            }
            AttendeeList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Mirror of the left hot zone handler: the list docks to the right edge and its play
        /// buttons are refreshed only when it goes from hidden to visible.
        /// </summary>
        private void brRightHotZone_MouseEnter(object sender, MouseEventArgs e)
        {
            AttendeeList.HorizontalAlignment = HorizontalAlignment.Right;
            if (AttendeeList.IsVisible) {
                return;
            }
            AttendeeList.Visibility = Visibility.Visible;
            updateAttendeeListPlayButton();
        }

        /// <summary>
        /// The joiner count label is refreshed on every hover, but the bar itself, the router and
        /// address fields, the leave-full-view image and the joiner names are shown only when
        /// m_dicViewBorders has at least one entry; with no views the updated count stays hidden.
        /// </summary>
        private void brBottomHotZone_MouseEnter(object sender, MouseEventArgs e)
        {

            imInfoBarJoinerCount.Content = m_Service.Joiners.Count;
            // Counts entries by enumerating the dictionary; only zero versus non-zero matters
            // here.
            Int32 iViewCount = 0;
            foreach (KeyValuePair<Border, NSInformViewInformManaged> kvp in m_dicViewBorders)
            {
                iViewCount++;
            }
            if (iViewCount > 0)
            {
                // Router and IP text come from static fields of whichever standby window exists,
                // with m_StandbyWin checked first; if neither exists the labels keep their
                // previous text.
                if (InitWindow.m_StandbyWin != null)
                {
                    imInfoBarConnectRouter.Text = StandbyWindow.m_CurrentConnectRouter;
                    imInfoBarIPAddress.Content = StandbyWindow.m_CurrentIPAddress;
                }
                else if (InitWindow.m_StandbyWinNewi3 != null)
                {
                    imInfoBarConnectRouter.Text = StandbyWindowNewi3.m_CurrentConnectRouter;
                    imInfoBarIPAddress.Content = StandbyWindowNewi3.m_CurrentIPAddress;
                }
                brInformationBar.Visibility = Visibility.Visible;

                //show leave full view image
                if (m_FullViewInfo != null)
                {
                    // Finds the border whose view info is the full-view entry and shows its
                    // leave-full-view image. The loop stops at that border either way, even when
                    // its template has no element of that name.
                    foreach (KeyValuePair<Border, NSInformViewInformManaged> kvp in m_dicViewBorders)
                    {
                        if (kvp.Value == m_FullViewInfo)
                        {
                            Border borderParent = kvp.Key;
                            Image imLeaveFullView = (Image)borderParent.FindName("imBorderLeaveFullView");
                            if (imLeaveFullView == null)
                            {
                                break;
                            }
                            imLeaveFullView.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                }

                //show name of joiner on each view border
                BindJoinerNametoBorder();
                // With names bound by BindJoinerNametoBorder above, each border's
                // JoinerNameViewbox is made visible; borders without that element are skipped.
                foreach (KeyValuePair<Border, NSInformViewInformManaged> kvp in m_dicViewBorders)
                {
                    Border borderParent = kvp.Key;
                    Viewbox viewboxJoinerName = (Viewbox)borderParent.FindName("JoinerNameViewbox");
                    if (viewboxJoinerName != null)
                        viewboxJoinerName.Visibility = Visibility.Visible;
                }

                // Any running hide timer is stopped and replaced, so the three-second countdown
                // restarts from the latest hover. Example: entering at 0 s and again at 2 s hides
                // the bar at 5 s, not at 3 s.
                if (m_BottomHotZone_Timer != null)
                {
                    m_BottomHotZone_Timer.Stop();
                }
                m_BottomHotZone_Timer = new DispatcherTimer();
                m_BottomHotZone_Timer.Tick += new EventHandler(brBottomHotZone_Timeout);
                m_BottomHotZone_Timer.Interval = new TimeSpan(0, 0, 3);
                m_BottomHotZone_Timer.Start();
            }
        }

        /// <summary>
        /// Undoes the bottom hover display: stops and drops the timer so it ticks once, collapses
        /// the information bar, hides the leave-full-view image on the full-view border and
        /// collapses every joiner name. The field still refers to the timer that ticked, because a
        /// new hover stops the old timer before replacing it and a stopped DispatcherTimer does not
        /// tick.
        /// </summary>
        private void brBottomHotZone_Timeout(object sender, EventArgs e)
        {
            m_BottomHotZone_Timer.Stop();
            m_BottomHotZone_Timer = null;

            brInformationBar.Visibility = Visibility.Collapsed;

            //hide leave full view image
            if (m_FullViewInfo != null)
            {
                foreach (KeyValuePair<Border, NSInformViewInformManaged> kvp in m_dicViewBorders)
                {
                    if (kvp.Value == m_FullViewInfo)
                    {
                        Border borderParent = kvp.Key;
                        Image imLeaveFullView = (Image)borderParent.FindName("imBorderLeaveFullView");
                        if (imLeaveFullView == null)
                        {
                            break;
                        }
                        imLeaveFullView.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }

            //hide name of joiner on each viewer border
            foreach (KeyValuePair<Border, NSInformViewInformManaged> kvp in m_dicViewBorders)
            {
                Border borderParent = kvp.Key;
                Viewbox viewboxJoinerName = (Viewbox)borderParent.FindName("JoinerNameViewbox");
                if (viewboxJoinerName != null)
                    viewboxJoinerName.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// remove the leaving joiner from the attendee list
        /// </summary>
        /// <param name="JoinerID"></param>
        private void OnJoinerLeaving(object Sender, string JoinerID)
        {
            // Shortcut images are refreshed before the list lookup, so they update even when the
            // leaving joiner has no list entry, as in free control mode where OnJoinersEntered
            // creates none.
            UpdateActionShortCutImg();

            AttendeeInfoForListBox item = null;
            Boolean bFind = false;
            // Linear search matching each entry's JoinerName to the leaving ID; item keeps the
            // match after the break. If nothing matches, the method returns without touching the
            // list.
            foreach (object it in AttendeeList.Items)
            {
                item = it as AttendeeInfoForListBox;
                if (item.JoinerName == JoinerID)
                {
                    bFind = true;
                    break;
                }
            }
            if (!bFind)
            {
                return;
            }
            // The previewer is stopped and released before the entry leaves Items so its preview
            // output ends with it; the joiner reference is cleared as well.
            if (item.JoinerPreviewer != null)
            {
                item.JoinerPreviewer.StopPreview();
                item.JoinerPreviewer = null;
            }
            item.Joiner = null;
            AttendeeList.Items.Remove(item);
        }

        /// <summary>
        /// Shortcut images refresh once at least one joiner is present. A list entry is created
        /// only in grid or auto control mode, and it is also queued in
        /// m_UnvisualAttendeeInfosInListBox because its ListBoxItem does not exist yet; the preview
        /// is bound later, when the generator reports ContainersGenerated. The feature-status
        /// handler is attached in every mode.
        /// </summary>
        private void OnJoinersEntered(object Sender, NSSHostJoiner info)
        {
            if (m_Service.Joiners.Count >= 1)
            {
                UpdateActionShortCutImg();
            }

            if ((m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_GRID_CONTROL) || (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_AUTO_CONTROL))
            {
                AttendeeInfoForListBox item = new AttendeeInfoForListBox();
                item.JoinerName = info.JoinerID;
                item.Joiner = info;
                m_UnvisualAttendeeInfosInListBox.Add(item);
                AttendeeList.Items.Add(item);
            }
            info.FeatureStatusChanged += m_FeatureStatusChangedHandler;
        }

        /// <summary>
        /// Runs on each generator status change but acts only at ContainersGenerated. It iterates a
        /// copy because entries are removed from the pending list inside the loop, which would
        /// throw if done on the list being enumerated. Entries whose container still cannot be
        /// found stay pending for the next generation pass.
        /// </summary>
        private void OnAttendeeListBoxGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (AttendeeList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                List<AttendeeInfoForListBox> items = new List<AttendeeInfoForListBox>(m_UnvisualAttendeeInfosInListBox);
                foreach (AttendeeInfoForListBox item in items)
                {
                    Boolean bBinded = BindCanvasFromAttendeeList(item);
                    if (bBinded)
                    {
                        m_UnvisualAttendeeInfosInListBox.Remove(item);
                    }
                }
            }

        }

        /// <summary>
        /// Find the visual from the parent
        /// </summary>
        /// <typeparam name="childItem"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Depth-first search: each child is tested, and if it is not the wanted type its whole
            // subtree is searched before the next sibling. The first match in that order is
            // returned, or null when nothing below obj matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Clicking a play image runs the same path as double-clicking the list, passing null for
        /// both sender and event args.
        /// </summary>
        private void AttendeeList_PlayButtonClick(object sender, MouseButtonEventArgs e)
        {
            AttendeeList_MouseDoubleClick(null, null);
        }

        /// <summary>
        /// Returns the imPlay element of an entry, or null when the entry has no generated
        /// container or no ContentPresenter. The lookup chain goes from the item to its ListBoxItem
        /// via the generator, then to the ContentPresenter inside it, then to the named element
        /// resolved within the template instance applied to that presenter.
        /// </summary>
        private Image FindPlayButtonFromAttendeeList(AttendeeInfoForListBox item)
        {
            ListBoxItem coreItem = AttendeeList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (coreItem == null)
            {
                return null;
            }

            ContentPresenter visualItem = FindVisualChild<ContentPresenter>(coreItem);
            if (visualItem == null)
            {
                return null;
            }

            DataTemplate myDataTemplate = visualItem.ContentTemplate;
            Image imPlay = (Image)myDataTemplate.FindName("imPlay", visualItem);
            return imPlay;
        }

        /// <summary>
        /// Readies one list entry: sets the preview canvas background and play image, hooks the
        /// play click, then creates and starts a JoinerPreviewer for the entry's joiner. False is
        /// returned when the container or presenter is missing or the previewer fails Init, and the
        /// caller then keeps the entry pending for a later pass; true means the previewer is stored
        /// on the entry and started.
        /// </summary>
        private Boolean BindCanvasFromAttendeeList(AttendeeInfoForListBox item)
        {
            ListBoxItem coreItem = AttendeeList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (coreItem == null)
            {
                return false;
            }

            ContentPresenter visualItem = FindVisualChild<ContentPresenter>(coreItem);
            if (visualItem == null)
            {
                return false;
            }

            DataTemplate myDataTemplate = visualItem.ContentTemplate;
            ImageCanvas canvas = (ImageCanvas)myDataTemplate.FindName("cvPreview", visualItem);
            // Image paths are built by appending file names to InitWindow.UiFolder, which must
            // yield an absolute URI.
            Uri uriImageSource = new Uri(InitWindow.UiFolder + "PreViewImage.png", UriKind.Absolute);
            ImageSource imageSourceBackGround = new BitmapImage(uriImageSource);
            canvas.CanvasImageSource = imageSourceBackGround;

            Uri uriPlayImageSource = new Uri(InitWindow.UiFolder + "admin_preview_play.png", UriKind.Absolute);
            ImageSource imageSourcePlay = new BitmapImage(uriPlayImageSource);
            Image imPlay = (Image)myDataTemplate.FindName("imPlay", visualItem);
            imPlay.Source = imageSourcePlay;
            imPlay.MouseLeftButtonDown += new MouseButtonEventHandler(this.AttendeeList_PlayButtonClick);
            if (canvas == null)
            {
                return false;
            }
            // The previewer is built from the joiner's ID, the PM system's player and the joiner's
            // JoinerPBC; a failed Init is logged and nothing is stored on the entry.
            JoinerPreviewer previewer = new JoinerPreviewer(item.Joiner.JoinerID, m_Service.GetPMSystem().m_PMPlayer, item.Joiner.JoinerPBC);
            Boolean bInit = previewer.Init();
            if (!bInit)
            {
                previewer = null;
                PMSystem.OutputDebugMessage("Create joiner previewer failed");
                return false;
            }
            // Storing the running previewer on the entry lets leave, cleanup and scroll handling
            // stop or restart it later.
            item.JoinerPreviewer = previewer;
            previewer.StartPreview(canvas, 0, m_PreviewRefreshInterval);

            return true;
        }

        /// <summary>
        /// Same lookup chain as FindPlayButtonFromAttendeeList but for cvPreview; a null result
        /// means the entry currently has no generated container, which AttendeeListScrollChanged
        /// treats as not visible.
        /// </summary>
        private ImageCanvas FindCanvasFromAttendeeList(AttendeeInfoForListBox item)
        {
            ListBoxItem coreItem = AttendeeList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (coreItem == null)
            {
                return null;
            }

            ContentPresenter visualItem = FindVisualChild<ContentPresenter>(coreItem);
            if (visualItem == null)
            {
                return null;
            }

            DataTemplate myDataTemplate = visualItem.ContentTemplate;
            ImageCanvas canvas = (ImageCanvas)myDataTemplate.FindName("cvPreview", visualItem);

            return canvas;
        }

        /// <summary>
        /// Keeps previews running only for entries that currently have a generated container. For
        /// each entry with a canvas, a missing previewer is created and started, or a stopped one
        /// restarted; entries without a canvas have a running previewer stopped but kept for reuse.
        /// Entries with a canvas are collected into m_CurrentVisualAttendee. A failed Init logs and
        /// returns at once, skipping later entries and the final assignment.
        /// </summary>
        private void AttendeeListScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            List<AttendeeInfoForListBox> atendeeitems = new List<AttendeeInfoForListBox>();
            foreach (AttendeeInfoForListBox item in AttendeeList.Items)
            {
                ImageCanvas canvas = FindCanvasFromAttendeeList(item);
                if (canvas != null)
                {
                    if (item.JoinerPreviewer == null)
                    {
                        JoinerPreviewer previewer = new JoinerPreviewer(item.Joiner.JoinerID, m_Service.GetPMSystem().m_PMPlayer, item.Joiner.JoinerPBC);
                        Boolean bInit = previewer.Init();
                        if (!bInit)
                        {
                            previewer = null;
                            PMSystem.OutputDebugMessage("Create joiner previewer failed");
                            return;
                        }
                        item.JoinerPreviewer = previewer;
                        previewer.StartPreview(canvas, 0, m_PreviewRefreshInterval);
                    }
                    else
                    {
                        if (!item.JoinerPreviewer.isPreviewRunning())
                        {
                            item.JoinerPreviewer.StartPreview(canvas, 0, m_PreviewRefreshInterval);
                        }
                    }
                    atendeeitems.Add(item);
                }
                else
                {
                    if ((item.JoinerPreviewer != null) && (item.JoinerPreviewer.isPreviewRunning()))
                    {
                        item.JoinerPreviewer.StopPreview();
                    }
                }
                // The previously stored list is cleared and dropped on the first iteration; later
                // iterations find the field null. With no entries the loop body never runs and the
                // old list is replaced without being cleared.
                if (m_CurrentVisualAttendee != null)
                {
                    m_CurrentVisualAttendee.Clear();
                    m_CurrentVisualAttendee = null;
                }
            }
            m_CurrentVisualAttendee = atendeeitems;
        }
        /// <summary>
        /// Collects every descendant of type T under parent, in depth-first order, into a new list.
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, visualCollection);
            return visualCollection;
        }
        /// <summary>
        /// Recursive helper: a child of type T is added and its own subtree is not searched, so a T
        /// nested inside another T is not collected; other children are searched in turn. Example:
        /// for Grid &gt; Border &gt; (Image, Border &gt; Image) with T = Border, only the outer
        /// Border is returned.
        /// </summary>
        static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                var visual = VisualTreeHelper.GetChild(parent, i);
                if (visual is T)
                {
                    visualCollection.Add(visual as T);
                }
                else if (visual != null)
                {
                    GetVisualChildCollection(visual, visualCollection);
                }
            }
        }
        /// <summary>
        /// Creates an entry for every joiner currently in m_Service.Joiners, whose values are cast
        /// to NSSHostJoiner. Each entry also joins the pending list so its preview is bound once
        /// its container is generated.
        /// </summary>
        private void AddJoinersToAttendeeList()
        {
            foreach (KeyValuePair<string, object> kvp in m_Service.Joiners)
            {
                NSSHostJoiner info = (NSSHostJoiner)kvp.Value;
                AttendeeInfoForListBox item = new AttendeeInfoForListBox();
                item.JoinerName = info.JoinerID;
                item.Joiner = info;
                m_UnvisualAttendeeInfosInListBox.Add(item);
                AttendeeList.Items.Add(item);
            }
        }

        /// <summary>
        /// Empties the list in order: pending entries are forgotten first, every previewer is
        /// stopped and released, joiner references are cleared, and only then are Items removed, so
        /// no previewer keeps running for an entry that has left the list.
        /// </summary>
        private void CleanAttendeeList()
        {
            m_UnvisualAttendeeInfosInListBox.Clear();
            AttendeeInfoForListBox item = null;
            foreach (object it in AttendeeList.Items)
            {
                item = it as AttendeeInfoForListBox;
                if (item.JoinerPreviewer != null)
                {
                    item.JoinerPreviewer.StopPreview();
                    item.JoinerPreviewer = null;
                }
                item.Joiner = null;
            }
            AttendeeList.Items.Clear();
        }

        /// <summary>
        /// Applies a new conference control mode to the overlay. Grid and auto control enable
        /// document sharing, attach the hot-zone and list handlers, fill the attendee list and set
        /// the standby background; auto control also disables the conference shortcut. Free control
        /// detaches the same handlers, empties and hides the list and sets the background. Any
        /// other value changes nothing.
        /// </summary>
        private void OnConferenceControlModeChanged(object Sender, int oldValue, int newValue)
        {
            // moderator mode
            if (newValue == NSSConferenceControlMode.MODE_GRID_CONTROL)
            {
                imDocumentShareAction_Enable = true;
                // These handlers are what let the edge zones reveal the attendee list; the
                // free-control branch removes them again.
                brLefHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brLefHotZone_MouseEnter);
                brRightHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brRightHotZone_MouseEnter);
                AttendeeList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.AttendeeList_SelectionChanged);
                AttendeeList.MouseDoubleClick += new MouseButtonEventHandler(this.AttendeeList_MouseDoubleClick);
                AddJoinersToAttendeeList();
                // if the conference mode change from basic to moderator, display conference mode icon first
                UpdateActionShortCutImg();
                if (InitWindow.m_StandbyWin != null)
                {
                    InitWindow.m_StandbyWin.SetBackgroundMode(NSSConferenceControlMode.MODE_GRID_CONTROL);
                }
                else if (InitWindow.m_StandbyWinNewi3 != null)
                {
                    InitWindow.m_StandbyWinNewi3.SetBackgroundMode(NSSConferenceControlMode.MODE_GRID_CONTROL);
                }

            } // annotator mode
            else if (newValue == NSSConferenceControlMode.MODE_AUTO_CONTROL)
            {
                // Auto control differs from grid control by switching the conference shortcut off
                // before the shortcut images are refreshed.
                imDocumentShareAction_Enable = true;
                imConferenceAction_Enable = false;
                // if the conference mode change from basic to moderator, display conference mode icon first
                UpdateActionShortCutImg();
                brLefHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brLefHotZone_MouseEnter);
                brRightHotZone.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brRightHotZone_MouseEnter);
                AttendeeList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.AttendeeList_SelectionChanged);
                AttendeeList.MouseDoubleClick += new MouseButtonEventHandler(this.AttendeeList_MouseDoubleClick);
                AddJoinersToAttendeeList();
                UpdateActionShortCutImg();
                if (InitWindow.m_StandbyWin != null)
                {
                    InitWindow.m_StandbyWin.SetBackgroundMode(NSSConferenceControlMode.MODE_AUTO_CONTROL);
                }
                else if (InitWindow.m_StandbyWinNewi3 != null)
                {
                    InitWindow.m_StandbyWinNewi3.SetBackgroundMode(NSSConferenceControlMode.MODE_AUTO_CONTROL);
                }
            } // basic mode
            else if (newValue == NSSConferenceControlMode.MODE_FREE_CONTROL)
            {
                imDocumentShareAction_Enable = false;
                // Removal with a newly constructed delegate works because delegate equality
                // compares target and method rather than instance.
                brLefHotZone.MouseEnter -= new System.Windows.Input.MouseEventHandler(this.brLefHotZone_MouseEnter);
                brRightHotZone.MouseEnter -= new System.Windows.Input.MouseEventHandler(this.brRightHotZone_MouseEnter);
                AttendeeList.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.AttendeeList_SelectionChanged);
                AttendeeList.MouseDoubleClick -= new MouseButtonEventHandler(this.AttendeeList_MouseDoubleClick);
                CleanAttendeeList();
                AttendeeList.Visibility = Visibility.Collapsed;

                // When no view remains, the shortcut flags are reset for free control: stop-all,
                // backchannel and document share off, annotator and settings on, and the
                // conference shortcut on only if m_bConferenceMode_Enable allows it. With views
                // still present the flags are left as they were.
                Int32 iViewCount = 0;
                foreach (KeyValuePair<Border, NSInformViewInformManaged> kvp in m_dicViewBorders)
                {
                    iViewCount++;
                }
                if (iViewCount == 0)
                {
                    // disable stop all button 
                    imStopAllAction_Enable = false;
                    imAnnotatorAction_Enable = true;
                    if (m_bConferenceMode_Enable)
                    {
                        imConferenceAction_Enable = true;
                    }
                    // disable sfb backchannel option
                    imEnableUsbBackChannelAction_Enable = false;
                    // if the conference mode change from moderator to basic, display conference mode icon first
                    imDocumentShareAction_Enable = false;
                    imSetting_Enable = true;

                    UpdateActionShortCutImg();
                }

                if (InitWindow.m_StandbyWin != null)
                {
                    InitWindow.m_StandbyWin.SetBackgroundMode(NSSConferenceControlMode.MODE_FREE_CONTROL);
                }
                else if (InitWindow.m_StandbyWinNewi3 != null)
                {
                    InitWindow.m_StandbyWinNewi3.SetBackgroundMode(NSSConferenceControlMode.MODE_FREE_CONTROL);
                }
            }
        }

        /// <summary>
        /// The hover image for the action menu is swapped only when m_StandbyWinNewi3 exists;
        /// otherwise the image stays as is.
        /// </summary>
        private void imActionMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (InitWindow.m_StandbyWinNewi3 != null)
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ActionMenu_o.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imActionMenu.Source = imageSource;
            }
        }

        /// <summary>
        /// Restores the normal action menu image under the same m_StandbyWinNewi3 condition as the
        /// hover handler.
        /// </summary>
        private void imActionMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (InitWindow.m_StandbyWinNewi3 != null)
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ActionMenu.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imActionMenu.Source = imageSource;
            }
        }

        /// <summary>
        /// Begins a possible drag of the action group: records the grab offset inside brActionGroup
        /// for StandbyMouseMove, the pointer position in the window for the click test on
        /// button-up, and a flag that a click is in progress.
        /// </summary>
        private void imActionMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bDragActionMenuStart = true;
            m_pointInActionGroup = Mouse.GetPosition(brActionGroup);
            m_StartPointInOverlayWindow = Mouse.GetPosition(this);
            m_bActionMenuSingleClicking = true;
        }

        /// <summary>
        /// Ends a drag or treats the press as a click, and acts only after a matching button-down
        /// on the menu image; both flags are cleared before the click test so the drag ends either
        /// way.
        /// </summary>
        private void imActionMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // when action menu is clicking, if double click the buttons, graph link error. 
            if (!m_bActionMenuSingleClicking)
            {
                return;
            }
            m_bDragActionMenuStart = false;
            m_bActionMenuSingleClicking = false;

            //skip expand when moved the menu
            Point curPoint = Mouse.GetPosition(this);
            // The menu toggles only when the pointer is at exactly the same window position as on
            // button-down; a move of even one unit counts as a drag and leaves the menu unchanged.
            if (curPoint != m_StartPointInOverlayWindow)
            {
                return;
            }
            // Collapsing hides every shortcut and both circles regardless of their visible flags;
            // expanding shows each shortcut only if its _Visible flag is set, while the two
            // circles always appear.
            if (m_bActionMenuExpand)
            {
                // hide
                imConferenceAction.Visibility = Visibility.Collapsed;
                imAnnotatorAction.Visibility = Visibility.Collapsed;
                imEnableUsbBackChannelAction.Visibility = Visibility.Collapsed;
                imDocumentShareAction.Visibility = Visibility.Collapsed;
                imStopAllAction.Visibility = Visibility.Collapsed;
                imMin.Visibility = Visibility.Collapsed;
                imSetting.Visibility = Visibility.Collapsed;
                imCloseApp.Visibility = Visibility.Collapsed;
                imButtoncircle.Visibility = Visibility.Collapsed;
                imActioncircle.Visibility = Visibility.Collapsed;
                m_bActionMenuExpand = false;
            }
            else
            {
                // show
                if (imConferenceAction_Visible)
                {
                    imConferenceAction.Visibility = Visibility.Visible;
                }
                if (imAnnotatorAction_Visible)
                {
                    imAnnotatorAction.Visibility = Visibility.Visible;
                }
                if (imEnableUsbBackChannelAction_Visible)
                {
                    imEnableUsbBackChannelAction.Visibility = Visibility.Visible;
                }
                if (imDocumentShareAction_Visible)
                {
                    imDocumentShareAction.Visibility = Visibility.Visible;
                }
                if (imStopAllAction_Visible)
                {
                    imStopAllAction.Visibility = Visibility.Visible;
                }
                if (imMin_Visible)
                {
                    imMin.Visibility = Visibility.Visible;
                }
                if (imSetting_Visible)
                {
                    imSetting.Visibility = Visibility.Visible;
                }
                if (imCloseApp_Visible)
                {
                    imCloseApp.Visibility = Visibility.Visible;
                }
                imButtoncircle.Visibility = Visibility.Visible;
                imActioncircle.Visibility = Visibility.Visible;
                m_bActionMenuExpand = true;
            }
        }

        /// <summary>
        /// While a menu drag is active, moves the action group so the grab point stays under the
        /// pointer. Alignment is forced to left and top so Margin acts as an offset from the
        /// window's top-left corner. Example: grabbed at (20, 10) inside the group with the pointer
        /// now at (300, 200) gives Margin Left 280, Top 190.
        /// </summary>
        private void StandbyMouseMove(object sender, MouseEventArgs e)
        {
            if (m_bDragActionMenuStart)
            {
                Point curPoint = Mouse.GetPosition(this);
                Thickness br = brActionGroup.Margin;
                br.Top = curPoint.Y - m_pointInActionGroup.Y;
                br.Left = curPoint.X - m_pointInActionGroup.X;
                brActionGroup.Margin = br;
                brActionGroup.HorizontalAlignment = HorizontalAlignment.Left;
                brActionGroup.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// When m_bWindowHandleMouseEvent is set, a double-click moves the action group so the
        /// centre of the menu image lands on the pointer. Example: image margin Left 10, Top 10,
        /// size 40 x 40, double-click at (500, 400) gives Margin Left 500 - 30 = 470 and Top 400 -
        /// 30 = 370.
        /// </summary>
        private void OverlayWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!m_bWindowHandleMouseEvent)
            {
                return;
            }
            Point curPoint = Mouse.GetPosition(this);
            Thickness br = brActionGroup.Margin;
            br.Top = curPoint.Y - (imActionMenu.Margin.Top + imActionMenu.Height / 2);
            br.Left = curPoint.X - (imActionMenu.Margin.Left + imActionMenu.Width / 2);
            brActionGroup.Margin = br;
            brActionGroup.HorizontalAlignment = HorizontalAlignment.Left;
            brActionGroup.VerticalAlignment = VerticalAlignment.Top;
        }

        private void OverlayWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_bWindowHandleMouseEvent)
            {
                return;
            }

            int count = e.ClickCount;
            if (count == 1)
            {
                // single click 
                return;
            }
        }

        /// <summary>
        /// Hover image for the conference shortcut, only while it is enabled: in free control mode
        /// the ConferenceDisable_O image, in any other mode the ConferenceEnable_O image.
        /// </summary>
        private void imConferenceAction_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imConferenceAction_Enable)
            {
                Uri uri = null;
                if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL)
                {
                    // onmouse enter when basic mode, it is to show conference enable
                    uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ConferenceDisable_O.png", UriKind.Absolute);
                }
                else
                {
                    // onmouse enter when moderator mode, it is to show conference disable
                    uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ConferenceEnable_O.png", UriKind.Absolute);
                }

                ImageSource imageSource = new BitmapImage(uri);
                imConferenceAction.Source = imageSource;
            }
        }

        /// <summary>
        /// Restores the non-hover image and sets the tooltip for the current mode: free control
        /// uses the Disable image and the basic tooltip, every other mode the Enable image and the
        /// moderator tooltip. Nothing changes while the shortcut is disabled.
        /// </summary>
        private void imConferenceAction_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imConferenceAction_Enable)
            {
                if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL)
                {
                    // onmouse leave when basic mode, it is to show conference enable
                    Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ConferenceDisable.png", UriKind.Absolute);
                    ImageSource imageSource = new BitmapImage(uri);
                    imConferenceAction.Source = imageSource;
                    imConferenceAction.ToolTip = imConferenceAction_Tip_Basic;
                }
                else
                {
                    // onmouse leave when moderator mode, it is to show conference disable
                    Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ConferenceEnable.png", UriKind.Absolute);
                    ImageSource imageSource = new BitmapImage(uri);
                    imConferenceAction.Source = imageSource;
                    imConferenceAction.ToolTip = imConferenceAction_Tip_Moderator;
                }
            }
        }

        /// <summary>
        /// Toggles between free and grid control through m_Service and sets the standby window
        /// background right away, showing the pressed image that matches the mode being left. In
        /// auto control a click changes nothing, and nothing happens while the shortcut is
        /// disabled.
        /// </summary>
        private void imConferenceAction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imConferenceAction_Enable)
            {
                if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_FREE_CONTROL)
                {
                    // if it is in basic mode, then change mode to moderator
                    Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ConferenceDisable_P.png", UriKind.Absolute);
                    ImageSource imageSource = new BitmapImage(uri);
                    imConferenceAction.Source = imageSource;
                    m_Service.SetConferenceControlMode(NSSConferenceControlMode.MODE_GRID_CONTROL);
                    if (InitWindow.m_StandbyWin != null)
                    {
                        InitWindow.m_StandbyWin.SetBackgroundMode(NSSConferenceControlMode.MODE_GRID_CONTROL);
                    }
                    else if (InitWindow.m_StandbyWinNewi3 != null)
                    {
                        InitWindow.m_StandbyWinNewi3.SetBackgroundMode(NSSConferenceControlMode.MODE_GRID_CONTROL);
                    }
                }
                else if (m_Service.ConferenceControlMode == NSSConferenceControlMode.MODE_GRID_CONTROL)
                {
                    // if it is in moderator mode, then change mode to basic
                    Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\ConferenceEnable_P.png", UriKind.Absolute);
                    ImageSource imageSource = new BitmapImage(uri);
                    imConferenceAction.Source = imageSource;
                    m_Service.SetConferenceControlMode(NSSConferenceControlMode.MODE_FREE_CONTROL);
                    if (InitWindow.m_StandbyWin != null)
                    {
                        InitWindow.m_StandbyWin.SetBackgroundMode(NSSConferenceControlMode.MODE_FREE_CONTROL);
                    }
                    else if (InitWindow.m_StandbyWinNewi3 != null)
                    {
                        InitWindow.m_StandbyWinNewi3.SetBackgroundMode(NSSConferenceControlMode.MODE_FREE_CONTROL);
                    }
                }
            }
        }

        /// <summary>
        /// Annotator hover image, swapped only while the annotator shortcut is enabled.
        /// </summary>
        private void imAnnotatorAction_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imAnnotatorAction_Enable)
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\Annotator_O.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imAnnotatorAction.Source = imageSource;
            }
        }

        /// <summary>
        /// Restores the normal annotator image under the same enable condition as the hover
        /// handler.
        /// </summary>
        private void imAnnotatorAction_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imAnnotatorAction_Enable)
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\Annotator.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imAnnotatorAction.Source = imageSource;
            }
        }

        /// <summary>
        /// Shows the pressed image, then starts the annotator and shows it only if Start reports
        /// success.
        /// </summary>
        private void imAnnotatorAction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imAnnotatorAction_Enable)
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\Annotator_P.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imAnnotatorAction.Source = imageSource;
                Boolean bStarted = m_AnnotatorContrl.Start();
                if (bStarted)
                {
                    m_AnnotatorContrl.Show();
                }
            }
        }

        /// <summary>
        /// Calls ShowWindowAsync on the given process's main window handle with show command 1,
        /// then SetForegroundWindow on the same handle.
        /// </summary>
        public static void HandleRunningInstance(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, 1);
            SetForegroundWindow(instance.MainWindowHandle);
        }

        /// <summary>
        /// When the backchannel shortcut is enabled, the BackchannelEnable_O or
        /// BackchannelDisable_O image follows m_bBackChannelEnable; when it is disabled, the gray
        /// image is shown whatever the backchannel state.
        /// </summary>
        private void imEnableUsbBackChannelAction_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imEnableUsbBackChannelAction_Enable)
            {
                Uri uri = null;
                if (m_bBackChannelEnable)
                {
                    // onmouse enter when sfb backchannel is enabled, show enable icon
                    uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelEnable_O.png", UriKind.Absolute);
                }
                else
                {
                    // onmouse enter when sfb backchannel is disabled, show disable icon
                    uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelDisable_O.png", UriKind.Absolute);
                }
                ImageSource imageSource = new BitmapImage(uri);
                imEnableUsbBackChannelAction.Source = imageSource;
            }
            else
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelEnable_gray.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imEnableUsbBackChannelAction.Source = imageSource;
            }
        }

        /// <summary>
        /// Mirror of the hover handler for leaving: restores the matching non-hover image and, only
        /// while the shortcut is enabled, sets the active or inactive tooltip; a disabled shortcut
        /// gets the gray image and keeps its current tooltip.
        /// </summary>
        private void imEnableUsbBackChannelAction_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imEnableUsbBackChannelAction_Enable)
            {
                if (m_bBackChannelEnable)
                {
                    // onmouse leave when sfb backchannel is enabled, show enable icon
                    Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelEnable.png", UriKind.Absolute);
                    ImageSource imageSource = new BitmapImage(uri);
                    imEnableUsbBackChannelAction.Source = imageSource;
                    imEnableUsbBackChannelAction.ToolTip = imEnableUsbBackChannelAction_Tip_Active;
                }
                else
                {
                    // onmouse leave when sfb backchannel is disabled, show disable icon
                    Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelDisable.png", UriKind.Absolute);
                    ImageSource imageSource = new BitmapImage(uri);
                    imEnableUsbBackChannelAction.Source = imageSource;
                    imEnableUsbBackChannelAction.ToolTip = imEnableUsbBackChannelAction_Tip_Inactive;
                }
            }
            else
            {
                Uri uri = new Uri(InitWindow.UiFolder + "ActionShortCut\\BackchannelEnable_gray.png", UriKind.Absolute);
                ImageSource imageSource = new BitmapImage(uri);
                imEnableUsbBackChannelAction.Source = imageSource;
            }
        }
    }
}
