/*
 * Three WPF template selectors choose a DataTemplate by the runtime type of the bound item and
 * look it up by key through the container's resource lookup. The item selector tells only Riser
 * apart. The edit selector covers Outfall, Riser and Nozzle and returns null for anything else.
 * The node-control selector covers the same three types and falls back to a no-selection template.
 * Each one expects the container to be a FrameworkElement.
 */
using telnovel.datamodel;

using System.Windows;
using System.Windows.Controls;

namespace telnovel.ui.controls
{
    /// <summary>
    /// Any item that is not a Riser, null included, gets the nozzle template.
    /// </summary>
    public class OutfallItemDataTemplateSelector : DataTemplateSelector
    {
        #region DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource searches from the container up through its ancestors to the
            // application, so each key must be defined along that path.
            FrameworkElement element = container as FrameworkElement;

            if (item is Riser)
            {
                return element.FindResource("RiserDataTemplate") as DataTemplate;
            }
            else
            {
                return element.FindResource("NozzleDataTemplate") as DataTemplate;
            }
        }

        #endregion DataTemplateSelector
    }   // class OutfallItemDataTemplateSelector

    public class OutfallEditDataTemplateSelector : DataTemplateSelector
    {
        #region DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item is Outfall)
            {
                return element.FindResource("OutfallEditDataTemplate") as DataTemplate;
            }
            else if (item is Riser)
            {
                return element.FindResource("RiserEditDataTemplate") as DataTemplate;
            }
            else if (item is Nozzle)
            {
                return element.FindResource("NozzleEditDataTemplate") as DataTemplate;
            }
            // Returning null for other types leaves WPF to present the item in its default way.
            return null;
        }

        #endregion DataTemplateSelector
    }   // class OutfallEditDataTemplateSelector

    public class OutfallNodeControlDataTemplateSelector : DataTemplateSelector
    {
        #region DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item is Outfall)
            {
                return element.FindResource("OutfallNodeControlDataTemplate") as DataTemplate;

            }
            else if (item is Riser)
            {
                return element.FindResource("RiserNodeControlDataTemplate") as DataTemplate;
            }
            else if (item is Nozzle)
            {
                return element.FindResource("NozzleNodeControlDataTemplate") as DataTemplate;
            }

            // Every other value, null included when nothing is selected, gets the no-selection
            // template, so this selector does not return null.
            return element.FindResource("NoSelectionControlDataTemplate") as DataTemplate;
        }
        #endregion DataTemplateSelector
    }   // class OutfallNodeControlDataTemplateSelector
}
