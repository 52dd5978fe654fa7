// Stand-in for the Silverlight framework (System.Windows and the namespaces below it), which can't be
// had here. It holds only the types and members that this program's files call, with plain behaviour:
// dependency properties, controls that raise their events as Silverlight does, bindings, the XAML
// loader (Xaml.cs) and a flat renderer for WriteableBitmap (Media.cs). The plug-in's part (start,
// frame loop, input) is stubs/SilverlightHost's.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        internal PropertyChangedCallback Callback { get; private set; }
    }

    public class DependencyProperty
    {
        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { PropertyType = propertyType, Metadata = typeMetadata ?? new PropertyMetadata(null) };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
        }

        /// <summary>
        /// The value is stored without checking it against the registered property type;
        /// Silverlight throws an ArgumentException for a value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            _values[dp] = value;
            if (!Equals(oldValue, value))
            {
                if (dp.Metadata.Callback != null)
                {
                    dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs { OldValue = oldValue, NewValue = value });
                }
                OnValueChanged(dp, value);
            }
        }

        internal virtual void OnValueChanged(DependencyProperty dp, object value)
        {
        }
    }

    public class UIElement : DependencyObject
    {
        /// <summary>
        /// Unlike Silverlight, where Visibility is a dependency property, here it is a plain
        /// property, so it cannot be bound.
        /// </summary>
        public Visibility Visibility { get; set; }
        public Projection Projection { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }

        public event MouseEventHandler MouseEnter;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal virtual IEnumerable<UIElement> LogicalChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        /// <summary>Raises the named event as the user's input would, with empty arguments.</summary>
        internal void RaiseEvent(string eventName)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    Delegate handler = (Delegate)field.GetValue(this);
                    if (handler != null)
                    {
                        Type argsType = field.FieldType.GetMethod("Invoke").GetParameters()[1].ParameterType;
                        handler.DynamicInvoke(this, Activator.CreateInstance(argsType));
                    }
                    return;
                }
            }
            throw new ArgumentException(GetType().Name + " has no event " + eventName);
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        private UIElement _onlyChild;
        private INotifyPropertyChanged _bindingSource;
        private bool _isUpdatingTarget;
        private readonly List<KeyValuePair<DependencyProperty, Binding>> _bindings = new List<KeyValuePair<DependencyProperty, Binding>>();

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public string Name { get; set; }
        public Thickness Margin { get; set; }
        public Cursor Cursor { get; set; }
        public DependencyObject Parent { get; private set; }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        /// <summary>The one child of a Border, Popup, UserControl or ContentControl.</summary>
        internal UIElement OnlyChild
        {
            get { return _onlyChild; }
            set
            {
                _onlyChild = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return OnlyChild != null ? new[] { OnlyChild } : base.LogicalChildren; }
        }

        /// <summary>The names that this element's XAML gave, when it was loaded from XAML.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public object DataContext
        {
            get { return _dataContext ?? (Parent is FrameworkElement ? ((FrameworkElement)Parent).DataContext : null); }
            set
            {
                _dataContext = value;
                RefreshBindings();
            }
        }

        /// <summary>
        /// Only an element loaded from XAML has a NameScope, so in this stub FindName on any other
        /// element gives null, while Silverlight searches the namescope the element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            object found = null;
            if (NameScope != null)
            {
                NameScope.TryGetValue(name, out found);
            }
            return found;
        }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            _bindings.Add(new KeyValuePair<DependencyProperty, Binding>(dp, binding));
            RefreshBindings();
        }

        internal void Adopt(UIElement child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                element.Parent = this;
                element.RefreshBindings();
            }
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>().ToList())
            {
                child.RaiseLoaded();
            }
        }

        private void RefreshBindings()
        {
            if (_bindings.Count > 0)
            {
                if (_bindingSource != null)
                {
                    _bindingSource.PropertyChanged -= BindingSource_PropertyChanged;
                }
                _bindingSource = DataContext as INotifyPropertyChanged;
                if (_bindingSource != null)
                {
                    _bindingSource.PropertyChanged += BindingSource_PropertyChanged;
                }
                foreach (KeyValuePair<DependencyProperty, Binding> binding in _bindings)
                {
                    UpdateTarget(binding.Key, binding.Value);
                }
            }
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>())
            {
                child.RefreshBindings();
            }
        }

        private void BindingSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A OneTime binding is refreshed here like a OneWay one, while Silverlight sets a
            // OneTime target once and ignores later changes.
            foreach (KeyValuePair<DependencyProperty, Binding> binding in _bindings.Where(b => b.Value.Path == e.PropertyName))
            {
                UpdateTarget(binding.Key, binding.Value);
            }
        }

        private void UpdateTarget(DependencyProperty dp, Binding binding)
        {
            object source = DataContext;
            PropertyInfo property = source == null ? null : source.GetType().GetProperty(binding.Path);
            if (property != null)
            {
                _isUpdatingTarget = true;
                SetValue(dp, property.GetValue(source));
                _isUpdatingTarget = false;
            }
        }

        internal override void OnValueChanged(DependencyProperty dp, object value)
        {
            object source = DataContext;
            foreach (KeyValuePair<DependencyProperty, Binding> binding in _bindings)
            {
                // A TwoWay binding writes back on every change of the target; Silverlight's
                // TextBox.Text writes back only when the box loses focus.
                if (!_isUpdatingTarget && source != null && binding.Key == dp && binding.Value.Mode == BindingMode.TwoWay)
                {
                    source.GetType().GetProperty(binding.Value.Path).SetValue(source, value);
                }
            }
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Plugin.Reset();
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }
    }

    /// <summary>
    /// What the plug-in holds for the app: the frame loop's handlers and timers, the open windows, the
    /// navigations, and the answers that the next file dialogs give. The host fills and drives it.
    /// </summary>
    internal static class Plugin
    {
        internal static EventHandler Rendering;
        internal static List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal static List<ChildWindow> Windows = new List<ChildWindow>();
        internal static List<string> Navigations = new List<string>();
        internal static FileInfo[] OpenAnswer;
        internal static string SaveAnswer;

        internal static void Reset()
        {
            Rendering = null;
            Timers.Clear();
            Windows.Clear();
            Navigations.Clear();
            OpenAnswer = null;
            SaveAnswer = null;
        }

        /// <summary>One frame: CompositionTarget.Rendering, then the timers that are due.</summary>
        internal static void Frame()
        {
            if (Rendering != null)
            {
                Rendering(null, EventArgs.Empty);
            }
            foreach (DispatcherTimer timer in Timers.Where(t => t.Due <= DateTime.UtcNow).ToList())
            {
                timer.RaiseTick();
            }
        }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay,
        OneTime,
        TwoWay
    }

    public class Binding
    {
        public Binding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
        public BindingMode Mode { get; set; }
    }
}
