using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace InteractChartLib.Controls
{
    /// <summary>
    /// Base of the chart's pop-up dialogs: a popup over the whole application whose transparent
    /// canvas holds the content at the point it is shown at, so a click beside the content can
    /// be told from a click on it.
    /// </summary>
    public abstract class Dialog
    {
        #region Class attributes

        // attributes for storing UI elements:
        internal Popup _elementPopup;
        internal Canvas _elementCanvas;

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the dialog with the content's top left corner at the given point of the root
        /// visual.
        /// </summary>
        public void Show(Point position)
        {
            FrameworkElement rootVisual = Application.Current.RootVisual as FrameworkElement;

            FrameworkElement content = GetContent();
            content.SetValue(Canvas.LeftProperty, position.X);
            content.SetValue(Canvas.TopProperty, position.Y);

            _elementCanvas = new Canvas()
            {
                Width = rootVisual.ActualWidth,
                Height = rootVisual.ActualHeight,
                Background = new SolidColorBrush(Colors.Transparent)
            };
            _elementCanvas.Children.Add(content);
            _elementCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(Canvas_MouseLeftButtonDown);

            _elementPopup = new Popup() { Child = _elementCanvas };
            _elementPopup.IsOpen = true;
        }

        public void Close()
        {
            if (_elementPopup != null) _elementPopup.IsOpen = false;
        }

        #endregion

        #region Members for the dialogs

        protected abstract FrameworkElement GetContent();

        protected virtual void OnClickOutside()
        {
        }

        #endregion

        #region Event management

        /// <summary>
        /// Clicks on the content bubble up to the canvas too; only one on the canvas itself is
        /// outside the content.
        /// </summary>
        void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == _elementCanvas) OnClickOutside();
        }

        #endregion
    }
}
