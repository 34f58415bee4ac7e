/*
 * Charts tabular data from an attached source as line series, inside a templated control whose
 * named parts are looked up when the template is applied. Data arrives in two ways: the build
 * button charts one column against another, chosen in two pickers, and rows dropped on the
 * drag-drop target become one series per numeric property. OnApplyTemplate stores the parts and
 * wires the mouse and drag handlers, then InitInteractiveParts sizes the layout and fills the
 * pickers, so AttachDatasource must be called before the template is applied. Canvas mouse
 * handlers, driven by currentModality, noSelection and the saved start points, pan, zoom around a
 * click or zoom to a dragged rectangle. Both build paths rebuild the two linear axes with ten
 * percent padding and share the point collections in _dynItemsSource.
 */
using System.Windows.Automation.Peers;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using InteractChartLib.Classes;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization.Charting.Primitives;
using InteractChartLib.Controls;
using System.Collections;
using System.Windows.Data;
using System.Reflection;
using System.Collections.ObjectModel;
using InteractChartCommonLib;
using System.Windows.Markup;
using System;


namespace InteractChartLib
{
    [TemplatePart(Name = ElementMainCanvasChartName, Type = typeof(Canvas))]
    [TemplatePart(Name = ElementBuildGraphName, Type = typeof(Button))]
    [TemplatePart(Name = ElementMainChartDragDropName, Type = typeof(DataPointSeriesDragDropTarget))]
    [TemplatePart(Name = ElementZoomPlusCursorName, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementZoomMinusCursorName, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementZoomWindowCursorName, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = ElementMainChartName, Type = typeof(Chart))]
    [TemplatePart(Name = ElementMainPanelName, Type = typeof(StackPanel))]
    [TemplatePart(Name = ElementSelectionName, Type = typeof(Rectangle))]
    [TemplatePart(Name = ElementGraphBuilderName, Type = typeof(StackPanel))]
    public class InteractChart : Control
    {
        /// <summary>
        /// Setting DefaultStyleKey ties the control to its default style, which supplies the
        /// template whose named parts OnApplyTemplate looks up.
        /// </summary>
        public InteractChart()
        {
            this.DefaultStyleKey = typeof(InteractChart);
        }
        
        #region Field Properties
        /// <summary>
        /// These are the x:Name values the template must give its parts, since OnApplyTemplate
        /// looks each one up by exactly these strings.
        /// </summary>
        internal const string ElementMainPanelName = "MainPanelElement";
        internal const string ElementMainCanvasChartName = "MainCanvasChartElement";
        internal const string ElementMainChartName = "MainChartElement";
        internal const string ElementSelectionName = "SelectionElement";
        internal const string ElementMainChartDragDropName = "MainChartDragDropElement";
        internal const string ElementZoomPlusCursorName = "ZoomPlusCursorElement";
        internal const string ElementZoomMinusCursorName = "ZoomMinusCursorElement";
        internal const string ElementZoomWindowCursorName = "ZoomWindowCursorElement";
        internal const string ElementGraphTypeName = "GraphTypeElement";
        internal const string ElementIndependentValueName = "IndependentValueElementName";
        internal const string ElementDependentValueName = "DependentValueElementName";
        internal const string ElementBuildGraphName = "BuildGraphElement";
        internal const string ElementGraphBuilderName = "GraphBuilderElement";

        /// <summary>
        /// Set only through AttachDatasource; InitDepIndepParts and ShowChart read tables from it
        /// with GetData, and both builders take the chart title from GetFilename.
        /// </summary>
        internal IFileDropFormat _fileDropped;
        /// <summary>
        /// Key handed to FileDropped.GetData to choose which table of the source is read.
        /// </summary>
        internal string _itemSelected;

        /// <summary>
        /// Holds a ModalityCharts value cast to int. It starts as Pointer in InitInteractiveParts,
        /// is replaced when the context menu closes, and decides what the left button does and
        /// which custom cursor follows the mouse.
        /// </summary>
        private int currentModality;

        internal StackPanel _elementMainPanel;
        internal Canvas _elementMainCanvasChart;
        internal Chart _elementMainChart;
        internal Rectangle _elementSelection;
        internal DataPointSeriesDragDropTarget _elementMainChartDragDrop;
        internal FrameworkElement _elementZoomPlusCursor;
        internal FrameworkElement _elementZoomMinusCursor;
        internal FrameworkElement _elementZoomWindowCursor;
        internal ComboBox _elementGraphType;
        internal ComboBox _elementIndependentValue;
        internal ComboBox _elementDependentValue;
        internal Button _elementBuildGraph;
        internal Expander _elementGraphBuilder;
        /// <summary>
        /// True while no zoom-window drag is in progress. A left press in ZoomWindow mode sets it
        /// to false and records the start points, and every left release sets it back to true.
        /// </summary>
        bool noSelection;
        /// <summary>
        /// startPoint is in the first series' coordinates, the frame ZoomWindowChart converts from;
        /// startPointOnCanvas is in canvas coordinates and is used only to draw the selection
        /// rectangle.
        /// </summary>
        private Point startPoint;
        private Point startPointOnCanvas;

        /// <summary>
        /// Point collections bound as ItemsSource of line series. BuildGraphFromDrop replaces the
        /// contents with one collection per Y property, while ShowChart empties every collection
        /// already held and then appends its own.
        /// </summary>
        List<ObservableCollection<Pair>> _dynItemsSource = new List<ObservableCollection<Pair>>();

        event EventHandler _controlTemplateReady;
        
