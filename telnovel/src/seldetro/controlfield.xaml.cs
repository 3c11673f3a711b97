/*
 * Holds the floating ControlCarpet panels on a surface and keeps track of which panel belongs to
 * which hosted control, singleton type and (type, id) signature. AddControl first looks for an
 * existing singleton instance or matching signature; if one exists, it raises that panel and
 * returns null. Otherwise it creates the panel, links it under a parent panel or the root list,
 * places it and records it in every registry. RemoveControl undoes those registrations when a
 * panel closes. The class also exposes bindable properties for an accent color and a drag line,
 * and shares a static z-order counter with ControlCarpet.
 */
using System;

using System.Collections.Generic;
using System.Linq;


using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace seldetro
{
    /// <summary>
    /// Interaction logic for ControlField.xaml
    /// </summary>
    public partial class ControlField : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

         /// <summary>
         /// Set by each constructor, so Instance returns the most recently constructed field.
         /// </summary>
         private static ControlField instance;
  
        private List<ControlCarpet> carpets = new List<ControlCarpet>();
        public Point downpt;

        /// <summary>
        /// Maps a hosted control to its panel, which is how an already open singleton's panel is
        /// found and raised.
        /// </summary>
        public Dictionary<SELDETROControlBase, ControlCarpet> ControlToFloatContainerDict = new Dictionary<SELDETROControlBase, ControlCarpet>();
        /// <summary>
        /// This dictionary and the next map a signature and its panel both ways, so RemoveControl
        /// can find the signature from the panel alone. Entries exist only for panels opened with
        /// an id other than Guid.Empty.
        /// </summary>
        public Dictionary<Tuple<Type, Guid>, ControlCarpet> SignatureFloatingContainerDict = new Dictionary<Tuple<Type,Guid>,ControlCarpet>();
        public Dictionary<ControlCarpet, Tuple<Type, Guid>> FloatingContainerSignatureDict = new Dictionary<ControlCarpet, Tuple<Type, Guid>>();
 
        public bool leftmousedown = false;
        /// <summary>
        /// Panels whose opener was not inside any hosted control; all other panels are listed in
        /// their parent's Children.
        /// </summary>
        public List<ControlCarpet> RootChildren = new List<ControlCarpet>();

        Color accentcolor = Color.FromRgb(128, 128, 128);
        double x1 = 100, y1= 100, x2 = 200, y2 = 200;
        Visibility draglinevisibility = Visibility.Hidden;

        /// <summary>
        /// Static and only ever incremented, so each raise gets a higher value than any earlier one
        /// across all panels.
        /// </summary>
        public static int zindex = 0;

  
        public ControlField()
        {
            instance = this;
            InitializeComponent();
        }

        public static ControlField Instance
        {
            get { return instance; }
        }

        public List<ControlCarpet> Carpets
        {
            get { return carpets; }
            set { carpets = value; }
        }

        /// <summary>
        /// Returns null in three cases: a singleton of the type is already open, a panel with the
        /// same type and id is open, or instantiation failed. Calling twice with the same type and
        /// id raises the first panel and returns null the second time.
        /// </summary>
        public ControlCarpet AddControl<T>(DependencyObject parent, System.Type controltype, double x, double y, double width, double height, System.Guid id) 
        {

            // The parent panel is found from the visual tree around parent; if no hosted control
            // contains it, the new panel becomes a root.
            SELDETROControlBase parentcontrol = SELDETROControlBase.FindContainingSELDETROControlBaseInVisualTree(parent);
            ControlCarpet parentcontainer = null;
            if (parentcontrol != null)
            {
                parentcontainer = parentcontrol.Container;
            }
            System.Guid typid = SELDETROControlBase.GetGuidOfControlType(controltype);

            if (SELDETROControlBase.GetIsSingletonOfGuid(typid))
            {
                SELDETROControlBase oldsingletoncontrol = SELDETROControlBase.GetFloatingSingletonOfGuid(typid);
                if (oldsingletoncontrol != null)
                {
                    Panel.SetZIndex(ControlToFloatContainerDict[oldsingletoncontrol], zindex++);
                    return null;
                }
            }

            Tuple<Type, Guid> signature = null;
            // With Guid.Empty no signature is built, so such panels never match an existing one by
            // id.
            if (!id.Equals(Guid.Empty))
            {
                 signature = new Tuple<Type, Guid>(controltype, id);
            }

            if (signature != null && SignatureFloatingContainerDict.ContainsKey(signature))
            {
                Panel.SetZIndex(SignatureFloatingContainerDict[signature], zindex++);
                return null;
            }


            ControlCarpet cc = new ControlCarpet();
            cc.Width = width;
            cc.Height = height;
            // Instantiation comes before any registration, so a failure leaves no dictionary or
            // list entries behind.
            SELDETROControlBase control = cc.InstantiateControlOfType(typid);
            if (control == null)
            {
                return null;
            }
            if (signature != null)
            {
                SignatureFloatingContainerDict.Add(signature, cc);
                FloatingContainerSignatureDict.Add(cc, signature);
            }

            if (parentcontainer == null)
            {
                RootChildren.Add(cc);
            }
            else
            {
               parentcontainer.Children.Add(cc);
            }
            
            field.Children.Add(cc);
            Canvas.SetLeft(cc, x);
            Canvas.SetTop(cc, y);
            // Field must be set so that the panel's Close can call RemoveControl on this field.
            cc.Field = this;
            // Taking the next counter value opens the panel above every existing one.
            Panel.SetZIndex(cc, zindex++);

            // if singleton, save to the singleton instance dictionary.
            SELDETROControlBase.RegisterFloatingSingletonControlInstance(typid, control);
            ControlToFloatContainerDict.Add(control, cc);

            return cc;
        }

       /// <summary>
       /// Same flow as the sized overload, but the size comes from the control's DefaultWidth and
       /// DefaultHeight, so it can only be set after instantiation.
       /// </summary>
       public ControlCarpet AddControl<T>(DependencyObject parent, System.Type controltype, double x, double y, System.Guid id)
        {

            SELDETROControlBase parentcontrol = SELDETROControlBase.FindContainingSELDETROControlBaseInVisualTree(parent);
            ControlCarpet parentcontainer = null;
            if (parentcontrol != null)
            {
                parentcontainer = parentcontrol.Container;
            }
            System.Guid typid = SELDETROControlBase.GetGuidOfControlType(controltype);

            if (SELDETROControlBase.GetIsSingletonOfGuid(typid))
            {
                SELDETROControlBase oldsingletoncontrol = SELDETROControlBase.GetFloatingSingletonOfGuid(typid);
                if (oldsingletoncontrol != null)
                {
                    Panel.SetZIndex(ControlToFloatContainerDict[oldsingletoncontrol], zindex++);
                    return null;
                }
            }

            Tuple<Type, Guid> signature = null;
            if (!id.Equals(Guid.Empty))
            {
                signature = new Tuple<Type, Guid>(controltype, id);
            }

            if (signature != null && SignatureFloatingContainerDict.ContainsKey(signature))
            {
                Panel.SetZIndex(SignatureFloatingContainerDict[signature], zindex++);
                return null;
            }


            ControlCarpet cc = new ControlCarpet();
            
            SELDETROControlBase control = cc.InstantiateControlOfType(typid);
            if (control == null)
            {
                return null;
            }
            cc.Width = control.DefaultWidth;
            cc.Height = control.DefaultHeight;
            if (signature != null)
            {
                SignatureFloatingContainerDict.Add(signature, cc);
                FloatingContainerSignatureDict.Add(cc, signature);
            }

            if (parentcontainer == null)
            {
                RootChildren.Add(cc);
            }
            else
            {
               parentcontainer.Children.Add(cc);
            }
            
            field.Children.Add(cc);
            Canvas.SetLeft(cc, x);
            Canvas.SetTop(cc, y);
            cc.Field = this;
            Panel.SetZIndex(cc, zindex++);

            // if singleton, save to the singleton instance dictionary.
            SELDETROControlBase.RegisterFloatingSingletonControlInstance(typid, control);
            ControlToFloatContainerDict.Add(control, cc);

            return cc;
        }
      

        /// <summary>
        /// Undoes AddControl's registrations: the signature pair if any, the control mapping, the
        /// singleton registration for the control's type GUID and the root-list entry, and then
        /// removes the panel from the field. cc.Control must be non-null.
        /// </summary>
        public void RemoveControl(ControlCarpet cc)
        {
            if (FloatingContainerSignatureDict.ContainsKey(cc))
            {
                Tuple<Type,Guid> sig = FloatingContainerSignatureDict[cc];
                SignatureFloatingContainerDict.Remove(sig);
                FloatingContainerSignatureDict.Remove(cc);
            }

            ControlToFloatContainerDict.Remove(cc.Control);
            SELDETROControlBase.UnregisterFloatingSingletonControlInstance(SELDETROControlBase.GetGuidOfControlType( cc.Control.GetType()));

            if (RootChildren.Contains(cc))
            {
                RootChildren.Remove(cc);
            }

            field.Children.Remove(cc);
        }

        public Color AccentColor
        {
            get { return accentcolor; }
            // Both names are raised because AccentColorBrush is derived from AccentColor.
            set { accentcolor = value; NotifyPropertyChanged("AccentColor");  NotifyPropertyChanged("AccentColorBrush"); }
        }

        public SolidColorBrush AccentColorBrush
        {
            // A new brush is built on every read; the setter ignores its value.
            get { return new SolidColorBrush(AccentColor); }
            set { }
        }

        public double X1
        {
            get { return x1; }
            set { x1 = value; NotifyPropertyChanged("X1"); }
        }

        public double Y1
        {
            get { return y1; }
            set { y1 = value; NotifyPropertyChanged("Y1"); }
        }

        public double X2
        {
            get { return x2; }
            set { x2 = value; NotifyPropertyChanged("X2"); }
        }

        public double Y2
        {
            get { return y2; }
            set { y2 = value; NotifyPropertyChanged("Y2"); }
        }

        public Visibility DragLineVisibility
        {
            get { return draglinevisibility; }
            set { draglinevisibility = value; NotifyPropertyChanged("DragLineVisibility"); }
        }

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Releasing the left button clears the flag, hides the drag line and releases mouse
        /// capture.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            leftmousedown = false;
            DragLineVisibility = Visibility.Hidden;
       
            Mouse.Capture(null);
        }

        private void Grid_DragOver(object sender, System.Windows.DragEventArgs e)
        {
        }


        
    }
}
