/*
 * Holds minimise, maximise and close buttons and turns their clicks into argument-less events, so
 * whoever subscribes decides what happens to the window. The Configuration string picks which
 * buttons are visible and sets each button's Tag string and border thickness to suit that layout.
 * Loaded finds the window that hosts the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace seldetro
{
    public partial class CaptionButtons : UserControl
    {
        public delegate void MinimizeButtonClickedHandler();
        public delegate void MaximizeButtonClickedHandler();
        public delegate void CloseButtonClickedHandler();

        public event MinimizeButtonClickedHandler OnMinimizeButtonClicked;
        public event MaximizeButtonClickedHandler OnMaximizeButtonClicked;
        public event CloseButtonClickedHandler OnCloseButtonClicked;

        /// <summary>
        /// Set in the Loaded handler, so it stays null until the control sits in a window's tree.
        /// </summary>
        private Window _parent;

        /// <summary>
        /// MinClose keeps Max hidden but laid out, so spacing stays the same.
        /// </summary>
        public string Configuration { get { return configuration; } set { 
            configuration = value;
            // Any other value is stored, and the getter returns it, but the buttons keep whatever
            // look they had before.
            switch (configuration)
            {
                // Min and Max draw no right edge and Close draws all four, so in the row each
                // shared edge is drawn once, not twice.
                case "Full":
                    MinButton.Tag = "0 0 0 4";
                    MinButton.BorderThickness = new Thickness(1, 1, 0, 1);
                    MaxButton.Tag = "0 0 0 0";
                    MaxButton.BorderThickness = new Thickness(1, 1, 0, 1);
                    CloseButton.Tag = "0 0 4 0";
                    CloseButton.BorderThickness = new Thickness(1, 1, 1, 1);

                    MinButton.Visibility = System.Windows.Visibility.Visible;
                    MaxButton.Visibility = System.Windows.Visibility.Visible;
                    CloseButton.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Tags and borders are the same as in Full; only Max's visibility differs.
                case "MinClose":
                    MinButton.Tag = "0 0 0 4";
                    MinButton.BorderThickness = new Thickness(1, 1, 0, 1);
                    MaxButton.Tag = "0 0 0 0";
                    MaxButton.BorderThickness = new Thickness(1, 1, 0, 1);
                    CloseButton.Tag = "0 0 4 0";
                    CloseButton.BorderThickness = new Thickness(1, 1, 1, 1);

                    MinButton.Visibility = System.Windows.Visibility.Visible;
                    MaxButton.Visibility = System.Windows.Visibility.Hidden;
                    CloseButton.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Same as Full apart from CloseButton.Tag, whose last value is 4 instead of 0, and
                // Min and Max being hidden.
                case "Close":
                    MinButton.Tag = "0 0 0 4";
                    MinButton.BorderThickness = new Thickness(1, 1, 0, 1);
                    MaxButton.Tag = "0 0 0 0";
                    MaxButton.BorderThickness = new Thickness(1, 1, 0, 1);
                    CloseButton.Tag = "0 0 4 4";
                    CloseButton.BorderThickness = new Thickness(1, 1, 1, 1);

                    MinButton.Visibility = System.Windows.Visibility.Hidden;
                    MaxButton.Visibility = System.Windows.Visibility.Hidden;
                    CloseButton.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Only visibility changes here, so the Tags and borders from the previous
                // configuration stay in place.
                case "None":
                    MinButton.Visibility = System.Windows.Visibility.Hidden;
                    MaxButton.Visibility = System.Windows.Visibility.Hidden;
                    CloseButton.Visibility = System.Windows.Visibility.Hidden;
                    break;                  
            }
        } } 

        /// <summary>
        /// Public, so assigning it directly skips the Configuration setter and leaves the buttons
        /// as they are.
        /// </summary>
        public string configuration = "Full";


        public CaptionButtons()
        {
            this.InitializeComponent();
            // Window.GetWindow needs the control to be inside a window, which it is only once it
            // has loaded.
            this.Loaded += new RoutedEventHandler(CaptionButtonsLoaded);
        }

        private void CaptionButtonsLoaded(object sender, RoutedEventArgs e)
        {
            _parent = Window.GetWindow(this);
        }

        /// <summary>
        /// Each click handler does no more than forward to its event, and the null check means a
        /// click with no subscriber does nothing.
        /// </summary>
        private void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            if (OnMinimizeButtonClicked != null)
            {
                OnMinimizeButtonClicked();
            }
        }


        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (OnCloseButtonClicked != null)
            {
                OnCloseButtonClicked();
            }
        }

        private void MaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            if (OnMaximizeButtonClicked != null)
            {
                OnMaximizeButtonClicked();
            }
        }
    }
}