        /// <summary>
        /// Raised at the end of OnApplyTemplate, after every part is stored and initialised, so
        /// subscribers learn when the interactive parts are ready; the accessors forward to the
        /// private event.
        /// </summary>
        public event EventHandler TemplateApplied
        {
            add { _controlTemplateReady += value; }
            remove { _controlTemplateReady -= value; }
        }

        /// <summary>
        /// Called from OnApplyTemplate once every part field is assigned. The panel takes the
        /// control's own Width and Height, and the chart gets three quarters of the width left
        /// after the panel's horizontal margins: with Width 800 and margins 10 and 10 the chart is
        /// 780 / 4 * 3 = 585 wide.
        /// </summary>
        void InitInteractiveParts()
        {
            MainPanelElement.Width = Width;
            MainPanelElement.Height = Height;
            double hm = MainPanelElement.Margin.Left + MainPanelElement.Margin.Right;
            double vm = MainPanelElement.Margin.Top + MainPanelElement.Margin.Bottom;

            GraphBuilderElement.Height = Height - vm;
            GraphBuilderElement.IsExpanded = true;

            // Only one graph type is offered; ShowChart reads the selection but always builds a
            // line series.
            GraphTypeElement.Items.Add("LinesSerie");
            GraphTypeElement.SelectedIndex = 0;

            // Reads FileDropped, so the source must already be attached when the template is
            // applied.
            InitDepIndepParts();

            // The build button runs ShowChart, which charts whatever the two pickers hold at that
            // moment.
            BuildGraphElement.Click+=new RoutedEventHandler(BuildGraphElement_Click);

            MainChartElement.Width = (Width - hm)/4*3;
            MainChartElement.Height = Height - vm;
            MainChartElement.Visibility = Visibility.Visible;
            MainChartElement.AllowDrop = true;

            // The selection rectangle starts with no size, at 30 percent opacity with a yellow
            // fill and red outline, and ZIndex 1 puts it above siblings left at the default of 0.
            currentModality = (int)ModalityCharts.Pointer;
            SelectionElement.Width = 0;
            SelectionElement.Height = 0;
            SelectionElement.Fill = ParseBrush("Yellow");
            SelectionElement.Stroke = ParseBrush("Red");
            SelectionElement.SetValue(Canvas.ZIndexProperty, 1);
            SelectionElement.Opacity = 0.3;
            noSelection = true;
        }

        /// <summary>
        /// Fills both column pickers from the first row of the selected table. Each entry becomes a
        /// ListBoxItem that shows the entry's value and keeps its key in DataContext. ShowChart
        /// later matches row keys against those DataContext values and skips this first row, so the
        /// first row acts as the header row whose values are column captions.
        /// </summary>
        void InitDepIndepParts()
        {
            IEnumerable<IDictionary> ids = FileDropped.GetData(ItemSelected);
            DependentValueElement.Items.Clear();
            IndependentValueElement.Items.Clear();

            // An empty table leaves both pickers empty, and ShowChart then returns early because
            // nothing can be selected.
            if (ids.Count() == 0)
            {
                return;
            }

            // Any exception while taking the first row also leaves both pickers cleared and empty.
            IDictionary d=null;
            try
            {
                d = ids.First();
            }
            catch
            {
                return;
            }

            IDictionaryEnumerator dictE = d.GetEnumerator();
            while (dictE.MoveNext())
            {
                DictionaryEntry item = (DictionaryEntry)dictE.Current;

                // Each picker needs its own ListBoxItem, because one element can have only one
                // parent, even though both show the same caption and key.
                DependentValueElement.Items.Add(new ListBoxItem() { Content = item.Value, DataContext = item.Key });
                IndependentValueElement.Items.Add(new ListBoxItem() { Content = item.Value, DataContext = item.Key });
            }
        }
        #endregion

        #region Elements Properties

        /// <summary>
        /// These private properties wrap the internal fields one to one; every field stays null
        /// until OnApplyTemplate assigns it.
        /// </summary>
        StackPanel MainPanelElement
        {
            get { return _elementMainPanel; }
            set { _elementMainPanel = value; }
        }

        Canvas MainCanvasChartElement
        {
            get { return _elementMainCanvasChart; }
            set { _elementMainCanvasChart = value; }
        }

        Chart MainChartElement
        {
            get { return _elementMainChart; }
            set { _elementMainChart = value; }
        }

        Rectangle SelectionElement
        {
            get { return _elementSelection; }
            set { _elementSelection = value; }
        }

        Expander GraphBuilderElement
        {
            get { return _elementGraphBuilder; }
            set { _elementGraphBuilder = value; }
        }

        ComboBox GraphTypeElement
        {
            get { return _elementGraphType; }
            set { _elementGraphType = value; }
        }

        ComboBox IndependentValueElement
        {
            get { return _elementIndependentValue; }
            set { _elementIndependentValue = value; }
        }

        ComboBox DependentValueElement
        {
            get { return _elementDependentValue; }
            set { _elementDependentValue = value; }
        }

        Button BuildGraphElement
        {
            get { return _elementBuildGraph; }
            set { _elementBuildGraph = value; }
        }

        IFileDropFormat FileDropped
        {
            get { return _fileDropped; }
            set { _fileDropped = value; }
        }

        string ItemSelected
        {
            get { return _itemSelected; }
            set { _itemSelected = value; }
        }

        DataPointSeriesDragDropTarget MainChartDragDropElement
        {
            get { return _elementMainChartDragDrop; }
            set { _elementMainChartDragDrop = value; }
        }

        FrameworkElement ZoomPlusCursorElement
        {
            get { return _elementZoomPlusCursor; }
            set { _elementZoomPlusCursor = value; }
        }

