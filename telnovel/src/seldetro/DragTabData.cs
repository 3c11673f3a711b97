using System.Windows.Controls;

namespace seldetro
{
    /// <summary>
    /// The payload of a tab drag: the dragged TabItem and the TabControl it still sits in.
    /// </summary>
    public class DragTabData
    {
        public TabItem Item { get; set; }
        public TabControl Container { get; set; }
    }
}
