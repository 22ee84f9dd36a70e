// Stand-in for the Windows Phone SDK: page navigation (System.Windows.Navigation, the phone's frame and pages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Empty here; the SDK's NavigationEventArgs carries the Uri, the Content and, on the phone,
    /// the NavigationMode.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        private readonly Dictionary<string, string> _queryString = new Dictionary<string, string>();

        public IDictionary<string, string> QueryString
        {
            get { return _queryString; }
        }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
    }

    /// <summary>
    /// The first frame created is the app's frame. Navigation runs on the phone's UI thread after the call returns,
    /// as on the phone.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<Page> _backStack = new Stack<Page>();

        public PhoneApplicationFrame()
        {
            if (AppFrame == null)
            {
                AppFrame = this;
            }
        }

        internal static PhoneApplicationFrame AppFrame;

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            SynchronizationContext.Current.Post(delegate { NavigateNow(source); }, null);
            // Always true, since this frame has no Navigating event through which a navigation
            // could be cancelled, unlike the phone's frame.
            return true;
        }

        public void GoBack()
        {
            // With an empty back stack the SDK's GoBack throws InvalidOperationException at once,
            // whereas here the call returns and Pop throws later on the UI thread, where it counts
            // as an unhandled exception.
            SynchronizationContext.Current.Post(delegate { Show(_backStack.Pop(), false); }, null);
        }

        private void NavigateNow(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            Type pageType;
            try
            {
                Assembly app = Application.Current.GetType().Assembly;
                pageType = app.GetType(XamlLoader.ReadResource(app, parts[0].TrimStart('/')).Attribute(XamlLoader.XamlNs + "Class").Value);
            }
            catch (FileNotFoundException)
            {
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, new NavigationFailedEventArgs());
                }
                return;
            }
            Page page = (Page)Activator.CreateInstance(pageType);
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            if (parts.Length > 1)
            {
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] kv = pair.Split('=');
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv.Length > 1 ? kv[1] : string.Empty);
                }
            }
            Show(page, true);
        }

        /// <summary>
        /// Leaves the current page, kept on the back stack when going forward, and shows the new one.
        /// </summary>
        private void Show(Page page, bool forward)
        {
            Page old = Content as Page;
            NavigationEventArgs args = new NavigationEventArgs();
            if (old != null)
            {
                old.RaiseNavigatedFrom(args);
                if (forward)
                {
                    _backStack.Push(old);
                }
            }
            Content = page;
            page.RaiseNavigatedTo(args);
            page.RaiseLoaded();
            if (Navigated != null)
            {
                Navigated(this, args);
            }
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class Panorama : ItemsControl
    {
        public object Title { get; set; }

        public Brush Background { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }
}
