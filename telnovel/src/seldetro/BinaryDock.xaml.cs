/*
 * Lays out dockable tab panels by turning a binary tree of BinaryDockNode into nested WPF Grids,
 * and reads the grids back into a tree so a layout can be saved and restored. FormatDock walks the
 * tree. Each split node adds two star-sized rows or columns, a splitter and two subgrids, and each
 * leaf gets one DockTab. Every split grid keeps its children in the order first subgrid, splitter,
 * second subgrid, and the close and rebuild walks depend on that order. Each DockTab created is
 * recorded both in the shared DockTab.DockTabs list and in its dock's LocalTabs, and removal takes
 * it out of both.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace seldetro
{
    public partial class BinaryDock : UserControl
    {
        /// <summary>
        /// Raised by RemoveControlFromLayout when the last tab of this dock has been removed.
        /// </summary>
        public delegate void DockEmptiedEventHandler();
        public event DockEmptiedEventHandler DockEmptied;

        /// <summary>
        /// Tabs this dock placed, a subset of the shared DockTab.DockTabs; its count reaching zero
        /// is what triggers DockEmptied.
        /// </summary>
        public List<DockTab> LocalTabs = new List<DockTab>();

        public BinaryDock()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Divides dock into a top and a bottom row sized position* and (1 - position)*, so 0.3
        /// gives a 30/70 split, each row at least 30 pixels high. The splitter sits at the bottom
        /// edge of row 0, in the 4-pixel strip that tgrid's bottom margin leaves free. Children are
        /// added as tgrid, splitter, bgrid, and later walks read indexes 0 and 2.
        /// </summary>
        public static void SplitHorizontally(Grid dock, out Grid tgrid, out Grid bgrid, double position)
        {
            RowDefinition d0 = new RowDefinition();
            d0.Height = new GridLength(position, GridUnitType.Star);
            d0.MinHeight = 30;

            RowDefinition d1 = new RowDefinition();
            d1.Height = new GridLength(1 - position, GridUnitType.Star);
            d1.MinHeight = 30;

            dock.RowDefinitions.Add(d0);
            dock.RowDefinitions.Add(d1);

            tgrid = new Grid();
            tgrid.SetValue(Grid.RowProperty, 0);
            tgrid.Margin = new Thickness(0, 0, 0, 4);
            dock.Children.Add(tgrid);

            GridSplitter HSplitter = new GridSplitter();
            HSplitter.VerticalAlignment = VerticalAlignment.Bottom;
            HSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            HSplitter.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            HSplitter.Height = 4;
            HSplitter.SetValue(Grid.RowProperty, 0);
            dock.Children.Add(HSplitter);

            bgrid = new Grid();
            bgrid.SetValue(Grid.RowProperty, 1);
            bgrid.Margin = new Thickness(0, 0, 0, 0);
            dock.Children.Add(bgrid);
        }

        /// <summary>
        /// Same scheme as SplitHorizontally, but with left and right columns; the splitter sits at
        /// the right edge of column 0, inside lgrid's 4-pixel right margin.
        /// </summary>
        public static void SplitVertically(Grid dock, out Grid lgrid, out Grid rgrid, double position)
        {
            ColumnDefinition d0 = new ColumnDefinition(); d0.Width = new GridLength(position, GridUnitType.Star); d0.MinWidth = 30;
            ColumnDefinition d1 = new ColumnDefinition(); d1.Width = new GridLength(1 - position, GridUnitType.Star); d1.MinWidth = 30;
            dock.ColumnDefinitions.Add(d0);
            dock.ColumnDefinitions.Add(d1);

            lgrid = new Grid();
            lgrid.SetValue(Grid.ColumnProperty, 0);
            lgrid.Margin = new Thickness(0, 0, 4, 0);
            dock.Children.Add(lgrid);

            GridSplitter VSplitter = new GridSplitter();
            VSplitter.VerticalAlignment = VerticalAlignment.Stretch;
            VSplitter.HorizontalAlignment = HorizontalAlignment.Right;
            VSplitter.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            VSplitter.Width = 4;
            VSplitter.SetValue(Grid.ColumnProperty, 0);
            dock.Children.Add(VSplitter);

            rgrid = new Grid();
            rgrid.SetValue(Grid.ColumnProperty, 1);
            rgrid.Margin = new Thickness(0, 0, 0, 0);
            dock.Children.Add(rgrid);
        }

        /// <summary>
        /// Collapses a split grid after one of its two subgrids is dropped. The splitter and child
        /// are removed, and the surviving sibling's sizes and children move up into parent, so
        /// parent takes the sibling's place in the tree. For example, with [lgrid, splitter,
        /// rgrid], dropping lgrid leaves parent holding rgrid's content; a leaf sibling has no
        /// definitions, so parent becomes a plain leaf grid.
        /// </summary>
        private static void RemoveSubGrid(Grid parent, Grid child)
        {
            // Find the associated splitter
            GridSplitter splitter = null;
            foreach (var element in parent.Children)
            {
                if (element is GridSplitter)
                {
                    splitter = element as GridSplitter;
                    break;
                }
            }
            if (splitter != null)
            {
                parent.Children.Remove(splitter);
            }

            // Remove the child
            parent.Children.Remove(child);

            // Reparent the other subchild
            Grid subchild = parent.Children[0] as Grid;
            parent.Children.Remove(subchild);

            parent.ColumnDefinitions.Clear();
            foreach (var cdef in subchild.ColumnDefinitions)
            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = cdef.Width;
                parent.ColumnDefinitions.Add(c);
            }
            parent.RowDefinitions.Clear();
            foreach (var rdef in subchild.RowDefinitions)
            {
                RowDefinition r = new RowDefinition();
                r.Height = rdef.Height;
                parent.RowDefinitions.Add(r);
            }

            // The children are copied to a list first, because moving them out of
            // subchild.Children inside the loop would modify the collection being enumerated.
            // Their Grid.Row and Grid.Column values are kept and now index parent's copied
            // definitions.
            List<UIElement> ch = new List<UIElement>();
            foreach (var c in subchild.Children)
            {
                ch.Add(c as UIElement);
            }
            foreach (UIElement c in ch)
            {
                // Removal has to come first, since a UIElement can belong to only one panel at a
                // time.
                subchild.Children.Remove(c);
                parent.Children.Add(c);
            }
        }

        /// <summary>
        /// Detaches a control from the grid that holds it; control.Parent must be a Grid. If that
        /// grid is one half of a split, the split is collapsed first through RemoveSubGrid; if it
        /// is the base grid, the control is simply removed. A DockTab also leaves both tab lists,
        /// and when its dock has no tabs left, DockEmptied is raised before the tab's Dock link is
        /// cleared.
        /// </summary>
        public static void RemoveControlFromLayout(Control control)
        {
            
            var tab = control as DockTab;
            Grid grid = control.Parent as Grid;
            if (grid.Parent is Grid)
            {
                Grid parent = grid.Parent as Grid;
                // Collapses only when the parent still holds a two-way split.
                if (parent.ColumnDefinitions.Count == 2 || parent.RowDefinitions.Count == 2)
                {
                    RemoveSubGrid(parent, grid);
                }
                // grid is already out of the tree at this point; removing the control still frees
                // it to be placed elsewhere.
                grid.Children.Remove(control);
                if (tab != null)
                {
                    DockTab.DockTabs.Remove(tab);
                    tab.Dock.LocalTabs.Remove(tab);
                }
            }
            else
            {
                grid.Children.Remove(control);
                if (tab != null)
                {
                    DockTab.DockTabs.Remove(tab);
                    tab.Dock.LocalTabs.Remove(tab);
                }
            }
            if (tab != null)
            {
                if (tab.Dock != null)
                {
                    if (tab.Dock.LocalTabs.Count == 0)
                    {
                        if (tab.Dock.DockEmptied != null)
                        {
                            tab.Dock.DockEmptied();
                        }
                    }
                    tab.Dock = null;
                }
            }

        }

        /// <summary>
        /// Builds desc's subtree inside dock. DockOrientation.Horizontal means side by side, so it
        /// maps to SplitVertically's columns, and Vertical maps to rows. Definitions and children
        /// are appended, so dock should start empty. A split with only one child still splits,
        /// which leaves the other half as an empty grid.
        /// </summary>
        private void RecurseFormatDock(BinaryDockNode desc, Grid dock, Dictionary<Guid, SELDETROControlBase> prevcontrols)
        {
            if (desc == null) return;

            bool issplit = false;

            // A null or empty TypeGuids list marks an inner node that splits; any guids make it a
            // leaf that becomes one DockTab. With no children either, it is an empty leaf and its
            // grid stays empty.
            if (desc.TypeGuids == null) issplit = true;
            else if (desc.TypeGuids.Count == 0) issplit = true;

            if (issplit == true)
            {
                if (desc.Child0 == null && desc.Child1 == null) return;
                if (desc.Orientation == DockOrientation.Horizontal)
                {
                    Grid lgrid=null, rgrid=null;
                    SplitVertically(dock, out lgrid, out rgrid, desc.CutPosition);
                    RecurseFormatDock(desc.Child0, lgrid, prevcontrols);
                    RecurseFormatDock(desc.Child1, rgrid, prevcontrols);
                }
                else
                {
                    Grid tgrid=null, bgrid=null;
                    SplitHorizontally(dock, out tgrid, out bgrid, desc.CutPosition);
                    RecurseFormatDock(desc.Child0, tgrid, prevcontrols);
                    RecurseFormatDock(desc.Child1, bgrid, prevcontrols);
                }
            }
            else
            {
                // Registered in both the shared list and LocalTabs so that RemoveControlFromLayout
                // and ClearLayout can find it.
                DockTab c = new DockTab(desc.TypeGuids, prevcontrols);
                c.Dock = this;
                DockTab.DockTabs.Add(c);
                this.LocalTabs.Add(c);
                dock.Children.Add(c);
            }
        }

        private void RecurseSignalClose(Grid dock)
        {
            // Three children mark a split (subgrid, splitter, subgrid); otherwise only the first
            // child is checked for a DockTab.
            if (dock.Children.Count == 3)
            {
                RecurseSignalClose(dock.Children[0] as Grid);
                RecurseSignalClose(dock.Children[2] as Grid);
            }
            else if (dock.Children.Count > 0)
            {
                if (dock.Children[0] is DockTab)
                {
                    (dock.Children[0] as DockTab).SignalClose();
                }
            }
        }

        /// <summary>
        /// Calls SignalClose on every DockTab reachable through this dock's split grids.
        /// </summary>
        public void SignalClose()
        {
            RecurseSignalClose(this.dock);            
        }

        /// <summary>
        /// Puts one new tab straight into the base grid with an empty previous-controls map and no
        /// split; it is added alongside whatever the base grid already holds.
        /// </summary>
        public void AddSingleControlToBaseDock(Guid id)
        {
            DockTab c = new DockTab(new List<Guid>() { id }, new  Dictionary<Guid, SELDETROControlBase>());
            c.Dock = this;
            DockTab.DockTabs.Add(c);
            this.LocalTabs.Add(c);
            this.dock.Children.Add(c);
        }

        /// <summary>
        /// Same as the Guid overload, but wraps an existing TabItem.
        /// </summary>
        public void AddSingleControlToBaseDock(TabItem tabitem)
        {
            DockTab c = new DockTab(tabitem);
            c.Dock = this;
            DockTab.DockTabs.Add(c);
            this.LocalTabs.Add(c);
            this.dock.Children.Add(c);
        }

        /// <summary>
        /// Reverse of RecurseFormatDock. A grid with three children becomes a split: more than one
        /// column means Horizontal, otherwise Vertical. CutPosition is the first star size divided
        /// by the sum, so sizes of 2* and 6* give 0.25, because the stored sizes need not add up to
        /// 1.
        /// </summary>
        private static BinaryDockNode RecurseRebuildBinaryDockNodeTree(Grid dock)
        {
            BinaryDockNode result = new BinaryDockNode();
            

            if (dock.Children.Count == 3)
            {
                if (dock.ColumnDefinitions.Count > 1)
                {
                    result.Orientation = DockOrientation.Horizontal;
                    result.CutPosition = dock.ColumnDefinitions[0].Width.Value / (dock.ColumnDefinitions[0].Width.Value + dock.ColumnDefinitions[1].Width.Value);
                }
                else
                {
                    result.Orientation = DockOrientation.Vertical;
                    result.CutPosition = dock.RowDefinitions[0].Height.Value / (dock.RowDefinitions[0].Height.Value + dock.RowDefinitions[1].Height.Value);
                }
                result.Child0 = RecurseRebuildBinaryDockNodeTree(dock.Children[0] as Grid);
                result.Child1 = RecurseRebuildBinaryDockNodeTree(dock.Children[2] as Grid);
            }
            else
            {
                // Any other grid becomes a leaf with a non-null list. A grid holding one DockTab
                // lists the type guid of each tab's content. An empty grid gives an empty list,
                // which RecurseFormatDock reads back as a split with no children and leaves empty,
                // so an empty half survives a round trip.
                result.TypeGuids = new List<Guid>();
                if (dock.Children.Count == 1)
                {
                    foreach (var itm in (dock.Children[0] as DockTab).tabcontrol.Items)
                    {
                        var g = SELDETROControlBase.GetGuidOfControlType(((itm as TabItem).Content as UIElement).GetType());
                        result.TypeGuids.Add(g);
                    }
                }
            }
            return result;
        }

        public BinaryDockNode RecurseRebuildBinaryDockNodeTree()
        {
            return RecurseRebuildBinaryDockNodeTree(this.dock);
        }

        /// <summary>
        /// Empties the base grid's definitions and children so that FormatDock can start from a
        /// blank grid. Unlike RemoveControlFromLayout, it does not raise DockEmptied.
        /// </summary>
        public void ClearLayout()
        {
            this.dock.RowDefinitions.Clear();
            this.dock.ColumnDefinitions.Clear();
            this.dock.Children.Clear();
            // Only this dock's tabs leave the shared DockTabs list.
            foreach (DockTab tab in this.LocalTabs)
            {
                DockTab.DockTabs.Remove(tab);
            }
            this.LocalTabs.Clear();
        }
        /// <summary>
        /// Public entry point that builds the layout into the base grid; prevcontrols is handed to
        /// each new DockTab.
        /// </summary>
        public void FormatDock(BinaryDockNode desc, Dictionary<Guid, SELDETROControlBase> prevcontrols)
        {
            RecurseFormatDock(desc, dock, prevcontrols);
        }

    }

    /// <summary>
    /// Window bounds and state, serialised with XmlSerializer, with WindowsState written as an XML
    /// attribute. The defaults are an all-zero region and Normal.
    /// </summary>
    public class WindowPosition
    {
        public WindowPosition()
        {
            this.Region = new Int32Rect(0, 0, 0, 0);
            this.WindowsState = WindowState.Normal;            
        }

        public Int32Rect Region { get; set; }

        [XmlAttribute("WindowsState")]
        public WindowState WindowsState { get; set; }


    }

    /// <summary>
    /// One node of the serialised layout tree. TypeGuids decides its kind: null or empty means a
    /// split that uses Orientation, CutPosition and the two children, and non-empty means a leaf
    /// tab group.
    /// </summary>
    public class BinaryDockNode
    {
        private static WindowPosition NullPos = new WindowPosition();

        private WindowPosition winpos;
        
        /// <summary>
        /// Serialised as an array element named Auxillaries.
        /// </summary>
        [XmlArray("Auxillaries")]
        public List<BinaryDockNode> Auxillaries;
        
        public BinaryDockNode()
        {
            TypeGuids = null;
            Orientation = DockOrientation.Horizontal;
            // 0.5 gives an even split when the node is laid out.
            CutPosition = 0.5;
            Child0 = null;
            Child1 = null; 
        }

        public List<Guid> TypeGuids { get; set; }
        public DockOrientation Orientation { get; set; }
        public double CutPosition { get; set; }
        public BinaryDockNode Child0 { get; set; }
        public BinaryDockNode Child1 { get; set; }
        public WindowPosition WindowPosition { get { return winpos; } set { winpos = value; } }
    }
}
