/*
 * Code-behind for the main page that connects the files list's events to Puppeteer's static
 * methods. Drops go to ManageDrop and selections go to UpdateDataSectionPage.
 */
using System.Windows;
using System.Windows.Controls;

using InteractChartCommonLib;
using XLSXparsingLib;

namespace DataFilesViewer
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because that call creates the named dfvFilesList
            // element the handlers attach to.
            AssembleEventHandlers();
        }

        #region gather all stack events

        private void AssembleEventHandlers()
        {
            // Handling the Drop of the files:
            dfvFilesList.DoDrop += (sender, e) =>
                {
                    Puppeteer.ManageDrop(sender, e);
                };

            // Handling the Selection of the files:
            dfvFilesList.SelectionChanged += (sender, e) =>
                {
                    Puppeteer.UpdateDataSectionPage(sender, e);
                };

        }

        #endregion

        private void ApplyStyle()
        {
        }

    }
}