        FrameworkElement ZoomMinusCursorElement
        {
            get { return _elementZoomMinusCursor; }
            set { _elementZoomMinusCursor = value; }
        }

        FrameworkElement ZoomWindowCursorElement
        {
            get { return _elementZoomWindowCursor; }
            set { _elementZoomWindowCursor = value; }
        }

        /// <summary>
        /// Gets the currently used custom cursor.
        /// </summary>
        /// <value>The current cursor.</value>
        FrameworkElement CurrentCursorElement
        {
            get
            {
                // Pointer mode and any unknown value give null, which MoveCursorToCurrentMousePos
                // takes to mean that no custom cursor is shown.
                switch(currentModality)
                {
                    case (int)ModalityCharts.Pointer:
                        return null;
                    case (int)ModalityCharts.ZoomPlus:
                        return ZoomPlusCursorElement;
                    case (int)ModalityCharts.ZoomMinus:
                        return ZoomMinusCursorElement;
                    case (int)ModalityCharts.ZoomWindow:
                        return ZoomWindowCursorElement;
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region Dependency Properties Section

        /// <summary>
        /// Gets or sets the selection bkg brush.
        /// </summary>
        /// <value>The selection bkg brush.</value>
        public Brush SelectionBkgBrush
        {
            get { return GetValue(SelectionBkgBrushProperty) as Brush; }
            set { SetValue(SelectionBkgBrushProperty, value); }
        }

        /// <summary>
        /// Registered with null metadata, so there is no default brush and no change callback.
        /// </summary>
        public static readonly DependencyProperty SelectionBkgBrushProperty =
            DependencyProperty.Register("SelectionBkgBrush", typeof(Brush), typeof(InteractChart), null);


        /// <summary>
        /// Gets or sets the selection bkg opacity.
        /// </summary>
        /// <value>The selection bkg opacity.</value>
        public double SelectionBkgOpacity
        {
            get { return (double)GetValue(SelectionBkgOpacityProperty); }
            set { SetValue(SelectionBkgOpacityProperty, value); }
        }

        /// <summary>
        /// With null metadata the default value is 0 for double, and nothing reacts when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SelectionBkgOpacityProperty =
            DependencyProperty.Register("SelectionBkgOpacity", typeof(double), typeof(InteractChart), null);
        #endregion

        #region Override Members

        /// <summary>
        /// Looks up each named part, asserts in debug builds that it is of the expected type or
        /// absent, and stores it with an as-cast. The chart, canvas and drag-drop target get
        /// handlers straight away, so those parts must be present. InitInteractiveParts runs only
        /// after every part is stored because it touches most of them, and TemplateApplied fires
        /// last.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // -------- Main ------------
            var mainPanelTemplateChild = GetTemplateChild(ElementMainPanelName);
            Debug.Assert(mainPanelTemplateChild is StackPanel || mainPanelTemplateChild == null, "The template part ElementMainPanelName is not an instance of StackPanel!");
            MainPanelElement = mainPanelTemplateChild as StackPanel;

            // -------- Selection ------------
            var selectionTemplateChild = GetTemplateChild(ElementSelectionName);
            Debug.Assert(selectionTemplateChild is Rectangle || selectionTemplateChild == null, "The template part ElementSelectionName is not an instance of Rectangle!");
            SelectionElement = selectionTemplateChild as Rectangle;

            // ------- Main Chart ------------
            var mainChartChild = GetTemplateChild(ElementMainChartName);
            Debug.Assert(mainChartChild is Chart || mainChartChild == null, "The template part ElementMainChartName is not an instance of Chart!");
            MainChartElement = mainChartChild as Chart;
            // Drop, DragEnter and DragLeave on the chart itself; the dropped rows are handled
            // through the drag-drop target wired further down.
            MainChartElement.Drop+=new DragEventHandler(MainChart_doDrop);
            MainChartElement.DragEnter+=new DragEventHandler(MainChart_doDragEnter);
            MainChartElement.DragLeave += new DragEventHandler(MainChart_doDragLeave);

            // ------- Main Canvas for Chart ------------
            var mainCanvasChartTemplateChild = GetTemplateChild(ElementMainCanvasChartName);
            Debug.Assert(mainCanvasChartTemplateChild is Canvas || mainCanvasChartTemplateChild == null, "The template part ElementMainCanvasName is not an instance of Canvas!");
            MainCanvasChartElement = mainCanvasChartTemplateChild as Canvas;
            // These five handlers make up the pointer and zoom interaction: left press, move and
            // release drive zooming, and right release opens the modality menu.
            MainCanvasChartElement.MouseLeftButtonDown += new MouseButtonEventHandler(MainCanvas_MouseLeftButtonDown);
            MainCanvasChartElement.MouseMove += new MouseEventHandler(MainCanvas_MouseMove);
            MainCanvasChartElement.MouseLeftButtonUp += new MouseButtonEventHandler(MainCanvas_MouseLeftButtonUp);
            MainCanvasChartElement.MouseRightButtonDown += new MouseButtonEventHandler(MainCanvas_MouseRightButtonDown);
            MainCanvasChartElement.MouseRightButtonUp += new MouseButtonEventHandler(MainCanvas_MouseRightButtonUp);

            // ------- GraphBuilder Panel ------------
            var graphBuilderChild = GetTemplateChild(ElementGraphBuilderName);
            Debug.Assert(graphBuilderChild is Expander || graphBuilderChild == null, "The template part ElementGraphBuilderName is not an instance of Expander!");
            GraphBuilderElement = graphBuilderChild as Expander;

            var graphTypeChild = GetTemplateChild(ElementGraphTypeName);
            Debug.Assert(graphTypeChild is ComboBox || graphTypeChild == null, "The template part GraphBuilderElementName is not an instance of ComboBox!");
            GraphTypeElement = graphTypeChild as ComboBox;

            var independentValueChild = GetTemplateChild(ElementIndependentValueName);
            Debug.Assert(independentValueChild is ComboBox || independentValueChild == null, "The template part ElementIndependentValueName is not an instance of ComboBox!");
            IndependentValueElement = independentValueChild as ComboBox;

            var dependentValueChild = GetTemplateChild(ElementDependentValueName);
            Debug.Assert(dependentValueChild is ComboBox || dependentValueChild == null, "The template part ElementDependentValueName is not an instance of ComboBox!");
            DependentValueElement = dependentValueChild as ComboBox;

            var buildGraphChild = GetTemplateChild(ElementBuildGraphName);
            Debug.Assert(buildGraphChild is Button || buildGraphChild == null, "The template part ElementDependentValueName is not an instance of Button!");
            BuildGraphElement = buildGraphChild as Button;

            // ------- DragDropTarget ------------
            var mainChartDragDropChild = GetTemplateChild(ElementMainChartDragDropName);
            Debug.Assert(mainChartDragDropChild is DataPointSeriesDragDropTarget || mainChartDragDropChild == null, "The template part ElementMainChartDragDropName is not an instance of DataPointSeriesDragDropTarget!");
            MainChartDragDropElement = mainChartDragDropChild as DataPointSeriesDragDropTarget;
            // The toolkit drag-drop target raises its own Drop event, with Microsoft.Windows event
            // types, and that is where dropped rows arrive.
            MainChartDragDropElement.Drop += new Microsoft.Windows.DragEventHandler(MainChartDragDrop_doDrop);

            // ------- Zoom Cursors ------------
            var zoomPlusCursorChild=GetTemplateChild(ElementZoomPlusCursorName);
            Debug.Assert(zoomPlusCursorChild is FrameworkElement || zoomPlusCursorChild == null, "The template part ElementZoomPlusCursorName is not an instance of FrameworkElement!");
            ZoomPlusCursorElement= zoomPlusCursorChild as FrameworkElement;

            var zoomMinusCursorChild=GetTemplateChild(ElementZoomMinusCursorName);
            Debug.Assert(zoomMinusCursorChild is FrameworkElement || zoomMinusCursorChild == null, "The template part ElementZoomMinusCursorName is not an instance of FrameworkElement!");
            ZoomMinusCursorElement = zoomMinusCursorChild as FrameworkElement;

            var zoomWindowCursorChild = GetTemplateChild(ElementZoomWindowCursorName);
            Debug.Assert(zoomWindowCursorChild is FrameworkElement || zoomWindowCursorChild == null, "The template part ElementZoomWindowCursorName is not an instance of FrameworkElement!");
            ZoomWindowCursorElement = zoomWindowCursorChild as FrameworkElement;

            // Initialize all the control components with init values
            InitInteractiveParts();            

            // Raised with null event args, after the parts are initialised, so subscribers can
            // already use the control.
            if (_controlTemplateReady != null)
                _controlTemplateReady(this, null);
            
        }

        #endregion

        void MainGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        void MainGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Positions are taken relative to the first series, cast to LineSeries, which is the pixel
        /// frame that ScaleChart and ZoomWindowChart convert into data values. ZoomPlus passes 2,
        /// halving the visible range around the click, and ZoomMinus passes 0.5, doubling it. In
        /// ZoomWindow mode a press starts a selection; a press that comes while a selection is
        /// still open, when no release ended it, closes that selection instead.
        /// </summary>
        void MainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {   
            // With no series there is no frame to measure against and no axes to change, so every
            // mode does nothing.
            if (MainChartElement.Series.Count == 0) return;

            LineSeries serie =  MainChartElement.Series[0] as LineSeries;

            switch (currentModality)
            {
                case (int)ModalityCharts.Pointer:
                    break;
                case (int)ModalityCharts.ZoomPlus:
                    ScaleChart(e.GetPosition(serie),2);
                    break;
                case (int)ModalityCharts.ZoomMinus:
                    ScaleChart(e.GetPosition(serie),0.5);
                    break;
                case (int)ModalityCharts.ZoomWindow:
                    if (noSelection)
                    {
                        if (MainChartElement.Series.Count == 0) return;
                        startPoint = e.GetPosition(serie);
                        startPointOnCanvas = e.GetPosition(MainCanvasChartElement);
                        noSelection = false;
                    }
                    else
                    {
                        noSelection = true;
                    }
                    break;
                    

                default:
                    break;
            }
        }

        /// <summary>
        /// The custom cursor follows every move. While a zoom-window drag is open, the rectangle is
        /// redrawn from the saved canvas start point to the current point.
        /// </summary>
        void MainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePoint=e.GetPosition(MainCanvasChartElement);
            MoveCursorToCurrentMousePos(mousePoint);

            if (!noSelection)
            {
                if (MainChartElement.Series.Count == 0) return;
                DrawSelection(startPointOnCanvas, mousePoint);
            }
        }

        /// <summary>
        /// The selection is closed before the series check, so a release on an empty chart still
        /// ends any open drag. The zoom itself is applied only in ZoomWindow mode.
        /// </summary>
        void MainCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            noSelection = true;

            if (MainChartElement.Series.Count == 0) return;

            if (currentModality == (int)ModalityCharts.ZoomWindow)
            {
                ZoomWindowChart(e);
            }
            

        }

