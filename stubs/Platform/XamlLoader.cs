// Stands in for the phone: Silverlight's XAML reader, building an element tree from embedded XAML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    internal static class XamlLoader
    {
        private static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] defaultNamespaces = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows" };

        // The XAML of "/Assembly;component/Path.xaml", embedded under its path.
        internal static XElement Read(Assembly assembly, string path)
        {
            path = path.Split('?')[0].TrimStart('/');
            if (path.Contains(";component/"))
                path = path.Substring(path.IndexOf(";component/") + 11);
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new InvalidOperationException("no XAML at /" + path);
                return XDocument.Load(stream).Root;
            }
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            XElement root = Read(component.GetType().Assembly, resourceLocator.OriginalString);
            var names = new Dictionary<string, object>();
            if (component is FrameworkElement element)
                element.NameScope = names;
            Fill(component, root, component, names);
        }

        private static void Fill(object target, XElement element, object root, Dictionary<string, object> names)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == x + "Class")
                    continue;
                if (attribute.Name == x + "Name")
                {
                    names[attribute.Value] = target;
                    if (target is FrameworkElement named)
                        named.Name = attribute.Value;
                    continue;
                }
                // Attached properties such as Grid.Row and attributes in any other namespace are
                // dropped here, while Silverlight's reader applies them.
                if (attribute.Name.NamespaceName != "" || attribute.Name.LocalName.Contains('.'))
                    continue;
                Set(target, attribute.Name.LocalName, attribute.Value, root);
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName.Split('.')[1]);
                    if (property == null)
                        continue;
                    foreach (XElement item in child.Elements())
                    {
                        object value = Create(item, root, names);
                        if (property.GetValue(target) is IList list)
                            list.Add(value);
                        else
                            property.SetValue(target, value);
                    }
                }
                else
                    AddContent(target, Create(child, root, names));
            }
        }

        private static object Create(XElement element, object root, Dictionary<string, object> names)
        {
            object created = Activator.CreateInstance(TypeOf(element.Name));
            Fill(created, element, root, names);
            return created;
        }

        private static Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring(14).Split(';')[0] + "." + name.LocalName }
                : defaultNamespaces.Select(n => n + "." + name.LocalName);
            foreach (string candidate in candidates)
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(candidate);
                    if (type != null)
                        return type;
                }
            throw new InvalidOperationException("unknown XAML element " + name);
        }

        internal static void AddContent(object parent, object child)
        {
            if (parent is Panel panel)
                panel.Children.Add((UIElement)child);
            else if (parent is ItemsControl items)
                items.Items.Add(child);
            else if (parent is ContentControl content)
                content.Content = child;
            else if (parent is UserControl user)
                user.Content = (UIElement)child;
            else if (parent is Popup popup)
                popup.Child = (UIElement)child;
            else if (parent is ApplicationBar bar)
                bar.Buttons.Add(child);
        }

        // Events go to the root's handler of that name; attributes the type lacks are passed over.
        private static void Set(object target, string name, string text, object root)
        {
            EventInfo evt = target.GetType().GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null || !property.CanWrite)
                return;
            object value = Convert(text, property.PropertyType);
            if (value != null && property.PropertyType.IsInstanceOfType(value))
                property.SetValue(target, value);
        }

        private static object Convert(string text, Type type)
        {
            if (text.StartsWith("{StaticResource "))
            {
                object resource;
                // A resource is looked up only in Application.Current.Resources, not in the
                // element tree; a missing key gives null, so Set leaves the property unset, where
                // Silverlight's reader fails on an unresolved StaticResource.
                Application.Current.Resources.TryGetValue(text.Substring(16).TrimEnd('}').Trim(), out resource);
                return resource;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type == typeof(double))
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int))
                return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Thickness))
            {
                double[] n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
                return text == "Auto" ? new GridLength(0, false, true) : text.EndsWith("*")
                    ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), true, false)
                    : new GridLength(double.Parse(text, CultureInfo.InvariantCulture), false, false);
            if (type == typeof(Brush) || type == typeof(Color))
            {
                // Only color names defined on Colors are read here; Silverlight's reader also
                // accepts hex color text beginning with #.
                Color color = (Color)typeof(Colors).GetProperty(text).GetValue(null);
                return type == typeof(Color) ? (object)color : new SolidColorBrush(color);
            }
            // Any type with no case above gives null, so Set leaves that property unset, where
            // Silverlight's reader would convert the text through the type's converter.
            return null;
        }
    }
}
