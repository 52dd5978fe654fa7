// Stand-in for the Silverlight browser plug-in, which can't be had here: a console program that does
// the plug-in's part and no more. It creates the app's Application, raises Startup, shows the
// RootVisual, and runs the frame loop (CompositionTarget.Rendering, DispatcherTimer ticks, and the
// callbacks that WebClient posts back through this SynchronizationContext). The user's input comes as
// lines on standard input; see README.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SilverlightHost
{
    public class Host : SynchronizationContext
    {
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        private readonly TextWriter _output;

        /// <summary>Creates the Application of the app's assembly, raises Startup and shows the RootVisual.</summary>
        public Host(string appAssembly, TextWriter output)
        {
            _output = output;
            SetSynchronizationContext(this);
            Type appType = Assembly.Load(appAssembly).GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            App = (Application)Activator.CreateInstance(appType);
            App.RaiseStartup();
            ((FrameworkElement)App.RootVisual).RaiseLoaded();
        }

        public Application App { get; private set; }

        /// <summary>The open ChildWindows, the topmost first.</summary>
        public IEnumerable<ChildWindow> Windows
        {
            get { return Plugin.Windows.AsEnumerable().Reverse().ToList(); }
        }

        public static void Main(string[] args)
        {
            Host host = new Host(args[0], Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Run(line);
            }
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which hands the callback to the thread pool,
        /// this only queues it; Wait runs it on the frame loop's thread, so a posted callback does
        /// nothing until the next wait command.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_posted)
            {
                _posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
        }

        /// <summary>Carries out one line of the user's input.</summary>
        public void Run(string line)
        {
            string[] words = line.Trim().Split(' ');
            string rest = string.Join(" ", words.Skip(1));
            object target = null;
            if (words[0] == "click" || words[0] == "select" || words[0] == "type" || words[0] == "raise")
            {
                target = Find(words[1]);
                if (target == null)
                {
                    _output.WriteLine("no element " + words[1]);
                    return;
                }
            }
            switch (words[0])
            {
                case "open":
                    Plugin.OpenAnswer = words.Skip(1).Select(path => new FileInfo(path)).ToArray();
                    break;
                case "save":
                    Plugin.SaveAnswer = rest;
                    break;
                case "click":
                    if (target is ButtonBase)
                    {
                        ((ButtonBase)target).PerformClick();
                    }
                    else
                    {
                        ((UIElement)target).RaiseEvent("MouseLeftButtonDown");
                        ((UIElement)target).RaiseEvent("MouseLeftButtonUp");
                    }
                    break;
                case "select":
                    ((Selector)target).SelectedIndex = int.Parse(words[2]);
                    break;
                case "type":
                    string text = string.Join(" ", words.Skip(2));
                    if (target is PasswordBox)
                    {
                        ((PasswordBox)target).Password = text;
                    }
                    else
                    {
                        ((TextBox)target).Text = text;
                    }
                    break;
                case "raise":
                    ((UIElement)target).RaiseEvent(words[2]);
                    break;
                case "wait":
                    Wait(int.Parse(words[1]));
                    break;
                case "show":
                    Show();
                    break;
                case "":
                    break;
                default:
                    _output.WriteLine("unknown command " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// An x:Name in an open ChildWindow (the topmost first) or in the main page, the XAML of the
        /// controls on them included; NAME/N is the N-th child of the named panel.
        /// </summary>
        public object Find(string path)
        {
            string[] parts = path.Split('/');
            object found = null;
            foreach (Dictionary<string, object> scope in Roots().SelectMany(Scopes))
            {
                if (found == null)
                {
                    scope.TryGetValue(parts[0], out found);
                }
            }
            return found != null && parts.Length > 1 ? ((Panel)found).Children[int.Parse(parts[1])] : found;
        }

        /// <summary>Runs the frame loop, about 60 frames a second, for that long.</summary>
        public void Wait(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                KeyValuePair<SendOrPostCallback, object>[] posted;
                lock (_posted)
                {
                    posted = _posted.ToArray();
                    _posted.Clear();
                }
                foreach (KeyValuePair<SendOrPostCallback, object> callback in posted)
                {
                    callback.Key(callback.Value);
                }
                Plugin.Frame();
                Thread.Sleep(16);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
        }

        private IEnumerable<FrameworkElement> Roots()
        {
            return Windows.Cast<FrameworkElement>().Concat(new[] { (FrameworkElement)App.RootVisual });
        }

        private static IEnumerable<Dictionary<string, object>> Scopes(UIElement element)
        {
            FrameworkElement fe = element as FrameworkElement;
            IEnumerable<Dictionary<string, object>> own = fe != null && fe.NameScope != null ? new[] { fe.NameScope } : Enumerable.Empty<Dictionary<string, object>>();
            return own.Concat(element.LogicalChildren.SelectMany(Scopes));
        }

        private void Show()
        {
            foreach (FrameworkElement root in Roots())
            {
                ChildWindow window = root as ChildWindow;
                _output.WriteLine(window != null ? "window " + root.GetType().Name + " \"" + window.Title + "\"" : "page " + root.GetType().Name);
                foreach (KeyValuePair<string, object> named in Scopes(root).SelectMany(s => s))
                {
                    _output.WriteLine("  " + named.Key + " " + State(named.Value));
                }
            }
            foreach (string navigation in Plugin.Navigations)
            {
                _output.WriteLine("navigated to " + navigation);
            }
        }

        private static string State(object element)
        {
            List<string> parts = new List<string> { element.GetType().Name };
            if (element is UIElement && ((UIElement)element).Visibility == Visibility.Collapsed)
            {
                parts.Add("collapsed");
            }
            if (element is TextBox)
            {
                parts.Add("text=\"" + ((TextBox)element).Text + "\"");
            }
            if (element is TextBlock)
            {
                parts.Add("text=\"" + ((TextBlock)element).Text + "\"");
            }
            if (element is PasswordBox)
            {
                parts.Add("password=" + new string('*', ((PasswordBox)element).Password.Length));
            }
            if (element is ToggleButton)
            {
                parts.Add("checked=" + ((ToggleButton)element).IsChecked);
            }
            if (element is Selector)
            {
                Selector selector = (Selector)element;
                IEnumerable<object> items = selector.ItemList.Select(i => selector.DisplayMemberPath == null ? i : i.GetType().GetProperty(selector.DisplayMemberPath).GetValue(i));
                parts.Add("selected=" + selector.SelectedIndex + " items=[" + string.Join(" | ", items) + "]");
            }
            if (element is Image && ((Image)element).Source is BitmapSource)
            {
                BitmapSource source = (BitmapSource)((Image)element).Source;
                parts.Add("source=" + source.PixelWidth + "x" + source.PixelHeight + (source._pixels.Length > 0 ? " first pixel #" + source._pixels[0].ToString("X8") : ""));
            }
            if (element is PlaneProjection)
            {
                parts.Add("rotationX=" + ((PlaneProjection)element).RotationX + " rotationY=" + ((PlaneProjection)element).RotationY);
            }
            if (element is Popup)
            {
                parts.Add("open=" + ((Popup)element).IsOpen);
            }
            if (element is WebBrowser)
            {
                parts.Add("source=" + ((WebBrowser)element).Source);
            }
            if (element is Border && ((Border)element).Background is SolidColorBrush)
            {
                parts.Add("background=" + ((SolidColorBrush)((Border)element).Background).Color);
            }
            return string.Join(" ", parts);
        }
    }
}
