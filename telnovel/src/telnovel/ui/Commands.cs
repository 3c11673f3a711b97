using System.Windows.Input;

namespace telnovel.ui
{
    /// <summary>
    /// This file as been done following the MSDN example at :
    /// http://msdn.microsoft.com/en-us/library/bb613550.aspx
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// MainWindow owns both commands; the first argument is display text, the second the
        /// command name.
        /// </summary>
        public static readonly RoutedUICommand OptionsCommand = new RoutedUICommand("Options","Options", typeof(MainWindow));
        public static readonly RoutedUICommand SaveWorkspace = new RoutedUICommand("Save Current Workspace", "Save Current Workspace", typeof(MainWindow));
    }
}
