/*
 * Builds a small popup menu on top of Dialog that offers four zoom choices in a list box. A click
 * on a choice marks the mouse event handled, raises NotifyClosed with a ChartContextMenuActions
 * value in place of the sender, and then closes the menu. A click outside the menu closes it
 * without raising the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;


namespace InteractChartLib.Controls
{
    public class ChartContextMenu:Dialog
    {       

        public ChartContextMenu()
        {
            
        }


        /// <summary>
        /// Closing here skips NotifyClosed, so subscribers learn of no action when the user
        /// dismisses the menu this way.
        /// </summary>
        protected override void OnClickOutside()
        {
            this.Close();
        }

        /// <summary>
        /// The grid has a fixed 100 by 115 size. The border is added before the list box, so the
        /// grid draws it behind the list.
        /// </summary>
        protected override FrameworkElement GetContent()
        {
            Grid mainGrid = new Grid();
            mainGrid.Width = 100;
            mainGrid.Height = 115;

            Border menuBorder = new Border();
            menuBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            menuBorder.BorderThickness = new Thickness(1);
            menuBorder.Background = new SolidColorBrush(Colors.LightGray);

            mainGrid.Children.Add(menuBorder);

            TextBlock zoomPlusTB = new TextBlock() { Text = "Zoom +", Width = 90};
            zoomPlusTB.MouseLeftButtonUp += new MouseButtonEventHandler(SetZoomPlusModality);

            TextBlock zoomMinusTB = new TextBlock() { Text = "Zoom -", Width = 90};
            zoomMinusTB.MouseLeftButtonUp += new MouseButtonEventHandler(SetZoomMinusModality);

            TextBlock zoomWindowTB = new TextBlock() { Text = "Zoom Window", Width = 90 };
            zoomWindowTB.MouseLeftButtonUp += new MouseButtonEventHandler(SetZoomWindowModality);

            TextBlock noZoomTB = new TextBlock() { Text = "No Zoom", Width = 90 };
            noZoomTB.MouseLeftButtonUp += new MouseButtonEventHandler(SetNoZoomModality);


            ListBox graphoptionslb = new ListBox();
            graphoptionslb.Items.Add(zoomPlusTB);
            graphoptionslb.Items.Add(zoomMinusTB);
            graphoptionslb.Items.Add(zoomWindowTB);
            graphoptionslb.Items.Add(noZoomTB);

            mainGrid.Children.Add(graphoptionslb); 
            return mainGrid;
        }

        /// <summary>
        /// The sender is passed through unchanged, so the zoom handlers' action value reaches
        /// subscribers as the sender. The event is raised before Close runs.
        /// </summary>
        private void CloseMenu(object sender, MouseButtonEventArgs e)
        {
            if (NotifyClosed != null)
                NotifyClosed(sender, e);
            Close();


        }


        private void CancelContextMenu(object sender, MouseButtonEventArgs e)
        {
            CloseMenu(sender, e);
        }



        private void SetZoomPlusModality(object sender, MouseButtonEventArgs e)
        {
            // Marking the button-up as handled stops it from bubbling to elements further up the
            // tree.
            e.Handled = true;
            CloseMenu(ChartContextMenuActions.ZoomPlus, e); 
            
        }

        private void SetZoomMinusModality(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.CloseMenu(ChartContextMenuActions.ZoomMinus, e);
        }

        private void SetZoomWindowModality(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.CloseMenu(ChartContextMenuActions.ZoomWindow, e);
        }

        private void SetNoZoomModality(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; 
            this.CloseMenu(ChartContextMenuActions.NoZoom, e);
        }

        /// <summary>
        /// Subscribers get an action value as the sender from the zoom handlers, but get the
        /// original sender from CancelContextMenu.
        /// </summary>
        public event RoutedEventHandler NotifyClosed;

        


       
    }
}
