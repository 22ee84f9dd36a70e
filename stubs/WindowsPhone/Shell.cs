// Stand-in for the Windows Phone SDK: Microsoft.Phone.Shell (app lifetime, system tray, tile schedule, app bar).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; internal set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseActivated()
        {
            if (Activated != null)
            {
                Activated(this, new ActivatedEventArgs());
            }
        }

        internal void RaiseDeactivated()
        {
            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
        }
    }

    public class ProgressIndicator
    {
        public bool IsVisible { get; set; }

        public bool IsIndeterminate { get; set; }

        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static ProgressIndicator ProgressIndicator { get; set; }
    }

    public enum UpdateRecurrence { Onetime, Interval }

    public enum UpdateInterval { EveryHour, EveryDay, EveryWeek, EveryMonth }

    public class ShellTileSchedule
    {
        public UpdateRecurrence Recurrence { get; set; }

        public UpdateInterval Interval { get; set; }

        public Uri RemoteImageUri { get; set; }

        /// <summary>
        /// The phone keeps the schedule and fetches the tile's image by it; here it is recorded and shown.
        /// </summary>
        public void Start()
        {
            PhoneDevice.Current.TileSchedule = this;
        }

        public override string ToString()
        {
            return Recurrence + " " + Interval + " " + RemoteImageUri;
        }
    }

    public class ApplicationBar
    {
        private readonly List<object> _buttons = new List<object>();

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public IList Buttons
        {
            get { return _buttons; }
        }
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
            IsEnabled = true;
        }

        public Uri IconUri { get; set; }

        public string Text { get; set; }

        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        /// <summary>
        /// Opens the app's page in the store; here the phone's screen shows that it did.
        /// </summary>
        public void Show()
        {
            PhoneDevice.Current.LastTask = "store page of this app";
        }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>
        /// The SDK's WebBrowserTask.Show launches the browser at Uri; this stub only records
        /// "browser: " and the address as the phone's last task.
        /// </summary>
        public void Show()
        {
            PhoneDevice.Current.LastTask = "browser: " + Uri;
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// The store's licence: this stand-in always answers trial (unpaid); only a test's own call sets a full licence.
    /// </summary>
    public class LicenseInformation
    {
        internal static bool TestFullLicense;

        public bool IsTrial()
        {
            return !TestFullLicense;
        }
    }
}
