using System.Windows;
using GifImageCube.Resources;

namespace GifImageCube
{
    public partial class App : Application
    {
        public Strings _ResourcesStrins = new Strings();

        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Silverlight lets RootVisual be set only once, so MainPage stays the page for the
            // app's whole life.
            this.RootVisual = new MainPage();
        }
    }
}
