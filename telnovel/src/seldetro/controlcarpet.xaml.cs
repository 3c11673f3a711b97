/*
 * Hosts one SELDETROControlBase, created from a type GUID, inside a floating panel that the user
 * can drag by its banner and resize from eight edge and corner handles. Each mouse-down handler
 * records the screen mouse position, the canvas position, for resizes the size, and a mode flag,
 * then captures the mouse. MouseMove applies the offset from those saved values, and mouse-up
 * clears every flag and releases capture. Panels form a tree through Children, and Close walks
 * that tree, signals each hosted control and then asks each panel's Field to remove it.
 */
using System;

using System.Collections.Generic;
using System.CodeDom;


using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Drawing;

namespace seldetro
{
    /// <summary>
    /// Interaction logic for ControlCarpet.xaml
    /// </summary>
    public partial class ControlCarpet : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed, avoiding a null delegate call.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Panels opened from inside this panel's hosted control; ControlField.AddControl appends
        /// them here, and Close cascades down this list.
        /// </summary>
        public List<ControlCarpet> Children = new List<ControlCarpet>();

        public ControlCarpet()
        {
            InitializeComponent();
            this.Loaded += ControlCarpet_Loaded;
            this.Unloaded += ControlCarpet_Unloaded;
        }
        private void capbut_OnCloseButtonClicked()
        {
            this.Close();
        }

        /// <summary>
        /// The whole subtree is collected first and removed afterwards, so every hosted control is
        /// signalled before any panel leaves the field. With A holding B and B holding C, the list
        /// is [A, B, C] in both passes. Each panel's Field must be set or the removal loop throws.
        /// </summary>
        public void Close()
        {
            List<ControlCarpet> deletelist = new List<ControlCarpet>();
            RecurseClose(deletelist);
            foreach (ControlCarpet kid in deletelist)
            {
                kid.Field.RemoveControl(kid);
            }
        }

        /// <summary>
        /// Pre-order depth-first: a panel adds itself and signals its control before visiting its
        /// children. Control is non-null only once InstantiateControlOfType has succeeded.
        /// </summary>
        public void RecurseClose(List<ControlCarpet> deletelist)
        {
            deletelist.Add(this);
            Control.SignalClose();

            foreach (ControlCarpet kid in Children)
            {
                kid.RecurseClose(deletelist);
            }
        }

        private void capbut_OnMaximizeButtonClicked()
        {
            
        }

        private void capbut_OnMinimizeButtonClicked()
        {
            
        }

