// Stand-in for Silverlight's controls (see Windows.cs): plain objects that raise their events as
// Silverlight does.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item);
        }
    }

    public class ItemCollection : Collection<object>
    {
    }

    public class Control : FrameworkElement
    {
        /// <summary>
        /// Focus always answers true in this stub and moves no focus. In Silverlight it gives false
        /// when the control cannot take focus.
        /// </summary>
        public bool Focus()
        {
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnlyChild = value as UIElement;
            }
        }
    }

    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return OnlyChild; }
            set { OnlyChild = value; }
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public Brush Background { get; set; }
        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static int GetZIndex(UIElement element)
        {
            return (int)element.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }
    }

    public class Border : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        public UIElement Child
        {
            get { return OnlyChild; }
            set { OnlyChild = value; }
        }
    }

    public class Image : FrameworkElement
    {
        public Image()
        {
            Stretch = Stretch.Uniform;
        }

        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = "";
        }

        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            Text = "";
        }

        public string Text { get; set; }
    }

    public class PasswordBox : Control
    {
        public PasswordBox()
        {
            Password = "";
        }

        public string Password { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
            {
                HtmlPage.Window.Navigate(NavigateUri, TargetName);
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), null);

        public ItemsControl()
        {
            Items = new ItemCollection();
        }

        public ItemCollection Items { get; private set; }
        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The items shown: ItemsSource's when it is set, else Items.</summary>
        internal List<object> ItemList
        {
            get { return (ItemsSource ?? Items).Cast<object>().ToList(); }
        }
    }

    public class ComboBox : Selector
    {
    }

    public class ListBox : Selector
    {
    }

    public class WebBrowser : FrameworkElement
    {
        public Uri Source { get; set; }

        public void Navigate(Uri source)
        {
            Source = source;
        }
    }

    public class ChildWindow : ContentControl
    {
        private bool? _dialogResult;

        public object Title { get; set; }
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        public void Show()
        {
            Plugin.Windows.Add(this);
            RaiseLoaded();
        }

        public void Close()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnClosing(e);
            if (!e.Cancel && Plugin.Windows.Remove(this) && Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            if (Closing != null)
            {
                Closing(this, e);
            }
        }
    }

    /// <summary>Answers with the files that the host was told to open; cancelled when it was told none.</summary>
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool Multiselect { get; set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        /// <summary>
        /// This stub shows no dialog and accepts any caller. Silverlight throws when ShowDialog is
        /// not called from a user action.
        /// </summary>
        public bool? ShowDialog()
        {
            Files = Plugin.OpenAnswer;
            Plugin.OpenAnswer = null;
            return Files != null;
        }
    }

    /// <summary>Answers with the path that the host was told to save to; cancelled when it was told none.</summary>
    public class SaveFileDialog
    {
        private string _path;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        public bool? ShowDialog()
        {
            _path = Plugin.SaveAnswer;
            Plugin.SaveAnswer = null;
            return _path != null;
        }

        public Stream OpenFile()
        {
            return new FileStream(_path, FileMode.Create, FileAccess.ReadWrite);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }

        internal void PerformClick()
        {
            OnClick();
        }
    }

    public class ToggleButton : ButtonBase
    {
        public ToggleButton()
        {
            IsChecked = false;
        }

        public bool? IsChecked { get; set; }

        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class Selector : ItemsControl
    {
        private int _selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value != _selectedIndex)
                {
                    object removed = SelectedItem;
                    _selectedIndex = value;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionChangedEventArgs(new[] { removed }, new[] { SelectedItem }));
                    }
                }
            }
        }

        public object SelectedItem
        {
            get
            {
                List<object> items = ItemList;
                return _selectedIndex >= 0 && _selectedIndex < items.Count ? items[_selectedIndex] : null;
            }
        }
    }

    public class Popup : FrameworkElement
    {
        /// <summary>
        /// IsOpen only stores the flag here. In Silverlight, setting it to true shows the popup.
        /// </summary>
        public bool IsOpen { get; set; }

        public UIElement Child
        {
            get { return OnlyChild; }
            set { OnlyChild = value; }
        }
    }
}
