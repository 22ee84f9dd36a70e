// Stand-in for the phone itself: runs the app on one UI thread, shows its screen as text and takes the user's input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public sealed class PhoneDevice
    {
        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly Thread _thread;
        private int _operations;
        private bool _running;
        private List<Action> _taps = new List<Action>();
        private string _lastScreen = string.Empty;
        private string _message;
        private MessageBoxButton _messageButton;
        private MessageBoxResult _answer;
        private string _lastTask;
        private bool _taskShown;

        private PhoneDevice()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public static PhoneDevice Current { get; private set; }

        /// <summary>
        /// What a task last opened on the phone (the store page, the browser).
        /// </summary>
        public string LastTask
        {
            get { return _lastTask; }
            internal set
            {
                _lastTask = value;
                _taskShown = false;
            }
        }

        public ShellTileSchedule TileSchedule { get; internal set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// The exception that closed the app, when one did.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Starts the app as the phone does: creates App, raises Launching, navigates to the manifest's start page.
        /// </summary>
        public static PhoneDevice Start(Assembly app)
        {
            // The phone's WebClient buffers each response, so the app reads a seekable stream.
            WebRequest.RegisterPrefix("http://", new BufferingRequestCreator());
            PhoneDevice device = new PhoneDevice();
            Current = device;
            device.Post(delegate { device.Launch(app); }, false);
            device.WaitIdle();
            return device;
        }

        private void Launch(Assembly app)
        {
            // The phone gives each app a new process, but Start can run again in this one, so
            // earlier statics are cleared; otherwise PhoneApplicationFrame's constructor, which
            // keeps only the first frame, would keep the old one.
            SystemTray.ProgressIndicator = null;
            PhoneApplicationFrame.AppFrame = null;
            PhoneApplicationService.Current = null;
            XElement appXaml = XamlLoader.ReadResource(app, "App.xaml");
            Activator.CreateInstance(app.GetType(appXaml.Attribute(XamlLoader.XamlNs + "Class").Value));
            PhoneApplicationService.Current.RaiseLaunching();
            // The manifest is read from the Properties folder beside the app's assembly on disk,
            // where the phone reads the one packaged with the installed app.
            XDocument manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(app.Location), "Properties", "WMAppManifest.xml"));
            string startPage = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
            PhoneApplicationFrame.AppFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
        }

        /// <summary>
        /// Takes one line of the user's input: a number taps that button or list item; back, ok, cancel, home,
        /// resume, quit; an empty line only waits. Returns when the app is idle again.
        /// </summary>
        public void Input(string line)
        {
            line = line.Trim().ToLowerInvariant();
            lock (_lock)
            {
                if (_message != null)
                {
                    _answer = line == "ok" ? MessageBoxResult.OK : (line == "cancel" || line == "back" || line == "quit" ? MessageBoxResult.Cancel : MessageBoxResult.None);
                    if (_answer != MessageBoxResult.None)
                    {
                        _message = null;
                    }
                    Monitor.PulseAll(_lock);
                    if (line != "quit")
                    {
                        line = string.Empty;
                    }
                }
            }
            int number;
            if (int.TryParse(line, out number) && number >= 1 && number <= _taps.Count)
            {
                Post(_taps[number - 1], false);
            }
            else if (line == "back")
            {
                Post(Back, false);
            }
            else if (line == "home")
            {
                // Only raises Deactivated: the pages stay and the UI thread goes on running posted
                // callbacks such as web completions, whereas the phone suspends a deactivated app
                // and may tombstone it.
                Post(PhoneApplicationService.Current.RaiseDeactivated, false);
            }
            else if (line == "resume")
            {
                // Raises Activated on the same App and pages, even with no earlier home, as when
                // the phone resumes a dormant app; a tombstoned app would instead be started again
                // with new pages.
                Post(PhoneApplicationService.Current.RaiseActivated, false);
            }
            else if (line == "quit")
            {
                Post(Quit, false);
            }
            WaitIdle();
        }

        private void Back()
        {
            if (PhoneApplicationFrame.AppFrame.CanGoBack)
            {
                PhoneApplicationFrame.AppFrame.GoBack();
            }
            else
            {
                Quit();
            }
        }

        private void Quit()
        {
            PhoneApplicationService.Current.RaiseClosing();
            Close(null);
        }

        private void Close(Exception error)
        {
            lock (_lock)
            {
                IsClosed = true;
                Error = error;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Waits until the UI thread has nothing queued or pending, shows a message box, or the app has closed.
        /// </summary>
        public bool WaitIdle(int timeoutMilliseconds = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            lock (_lock)
            {
                while (!(IsClosed || _message != null || (_queue.Count == 0 && !_running && _operations == 0)))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_lock, left))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Runs the function on the phone's UI thread and returns its result.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            Post(delegate
            {
                try
                {
                    result = function();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                done.Set();
            }, true);
            done.Wait();
            if (error != null)
            {
                throw new InvalidOperationException("The phone's UI thread failed", error);
            }
            return result;
        }

        private void Post(Action action, bool evenWhenClosed)
        {
            lock (_lock)
            {
                _queue.Enqueue(delegate
                {
                    if (!IsClosed || evenWhenClosed)
                    {
                        action();
                    }
                });
                Monitor.PulseAll(_lock);
            }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UIContext(this));
            while (true)
            {
                Action action;
                lock (_lock)
                {
                    _running = false;
                    Monitor.PulseAll(_lock);
                    while (_queue.Count == 0)
                    {
                        Monitor.Wait(_lock);
                    }
                    action = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Exception error = ex is TargetInvocationException ? ex.InnerException : ex;
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(error))
                    {
                        Close(error);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a message box over the page and blocks the UI thread, as a modal box does, until the user picks a
        /// button.
        /// </summary>
        internal MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button)
        {
            lock (_lock)
            {
                _message = caption + "\n" + text;
                _messageButton = button;
                _answer = MessageBoxResult.None;
                Monitor.PulseAll(_lock);
                while (_answer == MessageBoxResult.None)
                {
                    Monitor.Wait(_lock);
                }
                return _answer;
            }
        }

        /// <summary>
        /// The current page as text: texts, images, list items, numbered buttons and app bar buttons, the tray, the
        /// tile schedule, a message box, what a task opened.
        /// </summary>
        public string Screen()
        {
            lock (_lock)
            {
                if (_message != null)
                {
                    return _lastScreen + "-- message --\n" + _message + "\n" + (_messageButton == MessageBoxButton.OK ? "[ok]" : "[ok] [cancel]") + "\n";
                }
            }
            if (IsClosed)
            {
                return "(the app has closed" + (Error != null ? ": " + Error : string.Empty) + ")\n";
            }
            return Invoke(Render);
        }

        private string Render()
        {
            StringBuilder screen = new StringBuilder();
            List<Action> taps = new List<Action>();
            PhoneApplicationPage page = PhoneApplicationFrame.AppFrame.Content as PhoneApplicationPage;
            screen.AppendLine("== " + (page == null ? "(no page)" : page.GetType().Name) + " ==");
            if (SystemTray.ProgressIndicator != null && SystemTray.ProgressIndicator.IsVisible)
            {
                screen.AppendLine("(" + SystemTray.ProgressIndicator.Text + " ...)");
            }
            if (page != null)
            {
                RenderElement(page.Content, screen, taps, string.Empty);
                if (page.ApplicationBar != null)
                {
                    foreach (ApplicationBarIconButton button in page.ApplicationBar.Buttons)
                    {
                        taps.Add(delegate
                        {
                            if (button.IsEnabled)
                            {
                                button.RaiseClick();
                            }
                        });
                        screen.AppendLine("[" + taps.Count + "] (app bar) " + button.Text);
                    }
                }
            }
            if (TileSchedule != null)
            {
                screen.AppendLine("tile: " + TileSchedule);
            }
            if (_lastTask != null && !_taskShown)
            {
                screen.AppendLine("opened: " + _lastTask);
                _taskShown = true;
            }
            _taps = taps;
            _lastScreen = screen.ToString();
            return _lastScreen;
        }

        private static void RenderElement(object element, StringBuilder screen, List<Action> taps, string indent)
        {
            if (element is UIElement && ((UIElement)element).Visibility == Visibility.Collapsed)
            {
                return;
            }
            if (element is string)
            {
                screen.AppendLine(indent + element);
            }
            else if (element is TextBlock)
            {
                if (!string.IsNullOrEmpty(((TextBlock)element).Text))
                {
                    screen.AppendLine(indent + ((TextBlock)element).Text);
                }
            }
            else if (element is ButtonBase)
            {
                ButtonBase button = (ButtonBase)element;
                taps.Add(delegate
                {
                    if (button.IsEnabled)
                    {
                        button.RaiseClick();
                    }
                });
                screen.AppendLine(indent + "[" + taps.Count + "] " + (button.Content ?? button.Name) + (button.IsEnabled ? string.Empty : " (disabled)"));
            }
            else if (element is Image)
            {
                screen.AppendLine(indent + "image: " + ((Image)element).Source);
            }
            else if (element is ProgressBar)
            {
                screen.AppendLine(indent + "progress: " + ((ProgressBar)element).Value + " / " + ((ProgressBar)element).Maximum);
            }
            else if (element is ItemsControl)
            {
                RenderItems((ItemsControl)element, screen, taps, indent);
            }
            else if (element is Panel)
            {
                foreach (object child in ((Panel)element).Children)
                {
                    RenderElement(child, screen, taps, indent);
                }
            }
            else if (element is ContentControl)
            {
                if (element is PanoramaItem && ((PanoramaItem)element).Header != null)
                {
                    screen.AppendLine(indent + "-- " + ((PanoramaItem)element).Header + " --");
                }
                RenderElement(((ContentControl)element).Content, screen, taps, indent);
            }
        }

        private static void RenderItems(ItemsControl items, StringBuilder screen, List<Action> taps, string indent)
        {
            Panorama panorama = items as Panorama;
            if (panorama != null && panorama.Background is ImageBrush)
            {
                screen.AppendLine(indent + "background: " + ((ImageBrush)panorama.Background).ImageSource);
            }
            ListBox list = items as ListBox;
            int index = 0;
            foreach (object item in items.Items)
            {
                object content = item;
                if (items.ItemTemplate != null)
                {
                    FrameworkElement built = (FrameworkElement)items.ItemTemplate.LoadContent();
                    built.DataContext = item;
                    built.Parent = items;
                    content = built;
                }
                if (list != null)
                {
                    int picked = index;
                    taps.Add(delegate { list.SelectedIndex = picked; });
                    string number = ("[" + taps.Count + "]").PadRight(4);
                    StringBuilder itemScreen = new StringBuilder();
                    RenderElement(content, itemScreen, taps, indent + "    ");
                    string lines = itemScreen.Length > 0 ? itemScreen.ToString() : indent + "    \n";
                    screen.Append(indent + number + lines.Substring(indent.Length + 4));
                }
                else
                {
                    RenderElement(content, screen, taps, indent);
                }
                index++;
            }
        }

        /// <summary>
        /// The UI thread's context: WebClient completions and other events posted to it run there in order.
        /// </summary>
        private sealed class UIContext : SynchronizationContext
        {
            private readonly PhoneDevice _device;

            public UIContext(PhoneDevice device)
            {
                _device = device;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _device.Post(delegate { d(state); }, false);
            }

            public override void OperationStarted()
            {
                lock (_device._lock)
                {
                    _device._operations++;
                }
            }

            public override void OperationCompleted()
            {
                lock (_device._lock)
                {
                    _device._operations--;
                    Monitor.PulseAll(_device._lock);
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        private sealed class BufferingRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.AllowReadStreamBuffering = true;
                return request;
            }
        }
    }
}