        /// <summary>
        /// Places the active cursor element with its top-left corner at the mouse point, which
        /// takes effect only when the element sits in a Canvas. ZIndex 100 keeps it above the
        /// selection rectangle at 1.
        /// </summary>
        private void MoveCursorToCurrentMousePos(Point mousePosPt)
        {
            if (CurrentCursorElement == null)
                return;

            CurrentCursorElement.Visibility = Visibility.Visible;
            CurrentCursorElement.SetValue(Canvas.LeftProperty, mousePosPt.X);
            CurrentCursorElement.SetValue(Canvas.TopProperty, mousePosPt.Y);
            CurrentCursorElement.SetValue(Canvas.ZIndexProperty, 100);
        }

        /// <summary>
        /// Unwraps the drop step by step: the entry stored under the ItemDragEventArgs format name,
        /// its Data as a SelectionCollection, and then the rows. Any step that does not match ends
        /// the handler quietly, so the chart is left as it was.
        /// </summary>
        void MainChartDragDrop_doDrop(object sender, Microsoft.Windows.DragEventArgs e)
        {
            // Check the data type
            if (e.Data == null)
                return;

            object droppedData = e.Data.GetData("System.Windows.Controls.ItemDragEventArgs");
            if (droppedData == null)
                return;

            ItemDragEventArgs dragData = droppedData as ItemDragEventArgs;
            if (dragData == null)
                return;

            SelectionCollection droppedRows = dragData.Data as SelectionCollection;
            if (droppedRows == null)
                return;

            BuildGraphFromDrop(droppedRows);
            
        }

