/*
 * Exports a MEF ResourceDictionary tagged with Culture "zh-Hans", whose constructor loads the
 * entries declared in its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace telnovel.ui.resources
{
    [ExportMetadata("Culture", "zh-Hans")]
    [Export(typeof(ResourceDictionary))]
    public partial class lang_zh_Hans : ResourceDictionary
    {
        public lang_zh_Hans()
        {
            InitializeComponent();
        }
    }
}
