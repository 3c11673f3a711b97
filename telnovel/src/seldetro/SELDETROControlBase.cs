/*
 * Provides the base class for dockable user controls together with a static registry that maps
 * each control type to a Guid and a singleton flag. InitializeSELDETRO must run first: it reads
 * the embedded controltypes.xml and fills the three lookup dictionaries, and the constructor
 * depends on them to look up its own TypeGuid outside design mode. Two further dictionaries
 * record, for each Guid, the running instance and the floating singleton. Each change to the
 * running set notifies the main window so that bound menu check marks refresh. Floating placement
 * goes through the static Field, which has to be assigned before any control is added or removed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Xml.Serialization;


namespace seldetro
{
    public class SELDETROControlBase : UserControl, INotifyPropertyChanged
    {
        #region Registry
        /// <summary>
        /// Filled only by RegisterSELDETROControl, together with the two maps below it.
        /// </summary>
        static Dictionary<Guid, Type> ControlGuidToType = new Dictionary<Guid, Type>();
        static Dictionary<Guid, bool> ControlGuidToIsSingleton = new Dictionary<Guid, bool>();
        static Dictionary<Type, Guid> ControlTypeToGuid = new Dictionary<Type, Guid>();

        // Control operations
        static Dictionary<Guid, SELDETROControlBase> RunningControlInstance = new Dictionary<Guid, SELDETROControlBase>();
        /// <summary>
        /// Kept apart from RunningControlInstance: an id can be in both maps, in one or in neither,
        /// and each map is cleared on its own.
        /// </summary>
        static Dictionary<Guid, SELDETROControlBase> FloatingSingletonControlInstance = new Dictionary<Guid, SELDETROControlBase>();

        public static void InitializeSELDETRO()
        {
            RegisteredControls controls = null;
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string asmname = assembly.GetName().Name;
            // If no resource has exactly this name, GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            string fullname = asmname + ".controltypes.xml";
            using ( Stream stream = assembly.GetManifestResourceStream(fullname) )
            using ( StreamReader reader = new StreamReader(stream) )
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RegisteredControls));
                controls = (RegisteredControls)serializer.Deserialize(reader);
            }

            foreach(ControlIDMapping map in controls.maps)
            {
                // Class names resolve under the assembly's controls namespace. For example,
                // ClassName "Foo" in assembly "App" becomes App.controls.Foo. An unknown name
                // makes Type.GetType return null, and that null then fails as a dictionary key
                // during registration.
                RegisterSELDETROControl(map.id, Type.GetType(asmname + ".controls." + map.type), map.issingleton);
            }
        }
        
        /// <summary>
        /// Returns a shallow copy, so a caller can loop over it while registering or unregistering
        /// instances, which enumerating the live dictionary would not allow.
        /// </summary>
        public static Dictionary<Guid, SELDETROControlBase> CopyDictOfRunningControls()
        {
            Dictionary<Guid, SELDETROControlBase> newdict = new Dictionary<Guid, SELDETROControlBase>();
            foreach(KeyValuePair<Guid, SELDETROControlBase> pair in RunningControlInstance)
            {
                newdict.Add(pair.Key, pair.Value);
            }
            return newdict;
        }

        public static void ClearAllRunningControls()
        {
            // Empties the map without notifying the main window, unlike
            // UnregisterRunningFusionControlInstance.
            RunningControlInstance.Clear();
        }

        public static void ClearAllFloatingSingletonControls()
        {
            FloatingSingletonControlInstance.Clear();
        }

        public static void RegisterSELDETROControl(Guid id, Type type, bool issingleton)
        {
            // Contains checks the exact id and type pair, so registering the same pair again is
            // skipped. The same id with a different type makes Add throw ArgumentException.
            if (!ControlGuidToType.Contains(new KeyValuePair<Guid, Type>(id, type)))
            {
                ControlGuidToType.Add(id, type);
            }

            // A Guid listed twice with different singleton flags throws here, even when its type
            // matched.
            if (!ControlGuidToIsSingleton.Contains(new KeyValuePair<Guid, bool>(id, issingleton)))
            {
                ControlGuidToIsSingleton.Add(id, issingleton);
            }

            // Because this is a reverse map, each type can carry only one Guid, and a second Guid
            // for the same type throws.
            if (!ControlTypeToGuid.Contains(new KeyValuePair<Type, Guid>(type, id)))
            {
                ControlTypeToGuid.Add(type, id);
            }
        }

        public static void RegisterRunningFusionControlInstance(Guid id, SELDETROControlBase controlinstance)
        {
            // A different instance under this Guid is dropped first; registering the same instance
            // again leaves the entry as it was.
            if (GetRunningInstanceOfGuid(id) != controlinstance)
            {
                UnregisterRunningFusionControlInstance(id);
            }
            // MainWindow must be a SELDETROWindow. Otherwise the as-cast gives null and the
            // notification throws.
            RunningControlInstance[id] = controlinstance;
            (Application.Current.MainWindow as SELDETROWindow).NotifyPropertyChanged("ControlMenuItemIsCheckedTrigger");
        }

        public static void UnregisterRunningFusionControlInstance(Guid id)
        {
            // Removing an id that is not present changes nothing, but the window notification
            // below is still raised.
            if (RunningControlInstance.ContainsKey(id))
            {
                RunningControlInstance.Remove(id);
            }
            (Application.Current.MainWindow as SELDETROWindow).NotifyPropertyChanged("ControlMenuItemIsCheckedTrigger");
        }

        public static void RegisterFloatingSingletonControlInstance(Guid id, SELDETROControlBase controlinstance)
        {
            // Uses the same replacement rule as the running registry, but raises no window
            // notification.
            if (GetFloatingSingletonOfGuid(id) != controlinstance)
            {
                UnregisterFloatingSingletonControlInstance(id);
            }
            FloatingSingletonControlInstance[id] = controlinstance;
        }

        public static void UnregisterFloatingSingletonControlInstance(Guid id)
        {
            if (FloatingSingletonControlInstance.ContainsKey(id))
            {
                FloatingSingletonControlInstance.Remove(id);
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, unlike the type and flag lookups
        /// below.
        /// </summary>
        public static SELDETROControlBase GetRunningInstanceOfGuid(Guid id)
        {
            if (RunningControlInstance.ContainsKey(id))
            {
                return RunningControlInstance[id];
            }
            return null;
        }

        public static SELDETROControlBase GetFloatingSingletonOfGuid(Guid id)
        {
            if (FloatingSingletonControlInstance.ContainsKey(id))
            {
                return FloatingSingletonControlInstance[id];
            }
            return null;
        }

        public static bool IsControlLoaded(Guid id)
        {
            return RunningControlInstance.ContainsKey(id);
        }

        public static bool IsControlFloating(Guid id)
        {
            return FloatingSingletonControlInstance.ContainsKey(id);
        }

        /// <summary>
        /// Throws for an unregistered type, but returns null for a registered type that has no
        /// running instance.
        /// </summary>
        public static SELDETROControlBase GetRunningInstanceOfType(Type type)
        {
            return GetRunningInstanceOfGuid(GetGuidOfControlType(type));
        }

        public static Guid GetGuidOfControlType(Type type)
        {
            if(ControlTypeToGuid.ContainsKey(type))
            {
                return ControlTypeToGuid[type];
            }
            throw new Exception("SELDETRO Error: Unregistered SELDETRO Control Encountered. Please register the control type in controltypes.xml under project root.");
        }

        public static Type GetControlTypeOfGuid(Guid id)
        {
            if (ControlGuidToType.ContainsKey(id))
            {
                return ControlGuidToType[id];
            }
            throw new Exception("SELDETRO Error: Unregistered SELDETRO Control Encountered. Please register the control type in controltypes.xml under project root.");
        }

        public static bool GetIsSingletonOfGuid(Guid id)
        {
            if (ControlGuidToIsSingleton.ContainsKey(id))
            {
                return ControlGuidToIsSingleton[id];
            }
            throw new Exception("SELDETRO Error: Unregistered SELDETRO Control Encountered. Please register the control type in controltypes.xml under project root.");
        }
        #endregion Registry

        #region Control infrastructure

        #region Docking

        /// <summary>
        /// Declared as a plain delegate field rather than an event, so it stays null until a
        /// handler is assigned.
        /// </summary>
        public delegate void ItemMovedByDraggingHandler(object item, int fromindex, int toindex);

        public ItemMovedByDraggingHandler ItemMovedByDragging;

        /// <summary>
        /// One field shared by every control, so all floating controls are placed through the same
        /// ControlField.
        /// </summary>
        [NonSerialized]
        static ControlField field = null;

        [NonSerialized]
        [Browsable(false)]
        [XmlIgnoreAttribute]
        ControlCarpet container;

        public static ControlField Field
        {
            get { return field; }
            set { field = value; }
        }

        /// <summary> Construct and Bind a SELDETRO Control to the specified parent. This function will do Field.AddControl. </summary>
        /// <returns> The newly constructed floating Control </returns>
        public static SELDETROControlBase AddNewFloatingControl<T>(DependencyObject parent, Type controltype, double x, double y, Guid id)
        {
            // Field must be assigned first or this throws NullReferenceException. A null container
            // from AddControl is passed on as a null control.
            ControlCarpet container = Field.AddControl<T>(parent, controltype, x, y, id);
            if (container == null)
                return null;
            else
                return container.Control;
        }

        /// <summary> Construct and Bind a SELDETRO Control to the specified parent. This function will do Field.AddControl. </summary>
        /// <returns> The newly constructed floating Control </returns>
        public static SELDETROControlBase AddNewFloatingControl<T>(DependencyObject parent, Type controltype, double x, double y, double width, double height, Guid id)
        {
            ControlCarpet container = Field.AddControl<T>(parent, controltype, x, y, width, height, id);
            if (container == null)
                return null;
            else
                return container.Control;
        }
        
        /// <summary> Remove a Control from its ControlField. This function will do Field.RemoveControl. </summary>
        public static void RemoveFloatingControl(SELDETROControlBase control)
        {
            // Passes the control's own Container, which is null when it was never set.
            Field.RemoveControl(control.Container);
        }

        public ControlCarpet Container
        {
            get { return container; }
            set { container = value; }
        }
        #endregion Docking
        #endregion Control infrastructure

        #region Fields
        /// <summary>
        /// Stays Guid.Empty until the constructor looks it up, and stays empty in design mode.
        /// </summary>
        Guid typeguid = Guid.Empty;
        #endregion Fields

        #region Constructor

        public SELDETROControlBase()
        {
            // The lookup is skipped in the designer. Elsewhere, a subclass missing from the
            // registry makes construction throw.
            if(!DesignerProperties.GetIsInDesignMode(this))
                TypeGuid = GetGuidOfControlType(this.GetType());

            // A missing resource key yields null and leaves a null background, while a brush that
            // is not a SolidColorBrush fails the cast.
            this.Background = (SolidColorBrush)Application.Current.Resources["SELDETROControlHighlightBrush"];
        }

        #endregion Constructor

        /// <summary>
        /// Overridable hook whose base body is empty.
        /// </summary>
        public virtual void SignalClose()
        {
            
        }

        #region Notify owner data changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        public Guid TypeGuid { get { return typeguid; } private set { typeguid = value; } }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(SELDETROControlBase), new UIPropertyMetadata("SELDETRO Control"));

        public static readonly DependencyProperty IsFixedSizeProperty =
            DependencyProperty.Register("IsFixedSize", typeof(bool), typeof(SELDETROControlBase), new UIPropertyMetadata(false));

        #endregion Dependency properties

        #region Properties

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public bool IsFixedSize
        {
            get { return (bool)GetValue(IsFixedSizeProperty); }
            set { SetValue(IsFixedSizeProperty, value); }
        }

        /// <summary>
        /// Overridable size hints, with a base default of 600 wide by 800 high.
        /// </summary>
        public virtual double DefaultWidth { get { return 600; } }
        public virtual double DefaultHeight { get { return 800; } }

        #region Signature related

        public delegate void SignatureChangedEventHandler(object item, Tuple<Type, Guid> signature);

        public SignatureChangedEventHandler SignatureChanged;

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual Tuple<Type, Guid> Signature {  get { return null; } }

        #endregion Signature

        #endregion Properties

        /// <summary>
        /// Returns the element itself when it is a SELDETROControlBase, and null when no ancestor is
        /// one. GetParent requires a Visual or Visual3D.
        /// </summary>
        public static SELDETROControlBase FindContainingSELDETROControlBaseInVisualTree(DependencyObject element)
        {
            // Walks up visual parents. For example, a Button inside a control's Grid climbs to the
            // Grid, then to the control, and stops there; reaching the root gives a null parent
            // and ends the loop.
            while(element != null)
            {
                if (element is SELDETROControlBase)
                    break;
                element = VisualTreeHelper.GetParent(element);
            }

            return element as SELDETROControlBase;
        }
    }
}