        /// <summary>
        /// Handling the right-button press keeps the platform's own context menu from opening, so
        /// that the release can show ChartContextMenu instead.
        /// </summary>
        void MainCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Opens a fresh menu at the mouse position relative to the application's root visual; when
        /// it closes, the chosen modality arrives as the sender of NotifyClosed.
        /// </summary>
        void MainCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChartContextMenu m = new ChartContextMenu();
            m.NotifyClosed+=new RoutedEventHandler((ccsender, cce)=>{
                OnChartContextMenuClosed(ccsender, cce);
            });
            m.Show(e.GetPosition(Application.Current.RootVisual));

        }

        /// <summary>
        /// The sender is unboxed to int as the new modality, so the menu must report a boxed
        /// ModalityCharts or int value. The event args are read as mouse args for the current
        /// position, and the zoom cases use them directly, so those choices need mouse event args.
        /// </summary>
        void OnChartContextMenuClosed(object action, RoutedEventArgs e)
        {
            currentModality = (int)action;

            MouseButtonEventArgs mbe = e as MouseButtonEventArgs;

            // Hiding every cursor first ensures that at most the one for the new modality is shown
            // afterwards.
            HideAllCursors();

            switch (currentModality)
            {
                case (int)ModalityCharts.Pointer:
                    MainCanvasChartElement.Cursor = Cursors.Arrow;
                    break;

                case (int)ModalityCharts.ZoomMinus:
                case (int)ModalityCharts.ZoomPlus:
                case (int)ModalityCharts.ZoomWindow:
                    // In the zoom modes the system cursor is hidden and the custom element is
                    // drawn at the mouse position instead.
                    MainCanvasChartElement.Cursor = Cursors.None;
                    MoveCursorToCurrentMousePos(mbe.GetPosition(MainCanvasChartElement));
                    break;

                default:
                    MainCanvasChartElement.Cursor = Cursors.Arrow;
                    break;
            }
        }


        void MainChart_doDrop(object sender, DragEventArgs e)
        {
        }

        void MainChart_doDragEnter(object sender, DragEventArgs e)
        {

        }

        void MainChart_doDragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void MainChartDragDropElement_Drop(object sender, DragEventArgs e)
        {

        }

        #region Chart Behavior

