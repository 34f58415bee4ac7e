/*
 * Templated control that shows a dropped file as tabs, one per sub-item. Each tab holds a chart
 * stacked above a dfvDatagrid, and both are bound to the same file and sub-item. UpdateView
 * rebuilds every tab from scratch and sizes the content from the tab control's current actual
 * size. Filling the grid waits for the grid's TemplateApplied event, whose handler here calls
 * UpdateMainGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using InteractChartCommonLib;

using XLSXparsingLib;
using InteractChartLib;

namespace DataFilesViewer.Controls
{
    public class dfvMainView : Control, IdfvControl
    {
        #region Class attributes

        //String representing reference to the UI element:
        internal const String ElementMainTabName = "MainTabElement";

        // attributes for storing UI elements:
        internal TabControl _elementMainTab;

        #endregion

        #region Public Events

        public event EventHandler TemplateApplied;
        #endregion

        #region Constructors

        /// <summary>
        /// Loads the reference to the generic style
        /// </summary>
        public dfvMainView()
        {
            // Selects the default style, which supplies the TabControl part.
            DefaultStyleKey = typeof(dfvMainView);
        }

        #endregion

        #region Properties

        private TabControl MainTabElement
        {
            get { return _elementMainTab; }
            set { _elementMainTab = value; }
        }
        #endregion


        #region Public Methods

        public override void OnApplyTemplate()
        {
            // Connecting Controls with UI elements in the Control Template:
            base.OnApplyTemplate();
            var tempTab = GetTemplateChild(ElementMainTabName);
            // Accepts null or a TabControl, and the as cast turns a part of any other type into
            // null.
            System.Diagnostics.Debug.Assert(tempTab is System.Windows.Controls.TabControl || tempTab == null, "The template part ElementMainTabName is not an instance of TabControl!");
            MainTabElement = tempTab as TabControl;

            MainTabElement.SelectionChanged += new SelectionChangedEventHandler(OnMainTabSelectionChanged);
        }

        #endregion

        #region Event Management

        void OnMainTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region Methods that serve Puppeteer class

        /// <summary>
        /// Clears every existing tab first, so the view shows only the sub-items of the given file
        /// object.
        /// </summary>
        public void UpdateView(IFileDropFormat filedroppedObj, string selectedItem)
        {
            MainTabElement.Items.Clear();
            // Each sub-item name becomes the tab header and is also the key the grid and chart
            // load their data by.
            foreach(string item in filedroppedObj.GetListSubItems())
            {
                // creating a new tab and filling it with composition of 
                // 1 datagrid and one chart widget:
                TabItem newTabItem = new TabItem();
                newTabItem.Header = item;

                //adding the subitems into the right tab:
                StackPanel newItemContent = new StackPanel();
                newItemContent.Orientation = Orientation.Vertical;
                newItemContent.Margin = new Thickness(15, 15, 15, 15);
                // For example, with ActualWidth 800 and margins of 10 on each side, the width is
                // 800 - 65 - 20 = 715. With ActualHeight 600 and margins of 10 on top and bottom,
                // the height below is 580.
                newItemContent.Width = MainTabElement.ActualWidth - 65 - (MainTabElement.Margin.Left + MainTabElement.Margin.Right);
                newItemContent.Height = MainTabElement.ActualHeight - (MainTabElement.Margin.Top + MainTabElement.Margin.Bottom);
                newItemContent.VerticalAlignment = VerticalAlignment.Top;
                newItemContent.HorizontalAlignment = HorizontalAlignment.Center;

                // initializing grid and adding it to the output stack:
                dfvDatagrid dataGrid = new dfvDatagrid();
                // Subscribing before the grid's template is applied makes InitializeDataGrid run
                // once the grid has found its parts.
                dataGrid.TemplateApplied += new EventHandler(InitializeDataGrid);
                // The data source is attached before the template is applied, so UpdateMainGrid
                // has the file and item when it is triggered.
                dataGrid.AttachDatasource(filedroppedObj, item);

                dataGrid.Width = newItemContent.Width;
                // Half the panel minus twice the bottom margin: with a height of 580 and a margin
                // of 15, this is 290 - 30 = 260.
                dataGrid.Height = newItemContent.Height/2 - newItemContent.Margin.Bottom*2;


                // creating chart and adding the output to the stack:
                InteractChart chartWidget = new InteractChart();
                chartWidget.TemplateApplied += new EventHandler(InitializeChart);
                chartWidget.AttachDatasource(filedroppedObj, item);
                chartWidget.Width = newItemContent.Width;
                chartWidget.Height = newItemContent.Height/2 - newItemContent.Margin.Top*2;
                // The chart is added before the grid, so in the vertical stack it appears above
                // the grid.
                newItemContent.Children.Add(chartWidget);

                newItemContent.Children.Add(dataGrid);
                newTabItem.Content = newItemContent;
                MainTabElement.Items.Add(newTabItem);
            }
        }

        void InitializeDataGrid(object sender, EventArgs e)
        {
            // The sender is the dfvDatagrid that raised TemplateApplied. Its parts exist now, so
            // UpdateMainGrid can fill it.
            dfvDatagrid gridItem = (dfvDatagrid) sender;
            if(gridItem != null) gridItem.UpdateMainGrid();
        }

        void InitializeChart(object sender, EventArgs e)
        {
            InteractChart chartItem = (InteractChart)sender;
        }

        #endregion
    }
}
