/*
 * Keeps the named dock layouts (workspaces) and switches the windows between them. One
 * WorkspaceManager, created by the static constructor along with per-user data, document and temp
 * folders, holds the workspace list and the selected workspace. Setting SelectedWorkspace writes
 * the current main and auxiliary window layouts as XML to the old workspace's file in
 * AppDataFolder, clears those windows, then reads the new workspace's file and rebuilds the main
 * window and new auxiliary windows from it. Workspace pairs a display label with a file name and
 * seeds that file from the factory copy, and the converter tells a menu item whether its label is
 * the selected one.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace seldetro
{
    // Singleton
    public class WorkspaceManager : INotifyPropertyChanged
    {
        #region Singleton

        /// <summary>
        /// Each folder path ends with a backslash, so callers build file paths by plain
        /// concatenation such as AppDataFolder + FileName.
        /// </summary>
        public static string AppDataFolder;
        public static string DocumentFolder;
        public static string TempFolder;
        public static WorkspaceManager theworkspacemanager;

        static WorkspaceManager()
        {
            theworkspacemanager = new WorkspaceManager();

            // Each folder is created when absent before its path is stored, so code reading these
            // fields after type initialization can write into them directly.
            string appdatafolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\telnovel\";
            if (!Directory.Exists(appdatafolder))
            {
                Directory.CreateDirectory(appdatafolder);
            }
            AppDataFolder = appdatafolder;

            string documentfolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\telnovel\";
            if (!Directory.Exists(documentfolder))
            {
                Directory.CreateDirectory(documentfolder);
            }
            DocumentFolder = documentfolder;

            string tempfolder = System.IO.Path.GetTempPath() + @"\telnovel\";
            if (!Directory.Exists(tempfolder))
            {
                Directory.CreateDirectory(tempfolder);
            }
            TempFolder = tempfolder;
        }

        public static WorkspaceManager TheManager
        {
            get { return theworkspacemanager; }
            // Assignments are discarded, so the instance made in the static constructor stays the
            // one returned.
            set { }
        }

        #endregion // Singleton
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion // INotifyPropertyChanged

        private ObservableCollection<Workspace> workspaces = new ObservableCollection<Workspace>();
        public ObservableCollection<Workspace> Workspaces
        {
            get
            {
                return workspaces;
            }

            set
            {
                workspaces = value;
                this.NotifyPropertyChanged("Workspaces");
            }
        }

        private Workspace selectedworkspace = null;
        public Workspace SelectedWorkspace
        {
            get
            {
                return selectedworkspace;
            }

            set
            {
                // Choosing the workspace that is already selected (same reference, or null again)
                // returns at once without saving, reloading or raising notifications.
                if (selectedworkspace == value)
                {
                    return;
                }

                // save off the settings
                if (selectedworkspace != null)
                {
                    // The main dock's tree is rebuilt into a node that becomes the file's root;
                    // its window bounds are truncated to ints, so Left 100.7 is stored as 100.
                    SELDETROWindow mainwin = SELDETROWindow.MainWindow;
                    BinaryDockNode node = mainwin.dock.RecurseRebuildBinaryDockNodeTree();

                    WindowPosition mainwindowposition = new WindowPosition();

                    mainwindowposition.Region = new Int32Rect((int)mainwin.Left, (int)mainwin.Top, (int)mainwin.Width, (int)mainwin.Height);
                    mainwindowposition.WindowsState = mainwin.WindowState;

                    node.WindowPosition = mainwindowposition;
                    node.Auxillaries = new List<BinaryDockNode>();

                    // Each open auxiliary window adds its own dock tree and position to the root's
                    // Auxillaries, so one file holds every window of the workspace.
                    foreach (SELDETROWindow auxwindow in SELDETROWindow.auxwindows)
                    {
                        BinaryDockNode auxnode = auxwindow.dock.RecurseRebuildBinaryDockNodeTree();

                        WindowPosition auxwinpos = new WindowPosition();

                        auxwinpos.Region = new Int32Rect((int)auxwindow.Left, (int)auxwindow.Top, (int)auxwindow.Width, (int)auxwindow.Height);
                        auxwinpos.WindowsState = auxwindow.WindowState;

                        auxnode.WindowPosition = auxwinpos;

                        node.Auxillaries.Add(auxnode);
                    }

                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                    XmlSerializer serializer = new XmlSerializer(typeof(BinaryDockNode));
                    // StreamWriter replaces any existing file, so the user's previous layout for
                    // this workspace is overwritten.
                    TextWriter writer = new StreamWriter(AppDataFolder + selectedworkspace.FileName);
                    serializer.Serialize(writer, node, ns);
                    writer.Close();

                    // The layout is cleared only after the file is written, so what was saved is
                    // what was on screen.
                    mainwin.dock.ClearLayout();


                    // Closing a window runs its Closed handler, which removes it from auxwindows;
                    // iterating a copy keeps that removal from changing the list being enumerated.
                    List<SELDETROWindow> closedwindows = new List<SELDETROWindow>();
                    foreach (SELDETROWindow auxwindow in SELDETROWindow.auxwindows)
                    {
                        closedwindows.Add(auxwindow);
                    }

                    foreach (SELDETROWindow auxwindow in closedwindows)
                    {
                        auxwindow.dock.ClearLayout();
                        auxwindow.Close();
                    }

                }

                selectedworkspace = value;
                this.NotifyPropertyChanged("SelectedWorkspace");

                // Every workspace raises NameLabel so menu bindings through
                // WorkspaceIsselectedConverter re-run and pick up the new selection, since the
                // converter reads SelectedWorkspace rather than the bound value alone.
                foreach (Workspace work in workspaces)
                {
                    work.NotifyPropertyChanged("NameLabel");
                }

                if (selectedworkspace != null)
                {
                    // The registry of running controls is emptied before loading, and the copy
                    // taken first is the set passed to every FormatDock call below, for the main
                    // dock and each auxiliary dock.
                    Dictionary<Guid, SELDETROControlBase> tempcontrols = SELDETROControlBase.CopyDictOfRunningControls();
                    SELDETROControlBase.ClearAllRunningControls();

                    BinaryDockNode node = null;
                    // Reading throws if the file is absent; the Workspace constructor normally
                    // seeds it from the factory copy.
                    using (StreamReader streamReader = new StreamReader(AppDataFolder + selectedworkspace.FileName))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(BinaryDockNode));
                        node = serializer.Deserialize(streamReader) as BinaryDockNode;
                    }

                    SELDETROWindow win = SELDETROWindow.MainWindow;
                    win.dock.FormatDock(node, tempcontrols);

                    WindowPosition mainwindowposition = node.WindowPosition;

                    // Bounds are set before Show so the window opens in place, and WindowState
                    // only after, so a maximized window restores to the saved region.
                    if (mainwindowposition != null)
                    {
                        win.Left = mainwindowposition.Region.X;
                        win.Top = mainwindowposition.Region.Y;
                        win.Width = mainwindowposition.Region.Width;
                        win.Height = mainwindowposition.Region.Height;
                    }
                    win.Show();
                    if (mainwindowposition != null)
                    {
                        win.WindowState = mainwindowposition.WindowsState;
                    }
                    win.Activate();

                    // A null Auxillaries list is allowed and means the workspace opens with the
                    // main window only.
                    if (node.Auxillaries != null)
                    {
                        foreach (BinaryDockNode aux in node.Auxillaries)
                        {
                            // GetNewAuxWindow throws if no ConstructAuxWindow handler is assigned.
                            // Unlike the main window, each auxiliary window is shown before its
                            // dock is formatted, and it is added to auxwindows so the next save
                            // and the main window's closing include it.
                            SELDETROWindow auxwin = SELDETROWindow.GetNewAuxWindow();

                            if (aux.WindowPosition != null)
                            {
                                auxwin.Left = aux.WindowPosition.Region.X;
                                auxwin.Top = aux.WindowPosition.Region.Y;
                                auxwin.Width = aux.WindowPosition.Region.Width;
                                auxwin.Height = aux.WindowPosition.Region.Height;
                            }

                            auxwin.Show();
                            if (aux.WindowPosition != null)
                            {
                                auxwin.WindowState = aux.WindowPosition.WindowsState;
                            }
                            auxwin.Activate();

                            auxwin.dock.FormatDock(aux, tempcontrols);
                            SELDETROWindow.auxwindows.Add(auxwin);
                        }
                    }
                }

                // Raised after every change that passes the early return, including a change to
                // null, so bindings on this trigger refresh even when nothing is loaded.
                NotifyPropertyChanged("ControlMenuItemIsCheckedTrigger");
            }

        }

        // Will copy over factory layout in the folder the app is currently
        // executing in.
        public void ResetWorkspace()
        {
            Workspace tempws = SelectedWorkspace;
            // Requires a selected workspace, since tempws.FileName is read below. Setting null
            // first saves the current layout and closes the windows; the factory file then
            // overwrites that save, and reselecting loads the factory layout.
            SelectedWorkspace = null;

            System.IO.File.Copy(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\seldetro\" + tempws.FileName, WorkspaceManager.AppDataFolder + tempws.FileName, true);

            SelectedWorkspace = tempws;
        }
    }

    // SELDETRO.Datacontext  NameLabel
    public class Workspace : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion // INotifyPropertyChanged

        /// <summary>
        /// On first use, the factory layout from the seldetro folder beside the assembly is copied to
        /// AppDataFolder. An existing user file is kept, and a missing factory file throws.
        /// </summary>
        public Workspace(string label, string file)
        {
            this.NameLabel = label;
            this.FileName = file;

            // File.Copy is called without the overwrite flag, so the Exists check is what keeps it
            // from throwing on a file the user already has.
            if (!File.Exists(WorkspaceManager.AppDataFolder + file))
            {
                System.IO.File.Copy(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\seldetro\" + file, WorkspaceManager.AppDataFolder + file);
            }
        }

        private string namelabel;
        public string NameLabel
        {
            get
            {
                return namelabel;
            }

            set
            {
                namelabel = value;
                NotifyPropertyChanged("NameLabel");
            }
        }

        private string filename;
        public string FileName
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
                NotifyPropertyChanged("FileName");
            }
        }
    }

    // SELDETRO.Datacontext  SelectedWorkspace
    // Converter to tell if a workspace from the main window menu is the selected one
    [ValueConversion(typeof(string), typeof(bool))]
    public class WorkspaceIsselectedConverter : IValueConverter
    {
        /// <summary>
        /// Matching is by label text, so two workspaces sharing a NameLabel would both report
        /// selected. With no selection the result is false; a non-string value becomes null and
        /// matches only a null label.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string workspacename = value as string;
            if (WorkspaceManager.TheManager.SelectedWorkspace == null)
            {
                return false;
            }
            else
            {
                if (workspacename == WorkspaceManager.TheManager.SelectedWorkspace.NameLabel)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