        /// <summary>
        /// Builds the graph from drop.
        /// </summary>
        /// <param name="droppedData">The dropped data.</param>
        private void BuildGraphFromDrop(SelectionCollection droppedData)
        {
            double value;

            // The first selected row's item type supplies the property list. The first property
            // becomes X and each later property becomes one Y series, read by index from every
            // row.
            IEnumerator<Selection> droppedDataEnumerator = droppedData.GetEnumerator();
            droppedDataEnumerator.MoveNext();
            
            PropertyInfo[] propertyInfos = droppedDataEnumerator.Current.Item.GetType().GetProperties();
            int total = propertyInfos.Count();

            // The collections of earlier drops and builds are dropped, and one is made per Y
            // property, so each of them becomes one series further down.
            _dynItemsSource.Clear();
            // One collection per Y property, so total - 1 of them; a type with a single property
            // gives no series at all.
            for (int j = 0; j < total - 1; j++)
            {
                _dynItemsSource.Add(new ObservableCollection<Pair>());
            }

            // currentX carries over across the properties of one row, so each Y in that row pairs
            // with that row's X. Example: a row with X=1, A=5 and B=7 adds (1,5) to collection 0
            // and (1,7) to collection 1.
            object currentX = Double.NaN;
            object currentY = Double.NaN;
            double maxX = Double.NaN, minX = Double.NaN, maxY = Double.NaN, minY = Double.NaN;
            foreach (Selection row in droppedData)
            {
                for (int i = 0; i < total; i++)
                {
                    object val = row.Item.GetType().GetProperties()[i].GetValue(row.Item, null);
                    if (ComparerHelper.TryConvertToDouble(val, out value))
                    {
                        if (i == 0)
                        {
                            currentX = value;
                            // NaN marks "no value yet", so the first converted value seeds both
                            // bounds, and later values widen them. The Y bounds are shared across
                            // all Y properties, so the axis covers every series.
                            minX = double.IsNaN(minX) ? value : minX;
                            minX = minX > value ? value : minX;
                            maxX = double.IsNaN(maxX) ? value : maxX;
                            maxX = maxX < value ? value : maxX;
                        }
                        else
                        {
                            currentY = value;
                            minY = double.IsNaN(minY) ? value : minY;
                            minY = minY > value ? value : minY;
                            maxY = double.IsNaN(maxY) ? value : maxY;
                            maxY = maxY < value ? value : maxY;

                            Pair p = new Pair() { First = currentX, Second = currentY };
                            _dynItemsSource[i - 1].Add(p);
                        }
                    }
                    else
                    {
                        // A value that does not convert sets currentX to NaN, whatever column it
                        // came from. A failing Y adds no point, and later Ys in the same row then
                        // pair with NaN.
                        currentX = Double.NaN;
                    }


                }

            }

            // Each axis is padded by a tenth of its span on both sides: X values from 2 to 12 span
            // 10, giving an axis from 1 to 13. When all values are equal the span is 0 and both
            // bounds equal that value.
            MainChartElement.Axes.Clear();

            double valx = Math.Abs(maxX - minX), valy=Math.Abs(maxY-minY);
            IAxis naX = new LinearAxis()
            {
                Orientation = AxisOrientation.X,
                Minimum = minX - valx / 10,
                Maximum = maxX + valx / 10,
                ShowGridLines = true

            };
            // X is added first and Y second; ScaleChart and ZoomWindowChart fetch them as Axes[0]
            // and Axes[1], so this order must hold.
            MainChartElement.Axes.Add(naX);

            IAxis naY = new LinearAxis()
            {
                Orientation = AxisOrientation.Y,
                Minimum = minY-valy/10,
                Maximum = maxY+valy/10,
                ShowGridLines = true

            };

            MainChartElement.Axes.Add(naY);

            // Clearing first makes Series[0], used by the mouse handlers, one of the new series.
            MainChartElement.Series.Clear();

            int i1 = 0;
            foreach (ObservableCollection<Pair> points in _dynItemsSource)
            {
                // The name joins the running index and a random number from 1 to 998, drawn from a
                // new Random on each pass. The title stays empty.
                Random rnd = new Random();
                int randomInt = rnd.Next(1, 999);

                LineSeries ls = new LineSeries()
                {
                    Name = "Serie" + i1.ToString() + randomInt.ToString(),
                    Title = "",
                    ItemsSource = points,
                    IndependentValueBinding = new Binding("First"),
                    DependentValueBinding = new Binding("Second")
                };

                i1++;

                MainChartElement.Series.Add(ls);

                // Sets the same title and legend title on every pass; with no Y collections the
                // loop never runs and these stay unchanged.
                MainChartElement.Title = FileDropped.GetFilename();
                MainChartElement.LegendTitle = "Legend";
            }
        }

        /// <summary>
        /// Builds one series from the two picked columns over every row after the header row. Each
        /// row adds exactly one Pair. A cell that does not convert gives NaN, and a row without one
        /// of the keys keeps the previous row's value, because currentX and currentY are not reset
        /// per row. Example: rows {a:"1", b:"4"} and {a:"2", b:"x"} with a as X and b as Y give
        /// (1,4) and (2,NaN).
        /// </summary>
        private void ShowChart()
        {
            double val;
            IEnumerable<IDictionary> tabular = FileDropped.GetData(ItemSelected);

            ListBoxItem depItem = (ListBoxItem)DependentValueElement.SelectedItem;
            // The key of the independent selection feeds X (First), and the key of the dependent
            // selection feeds Y (Second). The dependent item also supplies the series title.
            ListBoxItem indepItem = (ListBoxItem)IndependentValueElement.SelectedItem;

            // Without a selection in both pickers nothing is built and the chart keeps its current
            // content.
            if (depItem == null || indepItem == null)
                return;

            object keyDepItem = depItem.DataContext;
            object keyIndepItem = indepItem.DataContext;
            // Only line series are built, so the chosen type is read but not used further.
            string serieType = GraphTypeElement.SelectedValue.ToString();
            
            ObservableCollection<Pair> points = new ObservableCollection<Pair>();
           
            object currentX = Double.NaN, currentY = Double.NaN;
            double maxX = Double.NaN, minX=Double.NaN, maxY = Double.NaN, minY = Double.NaN;

            // Emptying the collections left by earlier builds or drops clears any series still
            // bound to them.
            foreach (var oc in _dynItemsSource)
            {
                oc.Clear();
            }

            foreach (IDictionary d in tabular.Skip(1))
            {
                foreach (DictionaryEntry item in d)
                {

                    // Both tests run for every entry, so choosing the same column in both pickers
                    // sets X and Y from the same value.
                    if (item.Key.Equals(keyIndepItem))
                    {
                        if (ComparerHelper.TryConvertToDouble(item.Value, out val))
                        {
                            currentX = val;
                            minX = double.IsNaN(minX) ? val : minX;
                            minX = minX > val ? val : minX;
                            maxX = double.IsNaN(maxX) ? val : maxX;
                            maxX = maxX < val ? val : maxX;
                        }
                        else
                        {
                            currentX = Double.NaN;
                        }
                    }

                    if (item.Key.Equals(keyDepItem))
                    {
                        if (ComparerHelper.TryConvertToDouble(item.Value, out val))
                        {
                            currentY = val;
                            minY = double.IsNaN(minY) ? val : minY;
                            minY = minY > val ? val : minY;
                            maxY = double.IsNaN(maxY) ? val : maxY;
                            maxY = maxY < val ? val : maxY;
                        }
                        else
                        {
                            currentY = Double.NaN;
                        }
                    }
                }

                points.Add(new Pair() { First = currentX, Second = currentY });

            }

            // The collection is also kept in _dynItemsSource, so a later build will clear it and a
            // later drop will let it go.
            _dynItemsSource.Add(points);

            // Same axis scheme as the drop path: a tenth of the span is added on each side, X
            // first and Y second.
            MainChartElement.Axes.Clear();

            double valx = Math.Abs(maxX - minX), valy = Math.Abs(maxY - minY);
            IAxis naX = new LinearAxis()
            {
                Orientation = AxisOrientation.X,
                Minimum = minX - valx / 10,
                Maximum = maxX + valx / 10,
                ShowGridLines = true

            };
            MainChartElement.Axes.Add(naX);

            IAxis naY = new LinearAxis()
            {
                Orientation = AxisOrientation.Y,
                Minimum = minY - valy / 10,
                Maximum = maxY + valy / 10,
                ShowGridLines = true

            };
            MainChartElement.Axes.Add(naY);


            // Add it to the chart
            LineSeries ls = new LineSeries()
            {
                Name = keyDepItem.ToString() + keyIndepItem.ToString(),
                Title = depItem.Content,
                ItemsSource = points,
                IndependentValueBinding = new Binding("First"),
                DependentValueBinding = new Binding("Second")
            };

            MainChartElement.Series.Clear();
            MainChartElement.Series.Add(ls);
            MainChartElement.Title = FileDropped.GetFilename();
            MainChartElement.LegendTitle = "Legend";

            // Attach the binding to the chart
            MainChartElement.DataContext = points;

        }

