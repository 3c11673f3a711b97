/*
 * A Grid that supplies no layout clip, so children drawn past its slot stay visible.
 */
using System.Windows.Controls;
using System.Windows;

namespace seldetro
{
    public class NoClipGrid : Grid
    {
        protected override System.Windows.Media.Geometry GetLayoutClip(System.Windows.Size layoutSlotSize)
        {
            return null;
        }
    }
}
