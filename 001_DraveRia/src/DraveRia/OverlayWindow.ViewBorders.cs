/*
 * Builds and manages the overlay shown over each remote view: every Border in m_dicViewBorders
 * gets a grid of initially hidden controls, is resized and placed from its view rectangle, and is
 * hidden or shown as views are released or switch between full and multi view. A "back channel" is
 * opened on the focused border by attaching mouse and key handlers once a HID operation exists for
 * its view, and closed by detaching those same handler instances. Shared state is the
 * border-to-view map, the current focus view and border, the stored back-channel delegates and the
 * joiner whose sound was resumed. Controls are found again by name through a per-border NameScope,
 * so AddButtonToBorder must run before RemoveButtonFromBorder or BindJoinerNametoBorder can find
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PeerMedia;
using NSSModel;
using System.Windows.Threading;
using Validator;
using System.Windows.Media.Animation;

namespace DraveRia
{
    /// <summary>
    /// OverlayWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OverlayWindow : Window, IPMOperationExecutor
    {
        /// <summary>
        /// Replaces the border's content with a 6-column, 5-row star grid holding three image
        /// buttons, a joiner name label and a status label, each registered by name in a new
        /// NameScope on the border so FindName on that border can find them later.
        /// </summary>
        public void AddButtonToBorder(Border objBorder)
        {
            Grid grid = new Grid();
            grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            grid.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            grid.ShowGridLines = false;
            ColumnDefinition columndef1 = new ColumnDefinition();
            ColumnDefinition columndef2 = new ColumnDefinition();
            ColumnDefinition columndef3 = new ColumnDefinition();
            ColumnDefinition columndef4 = new ColumnDefinition();
            ColumnDefinition columndef5 = new ColumnDefinition();
            ColumnDefinition columndef6 = new ColumnDefinition();

            // Column stars are 2:1:1:1:1:2, 8 in all; on an 800-pixel-wide border the columns come
            // out 200, 100, 100, 100, 100 and 200 wide.
            columndef1.Width = new GridLength(2, GridUnitType.Star);
            columndef2.Width = new GridLength(1, GridUnitType.Star);
            columndef3.Width = new GridLength(1, GridUnitType.Star);
            columndef4.Width = new GridLength(1, GridUnitType.Star);
            columndef5.Width = new GridLength(1, GridUnitType.Star);
            columndef6.Width = new GridLength(2, GridUnitType.Star);

            grid.ColumnDefinitions.Add(columndef1);
            grid.ColumnDefinitions.Add(columndef2);
            grid.ColumnDefinitions.Add(columndef3);
            grid.ColumnDefinitions.Add(columndef4);
            grid.ColumnDefinitions.Add(columndef5);
            grid.ColumnDefinitions.Add(columndef6);

            RowDefinition rowdef1 = new RowDefinition();
            RowDefinition rowdef2 = new RowDefinition();
            RowDefinition rowdef3 = new RowDefinition();
            RowDefinition rowdef4 = new RowDefinition();
            RowDefinition rowdef5 = new RowDefinition();

            // Row stars are 3:21:12:12:12, 60 in all; on a 600-pixel-high border the rows are 30,
            // 210, 120, 120 and 120 high, and the buttons sit in row 3.
            rowdef1.Height = new GridLength(3, GridUnitType.Star);
            rowdef2.Height = new GridLength(21, GridUnitType.Star);
            rowdef3.Height = new GridLength(12, GridUnitType.Star);
            rowdef4.Height = new GridLength(12, GridUnitType.Star);
            rowdef5.Height = new GridLength(12, GridUnitType.Star);

            grid.RowDefinitions.Add(rowdef1);
            grid.RowDefinitions.Add(rowdef2);
            grid.RowDefinitions.Add(rowdef3);
            grid.RowDefinitions.Add(rowdef4);
            grid.RowDefinitions.Add(rowdef5);

            // Gives this border its own name scope, so the same seven names can be registered on
            // every border without clashing; calling this again on the same border replaces the
            // earlier scope.
            System.Windows.NameScope.SetNameScope(objBorder, new System.Windows.NameScope());

            Image imBorderLeaveFullView = new Image();
            // The image is loaded from InitWindow.UiFolder by absolute URI; the three buttons all
            // start Hidden and sit in row 3 at columns 2–3, 3–4 and 1–2 respectively.
            imBorderLeaveFullView.Source = new BitmapImage(new Uri(InitWindow.UiFolder+"ZoominView" + ".png", UriKind.Absolute));
            imBorderLeaveFullView.Name = "imBorderLeaveFullView";
            Grid.SetRow(imBorderLeaveFullView, 3);
            Grid.SetColumn(imBorderLeaveFullView, 2);
            Grid.SetColumnSpan(imBorderLeaveFullView, 2);
            imBorderLeaveFullView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            imBorderLeaveFullView.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            imBorderLeaveFullView.Margin = new Thickness(0, 30, 0, 30);
            imBorderLeaveFullView.Visibility = System.Windows.Visibility.Hidden;
            // RemoveButtonFromBorder later detaches this with a new delegate of the same method;
            // that works because delegates with the same target and method compare equal.
            imBorderLeaveFullView.MouseLeftButtonDown += new MouseButtonEventHandler(imBorderLeaveFullView_MouseLeftButtonDown);
			grid.Children.Add(imBorderLeaveFullView);
			// RegisterName throws if the name already exists in the scope; the error is only
			// logged to the console and building the grid continues.
			try
			{
				NameScope.GetNameScope(objBorder).RegisterName(imBorderLeaveFullView.Name, imBorderLeaveFullView);
			}
			catch (Exception eee)
			{
				Console.WriteLine("imBorderLeaveFullView Register Name error :{0},{1}", eee.Message,eee.StackTrace.ToString());
			}

            Image imBorderStopMirror = new Image();
            imBorderStopMirror.Source = new BitmapImage(new Uri(InitWindow.UiFolder + "CloseView" + ".png", UriKind.Absolute));
			imBorderStopMirror.Name = "imBorderStopMirror";
			Grid.SetRow(imBorderStopMirror, 3);
			Grid.SetColumn(imBorderStopMirror, 3);
            Grid.SetColumnSpan(imBorderStopMirror, 2);
			imBorderStopMirror.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			imBorderStopMirror.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			imBorderStopMirror.Margin = new Thickness(0, 0, 0, 0);
			imBorderStopMirror.Visibility = System.Windows.Visibility.Hidden;
			imBorderStopMirror.MouseLeftButtonDown += new MouseButtonEventHandler(imBorderStopMirror_MouseLeftButtonDown);
			grid.Children.Add(imBorderStopMirror);
			try
			{
				NameScope.GetNameScope(objBorder).RegisterName(imBorderStopMirror.Name, imBorderStopMirror);
			}
			catch (Exception eee)
			{
                Console.WriteLine("imBorderStopMirror Register Name error :{0},{1}", eee.Message, eee.StackTrace.ToString());
			}

			Image imBorderEnterFullView = new Image();
            imBorderEnterFullView.Source = new BitmapImage(new Uri(InitWindow.UiFolder + "ZoomoutView" + ".png", UriKind.Absolute));
			imBorderEnterFullView.Name = "imBorderEnterFullView";
			Grid.SetRow(imBorderEnterFullView, 3);
			Grid.SetColumn(imBorderEnterFullView, 1);
            Grid.SetColumnSpan(imBorderEnterFullView, 2);
			imBorderEnterFullView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			imBorderEnterFullView.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			imBorderEnterFullView.Margin = new Thickness(0, 0, 0, 0);
			imBorderEnterFullView.Visibility = System.Windows.Visibility.Hidden;
			imBorderEnterFullView.MouseLeftButtonDown += new MouseButtonEventHandler(imBorderEnterFullView_MouseLeftButtonDown);
			grid.Children.Add(imBorderEnterFullView);
			try
			{
				NameScope.GetNameScope(objBorder).RegisterName(imBorderEnterFullView.Name, imBorderEnterFullView);
			}
			catch (Exception eee)
			{
                Console.WriteLine("imBorderEnterFullView Register Name error :{0},{1}", eee.Message, eee.StackTrace.ToString());
			}
			
			// JoinerName text box
			TextBox JoinerName = new TextBox();
			// Placeholder text; BindJoinerNametoBorder overwrites it with the joiner ID of the
			// view this border shows.
			JoinerName.Text = "test";
			
			JoinerName.AcceptsReturn = false;
			JoinerName.AcceptsTab = false;
			JoinerName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			JoinerName.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			JoinerName.Margin = new Thickness(0, 0, 0, 0);
			JoinerName.Visibility = System.Windows.Visibility.Visible;
			
			JoinerName.Name = "JoinerName";
			// Opaque colour with red 255, green 242 and blue 0, a yellow.
			JoinerName.Foreground = new SolidColorBrush(Color.FromArgb(255,255,242,0));
			JoinerName.IsReadOnly = true;
			JoinerName.Background = System.Windows.Media.Brushes.Transparent;
			JoinerName.BorderThickness = new Thickness(0,0,0,0);
			// Read-only, borderless, transparent and not focusable, so the box works as a label
			// and does not take keyboard focus away from the border, which receives key events
			// when the back channel is open.
			JoinerName.Focusable = false;
			
			try
			{
			    // The text box is registered under its own name even though it enters the tree
			    // only as the Viewbox child, so RemoveButtonFromBorder can find and hide it
			    // directly.
			    NameScope.GetNameScope(objBorder).RegisterName(JoinerName.Name, JoinerName);
			}
			catch(Exception joinerEXP)
			{
                Console.WriteLine("JoinerName Register Name error :{0},{1}", joinerEXP.Message,joinerEXP.StackTrace.ToString());
			}
			
			// The Viewbox scales the name to fit row 0 across all six columns; it starts Hidden,
			// so the name is not shown until something makes the Viewbox visible.
			Viewbox _JoinerNameViewbox = new Viewbox();
			_JoinerNameViewbox.VerticalAlignment = VerticalAlignment.Top;
			_JoinerNameViewbox.HorizontalAlignment = HorizontalAlignment.Left;
			_JoinerNameViewbox.Child = JoinerName;
			_JoinerNameViewbox.Visibility = Visibility.Hidden;
			_JoinerNameViewbox.Name = "JoinerNameViewbox";
            Grid.SetRow(_JoinerNameViewbox, 0);
            Grid.SetColumn(_JoinerNameViewbox, 0);
            Grid.SetColumnSpan(_JoinerNameViewbox, 6);
			grid.Children.Add(_JoinerNameViewbox);
			try
			{
				NameScope.GetNameScope(objBorder).RegisterName(_JoinerNameViewbox.Name, _JoinerNameViewbox);
			}
			catch(Exception vbExp)
			{
                Console.WriteLine("JoinerNameViewbox Register Name error :{0},{1}", vbExp.Message, vbExp.StackTrace.ToString());
			}

			// Statys info box
			TextBox StatysInfo = new TextBox();
			StatysInfo.Text = "";
			
			StatysInfo.AcceptsReturn = false;
			StatysInfo.AcceptsTab = false;
			StatysInfo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			StatysInfo.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			StatysInfo.Margin = new Thickness(0, 0, 0, 0);
			StatysInfo.Visibility = System.Windows.Visibility.Visible;
			
			// The variable is StatysInfo but the registered name is "StatusInfo", and that name is
			// what RemoveButtonFromBorder looks up.
			StatysInfo.Name = "StatusInfo";
			StatysInfo.Foreground = System.Windows.Media.Brushes.DarkOrange;
			StatysInfo.IsReadOnly = true;
			StatysInfo.Background = System.Windows.Media.Brushes.Transparent;
			StatysInfo.BorderThickness = new Thickness(0,0,0,0);
			StatysInfo.Focusable = false;
			
			try
			{
				NameScope.GetNameScope(objBorder).RegisterName(StatysInfo.Name, StatysInfo);
			}
			catch(Exception joinerEXP)
			{
                Console.WriteLine("StatusInfo Register Name error :{0},{1}", joinerEXP.Message, joinerEXP.StackTrace.ToString());
			}
			
			Viewbox _StatysInfoViewbox = new Viewbox();
			_StatysInfoViewbox.VerticalAlignment = VerticalAlignment.Top;
			_StatysInfoViewbox.HorizontalAlignment = HorizontalAlignment.Left;
			_StatysInfoViewbox.Child = StatysInfo;
			_StatysInfoViewbox.Name = "StatusInfoViewbox";
			// Status visibility follows isShowFps only at the moment the grid is built; later
			// changes to that flag do not reach this Viewbox through this method.
			if (isShowFps==true)
			{
			    _StatysInfoViewbox.Visibility = Visibility.Visible;
			}else{
			    _StatysInfoViewbox.Visibility = Visibility.Hidden;
			}

            Grid.SetRow(_StatysInfoViewbox, 1);
            Grid.SetColumn(_StatysInfoViewbox, 0);
            Grid.SetColumnSpan(_StatysInfoViewbox, 6);
			grid.Children.Add(_StatysInfoViewbox);
			try
			{
				NameScope.GetNameScope(objBorder).RegisterName(_StatysInfoViewbox.Name, _StatysInfoViewbox);
			}
			catch(Exception vbExp)
			{
                Console.WriteLine("StatusInfoViewbox Register Name error :{0},{1}", vbExp.Message, vbExp.StackTrace.ToString());
			}
			// Setting the grid as the border's child discards whatever child the border had
			// before.
			objBorder.Child = grid;
        }

        /// <summary>
        /// Undoes AddButtonToBorder: each named control is looked up, hidden and unhooked if found,
        /// then the grid is emptied, detached and the names unregistered; a name that is not found
        /// is simply skipped.
        /// </summary>
        public void RemoveButtonFromBorder(Border objBorder)
        {
            Image imBorderLeaveFullView = (Image)objBorder.FindName("imBorderLeaveFullView");
            if (imBorderLeaveFullView != null)
            {
                imBorderLeaveFullView.Visibility = Visibility.Hidden;
                imBorderLeaveFullView.MouseLeftButtonDown -= new MouseButtonEventHandler(imBorderLeaveFullView_MouseLeftButtonDown);
            }

            Image imBorderStopMirror = (Image)objBorder.FindName("imBorderStopMirror");
            if (imBorderStopMirror != null)
            {
                imBorderStopMirror.Visibility = Visibility.Hidden;
                imBorderStopMirror.MouseLeftButtonDown -= new MouseButtonEventHandler(imBorderStopMirror_MouseLeftButtonDown);
            }

            Image imBorderEnterFullView = (Image)objBorder.FindName("imBorderEnterFullView");
            if (imBorderEnterFullView != null)
            {
                imBorderEnterFullView.Visibility = Visibility.Hidden;
                imBorderEnterFullView.MouseLeftButtonDown -= new MouseButtonEventHandler(imBorderEnterFullView_MouseLeftButtonDown);
            }

            TextBox JoinerName = (TextBox)objBorder.FindName("JoinerName");
            if (JoinerName != null)
            {
                JoinerName.Visibility = Visibility.Hidden;
            }

            Viewbox JoinerNameViewbox = (Viewbox)objBorder.FindName("JoinerNameViewbox");
            if (JoinerNameViewbox != null)
            {
                // Clearing the Viewbox child detaches the text box from it, so that box has no
                // visual parent left.
                JoinerNameViewbox.Child = null;
                JoinerNameViewbox.Visibility = Visibility.Hidden;
            }

            TextBox StatusInfo = (TextBox)objBorder.FindName("StatusInfo");
            if (StatusInfo != null)
            {
                StatusInfo.Visibility = Visibility.Hidden;
            }

            Viewbox StatusInfoViewbox = (Viewbox)objBorder.FindName("StatusInfoViewbox");
            if (StatusInfoViewbox != null)
            {
                StatusInfoViewbox.Child = null;
                StatusInfoViewbox.Visibility = Visibility.Hidden;
            }

            // Requires the border's child to be the Grid made by AddButtonToBorder; a null child
            // makes the Clear calls below throw, and a child of any other type fails the cast.
            Grid grid = (Grid)objBorder.Child;
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            objBorder.Child = null;
            // UnregisterName throws for a name that is not registered, and the empty catch
            // swallows it, so names after the first failing one stay registered in the scope.
            try
            {
            NameScope.GetNameScope(objBorder).UnregisterName("imBorderLeaveFullView");
             NameScope.GetNameScope(objBorder).UnregisterName("imBorderStopMirror");
             NameScope.GetNameScope(objBorder).UnregisterName("imBorderEnterFullView");
             NameScope.GetNameScope(objBorder).UnregisterName("JoinerName");
             NameScope.GetNameScope(objBorder).UnregisterName("JoinerNameViewbox");
             NameScope.GetNameScope(objBorder).UnregisterName("StatusInfo");
             NameScope.GetNameScope(objBorder).UnregisterName("StatusInfoViewbox");
            }
            catch { }
        }

        /// <summary>
        /// For each border, scans m_Service.Joiners for the joiner whose DisplayID equals the
        /// border's view ID and writes its JoinerID into the border's name box; for example a view
        /// with ID 3 takes the ID of the joiner with DisplayID 3, and borders with no matching
        /// joiner keep their previous text.
        /// </summary>
        public void BindJoinerNametoBorder()
        {
            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                NSInformViewInformManaged viewInform = pair.Value;
                Border objBorder = pair.Key;
                NSSHostJoiner curHostJoiner = null;
                foreach (KeyValuePair<string,object> joineritem in m_Service.Joiners)
                {
                    // Every value in Joiners is cast to NSSHostJoiner, so any other type there
                    // throws InvalidCastException.
                    NSSHostJoiner tempJoiner = (NSSHostJoiner)joineritem.Value;
                    if ((long)tempJoiner.DisplayID == (long)viewInform.ID)
                    {
                        curHostJoiner = tempJoiner;
                        break;
                    }

                }
                if (curHostJoiner != null)
                {
                    TextBox textBox_JoinerName = (TextBox)objBorder.FindName("JoinerName");
                    if (textBox_JoinerName != null)
                    {
                        textBox_JoinerName.Text = curHostJoiner.JoinerID;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the border whose view has the released ID and detaches its mouse handlers; the
        /// border stays in m_dicViewBorders, which is why the count logged at the end does not
        /// drop.
        /// </summary>
        public void ViewRelease(NSInformViewInformManaged viewInform)
        {
            NSSModel.PMSystem.OutputDebugMessage("ViewRelease");

            foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
            {
                if (pair.Value.ID == viewInform.ID)
                {
                    NSInformViewInformManaged borderViewInform = pair.Value;
                    // Only the occupied flag is copied from the incoming view info; the stored
                    // rectangle is left as it was.
                    borderViewInform.isOccuppied = viewInform.isOccuppied;
                    if (borderViewInform == m_CurrentFocusView)
                    {
                        // The back channel is closed before the focus fields are cleared, because
                        // CloseBackchannel returns early when m_CurrentFocusBorder is null and
                        // would then leave its handlers attached.
                        CloseBackchannel();
                        m_CurrentFocusView = null;
                        m_CurrentFocusBorder = null;
                    }
                    Border border = pair.Key;
                    border.Visibility = Visibility.Hidden;
                    // Removing a handler that is not attached does nothing, so releasing an
                    // already hidden border is harmless.
                    border.MouseLeftButtonDown -= new MouseButtonEventHandler(Border_MouseLeftButtonDown_Other);
                    border.MouseEnter -= new MouseEventHandler(Border_MouseEnter);
                    border.MouseLeave -= new MouseEventHandler(Border_MouseLeave);
                    break;
                }
            }
            NSSModel.PMSystem.OutputDebugMessage("ViewRelease - Current border count:{0}", m_dicViewBorders.Count);
        }

        public void ChangeViewAppearance(NSInformViewInformManaged viewInform)
        {
            //ViewModeChanged
            // 0: Rect update
            // 1: Full update
            // 2: Multi update

            if (viewInform.ViewModeChanged == 0)
            {
                // Mode 0 updates only the first border whose view ID matches and leaves every
                // other border untouched.
                foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
                {
                    if (pair.Value.ID == viewInform.ID)
                    {
                        NSInformViewInformManaged borderViewInform = pair.Value;
                        borderViewInform.Rect.x = viewInform.Rect.x;
                        borderViewInform.Rect.y = viewInform.Rect.y;
                        borderViewInform.Rect.width = viewInform.Rect.width;
                        borderViewInform.Rect.height = viewInform.Rect.height;

                        Border border = pair.Key;
                        double screenFactorX = 0;
                        double screenFactorY = 0;
                        // The view rectangle is in physical pixels and is divided by the DPI
                        // factor to get WPF units, so a 1920-pixel width at a factor of 1.5 gives
                        // a 1280-unit border; if either factor comes back 0 the border keeps its
                        // old size.
                        NSSModel.DpiConverter.GetDpiFactor(this, ref screenFactorX, ref screenFactorY);
                        if (screenFactorX != 0 && screenFactorY != 0)
                        {
                            border.Width = borderViewInform.Rect.width / screenFactorX;
                            border.Height = borderViewInform.Rect.height / screenFactorY;
                        }

                        // The view's screen corner is converted into gdWinContainer coordinates
                        // and used as the top-left margin; PointFromScreen throws when the
                        // container is not connected to a presentation source.
                        Point graphContainRef = this.gdWinContainer.PointFromScreen(new Point(borderViewInform.Rect.x, borderViewInform.Rect.y));
                        border.Margin = new Thickness(graphContainRef.X, graphContainRef.Y, 0, 0);

                        border.Background = System.Windows.Media.Brushes.Transparent;
                        break;
                    }
                }
            }
            else
            {
                // Any mode other than 0 visits every border: the matching one is resized and
                // placed as above, and the others are hidden for mode 1 or shown for mode 2; for
                // any other value the others are left as they are.
                foreach (KeyValuePair<Border, NSInformViewInformManaged> pair in m_dicViewBorders)
                {
                    if (pair.Value.ID == viewInform.ID)
                    {
                        NSInformViewInformManaged borderViewInform = pair.Value;
                        borderViewInform.Rect.x = viewInform.Rect.x;
                        borderViewInform.Rect.y = viewInform.Rect.y;
                        borderViewInform.Rect.width = viewInform.Rect.width;
                        borderViewInform.Rect.height = viewInform.Rect.height;

                        Border border = pair.Key;
                        double screenFactorX = 0;
                        double screenFactorY = 0;
                        NSSModel.DpiConverter.GetDpiFactor(this, ref screenFactorX, ref screenFactorY);
                        if (screenFactorX != 0 && screenFactorY != 0)
                        {
                            border.Width = borderViewInform.Rect.width / screenFactorX;
                            border.Height = borderViewInform.Rect.height/ screenFactorY;
                        }

                        Point graphContainRef = this.gdWinContainer.PointFromScreen(new Point(borderViewInform.Rect.x, borderViewInform.Rect.y));
                        border.Margin = new Thickness(graphContainRef.X, graphContainRef.Y, 0, 0);
                        border.Background = System.Windows.Media.Brushes.Transparent;
                    }
                    else
                    {
                        Border border = pair.Key;
                        if (viewInform.ViewModeChanged == 1)
                        {
                            // In full view (mode 1) every other border is hidden and loses its
                            // click and hover handlers, so only the full view takes input.
                            border.Visibility = Visibility.Hidden;
                            border.MouseLeftButtonDown -= new MouseButtonEventHandler(Border_MouseLeftButtonDown_Other);
                            border.MouseEnter -= new MouseEventHandler(Border_MouseEnter);
                            border.MouseLeave -= new MouseEventHandler(Border_MouseLeave);
                        }
                        else if (viewInform.ViewModeChanged == 2)
                        {
                            border.Visibility = Visibility.Visible;
                            // Each += adds another subscription, and each -= in mode 1 or
                            // ViewRelease removes only one, so borders that already had these
                            // handlers end up with them twice.
                            border.MouseLeftButtonDown += new MouseButtonEventHandler(Border_MouseLeftButtonDown_Other);
                            border.MouseEnter += new MouseEventHandler(Border_MouseEnter);
                            border.MouseLeave += new MouseEventHandler(Border_MouseLeave);
                        }
                    }
                }

                if (viewInform.ViewModeChanged == 1)
                {
                    // Entering full view tries to open the back channel; OpenBackchannelWhenReady
                    // still returns early unless a focus border and view are set.
                    OpenBackchannelWhenReady();
                }
                else if (viewInform.ViewModeChanged == 2)
                {
                    // Clearing m_FullViewInfo makes the multi-view check in
                    // OpenBackchannelWhenReady apply again on its next call.
                    m_FullViewInfo = null;

                    if (!AppSetting.GetDefaultSetting().AllowBackchannelWhenMultiView)
                    {
                        CloseBackchannel();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the back channel on the focused border only when it is enabled, the multi-view
        /// rule allows it and a focus border and view are set, and it retries each second until a
        /// HID operation exists for the focused view.
        /// </summary>
        private void OpenBackchannelWhenReady()
        {
            if (false == m_bBackChannelEnable)
            {
                return;
            }

            // This setting blocks opening only while several views show and none is in full view.
            if(!AppSetting.GetDefaultSetting().AllowBackchannelWhenMultiView && m_dicViewBorders.Count() != 1 && m_FullViewInfo == null)
            {
                return;
            }

            if (m_CurrentFocusBorder == null)
            {
                return;
            }

            if (m_CurrentFocusView == null)
            {
                return;
            }

            if (!m_Service.HIDOperations.ContainsKey(m_CurrentFocusView.ID))
            {
                DispatcherTimer detectHidTimer = null;
                // A one-shot retry: the 1-second Background-priority timer runs its callback on
                // this window's dispatcher, calls this method again and then stops itself, and
                // because every retry re-runs all the guards the chain ends once the back channel
                // is disabled or focus is cleared.
                detectHidTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 1), System.Windows.Threading.DispatcherPriority.Background,
                    delegate(object obj, EventArgs e)
                    {
                        OpenBackchannelWhenReady();
                        detectHidTimer.Stop();
                        detectHidTimer = null;
                    },
                     this.Dispatcher);
                detectHidTimer.Start();
                return;
            }

            // The operation and attribute are both taken for the same view ID; the operation field
            // is what CloseBackchannel checks to decide whether there is anything to close.
            m_CurrentHIDOperation = (OperationManaged)m_Service.HIDOperations[m_CurrentFocusView.ID];

            m_CurrentHIDAttribute = (OperationManaged)m_Service.HIDAttributes[m_CurrentFocusView.ID];

            // The delegates are kept in fields so CloseBackchannel can remove exactly these
            // instances later.
            m_BackChannelMouseMove = new MouseEventHandler(Border_MouseMove);
            m_BackChannelMouseDown = new MouseButtonEventHandler(Border_MouseDown);
            m_BackChannelMouseUp = new MouseButtonEventHandler(Border_MouseUp);
            m_BackChannelKeyDown = new KeyEventHandler(Border_KeyDown);
            m_BackChannelKeyUp = new KeyEventHandler(Border_KeyUp);
            m_CurrentFocusBorder.MouseMove += m_BackChannelMouseMove;
            m_CurrentFocusBorder.MouseDown += m_BackChannelMouseDown;
            m_CurrentFocusBorder.MouseUp += m_BackChannelMouseUp;
            m_CurrentFocusBorder.KeyDown += m_BackChannelKeyDown;
            m_CurrentFocusBorder.KeyUp += m_BackChannelKeyUp;
            // The border is made focusable and given focus so its KeyDown and KeyUp handlers
            // receive keyboard input.
            m_CurrentFocusBorder.Focusable = true;
            m_CurrentFocusBorder.Focus();
            //Constant used for converted from dest screen coordinate to src physical coordiante
            m_BackChannelxConstant = 65535f / (float)m_CurrentFocusView.Rect.width;
            m_BackChannelyConstant = 65535f / (float)m_CurrentFocusView.Rect.height;
            m_BackChannelTouchXConstant = 5760f / (float)m_CurrentFocusView.Rect.width;
            m_BackChannelTouchYConstant = 3240f / (float)m_CurrentFocusView.Rect.height;

            Dictionary<string, object> params_Send = new Dictionary<string, object>();

            Dictionary<string, object> results = null;

            // Runs the attribute operation with empty parameters, and the results come back
            // through the ref dictionary.
            m_CurrentHIDAttribute.ExecOperation(params_Send, ref results);

            // If the key is missing, the flag keeps its earlier value, which CloseBackchannel
            // resets to false.
            if (results.ContainsKey("HIDControl3"))
            {
                m_CurrentHIDControl3_Eable = (bool)results["HIDControl3"];
            }
        }

        /// <summary>
        /// Detaches the stored back-channel handlers from the focus border and drops the HID
        /// references; it needs both the focus border and a HID operation, and it leaves
        /// m_CurrentFocusBorder and its Focusable setting as they are for the caller to handle.
        /// </summary>
        private void CloseBackchannel()
        {
            if (m_CurrentFocusBorder == null)
                return;

            if (m_CurrentHIDOperation == null)
                return;

            // Each stored delegate is nulled after removal, so a second call cannot remove a
            // handler that was attached again in the meantime.
            m_CurrentFocusBorder.MouseMove -= m_BackChannelMouseMove;
            m_BackChannelMouseMove = null;
            m_CurrentFocusBorder.MouseDown -= m_BackChannelMouseDown;
            m_BackChannelMouseDown = null;
            m_CurrentFocusBorder.MouseUp -= m_BackChannelMouseUp;
            m_BackChannelMouseUp = null;
            m_CurrentFocusBorder.KeyDown -= m_BackChannelKeyDown;
            m_BackChannelKeyDown = null;
            m_CurrentFocusBorder.KeyUp -= m_BackChannelKeyUp;
            m_BackChannelKeyUp = null;

            m_CurrentHIDOperation = null;
            m_CurrentHIDAttribute = null;
            m_CurrentHIDControl3_Eable = false;
        }

        /// <summary>
        /// Resumes sound for the joiner whose DisplayID matches the full view's ID and remembers it
        /// in m_SpeakingJoiner; a null view info or no matching joiner changes nothing.
        /// </summary>
        private void ResumeSoundWhenFullView(NSInformViewInformManaged fullViewInform)
        {
            NSSHostJoiner curHostJoiner = null;
            foreach (KeyValuePair<string, object> joiner in m_Service.Joiners)
            {
                NSSHostJoiner tempHostJoiner = (NSSHostJoiner)joiner.Value;
                if (fullViewInform!= null && tempHostJoiner.DisplayID == (long)fullViewInform.ID)
                {
                    curHostJoiner = tempHostJoiner;
                    break;
                }
            }
            if (curHostJoiner != null)
            {
                m_Service.ResumeSound(curHostJoiner);
                m_SpeakingJoiner = curHostJoiner;
            }
        }

        /// <summary>
        /// Suspends only the joiner remembered by ResumeSoundWhenFullView and then forgets it, so
        /// repeated calls do nothing.
        /// </summary>
        private void SuspendSoundWhenMultiView()
        {
            if (m_SpeakingJoiner == null)
                return;

            m_Service.SuspendSound(m_SpeakingJoiner);
            m_SpeakingJoiner = null;
        }

        /// <summary>
        /// Sets the back-channel action icon to one of three states: capable and enabled shows
        /// BackchannelEnable with the active tip, capable but disabled shows BackchannelDisable,
        /// and not capable shows the gray icon and marks the action unavailable.
        /// </summary>
        private void updateUsbBackChannelByView()
        {
            if (checkingUsbBackChannelByView(m_CurrentFocusView))
            {
                imEnableUsbBackChannelAction_Enable = true;
                if (m_bBackChannelEnable)
                {
                    Uri backchannelUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\" + "BackchannelEnable" + ".png", UriKind.Absolute);
                    ImageSource imageBackchannel = new BitmapImage(backchannelUri);
                    imEnableUsbBackChannelAction.Source = imageBackchannel;
                    imEnableUsbBackChannelAction.ToolTip = imEnableUsbBackChannelAction_Tip_Active;
                }
                else
                {
                    Uri backchannelUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\" + "BackchannelDisable" + ".png", UriKind.Absolute);
                    ImageSource imageBackchannel = new BitmapImage(backchannelUri);
                    imEnableUsbBackChannelAction.Source = imageBackchannel;
                    imEnableUsbBackChannelAction.ToolTip = imEnableUsbBackChannelAction_Tip_Inactive;
                }
            }
            else
            {
                imEnableUsbBackChannelAction_Enable = false;
                Uri backchannelUri = new Uri(InitWindow.UiFolder + "ActionShortCut\\" + "BackchannelEnable_gray" + ".png", UriKind.Absolute);
                ImageSource imageBackchannel = new BitmapImage(backchannelUri);
                imEnableUsbBackChannelAction.Source = imageBackchannel;
                imEnableUsbBackChannelAction.ToolTip = imEnableUsbBackChannelAction_Tip_Inactive;
            }
        }

        /// <summary>
        /// Returns true only when a focus view is given, it has a non-null HID attribute, and
        /// running that attribute reports HIDControl3 or HIDControl2 as true; for example
        /// {HIDControl2: true, HIDControl3: false} gives true, while neither key present gives
        /// false.
        /// </summary>
        private bool checkingUsbBackChannelByView(NSInformViewInformManaged currentFocusView)
        {
            bool checkUsbBackChannelByViewResult = true;
            if (currentFocusView != null)
            {
                if (m_Service.HIDAttributes.ContainsKey(currentFocusView.ID))
                {
                    OperationManaged attribute = (OperationManaged)m_Service.HIDAttributes[currentFocusView.ID];
                    if (attribute != null)
                    {
                        Dictionary<string, object> dicPara = new Dictionary<string, object>();
                        Dictionary<string, object> dicRet = null;

                        // This is the same empty-parameter query that OpenBackchannelWhenReady
                        // runs, and its result dictionary is read right after the call.
                        attribute.ExecOperation(dicPara, ref dicRet);
                        bool cfg_Enable = false;
                        if (dicRet.ContainsKey("HIDControl3"))
                        {
                            bool hasUSB3 = (bool)dicRet["HIDControl3"];
                            if (hasUSB3)
                            {
                                cfg_Enable = true;
                            }
                        }

                        if (dicRet.ContainsKey("HIDControl2"))
                        {
                            bool hasUSB2 = (bool)dicRet["HIDControl2"];
                            if (hasUSB2)
                            {
                                cfg_Enable = true;
                            }
                        }

                        if (cfg_Enable == false)
                        {
                            checkUsbBackChannelByViewResult = false;
                        }
                    }
                    else
                    {
                        checkUsbBackChannelByViewResult = false;
                    }
                }
                else
                {
                    checkUsbBackChannelByViewResult = false;
                }
            }
            else
            {
                checkUsbBackChannelByViewResult = false;
            }  
            return checkUsbBackChannelByViewResult;
        }
    }
}