        /// <summary>
        /// Find the chart's root visual one step down from the top "ChartArea" panel
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        private FrameworkElement GetChartAreaElement(FrameworkElement child)
        {
            // Traverse the visual tree until the parent is the "ChartArea" EdgePanel
            FrameworkElement parent = (FrameworkElement)VisualTreeHelper.GetParent(child);
            // Climbs parent by parent until it meets an EdgePanel named ChartArea. Meeting any
            // Border on the way ends the search with null.
            while (!(parent is EdgePanel) || parent.Name != "ChartArea")
            {
                // Return null if the template part isn't present in the visual tree
                if (parent is Border) return null;

                parent = (FrameworkElement)VisualTreeHelper.GetParent(parent);
            }

            return parent;
        }

        /// <summary>
        /// Reorders the two corners on each axis so the rectangle always starts at its top-left,
        /// whatever the drag direction. Example: start (50,80) and end (20,100) give Left 20, Top
        /// 80, Width 30, Height 20. Point is a struct, so the swaps do not touch the caller's
        /// values.
        /// </summary>
        private void DrawSelection(Point startPt, Point endPt)
        {
            if (startPt.X > endPt.X)
            {
                double oldValueSP=startPt.X;
                startPt.X=endPt.X;
                endPt.X=oldValueSP;
            }
            if (startPt.Y > endPt.Y)
            {
                double oldValueSP = startPt.Y;
                startPt.Y = endPt.Y;
                endPt.Y = oldValueSP;
            }
            SelectionElement.SetValue(Canvas.TopProperty, startPt.Y);
            SelectionElement.SetValue(Canvas.LeftProperty, startPt.X);
            SelectionElement.SetValue(FrameworkElement.WidthProperty, endPt.X - startPt.X);
            SelectionElement.SetValue(FrameworkElement.HeightProperty, endPt.Y - startPt.Y);
            SelectionElement.Visibility = System.Windows.Visibility.Visible;
            
        }

