// Stand-in for the Windows Phone SDK: the XAML reader that builds a page's or the app's elements at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Imaging" };

        /// <summary>
        /// The XAML embedded in the app under its path, e.g. "MainPage.xaml"; FileNotFoundException when there is none.
        /// </summary>
        internal static XElement ReadResource(Assembly assembly, string path)
        {
            Stream stream = assembly.GetManifestResourceStream(path);
            if (stream == null)
            {
                throw new FileNotFoundException("No XAML in the app at " + path, path);
            }
            using (stream)
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// Sets the root element's attributes on the component and builds its content, with names and events
        /// resolved against the component.
        /// </summary>
        internal static void Load(object component, XElement xaml)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            if (component is FrameworkElement)
            {
                ((FrameworkElement)component).NameScope = names;
            }
            Apply(component, xaml, component, names);
        }

        internal static object Build(XElement xaml, object root, Dictionary<string, object> names)
        {
            Type type = ResolveType(xaml.Name);
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Xaml = xaml.Elements().First(), Root = root };
            }
            object element = Activator.CreateInstance(type);
            Apply(element, xaml, root, names);
            return element;
        }

        private static Type ResolveType(XName name)
        {
            IEnumerable<string> namespaces = PresentationNamespaces;
            IEnumerable<Assembly> assemblies = new[] { typeof(XamlLoader).Assembly };
            if (name.Namespace != PresentationNs)
            {
                // Of a clr-namespace mapping only the namespace is kept; the ;assembly= part is
                // ignored and every loaded assembly is searched, where the real XAML reader looks
                // in the named assembly.
                namespaces = new[] { name.NamespaceName.Split(';')[0].Substring("clr-namespace:".Length) };
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            foreach (Assembly assembly in assemblies)
            {
                foreach (string ns in namespaces)
                {
                    Type type = assembly.GetType(ns + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        private static void Apply(object target, XElement xaml, object root, Dictionary<string, object> names)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in xaml.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == XamlNs + "Name" && names != null)
                {
                    names[attribute.Value] = target;
                }
                if (attribute.Name == XamlNs + "Name" && target is FrameworkElement)
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                }
                // Namespaced attributes (x:, xmlns, attached properties of other types) and attached properties
                // such as Grid.Row are layout the stand-in does not do.
                if (attribute.Name.Namespace != XNamespace.None || name.Contains("."))
                {
                    continue;
                }
                EventInfo eventInfo = type.GetEvent(name);
                PropertyInfo property = type.GetProperty(name);
                if (eventInfo != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
                }
                else if (property != null && attribute.Value.StartsWith("{Binding"))
                {
                    // Everything after "{Binding" up to the closing brace becomes the path, with a
                    // leading "Path=" removed, so "{Binding Path=Title}" gives "Title"; settings
                    // such as Mode or Converter, which Silverlight parses separately, are not
                    // split out here.
                    string path = attribute.Value.Substring(8).TrimEnd('}').Trim();
                    ((DependencyObject)target).SetBinding(name, path.StartsWith("Path=") ? path.Substring(5) : path);
                }
                else if (property != null && property.CanWrite && !attribute.Value.StartsWith("{"))
                {
                    property.SetValue(target, ConvertValue(attribute.Value, property.PropertyType));
                }
            }
            foreach (XElement child in xaml.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                {
                    SetPropertyElement(target, child, root, names);
                }
                else
                {
                    AddContent(target, Build(child, root, names));
                }
            }
        }

        private static void SetPropertyElement(object target, XElement xaml, object root, Dictionary<string, object> names)
        {
            PropertyInfo property = target.GetType().GetProperty(xaml.Name.LocalName.Split('.')[1]);
            if (property == null)
            {
                return;
            }
            foreach (XElement child in xaml.Elements())
            {
                object value = Build(child, root, names);
                if (property.CanWrite)
                {
                    property.SetValue(target, value);
                }
                else
                {
                    ((IList)property.GetValue(target)).Add(value);
                }
            }
        }

        private static void AddContent(object target, object child)
        {
            if (target is Panel)
            {
                ((Panel)target).Children.Add(child);
            }
            else if (target is ItemsControl)
            {
                ((ItemsControl)target).LiteralItems.Add(child);
            }
            else if (target is ApplicationBar)
            {
                ((ApplicationBar)target).Buttons.Add(child);
            }
            else
            {
                ((ContentControl)target).Content = child;
            }
        }

        /// <summary>
        /// Converts a XAML literal or a bound value to the type of the property it is set on.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            if (type == typeof(ImageSource) && value is string)
            {
                return new BitmapImage(new Uri((string)value, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Uri))
            {
                return new Uri(value.ToString(), UriKind.RelativeOrAbsolute);
            }
            if (value is string)
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString((string)value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
