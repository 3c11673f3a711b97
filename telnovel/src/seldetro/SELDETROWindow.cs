using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace seldetro
{
    /// <summary>
    /// This window holds a 35-pixel content row above a BinaryDock. The same class serves as the
    /// main window and as the aux windows that dragged-out tabs float in, and its static members
    /// are shared by all of them.
    /// </summary>
    public class SELDETROWindow : Window, INotifyPropertyChanged
    {
        public delegate void AuxWindowCreatedEventHandler(object sender, SELDETROWindow auxwindow);
        public event AuxWindowCreatedEventHandler AuxWindowCreatedEvent;

        public delegate void AuxWindowDestroyedEventHandler(object sender, SELDETROWindow auxwindow);
        public event AuxWindowDestroyedEventHandler AuxWindowDestroyedEvent;

        public delegate SELDETROWindow ConstructAuxWindowHandler();
        public static event ConstructAuxWindowHandler ConstructAuxWindow;

        private CaptionButtons capbut = null;
        /// <summary>
        /// Finds the CaptionButtons in the applied template by climbing from the content's parent
        /// to the first Grid ancestor and taking that Grid's last child. The template must keep
        /// CaptionButtons as that last child; otherwise capbut stays null and the minimize,
        /// maximize and close buttons do nothing.
        /// </summary>
        private void GetCaptionButtons()
        {
            DependencyObject trunk;

            trunk = VisualTreeHelper.GetParent(Content as DependencyObject);

            do
            {
                trunk = VisualTreeHelper.GetParent(trunk);
            } while (!(trunk is Grid));

            trunk = VisualTreeHelper.GetChild(trunk, (trunk as Grid).Children.Count - 1);

            if (trunk is CaptionButtons)
            {
                capbut = (trunk as CaptionButtons);
                capbut.OnMinimizeButtonClicked += new CaptionButtons.MinimizeButtonClickedHandler(capbut_OnMinimizeButtonClicked);
                capbut.OnMaximizeButtonClicked += new CaptionButtons.MaximizeButtonClickedHandler(capbut_OnMaximizeButtonClicked);
                capbut.OnCloseButtonClicked += new CaptionButtons.CloseButtonClickedHandler(capbut_OnCloseButtonClicked);
            }
            else
            {
                capbut = null;
            }
        }

        void capbut_OnCloseButtonClicked()
        {
            Close();
        }

        void capbut_OnMaximizeButtonClicked()
        {
            // A maximized window returns to Normal, and any other state, including Minimized,
            // becomes Maximized.
            WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }

        void capbut_OnMinimizeButtonClicked()
        {
            WindowState = WindowState.Minimized;
        }

        // has to be a static instance so events can create new Aux Windows
        public static SELDETROWindow GetNewAuxWindow()
        {
            if (ConstructAuxWindow == null)
            {
                throw new Exception("SELDETRO Error: Must assign handler for the SELDETROWindow.ConstructAuxWindow Event in constuctor of main window.");
            }

            return ConstructAuxWindow();
        }

        private static SELDETROWindow mainwindow = null;

        // has to be a static instance so user can decide to create new main window at runtime
        public static SELDETROWindow MainWindow
        {
            get { return SELDETROWindow.mainwindow; }
            set { SELDETROWindow.mainwindow = value; }
        }

        public static List<SELDETROWindow> auxwindows = new List<SELDETROWindow>();

        /// <summary>
        /// Handler for the main window's Closing. Every dock is signalled before the layout is
        /// stored or any window closes, so controls can save themselves first.
        /// </summary>
        protected void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (SELDETROWindow win in auxwindows)
            {
                // tell any active controls to save themselves first
                win.dock.SignalClose();
            }

            SELDETROWindow.mainwindow.dock.SignalClose();

            // only save the current workspace preset (window layout) if there are still controls remaining
            // in the dock layouts.  If not, then the user'll be treated a vanilla version of the workspace
            // at next startup
            Workspace currworkspace = WorkspaceManager.TheManager.SelectedWorkspace;
            // With a workspace selected and no controls left in the main dock, the factory file
            // from the seldetro folder beside the assembly overwrites the user's saved layout. The next
            // start then loads the factory layout.
            if ((currworkspace != null) && (SELDETROWindow.mainwindow.dock.dock.Children.Count == 0))
            {
                System.IO.File.Copy(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\seldetro\" + currworkspace.FileName, WorkspaceManager.AppDataFolder + currworkspace.FileName, true);
            }
            else
            {
                // Assigning null runs the save branch of the SelectedWorkspace setter. That writes
                // the current layout to the workspace file, clears the main dock and closes the
                // aux windows. When nothing was selected, this does nothing.
                WorkspaceManager.TheManager.SelectedWorkspace = null;
            }

            // Window_Closed removes each closing window from auxwindows, so the windows are closed
            // from a copy. Closing while enumerating auxwindows itself would modify the list
            // mid-loop and throw.
            List<SELDETROWindow> closedwindows = new List<SELDETROWindow>();
            foreach (SELDETROWindow w in SELDETROWindow.auxwindows)
            {
                closedwindows.Add(w);
            }

            foreach (SELDETROWindow w in closedwindows)
            {
                w.Close();
            }
        }

        /// <summary>
        /// Registers the two built-in workspaces, with labels taken from application resources.
        /// Each Workspace constructor copies its factory file to AppDataFolder on first run.
        /// </summary>
        protected void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            WorkspaceManager.TheManager.Workspaces.Add(new Workspace((string)Application.Current.Resources["strWorkspaceJobs"], "workspace_jobsman.xml"));
            WorkspaceManager.TheManager.Workspaces.Add(new Workspace((string)Application.Current.Resources["strWorkspaceEdit"], "workspace_editing.xml"));
        }

        private string caption = "Caption";

        public SELDETROWindow()
        {
            WindowState = WindowState.Normal;
            this.DragEnter += new DragEventHandler(Window_DragEnter);
            this.Closed += new System.EventHandler(Window_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            this.DragOver += new DragEventHandler(Window_DragOver);
            this.DragLeave += new DragEventHandler(Window_DragLeave);

            // Every instance starts with the aux window style, so a window that needs another
            // style has to set it after this constructor.
            Style = (Style)Application.Current.Resources["SELDETROAuxWindowStyle"];

            Loaded += new RoutedEventHandler(SELDETROWindow_Loaded);

            // Row 0 is 35 pixels and holds the ContentPlaceHolder content. Row 1 takes the
            // remaining height and holds the border with the dock. The content control gets no
            // Grid.Row, so it sits in row 0.
            Grid rootgrid = new Grid();
            Content = rootgrid;
            RowDefinition row;

            row = new RowDefinition();
            row.Height = new GridLength(35);
            rootgrid.RowDefinitions.Add(row);

            row = new RowDefinition();
            row.Height = new GridLength(1, GridUnitType.Star);
            rootgrid.RowDefinitions.Add(row);

            contents = new ContentControl();
            contents.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            Binding bind = new Binding("ContentPlaceHolder");
            bind.Source = this;
            contents.SetBinding(ContentControl.ContentProperty, bind);
            rootgrid.Children.Add(contents);

            Border mainboarder = new Border();
            mainboarder.BorderThickness = new System.Windows.Thickness(0, 0, 0, 0);
            mainboarder.Margin = new System.Windows.Thickness(2, 0, 2, 2);
            mainboarder.Background = (Brush)Application.Current.Resources["SELDETRODockBackgroundBrush"];
            rootgrid.Children.Add(mainboarder);
            Grid.SetRow(mainboarder, 1);

            Grid dockwindow = new Grid();
            dockwindow.HorizontalAlignment = HorizontalAlignment.Stretch;
            dockwindow.VerticalAlignment = VerticalAlignment.Stretch;

            dock = new BinaryDock();
            dock.HorizontalAlignment = HorizontalAlignment.Stretch;
            dock.VerticalAlignment = VerticalAlignment.Stretch;
            // When the last control leaves this dock, the window closes itself.
            dock.DockEmptied += new BinaryDock.DockEmptiedEventHandler(dock_DockEmptied);
            dockwindow.Children.Add(dock);

            mainboarder.Child = dockwindow;
        }

        void SELDETROWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, and the null check keeps the caption button handlers
            // from being subscribed twice.
            if (capbut == null)
            {
                GetCaptionButtons();
            }
        }

        public string Caption
        {
            get { return this.caption; }
            set
            {
                this.caption = value;
                NotifyPropertyChanged("Caption");
            }
        }

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ContentControl ContentControl
        {
            get { return contents; }
        }

        public BinaryDock dock;
        public ControlField field;
        private ContentControl contents;

        public static readonly DependencyProperty ContentPlaceHolderProperty =
            DependencyProperty.Register("ContentPlaceHolder",
                                        typeof(object),
                                        typeof(SELDETROWindow),
                                        new UIPropertyMetadata(null));

        [System.ComponentModel.Bindable(true)]
        public object ContentPlaceHolder
        {
            get
            {
                return GetValue(ContentPlaceHolderProperty);
            }

            set
            {
                SetValue(ContentPlaceHolderProperty, value);
            }
        }

        /// <summary>
        /// A drag coming back over any SELDETROWindow ends the floating preview: the mouse hook is
        /// removed and the preview window closed.
        /// </summary>
        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            DockTab.MouseUnhook();

            if (DockTab.FloatingTab != null)
            {
                DockTab.FloatingTab.Close();
                DockTab.FloatingTab = null;
            }

        }

        /// <summary>
        /// Keeps auxwindows limited to open windows, so layout saving and shutdown skip closed
        /// ones.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            SELDETROWindow.auxwindows.Remove(this);

            if (AuxWindowDestroyedEvent != null)
            {
                AuxWindowDestroyedEvent(this, this);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.dock.SignalClose();
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            DockTab.MouseUnhook();

            if (DockTab.FloatingTab != null)
            {
                DockTab.FloatingTab.Close();
                DockTab.FloatingTab = null;
            }

        }

        void dock_DockEmptied()
        {
            Close();
            // Window_Closed has already removed this window and raised the event, unless the
            // close did not happen.
            bool wasopen = SELDETROWindow.auxwindows.Remove(this);

            if (wasopen && AuxWindowDestroyedEvent != null)
            {
                AuxWindowDestroyedEvent(this, this);
            }
        }

        /// <summary>
        /// Dragging a tab out of the window builds a floating preview. The control is rendered to a
        /// bitmap at 96 dpi and shown inside a throwaway aux window to pick up its frame. That
        /// window is rendered again and shown in a FloatWindow, which the mouse hook keeps until
        /// the button is released.
        /// </summary>
        private void Window_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(DragTabData)) != null)
            {
                DragTabData dragdata = e.Data.GetData(typeof(DragTabData)) as DragTabData;

                SELDETROControlBase uxfc = dragdata.Item.Content as SELDETROControlBase;
                // ActualWidth and ActualHeight are truncated to whole pixels, so 240.6 by 180.4
                // becomes 240 by 180.
                int tabwidth = (int)uxfc.ActualWidth;
                int tabheight = (int)uxfc.ActualHeight;

                RenderTargetBitmap rtb = new RenderTargetBitmap(tabwidth, tabheight, 96, 96, PixelFormats.Pbgra32);
                rtb.Render(uxfc);

                TabItem ti = new TabItem();
                ti.Header = dragdata.Item.Header;
                Image im = new Image();
                im.SnapsToDevicePixels = true;
                im.Source = rtb;
                im.Width = tabwidth;
                im.Height = tabheight;
                im.Stretch = Stretch.None;
                ti.Content = im;

                // using a different instance is needed so double clicking on render image doesn't execute
                // routed actions in original docked seldetro control
                if (ConstructAuxWindow == null)
                {
                    throw new Exception("SELDETRO Error: Must assign handler for the SELDETROWindow.ConstructAuxWindow Event in constuctor of main window.");
                }
                SELDETROWindow uxfwinrender = ConstructAuxWindow();

                Point dockinscreenpos = e.GetPosition(dragdata.Container);
                Point screenpos = dragdata.Container.PointToScreen(dockinscreenpos);

                // The render window is shown at the origin with zero size, then measured and
                // arranged to the target size by hand. Show gives it a live visual tree that can
                // be rendered.
                uxfwinrender.Width = 0; 
                uxfwinrender.Height = 0;
                uxfwinrender.Left = 0;
                uxfwinrender.Top = 0;
                uxfwinrender.Show();

                uxfwinrender.dock.AddSingleControlToBaseDock(ti);

                // Leaves room for the window frame and caption. A 240 by 180 control gives a 262
                // by 210 window image.
                int windowwidth = tabwidth + 22;
                int windowheight = tabheight + 30;
                uxfwinrender.Measure(new System.Windows.Size(windowwidth, windowheight));
                uxfwinrender.Arrange(new System.Windows.Rect(0, 0, windowwidth, windowheight));
                uxfwinrender.UpdateLayout();

                RenderTargetBitmap rtbwindow = new RenderTargetBitmap(windowwidth, windowheight, 96, 96, PixelFormats.Pbgra32);
                rtbwindow.Render(uxfwinrender);
                // This window is closed straight after rendering and is never added to auxwindows.
                uxfwinrender.Close();

                Image windowimg = new Image();
                windowimg.SnapsToDevicePixels = true;
                windowimg.Source = rtbwindow;
                windowimg.Width = windowwidth;
                windowimg.Height = windowheight;
                windowimg.Stretch = Stretch.None;
                windowimg.IsHitTestVisible = false;

                // Offset so the cursor sits near the preview's top-left corner: 20 pixels right
                // and 15 down from the window's origin.
                FloatWindow fw = new FloatWindow() { Content = windowimg, Width = windowwidth, Height = windowheight, Left = screenpos.X - 20, Top = screenpos.Y - 15};
                fw.Show();
                // The handle exists only after Show. Making the preview click-through lets mouse
                // input reach the windows beneath it.
                WindowsServices.SetWindowExTransparent((new System.Windows.Interop.WindowInteropHelper(fw)).Handle);

                DockTab.FloatingTab = fw;

                // NOTE: there is a check in OnMouseDown in BinaryDock that
                // gets disabled if the container doesn't have any controls
                // left in it.  Needs to be done for cleaning up the 
                // dock layout in OnMouseUp within the BinaryDock class
                // when you drop the drag data.
                if (dragdata.Container.Items.Count == 0)
                {
                    BinaryDock.RemoveControlFromLayout((DockTab)((Grid)dragdata.Container.Parent).Parent);
                }

                // The hook calls MouseUpOutside when the button is released, wherever the cursor
                // is.
                DockTab.MouseHook(fw, new InterceptMouse.MouseUpOutsideEventHandler(MouseUpOutside));

                e.Effects = DragDropEffects.Move;

            }
        }

        /// <summary>
        /// Handles a tab released outside any dock. The preview is replaced by a real aux window of
        /// the same size, or 300 by 200 when no preview exists, placed 20 pixels left of and 40
        /// above the release point.
        /// </summary>
        private void MouseUpOutside(System.Windows.Point pos)
        {
            DockTab.MouseUnhook();

            double w = 300;
            double h = 200;
            if (DockTab.FloatingTab != null)
            {
                w = DockTab.FloatingTab.ActualWidth;
                h = DockTab.FloatingTab.ActualHeight;
                DockTab.FloatingTab.Close();
                DockTab.FloatingTab = null;
            }

            DragTabData dragdata = DockTab.DraggingTab;

            if (ConstructAuxWindow == null)
            {
                throw new Exception("SELDETRO Error: Must assign handler for the SELDETROWindow.ConstructAuxWindow Event in constuctor of main window.");
            }

            // create a new Window (SELDETROWindow) to hold an Aux Dock, and ultimately dropped controls
            SELDETROWindow uxfwin = ConstructAuxWindow();

            uxfwin.Left = pos.X - 20;
            uxfwin.Top = pos.Y - 40;
            uxfwin.Width = w;
            uxfwin.Height = h;

            // set the size and position of the new auxillary window to the drop position.
            uxfwin.Show();

            // move the item from orig container to aux container
            // move the item to new dock by removing item from container and then
            // re-attach content and header  to new genericized datacontext holders
            dragdata.Container.Items.Remove(dragdata.Item);
            // A WPF element can have only one logical parent, so the item leaves its old container
            // before it joins the new dock.
            uxfwin.dock.AddSingleControlToBaseDock(dragdata.Item);

            uxfwin.Show();

            // Registering the window means it is saved with the workspace layout and closed along
            // with the main window.
            SELDETROWindow.auxwindows.Add(uxfwin);

            if (AuxWindowCreatedEvent != null)
            {
                AuxWindowCreatedEvent(this, uxfwin);
            }

            // NOTE: there is a check in OnMouseDown in BinaryDock that
            // gets disabled if the container doesn't have any controls
            // left in it.  Needs to be done for cleaning up the 
            // dock layout in OnMouseUp within the BinaryDock class
            // when you drop the drag data.
            if (dragdata.Container.Items.Count == 0)
            {
                BinaryDock.RemoveControlFromLayout((DockTab)((Grid)dragdata.Container.Parent).Parent);
            }
        }
    }

    /// <summary>
    /// Semi-transparent, borderless, topmost window used as the drag preview. WPF requires
    /// WindowStyle.None whenever AllowsTransparency is true.
    /// </summary>
    public class FloatWindow : Window
    {
        public FloatWindow()
        {
            WindowStyle = WindowStyle.None;
            Topmost = true;
            AllowsTransparency = true;
            Background = Brushes.Blue;
            Opacity = 0.5;
        }
    }
}