        /// <summary>
        /// Turns the pixel ends of the drag into data values on both axes. Units per pixel is the
        /// rendered data range divided by the pixel coordinate of |ActualMaximum|, and x0 and y0
        /// are the pixels where the value 0 sits. Example for X: axis 0..100 drawn over 500 pixels
        /// gives 0.2 per pixel and x0 = 0, so a drag from 100 to 300 pixels sets the axis to
        /// 20..60.
        /// </summary>
        private void ZoomWindowChart(MouseButtonEventArgs e)
        {
            LineSeries serie = MainChartElement.Series[0] as LineSeries;
            Point mousePos = e.GetPosition(serie);
            LinearAxis axisX = MainChartElement.Axes[0] as LinearAxis;
            LinearAxis axisY = MainChartElement.Axes[1] as LinearAxis;

            double width = Math.Abs(Convert.ToDouble(axisX.ActualMaximum - axisX.ActualMinimum));
            double height = Math.Abs(Convert.ToDouble(axisY.ActualMaximum - axisY.ActualMinimum));

            double ptWidth = Math.Abs(axisX.GetPlotAreaCoordinate(Math.Abs((double)axisX.ActualMaximum)).Value);
            double ptHeight = Math.Abs(axisY.GetPlotAreaCoordinate(Math.Abs((double)axisY.ActualMaximum)).Value);

            double scaleValueX = width / ptWidth;
            double scaleValueY = height / ptHeight;

            double x0 = axisX.GetPlotAreaCoordinate(0d).Value;
            double y0 = axisY.GetPlotAreaCoordinate(0d).Value;

            axisX.Minimum = (Math.Min(startPoint.X, mousePos.X) - x0) * scaleValueX;
            axisX.Maximum = (Math.Max(startPoint.X, mousePos.X) - x0) * scaleValueX;
            // Screen Y grows downward while plot coordinates grow upward, so Y is flipped through
            // ptHeight, and the lower screen edge of the drag becomes the new minimum.
            axisY.Minimum = (ptHeight-Math.Max(startPoint.Y, mousePos.Y) - y0) * scaleValueY;
            axisY.Maximum = (ptHeight-Math.Min(startPoint.Y, mousePos.Y) - y0) * scaleValueY;
            // The rectangle is hidden once the zoom is applied; the next drag shows it again
            // through DrawSelection.
            SelectionElement.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Keeps the clicked point centred and divides the visible range by scaleFactor. The click
        /// is turned into data units with the units per pixel from Minimum and Maximum, which both
        /// build paths set. Example: X axis 0..100 over 500 pixels, factor 2, click at 250 pixels:
        /// 0.2 per pixel centres on 50, and the new range of 50 gives 25..75. Y is flipped through
        /// the pixel height of the axis maximum.
        /// </summary>
        private void ScaleChart(Point ptClicked, double scaleFactor)
        {
            LinearAxis axisX = MainChartElement.Axes[0] as LinearAxis;
            LinearAxis axisY = MainChartElement.Axes[1] as LinearAxis;

            double scaleX = (Math.Abs((double)axisX.Maximum - (double)axisX.Minimum) / scaleFactor);
            double scaleY = (Math.Abs((double)axisY.Maximum - (double)axisY.Minimum) / scaleFactor);

            double numUnitX = ((double)axisX.Maximum - (double)axisX.Minimum) / (axisX.GetPlotAreaCoordinate((double)axisX.Maximum).Value - axisX.GetPlotAreaCoordinate((double)axisX.Minimum).Value);
            double numUnitY = ((double)axisY.Maximum - (double)axisY.Minimum) / (axisY.GetPlotAreaCoordinate((double)axisY.Maximum).Value - axisY.GetPlotAreaCoordinate((double)axisY.Minimum).Value);

            double x0 = axisX.GetPlotAreaCoordinate(0d).Value;
            double y0 = axisY.GetPlotAreaCoordinate(0d).Value;
            double yMaxPlotArea = Math.Abs(axisY.GetPlotAreaCoordinate(Math.Abs(axisY.ActualMaximum.Value)).Value);

            axisX.Minimum = (ptClicked.X - x0) * numUnitX - scaleX / 2;
            axisX.Maximum = (ptClicked.X - x0) * numUnitX + scaleX / 2;
            axisY.Minimum = (yMaxPlotArea - ptClicked.Y - y0) * numUnitY - scaleY / 2;
            axisY.Maximum = (yMaxPlotArea - ptClicked.Y - y0) * numUnitY + scaleY / 2;
        }

        #endregion

        /// <summary>
        /// Finds a Line Serie by Name.
        /// </summary>
        /// <param name="serieName">Name of the serie</param>
        /// <returns>A LineSerie</returns>
        private LineSeries GetLineSerie(string serieName)
        {
            // Every series is cast to LineSeries, which holds because both build paths add only
            // line series; the first one with a matching name is returned.
            foreach (LineSeries item in MainChartElement.Series)
            {
                if (item.Name == serieName)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Only stores the source and table key. The pickers are filled from them in
        /// InitDepIndepParts when the template is applied, so this call must come first.
        /// </summary>
        public void AttachDatasource(InteractChartCommonLib.IFileDropFormat fileDropped, string itemSelected)
        {
            FileDropped = fileDropped;
            ItemSelected = itemSelected;
        }

        /// <summary>
        /// Shifts a point given relative to the first series by the canvas position of that series'
        /// origin; it only translates, with no scaling. With no series it throws ArgumentException.
        /// </summary>
        private Point FromLineSeriesToCanvasCoord(Point ptLS)
        {
            
            if (MainChartElement.Series.Count == 0) throw new ArgumentException("There are no series in the chart!");

            LineSeries serie = MainChartElement.Series[0] as LineSeries;
            Point ptZero = new Point(0, 0);
            GeneralTransform trans = serie.TransformToVisual(MainCanvasChartElement);
            Point start = trans.Transform(ptZero);

            double curX = ptLS.X + start.X;
            double curY = ptLS.Y + start.Y;

            return new Point() { X = curX, Y = curY };

        }

        #region InteractChart's Event

        void BuildGraphElement_Click(object sender, RoutedEventArgs e)
        {
            ShowChart();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Parses text into a brush object.
        /// </summary>
        /// <param name="value">The text to parse.</param>
        /// <returns>A new brush object.</returns>
        public static Brush ParseBrush(string value)
        {
            // Lets the XAML parser convert the text by loading a one-element Canvas with the text
            // as its Background, so any value the parser accepts for a Background works, such as
            // "Yellow". Text the parser rejects gives a XamlParseException and a null brush.
            try
            {
                Canvas temp = (Canvas)XamlReader.Load
                    ("<Canvas xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                    " Background=\"" + value + "\" />");
                return temp.Background;
            }
            catch (XamlParseException)
            {
                return null;
            }
        } 

        private void HideAllCursors()
        {
            // Collapses all three cursor parts, so all of them must be present in the template.
            ZoomWindowCursorElement.Visibility = Visibility.Collapsed;
            ZoomPlusCursorElement.Visibility = Visibility.Collapsed;
            ZoomMinusCursorElement.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gets the name of the sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns></returns>
        private static string GetSenderName(object sender)
        {
            // Returns the Name of the sender taken as a FrameworkElement.
            FrameworkElement element = sender as FrameworkElement;
            return element.Name;
        }

        #endregion
    }
}
