using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using seldetro;
using telnovel.datamodel;

namespace telnovel.ui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : SELDETROWindow
    {
        // Where Save writes without asking; set by Open and Save As.
        string filename = null;

        public MainWindow()
        {
            (Application.Current as App).SetUILanguage(App.Global.GetSetting("LANGUAGE_CODE"));
            InitializeComponent();

            SELDETROWindow.MainWindow = this;
            SELDETROWindow.ConstructAuxWindow += () => new AuxWindow();
            Loaded += MainWindowLoaded;
            Loaded += MainWindow_Loaded;
            Closing += MainWindowClosing;
            PropertyChanged += MainWindow_PropertyChanged;
        }

        /// <summary>
        /// Runs after MainWindowLoaded has registered the workspaces. Without a key that passes the
        /// licence check, the trial notice comes first; only its Start button, or a key that
        /// passes once it is closed, lets the program go on.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string name = "-";
            if (AboutDialog.IsBadKey(ref name))
            {
                TrialDialog trial = new TrialDialog() { Owner = this };
                if (trial.ShowDialog() != true && AboutDialog.IsBadKey(ref name))
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            WorkspaceManager.TheManager.SelectedWorkspace = WorkspaceManager.TheManager.Workspaces[0];
        }

        /// <summary>
        /// Docking tabs register and unregister their controls under this name; each panel menu
        /// item is checked while its control runs.
        /// </summary>
        void MainWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ControlMenuItemIsCheckedTrigger")
            {
                foreach (MenuItem item in panelmenu.Items)
                {
                    item.IsChecked = SELDETROControlBase.IsControlLoaded(new Guid((string)item.Tag));
                }
            }
        }

        /// <summary>
        /// Reopens a closed panel in a new aux window, the way a tab dropped outside any dock is
        /// placed; it is saved with the workspace and can be docked from there.
        /// </summary>
        private void Panel_Click(object sender, RoutedEventArgs e)
        {
            Guid id = new Guid((string)(sender as MenuItem).Tag);
            if (!SELDETROControlBase.IsControlLoaded(id))
            {
                SELDETROWindow win = SELDETROWindow.GetNewAuxWindow();
                win.Width = 300;
                win.Height = 200;
                win.Show();
                win.dock.AddSingleControlToBaseDock(id);
                SELDETROWindow.auxwindows.Add(win);
            }
        }

        private void Workspace_Click(object sender, RoutedEventArgs e)
        {
            WorkspaceManager.TheManager.SelectedWorkspace = (sender as MenuItem).DataContext as Workspace;
        }

        /// <summary>
        /// Deselecting writes the layout to the workspace file; selecting again lays it out anew
        /// with the running controls.
        /// </summary>
        private void SaveWorkspace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Workspace ws = WorkspaceManager.TheManager.SelectedWorkspace;
            WorkspaceManager.TheManager.SelectedWorkspace = null;
            WorkspaceManager.TheManager.SelectedWorkspace = ws;
        }

        private void ResetWorkspace_Click(object sender, RoutedEventArgs e)
        {
            WorkspaceManager.TheManager.ResetWorkspace();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            Scenario before = (Application.Current as App).TheScenario;
            new NewDialog() { Owner = this }.ShowDialog();
            // A new scenario has no file yet, so the next Save asks for one; a cancelled wizard
            // leaves the open scenario and its file as they were.
            if ((Application.Current as App).TheScenario != before)
            {
                filename = null;
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog() { Filter = (string)Application.Current.Resources["strVJXFilter"] };
            if (dlg.ShowDialog(this) == true)
            {
                App app = Application.Current as App;
                app.TheScenario = Scenario.LoadVJX(dlg.FileName);
                app.SelectedAmbientCondition = app.TheScenario.AmbientConditions[0];
                filename = dlg.FileName;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (filename == null)
            {
                SaveAs_Click(sender, e);
            }
            else if ((Application.Current as App).TheScenario != null)
            {
                Scenario.SaveVJX((Application.Current as App).TheScenario, filename);
            }
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            if ((Application.Current as App).TheScenario == null)
            {
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog() { Filter = (string)Application.Current.Resources["strVJXFilter"], DefaultExt = ".vjx" };
            if (dlg.ShowDialog(this) == true)
            {
                filename = dlg.FileName;
                Scenario.SaveVJX((Application.Current as App).TheScenario, filename);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Options_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new OptionsDialog() { Owner = this }.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutDialog() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Runs the jet model in the folder of the UDF file, which it reads there, and returns
        /// once it has written VISDATA and SUSPEND beside it.
        /// </summary>
        public static void InvokeJetLag(string udfPath)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jetlag.exe"));
            info.WorkingDirectory = Path.GetDirectoryName(udfPath);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
            }
        }
    }
}
