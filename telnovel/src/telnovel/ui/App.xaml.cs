/*
 * Holds the application-wide state and handles startup and shutdown for the WPF program. It
 * exposes the current scenario, the selected outfall, riser, nozzle, jet and disc, the ambient
 * condition and its time index, the camera angles and the clip-plane settings as properties that
 * raise PropertyChanged, so bindings elsewhere can all watch one shared object. On startup it uses
 * MEF to compose parts from assemblies in the base directory and builds a sorted culture list from
 * resource dictionaries tagged with "Culture" metadata. It then seeds per-user templates and
 * global settings when the settings file is missing, copies tutorials, loads settings and starts
 * Media Foundation. SetUILanguage later merges the chosen dictionary and switches the thread
 * culture and flow direction. Static helpers copy or move directory trees and gather visual
 * descendants of a type.
 */
using MediaFoundation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using seldetro;
using telnovel.datamodel;
using telnovel.ui.controls;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Threading;
using GlmNet;


namespace telnovel.ui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter below routes through here. Some setters pass extra names so that derived,
        /// getter-only properties such as SelectedJetDesc and AmbientTimeInstanceString are read
        /// again by bindings.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        public double HAngle
        {
            get { return hAngle; }
            set { hAngle = value; NotifyPropertyChanged("HAngle"); }
        }
        public double VAngle
        {
            get { return vAngle; }
            set { vAngle = value; NotifyPropertyChanged("VAngle"); }
        }
        public double Distance
        {
            get { return distance; }
            set { distance = value; NotifyPropertyChanged("Distance"); }
        }
        public Scenario TheScenario
        {
            get
            {
                return _thescenario;
            }
            // Replacing the scenario resets view state tied to the old one. It turns the clip
            // plane off, clears the visualizer's outfall-structure selection, and nulls the
            // outfall, riser and jet selections.
            set
            {
                _thescenario = value;
                NotifyPropertyChanged("TheScenario");
                IsClipplaneEnabled = false;
                SelectOutfallStructure(null);
                SelectedOutfall = null;
                SelectedRiser = null;
                SelectedJet = null;
            }
        }
        public int AmbientIndex
        {
            get { return _ambientindex; }
            // Pushes the index down the scenario tree through RecursiveSetJetIndex when a scenario
            // is loaded; with no scenario only the field changes. AmbientTimeInstanceString is
            // notified as well because it is indexed by this value.
            set {
                _ambientindex = value;
                if (_thescenario != null)
                    _thescenario.RecursiveSetJetIndex(value);                    
                NotifyPropertyChanged("AmbientIndex");
                NotifyPropertyChanged("AmbientTimeInstanceString"); }
        }
        public string AmbientTimeInstanceString
        {
            // Returns null with no ambient condition. Otherwise it indexes Ambients with
            // AmbientIndex, so that index must stay within the list's range.
            get {
                if (SelectedAmbientCondition == null)
                    return null;
                else
                    return SelectedAmbientCondition.Ambients[AmbientIndex].TimeInstanceString;
            }
        }
        public void SelectOutfallStructure(object item)
        {
            // Forwards the selection to the running VisualizerControl, if any, and otherwise does
            // nothing. Passing null clears the selection, as TheScenario's setter does.
            SELDETROControlBase ctrl = SELDETROControlBase.GetRunningInstanceOfType(typeof(controls.VisualizerControl));
            if (ctrl != null)
                (ctrl as VisualizerControl).SelectOutfallStructure(item);
        }
        public string CurrentJetLagTempDataFolder
        {
            get{return _JetLagTempDataFolder;}
            set{_JetLagTempDataFolder=value;}
        }                
        public AmbientCondition SelectedAmbientCondition
        {
            get { return _selectedambientcondition; }
            // The field is assigned before AmbientIndex is reset to 0. That way the
            // AmbientTimeInstanceString notification raised by AmbientIndex's setter reads the
            // first time instance of the new condition.
            set { _selectedambientcondition = value; AmbientIndex = 0; NotifyPropertyChanged("SelectedAmbientCondition"); }
        }
        public Outfall SelectedOutfall
        {
            get { return selectedoutfall;}
            set { selectedoutfall = value; NotifyPropertyChanged("SelectedOutfall"); }
        }
        public Riser SelectedRiser
        {
            get { return selectedriser;}
            set { selectedriser = value; NotifyPropertyChanged("SelectedRiser");}
        }
        public Nozzle SelectedNozzle
        {
            get { return selectednozzle; }
            set { selectednozzle = value; NotifyPropertyChanged("SelectedNozzle"); }
        }
        public object SelectedOutfallStr {
            get { return selectedoutfallstr;}
            set { selectedoutfallstr = value; NotifyPropertyChanged("SelectedOutfallStr"); }
        }
        public Jet SelectedJet {
            get { return selectedjet;}
            // SelectedJetDesc is derived from the jet, so it is notified alongside it.
            set { selectedjet = value;
                  NotifyPropertyChanged("SelectedJet");
                  NotifyPropertyChanged("SelectedJetDesc");               
                }
        }
        public int SelectedDiscNum
        {
            get { return selectdiscnum; }
            // Also raises SelectedJetDesc so that bindings re-read the description.
            set { selectdiscnum = value; 
                NotifyPropertyChanged("SelectedDiscNum");
                NotifyPropertyChanged("SelectedJetDesc");}
        }
        public string SelectedJetDesc
        {
            // Builds a localized label from the jet's nozzle and its parents, using the
            // strOutfall, strRiser and strJet resource strings. If the nozzle's parent is a Riser,
            // the outfall is that riser's parent; otherwise the nozzle hangs directly off an
            // outfall. Example: outfall A, riser R1 and nozzle N3 give "<strOutfall> A, <strRiser>
            // R1, <strJet> N3". Without a riser the middle part is left out.
            get {
                if (SelectedJet == null)
                    return null;

                string s = null;
                Nozzle nozzle = SelectedJet._nozzle;
                Riser riser = null;
                Outfall outfall = null;
                if(nozzle.Parent is Riser)
                {
                    riser = nozzle.Parent as Riser;
                    outfall = riser.Parent as Outfall;
                }
                else
                {
                    outfall = nozzle.Parent as Outfall;
                }
                s = (string)Resources["strOutfall"] + " " + outfall.Name;
                if(riser != null)
                {
                    // s already holds the outfall part here, so a comma separator goes in before
                    // the riser part.
                    if (s != null)
                        s = s + ", ";
                    s = s + (string)Resources["strRiser"] + " " + riser.Name;
                }
                if (s != null)
                    s = s + ", ";
                s = s + (string)Resources["strJet"] + " " + nozzle.Name;
                return s;
            }
        }
        public vec4 Clipplane
        {
            get{return _clipplane;}
            set{_clipplane = value;NotifyPropertyChanged("Clipplane");}
        }
        public bool IsClipplaneEnabled
        {
            get{return _isclipplaneenabled;}
            set{_isclipplaneenabled = value;NotifyPropertyChanged("IsClipplaneEnabled");}
        }
        public vec3 ClipplaneHoverPos
        {
            get{return _clipplanehoverpos;}
            set{_clipplanehoverpos = value;NotifyPropertyChanged("ClipplaneHoverPos");}
        }
        public ClipplaneType ClipplaneType
        {
            get{return _clipplanetype;}
            set{_clipplanetype = value;NotifyPropertyChanged("ClipplaneType");}
        }
        /// <summary>
        /// XmlIgnore keeps this span out of XmlSerializer output if the object is serialized.
        /// </summary>
        [XmlIgnore]
        public double JetClippedHoriSpan
        {
            get
            {
                return _jetclippedhspan;
            }
            set
            {
                _jetclippedhspan = value;
                NotifyPropertyChanged("JetClippedHoriSpan");
            }
        }
        [XmlIgnore]
        public double JetClippedVertSpan
        {
            get
            {
                return _jetclippedvspan;
            }
            set
            {
                _jetclippedvspan = value;
                NotifyPropertyChanged("JetClippedVertSpan");
            }
        }

        private double hAngle = 0;
        private double vAngle = 0;
        private double distance = 0;
        Scenario _thescenario = null;
        int _ambientindex = 0;
        string _JetLagTempDataFolder;
        vec4 _clipplane = new vec4(0f, 1f, 0f, 0f); // 初始值为水面裁剪
        AmbientCondition _selectedambientcondition = null;
        Outfall selectedoutfall = null;
        Riser selectedriser = null;
        Nozzle selectednozzle = null;
        object selectedoutfallstr = null;
        Jet selectedjet = null;
        int selectdiscnum = 0;
        bool _isclipplaneenabled = false;  // 剖面开启吗
        vec3 _clipplanehoverpos;
        ClipplaneType _clipplanetype = ClipplaneType.Horizontal;
        double _jetclippedhspan = 0;
        double _jetclippedvspan = 0;
        FlowDirection uiflowdirection = FlowDirection.LeftToRight;
        List<AvailableCulture> availablecultures = new List<AvailableCulture>();
        XmlLanguage uilanguage = XmlLanguage.GetLanguage("en");
        CultureInfo uiculture = new CultureInfo("en");
        /// <summary>
        /// This public field backs FloatingTabInceptMousePos. Writes through either one raise no
        /// change notification.
        /// </summary>
        public Point floattabinceptmousepos;
        List<Window> fullscreenwindows = new List<Window>();
        public App()
        {
            // SELDETRO is initialized in the constructor, which runs before the Startup event and
            // the SELDETRO control lookups used later.
            SELDETROControlBase.InitializeSELDETRO();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // ComposeParts fills the imports of BaseModel.Instance.ImportCatalog from every
            // assembly MEF finds in the base directory. This has to finish before the loop below
            // reads ResourceDictionaryList.
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new DirectoryCatalog(
                                            AppDomain.CurrentDomain.BaseDirectory));
            var container = new CompositionContainer(catalog);
            AttributedModelServices.ComposeParts(container, BaseModel.Instance.ImportCatalog);

            // Each resource dictionary exported with "Culture" metadata becomes an
            // AvailableCulture holding the culture's native display name and its code.
            // Dictionaries without that key are skipped, and reading Metadata does not create the
            // Lazy dictionary value.
            foreach (Lazy<ResourceDictionary, IDictionary<string, object>> resourcedicelem in BaseModel.Instance.ImportCatalog.ResourceDictionaryList.Where(d => d.Metadata.ContainsKey("Culture")))
            {
                string ci = (string)resourcedicelem.Metadata["Culture"];
                AvailableCulture ac = new AvailableCulture(new System.Globalization.CultureInfo(ci).NativeName, ci);
                // This adds to the existing list in place, so no AvailableCultures change
                // notification is raised.
                AvailableCultures.Add(ac);
            }
            // Sorts the cultures by native name using AvailableCultureComparer.
            AvailableCultures.Sort(new AvailableCultureComparer());

            // A globalsettings.xml file in the app-data folder marks setup as done. When it is
            // absent, templates are seeded and the default settings file next to the executing
            // assembly is copied in.
            if(!File.Exists(WorkspaceManager.AppDataFolder + @"globalsettings.xml"))
            {
                InitialSetup();
                File.Copy(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\globalsettings.xml", WorkspaceManager.AppDataFolder + @"globalsettings.xml");
            }

            // Runs on every startup but copies only when the user's Tutorials folder is missing.
            CopyTutorialFiles();

            // Settings load only after the settings file has been ensured to exist.
            Global.LoadSettings();
            // Media Foundation started here is paired with MFShutdown in Application_Exit.
            MFExtern.MFStartup(0x20070, MFStartup.Full);
        }

        public void CopyTutorial()
        {
        }
        public static string GetSysParam(string name)
        {
            return null;
        }
        public List<AvailableCulture> AvailableCultures
        {
            get
            {
                return availablecultures;
            }
            set
            {
                availablecultures = value;
                NotifyPropertyChanged("AvailableCultures");
            }
        }
        public XmlLanguage UILanguage
        {
            get
            {
                return uilanguage;
            }
            set
            {
                uilanguage = value;
                NotifyPropertyChanged("UILanguage");
            }
        }
        public CultureInfo UICulture
        {
            get
            {
                return uiculture;
            }
            set
            {
                uiculture = value;
                NotifyPropertyChanged("UICulture");
            }
        }

        public FlowDirection UIFlowDirection
        {
            get { return uiflowdirection; }
            set { uiflowdirection = value; NotifyPropertyChanged("UIFlowDirection"); }
        }
        /// <summary>
        /// A single static settings instance shared by the whole program and filled by LoadSettings
        /// during startup.
        /// </summary>
        public static GlobalSettings Global = new GlobalSettings();

        public delegate void MouseMoveOutsideEventHandler(object sender, MouseEventArgs e);

        /// <summary>
        /// Moves every file under source into the same relative subfolder under target, creating
        /// folders as needed. Trailing backslashes and spaces are trimmed so that the Replace
        /// mapping matches. For example, source X\a and target Y\b send X\a\sub\f.txt to
        /// Y\b\sub\f.txt. Only folders that contain files are recreated, and the source folders are
        /// left in place.
        /// </summary>
        public static void MoveDirectory(string source, string target)
        {
            string sourcePath = source.TrimEnd('\\', ' ');
            string targetPath = target.TrimEnd('\\', ' ');
            var folders = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                                   .GroupBy(s => Path.GetDirectoryName(s));
            foreach (var folder in folders)
            {
                string targetFolder = folder.Key.Replace(sourcePath, targetPath);
                Directory.CreateDirectory(targetFolder);
                foreach (var file in folder)
                {
                    string targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    File.Move(file, targetFile);
                }
            }
        }

        /// <summary>
        /// Uses the same folder mapping as MoveDirectory but copies instead. File.Copy is called
        /// without overwrite, so an existing target file throws an IOException.
        /// </summary>
        public static void CopyDirectory(string source, string target)
        {
            string sourcePath = source.TrimEnd('\\', ' ');
            string targetPath = target.TrimEnd('\\', ' ');
            var folders = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                                   .GroupBy(s => Path.GetDirectoryName(s));
            foreach (var folder in folders)
            {
                string targetFolder = folder.Key.Replace(sourcePath, targetPath);
                Directory.CreateDirectory(targetFolder);
                foreach (var file in folder)
                {
                    string targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    File.Copy(file, targetFile);
                }
            }
        }

        /// <summary>
        /// Seeds per-user templates from the Templates folder next to the entry assembly. If the
        /// app-data Templates folder is missing, the whole tree is copied. Otherwise the Ambient
        /// and Outfall subfolders are each copied only when missing, so existing user templates are
        /// left untouched.
        /// </summary>
        void InitialSetup()
        {
            string TemplatePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Templates";
            string AmbientTemplatePath = TemplatePath + @"\Ambient";
            string OutfallTemplatePath = TemplatePath + @"\outfall";

            string AppTemplatePath = WorkspaceManager.AppDataFolder + @"Templates\";
            string AppAmbientTemplatePath = AppTemplatePath + @"Ambient\";
            string AppOutfallTemplatePath = AppTemplatePath + @"Outfall\";

            if (!Directory.Exists(AppTemplatePath) && Directory.Exists(TemplatePath))
            {
                Directory.CreateDirectory(AppTemplatePath);
                // The app-data paths end in a backslash, which CopyDirectory trims before mapping
                // folders with Replace.
                CopyDirectory(TemplatePath, AppTemplatePath);                
            }
            else
            {
                if (!Directory.Exists(AppAmbientTemplatePath) && Directory.Exists(AmbientTemplatePath))
                {
                    Directory.CreateDirectory(AppAmbientTemplatePath);
                    CopyDirectory(AmbientTemplatePath, AppAmbientTemplatePath);
                }

                if (!Directory.Exists(AppOutfallTemplatePath) && Directory.Exists(OutfallTemplatePath))
                {
                    Directory.CreateDirectory(AppOutfallTemplatePath);
                    CopyDirectory(OutfallTemplatePath, AppOutfallTemplatePath);
                }
            }
        }

        /// <summary>
        /// Copies the Tutorials tree next to the entry assembly into the user's document folder.
        /// This happens only when the destination folder does not yet exist; an existing folder is
        /// left as it is, even if files are missing from it.
        /// </summary>
        private void CopyTutorialFiles()
        {
            string TutorialPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Tutorials";
            string AppTutorialPath = WorkspaceManager.DocumentFolder + @"Tutorials\";

            if (Directory.Exists(TutorialPath) && !Directory.Exists(AppTutorialPath))
            {
                Directory.CreateDirectory(AppTutorialPath);

                var allFiles = Directory.EnumerateFiles(TutorialPath, "*", SearchOption.AllDirectories);
                var dirs = from f in allFiles group f by System.IO.Path.GetDirectoryName(f);

                foreach (var dir in dirs)
                {
                    // Maps each source directory to its destination by replacing the source root
                    // in the path string.
                    String createDir = dir.Key.Replace(TutorialPath, AppTutorialPath);
                    Directory.CreateDirectory(createDir);
                    // copy files to sub folder

                    foreach (string s in dir)
                    {
                        string destFile = System.IO.Path.Combine(createDir, System.IO.Path.GetFileName(s));
                        File.Copy(s, destFile);
                    }
                }
            }
        }
        // Code to set up UI Language for WPF.
        public void SetUILanguage(string code)
        {
            // Takes the first resource dictionary whose Culture metadata equals code exactly,
            // using case-sensitive string equality. An unknown code leaves resources, culture and
            // flow direction unchanged.
            var resourceDicElem = BaseModel.Instance.ImportCatalog.ResourceDictionaryList
                                 .Where(d => d.Metadata.ContainsKey("Culture") &&
                                             d.Metadata["Culture"].ToString().Equals(code))
                                 .FirstOrDefault();

            if (resourceDicElem != null)
            {
                if (resourceDicElem.Value != null)
                {
                    // Merged dictionaries added later win resource lookups, so this language's
                    // strings override earlier ones. Dictionaries merged before it stay in the
                    // list.
                    App.Current.Resources.MergedDictionaries.Add(resourceDicElem.Value);
                    CultureInfo ci = new CultureInfo(code);
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                    // Reads CultureInfo.CurrentCulture after it has been set on this thread, so
                    // UILanguage and UICulture reflect code.
                    UILanguage = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
                    UICulture = CultureInfo.CurrentCulture;

                    // Set UIFlowDiretion...
                    if (ci.TextInfo.IsRightToLeft)
                    {
                        UIFlowDirection = FlowDirection.RightToLeft;
                    }
                    else
                    {
                        UIFlowDirection = FlowDirection.LeftToRight;

                    }


                }
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Releases the global mouse hook and shuts down Media Foundation, which
            // Application_Startup started.
            InterceptMouse.Unhook();
            MFExtern.MFShutdown();

        }

        //
        // 摘要:
        //     Obtains a list of descendant elements of a specified type.
        //
        // 参数:
        //   parent:
        //     The parent element.
        //
        // 类型参数:
        //   T:
        //     The type of element that corresponds to the child element that should be returned.
        //
        // 返回结果:
        //     A list that represents the descendant elements of type T.
        public static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            // Casts parent to DependencyObject and lets the recursive overload fill one shared
            // list.
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, visualCollection);
            return visualCollection;
        }
        //
        // 摘要:
        //     Obtains a list of descendant elements of a specified type.
        //
        // 参数:
        //   parent:
        //     The parent element.
        //
        // 类型参数:
        //   T:
        //     The type of element that corresponds to the child element that should be returned.
        //
        //   visualCollection:
        //     The collection that should receive the elements.
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // A matching child is added without searching its own descendants, so an element
                // of type T nested inside another is not returned. Only non-matching children are
                // recursed into.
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


        public Point FloatingTabInceptMousePos
        {
            get { return floattabinceptmousepos; }
            set { floattabinceptmousepos = value; }
        }
        public List<Window> FullscreenWindows
        {
            get { return fullscreenwindows; }
            set { fullscreenwindows = value; }
        }

        public delegate void OnInteractivelyChangedPlaybackPositionHandler(object sender, TimeSpan start, TimeSpan? duration);

        public event OnInteractivelyChangedPlaybackPositionHandler OnInteractivelyChangedPlaybackPosition;

        /// <summary>
        /// Raises OnInteractivelyChangedPlaybackPosition when there are listeners and otherwise
        /// does nothing. duration may be null.
        /// </summary>
        public void InteractivelyChangePlaybackPosition(object sender, TimeSpan starttime, TimeSpan? duration)
        {
            if(OnInteractivelyChangedPlaybackPosition != null)
                OnInteractivelyChangedPlaybackPosition(sender, starttime, duration);
        }
    }

    /// <summary>
    /// A key/value pair that XmlSerializer writes as the attributes "key" and "value". The
    /// parameterless constructor is what XmlSerializer needs to create instances.
    /// </summary>
    public class Setting
    {
        public Setting() { }
        public Setting(string _key, string _value)
        {
            key = _key;
            value = _value;
        }
        [XmlAttribute(AttributeName = "key")]
        public string key;
        [XmlAttribute(AttributeName = "value")]
        public string value;

    }
    public class AvailableCultureComparer : IComparer<AvailableCulture>
    {
        /// <summary>
        /// A null sorts before any non-null and two nulls are equal. Otherwise Name decides through
        /// string.CompareTo, which compares using the current culture.
        /// </summary>
        public int Compare(AvailableCulture x, AvailableCulture y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }

                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            return x.Name.CompareTo(y.Name);
        }
    }
}
