using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Resources ;
using System.Windows.Controls.Primitives;

using System.Windows.Browser;


namespace GifImageCube
{
    public partial class Advertisement : ChildWindow
    {
        public bool _isCanClose = true;
        public bool _bForeverNotClose = false;
        private DispatcherTimer _timer = new DispatcherTimer();
        MainPage _main;
        private Rect rect = new Rect(47,30,0,0);

        bool _bIsClickAdver = false;
        bool _bIsMouseEnter = false;

        /// <summary>
        /// iscanClose is stored as _bForeverNotClose. uc must be a MainPage or the cast throws.
        /// </summary>
        public Advertisement(bool iscanClose,UserControl uc)
        {
            InitializeComponent();
            
            _bForeverNotClose = iscanClose;
            _main = (MainPage)uc;

            
            // One-second, one-shot delay: the tick stops the timer before setting DialogResult,
            // which starts closing.
            _timer.Interval = new TimeSpan(0, 0, 0, 1);
            _timer.Tick += new EventHandler(_timer_Tick);
        }
        void _timer_Tick(object sender, EventArgs args)
        {
            _timer.Stop();
            DialogResult = true;
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_bForeverNotClose)
                e.Cancel = true;
            // Closing proceeds only after the ad was clicked and is cancelled otherwise. When it
            // proceeds, the main page's browsers are shown again.
            if (_bIsClickAdver == false)
            {

                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
                _main.webBrowser1.Visibility = Visibility.Visible;
                _main.webBrowser2.Visibility = Visibility.Visible;
            }
            
            
        }

        private void webBrowser1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            rect.Width = e.NewSize.Width;
            rect.Height = e.NewSize.Height;
            
        }


        /// <summary>
        /// A focus counts as an ad click only after the overlay was entered.
        /// </summary>
        private void webBrowser1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_bIsMouseEnter)
            {
                _bIsClickAdver = true;
                _timer.Start();
            }
        }

        /// <summary>
        /// Losing focus before the timer fires makes that close get cancelled.
        /// </summary>
        private void webBrowser1_LostFocus(object sender, RoutedEventArgs e)
        {
            _bIsClickAdver = false;
        }

        /// <summary>
        /// With _bForeverNotClose set, the overlay stays. Otherwise focus moves to button1 so a
        /// later click gives webBrowser1 a fresh GotFocus, and collapsing the overlay exposes the
        /// browser.
        /// </summary>
        private void rectangle1_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_bForeverNotClose) return;


            button1.Focus();

            _bIsMouseEnter = true;
            ((Rectangle)sender).Visibility = Visibility.Collapsed ; 
        }

        private void ChildWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

    }
}
