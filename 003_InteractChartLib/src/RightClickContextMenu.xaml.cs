/*
 * Code-behind for a ChildWindow whose OK and Cancel buttons set DialogResult to true or false,
 * which closes the window and reports the choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using InteractChartLib.Controls;

namespace InteractChartLib
{
    public partial class RightClickContextMenu : ChildWindow
    {
        public RightClickContextMenu()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }


}
