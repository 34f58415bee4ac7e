using System.Windows;

namespace DataFilesViewer
{
    /// <summary>
    /// Starts the viewer: the MainPage itself is the root visual, where Puppeteer finds it.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(Application_Startup);
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
