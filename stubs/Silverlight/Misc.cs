// Stand-in for Silverlight's input, threading and browser types (see Windows.cs); the namespaces that
// the program only imports hold one type each.

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public sealed class Cursor
    {
    }

    public static class Cursors
    {
        private static readonly Cursor _hand = new Cursor();

        public static Cursor Hand { get { return _hand; } }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Ticks from the host's frame loop.</summary>
    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;
        internal DateTime Due { get; private set; }

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (!Plugin.Timers.Contains(this))
            {
                Plugin.Timers.Add(this);
            }
        }

        public void Stop()
        {
            Plugin.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Due = DateTime.UtcNow + Interval;
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window { get { return _window; } }
    }

    /// <summary>Records each navigation for the host to show.</summary>
    public class HtmlWindow
    {
        /// <summary>
        /// Navigate only records the address here, while Silverlight's opens it in the named
        /// target.
        /// </summary>
        public void Navigate(Uri navigateToUri, string target)
        {
            Plugin.Navigations.Add(navigateToUri + " in " + target);
        }
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}
