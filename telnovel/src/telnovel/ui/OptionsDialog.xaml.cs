/*
 * Implements an options window whose edits go straight into the shared App.Global settings through
 * two value converters; each converter reads a setting by the key passed as its parameter and
 * writes it back with AddSetting. The constructor snapshots the settings so Cancel can restore
 * them, while OK persists them, warns when the interface language changed and pushes time-step and
 * continuous-mode values into a loaded scenario. AvailableCulture objects carry the language
 * choices, and StaticSettings holds fixed file and folder base names.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using seldetro;

namespace telnovel.ui {
    public delegate void UpdateColorHandler();

    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window, INotifyPropertyChanged {
        /// <summary>
        /// Snapshot of the global settings taken when the dialog opens; Cancel compares each stored
        /// key against it to undo edits.
        /// </summary>
        private GlobalSettings settingsbackup;

        string dummy;

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public string Dummy { get => dummy; set => dummy = value; }

        public OptionsDialog() {
            InitializeComponent();
            // Read before any edit can happen, so OK can tell whether the language selection moved
            // away from the starting value.
            origlang = App.Global.GetSetting("LANGUAGE_CODE");
            settingsbackup = App.Global.Clone() as GlobalSettings;
            App app = App.Current as App;
            // Scenario fields are filled only when a scenario is loaded; otherwise the controls
            // keep their XAML defaults.
            if (app.TheScenario != null) {
                txtMaxTimeStep.Text = app.TheScenario.MaxTimeStep.ToString();
                chkContinuousMode.IsChecked = app.TheScenario.IsContinuousMode;
            }
        }



        /// <summary>
        /// Rolls back only the keys whose value differs from the snapshot, so edits the bindings
        /// made while the dialog was open are undone. Keys added after the snapshot are left in
        /// place.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) {
            foreach (Setting st in settingsbackup.settinglist) {
                if (App.Global.GetSetting(st.key) != st.value) {
                    App.Global.AddSetting(st.key, st.value);
                }
            }
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            // lang is set only by the selection handler; the string comparison is by value, and
            // the restart notice does not stop the save.
            if (lang != origlang) MessageDialog.Show(this, (string)App.Current.Resources["strInformation"], (string)App.Current.Resources["strRestartApplication"]);
            // Persists whatever the converters already wrote into App.Global; no control values
            // are copied here.
            App.Global.SaveSettings();
            App app = App.Current as App;
            // Scenario edits are applied only when at least one outfall exists; otherwise the
            // time-step and continuous-mode edits are dropped.
            if (app.TheScenario != null && app.TheScenario.Outfalls.Count > 0) {
                int maxtimestep = 0;
                // Text that does not parse as an int, such as "2.5" or "abc", leaves MaxTimeStep
                // unchanged.
                if (int.TryParse(txtMaxTimeStep.Text, out maxtimestep)) {
                    app.TheScenario.MaxTimeStep = maxtimestep;
                }
                // IsChecked is a nullable bool, so comparing with true turns an indeterminate
                // state into false.
                app.TheScenario.IsContinuousMode = chkContinuousMode.IsChecked == true;
                MessageDialog.Show(this, (string)App.Current.Resources["strInformation"], (string)App.Current.Resources["strResimulate"]);
            }
            Close();
        }


        string lang;

        string origlang;
        private void intfacelang_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ComboBox box = sender as ComboBox;
            // Assumes every combo item is an AvailableCulture; LangCode becomes the value OK
            // compares with origlang.
            lang = (box.SelectedItem as AvailableCulture).LangCode;
        }
    }
    /// <summary>
    /// Pairs a display name with a language code and raises PropertyChanged for each property it
    /// sets.
    /// </summary>
    public class AvailableCulture : INotifyPropertyChanged {

        string langcode;
        string name;


        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public AvailableCulture(string culturename, string languagecode) {
            Name = culturename;
            LangCode = languagecode;
        }

        public string LangCode { get => langcode; set {
                langcode = value;
                NotifyPropertyChanged("LangCode");
            } }
        public string Name { get => name; set {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class GlobalSettingsToStringConverter : IValueConverter {
        /// <summary>
        /// Exposes a single shared converter instance, created by the static field initializer.
        /// </summary>
        public static GlobalSettingsToStringConverter Instance { get => instance; }
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            string keystr = parameter as string;
            // The bound value is ignored; the converter parameter names the setting key whose
            // stored string is returned.
            return App.Global.GetSetting(keystr);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            string keystr = parameter as string;
            // Writes into App.Global as soon as the binding pushes back, which is why Cancel has
            // to roll changes back.
            App.Global.AddSetting(keystr, value as string);
            return (value);
        }
        public static GlobalSettingsToStringConverter instance = new GlobalSettingsToStringConverter();
    }
    [ValueConversion(typeof(bool), typeof(string))]
    public class GlobalSettingsToBooleanConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            string keystr = parameter as string;
            // Only the exact string "True" yields true; "true", "False" or a missing key yield
            // false.
            return (App.Global.GetSetting(keystr) == "True");
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            string keystr = parameter as string;
            // bool.ToString produces "True" or "False", matching the exact test in Convert so
            // values round-trip.
            string strvalue = ((bool)value).ToString();
            App.Global.AddSetting(keystr, strvalue);
            return strvalue;
        }
    }
    /// <summary>
    /// Base names for files and a folder, kept as read-only static strings.
    /// </summary>
    public static class StaticSettings {
        public static readonly string UDFFileName = "UDF";
        public static readonly string SUSPENDFileName = "SUSPEND";
        public static readonly string VISDATAFileName = "VISDATA";
        public static readonly string VISJETFOLDER = "telnovel";
        }
}
