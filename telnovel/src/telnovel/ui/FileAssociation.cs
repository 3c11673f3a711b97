using System.Text;
using System.Runtime.InteropServices; //for [DllImport] ([Out] for GetShortPathName)
using Microsoft.Win32;

namespace telnovel.ui
{
    public class FileAssociation
    {
        #region Support methods
        /// <summary>
        /// Associates a file extension with a particular application and icon.
        /// </summary>
        /// <param name="extension">Extension to associate (including "."), e.g. ".jpg".</param>
        /// <param name="progID">Application identifier, e.g. "Photo_auto_file".</param>
        /// <param name="description">Description of file type.</param>
        /// <param name="icon">Full path to associated icon.</param>
        /// <param name="application">Full path to the application executable.</param>
        public static void Associate(string extension,
            string progID, string description, string icon, string application)
        {
            // Writes the default value of the extension key even when progID is null or empty.
            using (RegistryKey extkey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(extension))
                extkey.SetValue("", progID);

            // The program key is only created for a non-empty progID, and each of the other values
            // is only written when supplied.
            if (progID != null && progID.Length > 0)
                using (RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(progID))
                {
                    if (description != null)
                        key.SetValue("", description);
                    if (icon != null)
                        using (RegistryKey iconkey = key.CreateSubKey("DefaultIcon"))
                            iconkey.SetValue("", ToShortPathName(icon));
                    if (application != null)
                        using (RegistryKey commandkey = key.CreateSubKey(@"Shell\Open\Command"))
                            commandkey.SetValue("", ToShortPathName(application) + " \"%1\"");
                }
        }

        [DllImport("Kernel32.dll")]
        private static extern uint GetShortPathName(string lpszLongPath,
            [Out] StringBuilder lpszShortPath, uint cchBuffer);

        // Return short path format of a file name
        private static string ToShortPathName(string longName)
        {
            // Holds up to 1000 characters; the return value of GetShortPathName is not checked, so
            // a failed or too-long result yields an empty string.
            StringBuilder s = new StringBuilder(1000);
            GetShortPathName(longName, s, (uint)s.Capacity);
            return s.ToString();
        }

        /// <summary>
        /// Determine whether or not the extension is already registered
        /// </summary>
        /// <param name="extension">Extension to check (including "."), e.g. ".jpg".</param>
        /// <returns>True if the extension is already registered, false otherwise</returns>
        public static bool IsAssociated(string extension)
        {
            // Only checks that the extension key exists, not which program it points to.
            using (RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension, false))
                return key != null;
        }
        #endregion
    }
}
