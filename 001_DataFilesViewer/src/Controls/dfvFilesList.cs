/*
 * Templated control that lists dropped files in a TreeView, with each file as a root node whose
 * children are the file's sub-items. Drops on the tree are passed on through DoDrop. Selection
 * changes are reported through SelectionChanged, with the owning file's name as the sender.
 * AddItems adds one root per file name and skips names that are already present, so callers can
 * pass the same files again without creating duplicates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace DataFilesViewer.Controls
{
    /// <summary>
    /// Declares the tree part the template must supply under ElementMainTreeViewName.
    /// </summary>
    [TemplatePart(Name = ElementMainTreeViewName, Type = typeof(System.Windows.Controls.TreeView))]
    public class dfvFilesList : Control, IdfvControl
    {
        #region Class attributes

        //String representing reference to the UI element:
        internal const String ElementMainTreeViewName = "MainTreeViewElement";

        // attributes for storing UI elements:
        internal TreeView _elementMainTreeView;

        #endregion

        #region Public Events

        public event EventHandler TemplateApplied;
        public event RoutedEventHandler DoDrop;
        public event RoutedEventHandler SelectionChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the reference to the generic style
        /// </summary>
        public dfvFilesList()
        {
            DefaultStyleKey = typeof(dfvFilesList);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Public, so callers can reach the tree's items directly. OnApplyTemplate assigns it, and
        /// it stays null until then.
        /// </summary>
        public TreeView MainTreeViewElement
        {
            get { return _elementMainTreeView; }
            set { _elementMainTreeView = value; }
        }

        #endregion
        
        #region Public Methods

        public override void OnApplyTemplate()
        {
            // Connecting Controls with UI elements in the Control Template:
            base.OnApplyTemplate();
            var tempTreeview = GetTemplateChild(ElementMainTreeViewName);
            System.Diagnostics.Debug.Assert(tempTreeview is System.Windows.Controls.TreeView || tempTreeview == null, "The template part ElementMainTreeViewName is not an instance of TreeView!");
            MainTreeViewElement = tempTreeview as TreeView;

            // The tree's own events are translated into this control's DoDrop and SelectionChanged
            // events.
            MainTreeViewElement.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(OnMainTreeViewElementSelectionChanged);
            MainTreeViewElement.Drop += MainTreeView_doDrop;
            MainTreeViewElement.DragEnter += MainTreeView_doDragEnter;
            MainTreeViewElement.DragLeave += MainTreeView_doDragLeave;
        }

        #endregion

        #region Event Management

        #region Event management - TreeView

        /// <summary>
        /// Whichever node is chosen, the event reports the file name. Selecting child "Sheet1"
        /// under root "book.xlsx" gives "book.xlsx" through the parent, and selecting the root
        /// itself also gives "book.xlsx". The string is passed as the sender, and the subscriber
        /// casts it back to a string.
        /// </summary>
        void OnMainTreeViewElementSelectionChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // extracting the treeview and selected item:
            TreeView currentMainTreeView = sender as TreeView;
            TreeViewItem selectedItem = currentMainTreeView.SelectedItem as TreeViewItem;
            string stringSelected = selectedItem.Header.ToString();

            // check if it has a parent:
            TreeViewItem parent = selectedItem.Parent as TreeViewItem;
            if (parent != null) stringSelected = parent.Header.ToString();

            // call the event with these arguments:
            SelectionChanged(stringSelected, e);
        }

        void MainTreeView_doDrop(object sender, DragEventArgs e)
        {
            // The null check lets a drop go through without error when no one has subscribed.
            if (DoDrop != null)
            {
                // Forwards the tree as the sender along with the original drag arguments, so the
                // handler can read the dropped data.
                DoDrop(sender, e);
            }
        }

        void MainTreeView_doDragEnter(object sender, DragEventArgs e)
        {
        }

        void MainTreeView_doDragLeave(object sender, DragEventArgs e)
        {
            // Marking DragLeave handled keeps it from bubbling on to parent elements.
            e.Handled = true;
        }

        #endregion

        #region Methods that serve Puppeteer in order to display the data

        /// <summary>
        /// Adds one root named rootName with a child per name. A null list is ignored. If a root
        /// with the same header already exists, the whole call returns, so that root's children are
        /// never merged or refreshed. For example, "book.xlsx" with ["Sheet1","Sheet2"] gives one
        /// root with two children, and calling again with "book.xlsx" adds nothing.
        /// </summary>
        public void AddItems(List<string> listNames, string rootName)
        {
            if (listNames == null) return;

            // checking if there is a root already:
            foreach (TreeViewItem item in this.MainTreeViewElement.Items)
            {
                // Compares on the header's string form, because headers are stored as objects.
                if (item.Header.ToString() == rootName) return;
            }
            
            // create a root element:
            TreeViewItem rootItem = new TreeViewItem();
            rootItem.Header = rootName;
            foreach (string s in listNames)
            {
                rootItem.Items.Add(new TreeViewItem() { Header = s });
            }
            // The root is attached only after all its children are built.
            this.MainTreeViewElement.Items.Add(rootItem);
            
        }


        #endregion

        #endregion
        
    }
}
