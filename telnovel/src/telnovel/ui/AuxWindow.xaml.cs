/*
 * Code-behind for a window derived from seldetro.SELDETROWindow, whose constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using telnovel.datamodel;

namespace telnovel.ui
{
    /// <summary>
    /// Interaction logic for AuxWindow.xaml
    /// </summary>
    public partial class AuxWindow : seldetro.SELDETROWindow
    {
        public AuxWindow()
        {
            InitializeComponent();
        }
    }
}
