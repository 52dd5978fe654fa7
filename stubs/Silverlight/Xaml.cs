// Stand-in for Silverlight's XAML parser (see Windows.cs): builds the element tree of a component from
// the .xaml embedded in its assembly. XAML of pure layout and look that nothing reads (no such property
// here) is passed over.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Namespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Shapes" };

        /// <summary>resourceLocator is "/Assembly;component/Path.xaml".</summary>
        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + 11);
            XElement root;
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                root = XDocument.Load(stream).Root;
            }
            Dictionary<string, object> scope = new Dictionary<string, object>();
            if (component is FrameworkElement)
            {
                ((FrameworkElement)component).NameScope = scope;
            }
            Apply(component, root, component, scope);
        }

        private static object Create(XElement element, object component, Dictionary<string, object> scope)
        {
            object created = Activator.CreateInstance(Resolve(element.Name));
            Apply(created, element, component, scope);
            return created;
        }

        private static void Apply(object target, XElement element, object component, Dictionary<string, object> scope)
        {
            Type type = target.GetType();
            // An attribute that matches no property, event or attached property is passed over
            // here, while Silverlight's parser throws a XamlParseException.
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                string value = attribute.Value;
                int dot = name.IndexOf('.');
                PropertyInfo property = type.GetProperty(name);
                EventInfo eventInfo = type.GetEvent(name);
                // Only x:Name enters the name scope here; Silverlight also registers an element
                // named by a plain Name attribute.
                if (attribute.Name.Namespace == Xaml)
                {
                    if (name == "Name")
                    {
                        scope[value] = target;
                        if (target is FrameworkElement)
                        {
                            ((FrameworkElement)target).Name = value;
                        }
                    }
                }
                else if (dot > 0)
                {
                    string ns = attribute.Name.NamespaceName.Length > 0 ? attribute.Name.NamespaceName : Presentation;
                    DependencyProperty dp = FindProperty(Resolve(XName.Get(name.Substring(0, dot), ns)), name.Substring(dot + 1));
                    if (dp != null)
                    {
                        ((DependencyObject)target).SetValue(dp, Convert(value, dp.PropertyType));
                    }
                }
                else if (eventInfo != null)
                {
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, value));
                }
                else if (property != null && value.StartsWith("{Binding"))
                {
                    ((FrameworkElement)target).SetBinding(FindProperty(type, name), ParseBinding(value));
                }
                else if (property != null)
                {
                    property.SetValue(target, Convert(value, property.PropertyType));
                }
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, component, scope));
                    continue;
                }
                PropertyInfo property = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                XElement value = child.Elements().FirstOrDefault();
                if (property != null && value != null)
                {
                    property.SetValue(target, Create(value, component, scope));
                }
            }
        }

        private static void AddContent(object target, object content)
        {
            if (target is Panel)
            {
                ((Panel)target).Children.Add((UIElement)content);
            }
            else if (target is Border)
            {
                ((Border)target).Child = (UIElement)content;
            }
            else if (target is Popup)
            {
                ((Popup)target).Child = (UIElement)content;
            }
            else if (target is UserControl)
            {
                ((UserControl)target).Content = (UIElement)content;
            }
            else if (target is ContentControl)
            {
                ((ContentControl)target).Content = content;
            }
            else if (target is ItemsControl)
            {
                ((ItemsControl)target).Items.Add(content);
            }
        }

        private static Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring(14).Split(';');
                string fullName = parts[0] + "." + name.LocalName;
                try
                {
                    Type type = parts.Length > 1 ? Assembly.Load(parts[1].Substring(parts[1].IndexOf('=') + 1)).GetType(fullName) : null;
                    if (type != null)
                    {
                        return type;
                    }
                }
                catch (IOException)
                {
                }
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).First(t => t != null);
            }
            return Namespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name.LocalName)).First(t => t != null);
        }

        private static DependencyProperty FindProperty(Type owner, string name)
        {
            FieldInfo field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field == null ? null : (DependencyProperty)field.GetValue(null);
        }

        /// <summary>"{Binding Path, Mode=TwoWay}" or "{Binding Path=Path}".</summary>
        private static Binding ParseBinding(string value)
        {
            Binding binding = new Binding(null);
            // Every part other than Mode= is taken as the path, so a Converter or other setting
            // becomes the path here; Silverlight's binding markup accepts them.
            foreach (string part in value.Trim('{', '}').Substring(7).Split(',').Select(p => p.Trim()))
            {
                if (part.StartsWith("Mode="))
                {
                    binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), part.Substring(5));
                }
                else
                {
                    binding.Path = part.StartsWith("Path=") ? part.Substring(5) : part;
                }
            }
            return binding;
        }

        private static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(Color) || type == typeof(Brush))
            {
                Color color = value.StartsWith("#")
                    ? Color.FromArgb(value.Length == 9 ? byte.Parse(value.Substring(1, 2), NumberStyles.HexNumber) : (byte)255, byte.Parse(value.Substring(value.Length - 6, 2), NumberStyles.HexNumber), byte.Parse(value.Substring(value.Length - 4, 2), NumberStyles.HexNumber), byte.Parse(value.Substring(value.Length - 2, 2), NumberStyles.HexNumber))
                    : (Color)typeof(Colors).GetProperty(value).GetValue(null);
                return type == typeof(Color) ? (object)color : new SolidColorBrush(color);
            }
            if (type == typeof(Cursor))
            {
                return typeof(Cursors).GetProperty(value).GetValue(null);
            }
            if (type == typeof(Uri))
            {
                return new Uri(value, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(bool) || type == typeof(int))
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            double[] numbers = value.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Thickness))
            {
                // Only one or four numbers are handled here; Silverlight also accepts two, as
                // left-and-right then top-and-bottom.
                return numbers.Length == 1 ? new Thickness(numbers[0]) : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (type == typeof(Point))
            {
                return new Point(numbers[0], numbers[1]);
            }
            return numbers[0];
        }
    }
}
