using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace seldetro
{
    /// <summary>
    /// One leaf of a BinaryDock: a TabControl with a tab per SELDETRO control. Every control that
    /// enters the TabControl is registered as the running instance of its type, and unregistered
    /// again when it leaves or its window closes.
    /// </summary>
    public partial class DockTab : UserControl
    {
        public static List<DockTab> DockTabs = new List<DockTab>();
        public static FloatWindow FloatingTab = null;
        public static DragTabData DraggingTab = null;

        public BinaryDock Dock = null;

        private TabItem pressedtab = null;
        private Point pressedpos;

        private DockTab()
        {
            this.InitializeComponent();
            ((INotifyCollectionChanged)tabcontrol.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(tabcontrol_ItemsChanged);
        }

        /// <summary>
        /// One tab per guid. A control found in prevcontrols under its guid is reused, otherwise a
        /// new one is created from the registered type.
        /// </summary>
        public DockTab(List<Guid> typeguids, Dictionary<Guid, SELDETROControlBase> prevcontrols) : this()
        {
            foreach (Guid id in typeguids)
            {
                SELDETROControlBase control = null;
                if (prevcontrols != null && prevcontrols.ContainsKey(id))
                {
                    control = prevcontrols[id];
                    // A reused control still hangs in the tab of the cleared layout.
                    if (control.Parent is TabItem)
                    {
                        (control.Parent as TabItem).Content = null;
                    }
                }
                else
                {
                    control = Activator.CreateInstance(SELDETROControlBase.GetControlTypeOfGuid(id)) as SELDETROControlBase;
                }

                TabItem ti = new TabItem();
                // The header text is the language string named after the control class, e.g.
                // strOutfallControl.
                ti.SetResourceReference(TabItem.HeaderProperty, "str" + control.GetType().Name);
                ti.Content = control;
                tabcontrol.Items.Add(ti);
            }

            if (tabcontrol.Items.Count > 0)
            {
                tabcontrol.SelectedIndex = 0;
            }
        }

        public DockTab(TabItem tabitem) : this()
        {
            tabcontrol.Items.Add(tabitem);
            tabcontrol.SelectedItem = tabitem;
        }

        public static void MouseHook(FloatWindow fw, InterceptMouse.MouseUpOutsideEventHandler mouseupoutside)
        {
            InterceptMouse.Hook(fw, mouseupoutside);
        }

        public static void MouseUnhook()
        {
            InterceptMouse.Unhook();
        }

        /// <summary>
        /// Lets each hosted control save itself, then takes it out of the running registry, as its
        /// window is closing.
        /// </summary>
        public void SignalClose()
        {
            foreach (object itm in tabcontrol.Items)
            {
                SELDETROControlBase control = (itm as TabItem).Content as SELDETROControlBase;
                if (control != null)
                {
                    control.SignalClose();
                    Unregister(control);
                }
            }
        }

        private static void Unregister(SELDETROControlBase control)
        {
            // Only this instance is dropped; another instance of the type may already have taken
            // its place.
            if (SELDETROControlBase.GetRunningInstanceOfGuid(control.TypeGuid) == control)
            {
                SELDETROControlBase.UnregisterRunningFusionControlInstance(control.TypeGuid);
            }
        }

        private void tabcontrol_ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object itm in e.OldItems)
                {
                    SELDETROControlBase control = (itm as TabItem).Content as SELDETROControlBase;
                    if (control != null)
                    {
                        Unregister(control);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object itm in e.NewItems)
                {
                    // The drag preview's tab holds an Image, which is not registered.
                    SELDETROControlBase control = (itm as TabItem).Content as SELDETROControlBase;
                    if (control != null && SELDETROControlBase.GetRunningInstanceOfGuid(control.TypeGuid) != control)
                    {
                        SELDETROControlBase.RegisterRunningFusionControlInstance(control.TypeGuid, control);
                    }
                }
            }
        }

        private void tabcontrol_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on a tab header can start a drag; the content is not inside the
            // TabItem's visual tree.
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is TabItem))
            {
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            pressedtab = element as TabItem;
            pressedpos = e.GetPosition(this);
        }

        private void tabcontrol_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (pressedtab == null || e.LeftButton != MouseButtonState.Pressed)
            {
                pressedtab = null;
                return;
            }

            Vector moved = e.GetPosition(this) - pressedpos;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // DraggingTab stays set after DoDragDrop returns, because the mouse hook hands the
            // release to SELDETROWindow.MouseUpOutside later on.
            DraggingTab = new DragTabData() { Item = pressedtab, Container = tabcontrol };
            pressedtab = null;
            DragDrop.DoDragDrop(tabcontrol, DraggingTab, DragDropEffects.Move);
        }

        /// <summary>
        /// A tab dropped here from another DockTab moves into this one. A source left empty is
        /// taken out of its layout.
        /// </summary>
        private void DockTab_Drop(object sender, DragEventArgs e)
        {
            DragTabData dragdata = e.Data.GetData(typeof(DragTabData)) as DragTabData;
            if (dragdata == null || dragdata.Container == tabcontrol)
            {
                return;
            }
            e.Handled = true;

            dragdata.Container.Items.Remove(dragdata.Item);
            tabcontrol.Items.Add(dragdata.Item);
            tabcontrol.SelectedItem = dragdata.Item;

            if (dragdata.Container.Items.Count == 0)
            {
                BinaryDock.RemoveControlFromLayout((DockTab)((Grid)dragdata.Container.Parent).Parent);
            }
        }
    }
}
