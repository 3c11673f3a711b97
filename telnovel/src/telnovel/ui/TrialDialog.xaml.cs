/*
 * Shows the trial period at launch and lets the user register a key. The constructor reads start
 * and end dates and an MD5 digest from a registry key under the current user, recomputes the
 * digest of the dates, and shows the period text only when the two match. Once the end date plus
 * one day has passed, it shows the expired panel and hides Start. Five key boxes handle keystrokes
 * by hand, uppercasing input, limiting each box to five characters and moving focus between boxes.
 * Each edit re-runs VerifyKey to enable Verify, which stores the key and name in the registry and
 * closes the dialog after one second.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace telnovel.ui
{
    /// <summary>
    /// Interaction logic for TrialDialog.xaml
    /// </summary>
    public partial class TrialDialog : Window
    {
        private DispatcherTimer timer;

        public TrialDialog()
        {
            InitializeComponent();

            // The key is opened writable here, but the constructor only reads from it.
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\TELNOVEL\V3",true);
            string s = (string)regkey.GetValue("TSD");
            string d = (string)regkey.GetValue("TED");
            byte[] dhash = (byte[])regkey.GetValue("DHASH");
            // Both dates start at a fixed past default. If the digest does not match, end_time
            // keeps that value and the expired check below triggers.
            DateTime start_time = DateTime.Parse("2000-01-01");
            DateTime end_time = start_time;

            using (MD5 md5 = MD5.Create())
            {
                // The digest input is "S" + start + "/E" + end as UTF-8. The stored DHASH must
                // match it byte for byte.
                byte[] hash = GetMd5Hash2(md5, "S" + s + "/E" + d);
                if (dhash.SequenceEqual(hash))
                {
                    start_time = DateTime.Parse(s);
                    end_time = DateTime.Parse(d);
                    string strperiod = string.Format((Application.Current as App).Resources["strTrialPeriod"] as string,
                        start_time.ToString("yyyy-MM-dd"), end_time.ToString("yyyy-MM-dd"));
                    period.Text = strperiod;
                }
                else
                {
                    // date has been tampered!
                    period.Visibility = Visibility.Hidden;
                }
            }

            bool x = false;
            // The end date parses as midnight, and adding a day keeps the trial valid through the
            // whole end date.
            if (end_time.AddDays(1) < DateTime.Now)
                x = true;
            if (x)
            {
                expired.Visibility = Visibility.Visible;
                start.Visibility = Visibility.Collapsed;
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Closing the dialog alone would leave the application running, so Shutdown ends it.
            this.Close();
            System.Windows.Application.Current.Shutdown();
        }

        private void Reg_Click(object sender, RoutedEventArgs e)
        {
            regsection.Visibility = Visibility.Visible;
            this.custname.Focus();
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Only Start lets the program go on with a bad key; closing the window otherwise does not.
            this.DialogResult = true;
        }

        private void Purchase_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.google.com");
        }

        /// <summary>
        /// Follows the fixed order key1 to key5. It returns null past the last box or for any other
        /// box, and callers then keep focus where it is.
        /// </summary>
        public TextBox NextTextBox(TextBox tb)
        {
            if (tb == key1)
                return key2;
            else if (tb == key2)
                return key3;
            else if (tb == key3)
                return key4;
            else if (tb == key4)
                return key5;
            else
                return null;
        }

        public TextBox PrevTextBox(TextBox tb)
        {
            if (tb == key5)
                return key4;
            else if (tb == key4)
                return key3;
            else if (tb == key3)
                return key2;
            else if (tb == key2)
                return key1;
            else
                return null;
        }

        public static byte[] GetMd5Hash2(MD5 md5Hash, string input)
        {
            return md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// Needs a non-blank name and exactly 25 key characters across the five boxes. The
        /// uppercased key followed by the trimmed name is hashed with MD5, and the key is accepted
        /// only when the digest matches a fixed pattern in its first three bytes.
        /// </summary>
        bool VerifyKey()
        {
            string n = custname.Text.Trim();
            if (string.IsNullOrWhiteSpace(n))
                return false;

            string k = key1.Text + key2.Text + key3.Text + key4.Text + key5.Text;
            if (string.IsNullOrWhiteSpace(k))
                return false;

            if (k.Length != 25)
                return false;

            k = k.ToUpper();

            bool result = false;

            using (MD5 md5Hash = MD5.Create())
            {
                byte[] hash = GetMd5Hash2(md5Hash, k + custname.Text.Trim());

                if (hash[0] == 86 && hash[1] == 74 && (hash[2] / 16 == 3))
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Marks every key-up as handled and edits the text by hand. KeysConverter names digit keys
        /// "D0" to "D9", and the leading D is stripped. Only A to Z and 0 to 9 are inserted at the
        /// caret, uppercased. A box already holding five characters ignores further characters, and
        /// filling a box with the caret at its end moves focus to the next box.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            TextBox tb = sender as TextBox;
            int len = tb.CaretIndex;// len is the caretindex value

            System.Windows.Forms.KeysConverter keysconvert = new System.Windows.Forms.KeysConverter();

            string c = keysconvert.ConvertToString(e.Key);
            if ((new string[] { "D0", "D1", "D2", "D3", "D4", "D5", "D6", "D7", "D8", "D9" }).Contains(c))
                c = c.Substring(1, 1);               //刪除數字前面的‘D’

            char[] keys = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K',  'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z',
                '0','1','2','3','4','5','6','7','8','9' };

            if (c.Length == 1 && keys.Contains(c.ToUpper()[0]))
            {
                if (tb.Text.Length >= 5) return;
                tb.Text = tb.Text.Substring(0, len) + c.ToUpper() + tb.Text.Substring(len, tb.Text.Length - len);
                tb.CaretIndex = len + 1;
                verifykey.IsEnabled = VerifyKey();
                if (tb.Text.Length == 5 && tb.CaretIndex == 5)
                {
                    TextBox next = NextTextBox(tb);
                    if (next != null)
                        next.Focus();
                }
            }
            else if (e.Key == Key.Back && len > 0)
            {
                // Backspace removes the character just before the caret and moves the caret back
                // by one.
                tb.Text = tb.Text.Substring(0, len - 1) + tb.Text.Substring(len, tb.Text.Length - len);
                tb.CaretIndex = len - 1;
                verifykey.IsEnabled = VerifyKey();
            }


            if (e.Key == Key.Left)
            {
                if (len > 0)
                {
                    tb.CaretIndex = len - 1;
                }
                else if (tb.CaretIndex == 0)
                {
                    TextBox p = PrevTextBox(tb);
                    if (p != null)
                    {
                        p.Focus();
                        p.CaretIndex = p.Text.Length;
                    }
                }
            }

            if (e.Key == Key.Right)
            {
                if (len < tb.Text.Length)
                {
                    tb.CaretIndex = len + 1;
                }
                else
                {
                    // At the end of the text, Right moves on to the next box only when the caret
                    // sits at 5, that is when the box is full.
                    if (tb.CaretIndex == 5)
                    {
                        TextBox next = NextTextBox(tb);
                        if (next != null)
                            next.Focus();
                    }
                }
            }
        }

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            string k = key1.Text + key2.Text + key3.Text + key4.Text + key5.Text;
            // The key is saved uppercased and the name trimmed, matching what VerifyKey hashed.
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\TELNOVEL\V3", true);
            regkey.SetValue("Key", k.ToUpper());
            regkey.SetValue("Name", custname.Text.Trim());
            verifykey.Visibility = Visibility.Hidden;
            thankyou.Visibility = Visibility.Visible;
            regsection.IsEnabled = false;
            // The one-second timer keeps the thank-you message visible before the dialog closes.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first means Close runs only once.
            timer.Stop();
            this.Close();
        }
    }
}
