/*
 * Exports a MEF ResourceDictionary tagged with Culture "zh-Hant", whose constructor loads the
 * entries declared in its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace telnovel.ui.resources
{
    [ExportMetadata("Culture", "zh-Hant")]
    [Export(typeof(ResourceDictionary))]
    public partial class lang_zh_Hant : ResourceDictionary
    {
        public lang_zh_Hant()
        {
            InitializeComponent();
        }
    }
}
