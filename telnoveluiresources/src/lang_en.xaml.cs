/*
 * Exports a MEF ResourceDictionary tagged with Culture "en", whose constructor loads the entries
 * declared in its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace telnovel.ui.resources
{
    [ExportMetadata("Culture", "en")]
    [Export(typeof(ResourceDictionary))]
    public partial class lang_en : ResourceDictionary
    {
        public lang_en()
        {
            InitializeComponent();
        }
    }
}
