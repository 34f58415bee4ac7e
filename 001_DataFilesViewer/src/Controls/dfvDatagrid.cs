/*
 * Templated control that shows one sub-item of a dropped file as a table. AttachDatasource stores
 * the file object and the sub-item name. OnApplyTemplate looks up the DataGrid and drag-drop
 * target parts, wires their handlers, and then raises TemplateApplied. UpdateMainGrid reads the
 * stored pair through GetData and rebuilds the grid's columns and rows from it. AttachDatasource
 * must therefore run before UpdateMainGrid, and UpdateMainGrid does nothing until the template has
 * supplied the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Windows;

using InteractChartCommonLib;
using XLSXparsingLib;
using System.Collections;
using System.Linq;

namespace DataFilesViewer.Controls
{
    /// <summary>
    /// The part names here must match the element names in the default style's template; the
    /// constants below supply them to both the attribute and GetTemplateChild.
    /// </summary>
    [TemplatePart(Name = ElementMainGridName, Type = typeof(System.Windows.Controls.DataGrid))]
    [TemplatePart(Name = ElementMainGridDragDropName, Type = typeof(System.Windows.Controls.DataGridDragDropTarget))]
    public class dfvDatagrid : Control, IdfvControl 
     {
        #region Class attributes

        //String representing reference to the UI element:
        internal const String ElementMainGridName = "MainGridElement";
        internal const String ElementMainGridDragDropName = "MainGridDragDropElement";

        // attributes for storing UI elements:
        internal DataGrid _elementMainGrid;
        /// <summary>
        /// Set by AttachDatasource and read by UpdateMainGrid, which calls GetData on it.
        /// </summary>
        internal IFileDropFormat _fileDropped;
        /// <summary>
        /// Sub-item name passed to GetData to choose which rows to load.
        /// </summary>
        internal String _itemSelected;
        internal DataGridDragDropTarget _elementMainGridDragDrop;


        #endregion

        #region Public Events

        public event EventHandler TemplateApplied;

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the reference to the generic style
        /// </summary>
        public dfvDatagrid()
        {
            // Makes the framework apply the default style keyed by this type, which provides the
            // template parts looked up in OnApplyTemplate.
            DefaultStyleKey = typeof(dfvDatagrid);
        }

        #endregion

        #region Properties
        private DataGrid MainGridElement
        {
            get { return _elementMainGrid; }
            set { _elementMainGrid = value; }
        }

        private DataGridDragDropTarget MainGridDragDropElement
        {
            get { return _elementMainGridDragDrop; }
            set { _elementMainGridDragDrop = value; }
        }

        // properties to access the item selected and the file dropped by the user
        private IFileDropFormat FileDropped
        {
            get { return _fileDropped; }
            set { _fileDropped = value; }
        }

        private String ItemSelected
        {
            get { return _itemSelected; }
            set { _itemSelected = value; }
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            // Connecting Controls with UI elements in the Control Template:
            base.OnApplyTemplate();

            // GetTemplateChild yields null when no element has this name. The assert accepts null
            // or a DataGrid, and a part of any other type becomes null through the as cast.
            var tempGrid = GetTemplateChild(ElementMainGridName);
            System.Diagnostics.Debug.Assert(tempGrid is System.Windows.Controls.DataGrid || tempGrid == null, "The template part ElementMainGridName is not an instance of DataGrid!");
            MainGridElement = tempGrid as DataGrid;
            // Single mode lets at most one row be selected at a time.
            MainGridElement.SelectionMode = DataGridSelectionMode.Single;

            // attaching the listener to the cell event:
            MainGridElement.SelectionChanged += new SelectionChangedEventHandler(MainGrid_selectionChanged);
            MainGridElement.MouseLeftButtonDown += new MouseButtonEventHandler(MainGrid_mouseLeftButtonDown);
            MainGridElement.DragEnter += new System.Windows.DragEventHandler(doDragEnter);
            MainGridElement.Drop += new System.Windows.DragEventHandler(doDrop);

            // loading the dragdrop element:
            var tempDragDrop = GetTemplateChild(ElementMainGridDragDropName);
            System.Diagnostics.Debug.Assert(tempDragDrop is System.Windows.Controls.DataGridDragDropTarget || tempDragDrop == null, "The template part ElementMainGridName is not an instance of DataGrid!");
            MainGridDragDropElement = tempDragDrop as DataGridDragDropTarget;
            MainGridDragDropElement.DragLeave += new Microsoft.Windows.DragEventHandler(doDragLeave);
            // Both parts copy the control's own Width, so a width set before the template is
            // applied (as dfvMainView does) carries over to the inner grid.
            MainGridDragDropElement.Width = base.Width;
            MainGridDragDropElement.Background = new SolidColorBrush(Colors.Red);
            MainGridElement.Width = base.Width;
            // Raised last, once both parts are assigned, so a subscriber that calls UpdateMainGrid
            // finds MainGridElement already set.
            TemplateApplied(this, null);
        }

        #endregion


        #region Event management

        void MainGrid_selectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // checking what items are selected:
            IList list = MainGridElement.SelectedItems;
        }

        void MainGrid_mouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
        }

        void doDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            
        }

        void doDragLeave(object sender, Microsoft.Windows.DragEventArgs e)
        {
        }

        void doDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data == null) {}
        }


        /// <summary>
        /// Treats the first dictionary as a header row and the rest as data. For example, with
        /// three dictionaries where the first is {"A":"Name","B":"Age"}, the grid gets columns
        /// headed Name and Age bound to paths "A" and "B", and the other two dictionaries become
        /// its rows.
        /// </summary>
        public void UpdateMainGrid()
        {
            // enforcing the maingrid to contain proper data
            if (MainGridElement == null) return;

            // get the list of IDictionaries:
            System.Collections.Generic.IEnumerable<IDictionary> list = FileDropped.GetData(ItemSelected);

            // clear the grid:
            MainGridElement.Columns.Clear();

            // if the list is empty, inform the user that the selected list is empty
            if (list.Count() == 0)
            {
                // An empty string is an enumerable with no characters, so the grid shows only this
                // message column and no rows.
                MainGridElement.Columns.Add(new DataGridTextColumn() { Header = "There are no items!", Binding = new System.Windows.Data.Binding("")});
                MainGridElement.ItemsSource = "";
            }
            else
            {
                // create a header bindings for the columns:
                IDictionary dictHeader = null;
                // If reading the first element throws, the method leaves the grid with cleared
                // columns and its previous ItemsSource.
                try
                {
                    dictHeader = list.First();
                }
                catch { return; }
                foreach (DictionaryEntry header in dictHeader)
                {
                    // The key becomes the binding path and the value becomes the header text.
                    MainGridElement.Columns.Add(new DataGridTextColumn() { Header = header.Value, Binding = new System.Windows.Data.Binding(header.Key.ToString()) });
                }

                // pass to the maingrid datasource:
                MainGridElement.ItemsSource = DataSourceCreator.ToDataSource(list.Skip(1));
            }
            
        }

        #endregion

        #region Getting Item Displayed

        /// <summary>
        /// Only stores the pair and refreshes nothing; UpdateMainGrid must be called afterwards to
        /// show the data.
        /// </summary>
        public void AttachDatasource(IFileDropFormat fileDropped, string itemSelected)
        {
            this.FileDropped = fileDropped;
            this.ItemSelected = itemSelected;
        }

        #endregion

     }
 }