        /// <summary>
        /// Clearing the move flag and all eight resize flags makes later MouseMove events do
        /// nothing until another handle is pressed; the cursor is reset on the main window because
        /// the resize handlers set it there.
        /// </summary>
        private void EndCapture(object sender, RoutedEventArgs e)
        {
            moving = false;
            sizel = sizet = sizer = sizeb = sizesw = sizese = sizene = sizenw = false;
            Mouse.Capture(null);
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void ControlCarpet_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void ControlCarpet_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Resolves the GUID to a Type and builds it with its parameterless constructor. On any
        /// exception it shows the whole inner-exception chain and returns null, which AddControl
        /// treats as failure. A null type from the lookup also ends up in the catch, because
        /// Activator throws for it.
        /// </summary>
        public SELDETROControlBase InstantiateControlOfType(System.Guid typeguid)
        {

            Type t = SELDETROControlBase.GetControlTypeOfGuid(typeguid);

            SELDETROControlBase control = null;
            try
            {
                control =  Activator.CreateInstance(t) as SELDETROControlBase;
            }
            catch (Exception e)
            {
                // msg starts null, so the first message gets no prefix; outer "A" with inner "B"
                // yields "A\nInner Exception: B".
                string msg = null;
                for (Exception ie = e; ie != null; ie = ie.InnerException)
                {
                    if (msg != null)
                    {
                        msg += "\n" + "Inner Exception: ";
                    }
                    msg += ie.Message;
                }
                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }


            // This back-reference is how ControlField.AddControl finds the panel that owns a
            // control, making it the parent of panels opened from it.
            control.Container = this;


            // The panel's Caption takes its value from the hosted control's Caption property, with
            // this panel as the binding target.
            Binding captionbinding = new Binding();
            captionbinding.Source = control;
            captionbinding.Path = new PropertyPath("Caption");
            SetBinding(CaptionProperty, captionbinding);

        
            // Inserting at index 0 puts the control before any children root already holds.
            root.Children.Insert(0, control);
            Control = control;


            return control;
        }

        public SELDETROControlBase Control
        {
            get { return control; }
            set
            {
                control = value;
            }
        }

        SELDETROControlBase control;

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); } 
        }

        public static readonly DependencyProperty CaptionProperty =
    DependencyProperty.Register("Caption", typeof(string),
    typeof(ControlCarpet), new PropertyMetadata(null));

        private void banner_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            moving = true;
            // Screen coordinates are used because the panel moves under the pointer, so positions
            // relative to this would drift during a drag.
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            Mouse.Capture(this);
            // Handled stays false so the press keeps routing to other handlers, unlike the resize
            // handles, which stop it.
            e.Handled = false;
        }

        /// <summary>
        /// State shared by the mouse-down handlers and MouseMove; every offset is computed from
        /// these saved values, not from the previous move.
        /// </summary>
        bool moving = false;
        System.Windows.Point mousepos;
        System.Windows.Point origpos;
        System.Windows.Size origsize;

        private void myself_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Dragging past the opposite edge makes Width or Height negative, which WPF rejects
            // with an exception; the empty catch ends that step without applying the rest. The
            // size is set before the position, so a rejected size leaves the panel where it was.
            try
            {
                System.Windows.Point newpos = PointToScreen(e.GetPosition(this));
                if (moving)
                {
                    Canvas.SetLeft(this, origpos.X + newpos.X - mousepos.X);
                    Canvas.SetTop(this, origpos.Y + newpos.Y - mousepos.Y);
                }
                if (sizel || sizesw || sizenw)
                {
                    // Left edge keeps the right edge fixed: with origsize.Width 300, origpos.X 50
                    // and the mouse going from 400 to 380, Width becomes 320 and Left 30, so the
                    // right edge stays at 350.
                    Width = origsize.Width - newpos.X + mousepos.X;
                    Canvas.SetLeft(this, origpos.X + newpos.X - mousepos.X);
                }
                if (sizer || sizese || sizene)
                {
                    Width = origsize.Width + newpos.X - mousepos.X;
                }
                if (sizet || sizene || sizenw)
                {
                    // The top edge works the same way vertically: Height grows by as much as Top
                    // falls.
                    Height = origsize.Height - newpos.Y + mousepos.Y;
                    Canvas.SetTop(this, origpos.Y + newpos.Y - mousepos.Y);
                }
                if (sizeb || sizesw || sizese)
                {
                    Height = origsize.Height + newpos.Y - mousepos.Y;
                }
            }
            catch { }

        }

        /// <summary>
        /// Brings the panel to the front using the static counter shared with ControlField, so the
        /// most recently clicked panel gets the highest value.
        /// </summary>
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Panel.SetZIndex(this, ControlField.zindex++);
            e.Handled = false;
        }

        /// <summary>
        /// Owning field, set by ControlField.AddControl; Close calls RemoveControl on it.
        /// </summary>
        public ControlField Field
        {
            get { return field; }
            set
            {
                field = value;         
            }
        }

        ControlField field;

        /// <summary>
        /// One flag per handle; the four corner flags each switch on two of the edge blocks in
        /// MouseMove.
        /// </summary>
        bool sizel, sizet, sizer, sizeb, sizesw, sizese, sizene, sizenw;

        /// <summary>
        /// Every resize handler saves the same start state as the banner plus the size, marks the
        /// event handled and sets the cursor on the main window, which keeps showing while the
        /// mouse is captured.
        /// </summary>
        private void resizel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizel = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void resizer_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizer = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void resizet_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizet = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void resizeb_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizeb = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        /// <summary>
        /// South-west drives the left-edge and bottom-edge blocks.
        /// </summary>
        private void resizesw_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizesw = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        /// <summary>
        /// South-east drives the right-edge and bottom-edge blocks.
        /// </summary>
        private void resizese_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizese = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        /// <summary>
        /// North-east drives the right-edge and top-edge blocks.
        /// </summary>
        private void resizene_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizene = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        /// <summary>
        /// North-west drives the left-edge and top-edge blocks.
        /// </summary>
        private void resizenw_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sizenw = true;
            mousepos = PointToScreen(e.GetPosition(this));
            origpos.X = Canvas.GetLeft(this);
            origpos.Y = Canvas.GetTop(this);
            origsize = new System.Windows.Size(ActualWidth, ActualHeight);
            Mouse.Capture(this);
            e.Handled = true;
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        /// <summary>
        /// Any mouse-up over the captured panel ends the current move or resize.
        /// </summary>
        private void myself_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EndCapture(null, null);
        }

    }
}
