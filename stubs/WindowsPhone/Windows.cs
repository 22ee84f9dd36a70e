// Stand-in for the Windows Phone SDK: the core of System.Windows (elements, bindings, the application, message boxes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Markup;
using System.Windows.Resources;
using Microsoft.Phone;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Holds each property's local value or its one-way binding, read whenever the property is read.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _bindings = new Dictionary<string, string>();

        protected T GetValue<T>(string property, T defaultValue = default(T))
        {
            string path;
            if (_bindings.TryGetValue(property, out path))
            {
                object source = property == "DataContext" ? ParentDataContext : ((FrameworkElement)this).DataContext;
                return (T)XamlLoader.ConvertValue(Evaluate(source, path), typeof(T));
            }
            object value;
            return _values.TryGetValue(property, out value) ? (T)value : defaultValue;
        }

        protected void SetValue(string property, object value)
        {
            _bindings.Remove(property);
            _values[property] = value;
        }

        internal bool HasLocalValue(string property)
        {
            return _values.ContainsKey(property) || _bindings.ContainsKey(property);
        }

        internal void SetBinding(string property, string path)
        {
            _values.Remove(property);
            _bindings[property] = path;
        }

        internal virtual object ParentDataContext
        {
            get { return null; }
        }

        private static object Evaluate(object source, string path)
        {
            foreach (string part in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (source == null)
                {
                    return null;
                }
                // A path part that names no public property makes GetProperty return null and this
                // line throw, whereas a Silverlight binding with a bad path leaves the target at
                // its default value.
                source = source.GetType().GetProperty(part).GetValue(source);
            }
            return source;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility
        {
            get { return GetValue<Visibility>("Visibility"); }
            set { SetValue("Visibility", value); }
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }

        public DependencyObject Parent { get; internal set; }

        public object Tag
        {
            get { return GetValue<object>("Tag"); }
            set { SetValue("Tag", value); }
        }

        public object DataContext
        {
            get { return HasLocalValue("DataContext") ? GetValue<object>("DataContext") : ParentDataContext; }
            set { SetValue("DataContext", value); }
        }

        internal override object ParentDataContext
        {
            get { return Parent is FrameworkElement ? ((FrameworkElement)Parent).DataContext : null; }
        }

        public event RoutedEventHandler Loaded;

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Only an element that XAML was loaded onto has a NameScope here, so FindName on any other
        /// element returns null, while Silverlight's FindName searches the namescope the element
        /// belongs to.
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
    }

    public class DataTemplate : DependencyObject
    {
        internal System.Xml.Linq.XElement Xaml;
        internal object Root;

        public DependencyObject LoadContent()
        {
            return (DependencyObject)XamlLoader.Build(Xaml, Root, null);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        private readonly Settings _settings = new Settings();

        public Settings Settings
        {
            get { return _settings; }
        }
    }

    public class Application
    {
        private readonly SilverlightHost _host = new SilverlightHost();
        private readonly List<object> _lifetimeObjects = new List<object>();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host
        {
            get { return _host; }
        }

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects
        {
            get { return _lifetimeObjects; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Raises UnhandledException for an exception that an app handler threw; true when the app handled it.
        /// </summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }

        /// <summary>
        /// Loads "/Assembly;component/Path.xaml", embedded in that assembly, onto the given object.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + 11);
            XamlLoader.Load(component, XamlLoader.ReadResource(component.GetType().Assembly, path));
        }

        /// <summary>
        /// A file shipped with the app, relative to the app's folder; null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string file = Path.Combine(Path.GetDirectoryName(Current.GetType().Assembly.Location), uriResource.OriginalString.TrimStart('/'));
            return File.Exists(file) ? new StreamResourceInfo(File.OpenRead(file), null) : null;
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows the message on the phone's screen and waits, as a modal box does, for the user's pick.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return PhoneDevice.Current.ShowMessage(messageBoxText, caption, button);
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            // contentType is dropped and there is no ContentType property, unlike the SDK's
            // StreamResourceInfo, which keeps it.
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
