/*
 * Sets the dialog's license line when it is built: a registered name goes into the localized
 * strLicensedTo text, and otherwise a maroon trial title is shown. IsBadKey reads the key and name
 * from the current user's registry and hashes the upper-cased key joined with the name through
 * TrialDialog.GetMd5Hash2. It accepts the key only when the leading hash bytes match fixed values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace telnovel.ui
{
    /// <summary>
    /// Summary description for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {

        public AboutDialog()
        {
            InitializeComponent();


            // Placeholder shown when no Name value is stored; IsBadKey may overwrite it through
            // the ref parameter.
            string name = "-";
            bool badkey = IsBadKey(ref name);

            if (!badkey)
            {
                String strLicensedTo  = String.Format((System.Windows.Application.Current as App).Resources["strLicensedTo"] as string, name);
                license.Text = strLicensedTo;
            } else
            {
                license.Text = (System.Windows.Application.Current as App).Resources["strTrialTitle"] as string;
                license.Foreground = new SolidColorBrush(Colors.Maroon);
            }
        }

        /// <summary>
        /// The licence check on the stored key, shared with MainWindow's start. Fills name from
        /// the registry when one is stored.
        /// </summary>
        public static bool IsBadKey(ref string name)
        {
            RegistryKey collection;
            collection = Registry.CurrentUser.OpenSubKey(@"Software\TELNOVEL\V3", true);
            bool badkey = false;
            string skey = (string)collection.GetValue("Key");
            if (skey == null)
            {
                badkey = true; 
            } else {
                var k = collection.GetValue("Name");
                if (k != null)
                    name = (string)k;
                using (MD5 md5 = MD5.Create())
                {
                    // Upper-casing makes the key comparison case-insensitive, and appending the
                    // name means a key validates only together with its stored name.
                    string skey1 = skey.ToUpper() + name;
                    byte[] k2 = TrialDialog.GetMd5Hash2(md5, skey1);
                    // The key passes only when the first two hash bytes equal fixed values and the
                    // third byte's upper four bits, taken by integer division by 16, equal 3.
                    if (k2[0] != 0x56 || k2[1] != 0x4a || k2[2]/16 != 3 )
                    { badkey = true; } 
                }
            }
            return badkey;
        }


        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
