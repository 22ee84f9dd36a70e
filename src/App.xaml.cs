using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using BeautyAttention.Models;
using BeautyAttention.ViewModels;

namespace BeautyAttention
{
    public partial class App : Application
    {
        private static MainPageViewModel viewModel = null;
        /// <summary>
        /// Unlike the other view models this one is not created lazily; it is null until the App
        /// constructor runs.
        /// </summary>
        public static MainPageViewModel MainPageViewModel
        {
            // Return the view model
            get
            {
                return viewModel;
            }
        }

        private static PhotoViewPageViewModel photoViewModel = null;
        public static PhotoViewPageViewModel PhotoViewModel
        {
            // Return the view model
            get
            {
                // Created on first access and kept for the life of the process, so every page
                // shares one instance.
                if (photoViewModel == null)
                {
                    photoViewModel = new PhotoViewPageViewModel();
                }
                return photoViewModel;
            }
        }

        private static PhotoThumbPageViewModel thumbViewModel = null;
        public static PhotoThumbPageViewModel ThumbViewModel
        {
            // Return the view model
            get
            {
                // Created on first access and kept for the life of the process, so every page
                // shares one instance.
                if (thumbViewModel == null)
                {
                    thumbViewModel = new PhotoThumbPageViewModel();
                }
                return thumbViewModel;
            }
        }

        private static LicenseInformation _licenseInfo = new LicenseInformation();
        /// <summary>
        /// Starts as trial so the app stays restricted until the first license check runs at launch
        /// or activation.
        /// </summary>
        private static bool _isTrial = true;

        // Expose some properties publicly
        public bool IsTrial { get { return _isTrial; } }

        // Check license status
        private void CheckLicense()
        {
            // Checked again on every activation because the user may have bought the app while it
            // was in the background.
            _isTrial = _licenseInfo.IsTrial();
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // The database lives in isolated storage, so it survives restarts and is removed only
            // when the app is uninstalled.
            var dbconn = "Data Source=isostore:/appDB.sdf";
            using (var db = new AppDataContext(dbconn))
            {
                // The schema is created only on first run; later changes to the table classes are
                // not applied to an existing file.
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                    db.SubmitChanges();
                }
            }

            // Created after the database is sure to exist, since the view model opens it with this
            // same connection string.
            viewModel = new MainPageViewModel(dbconn);
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Check to see if the app is in trial mode
            CheckLicense();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Check to see if the app is in trial mode
            CheckLicense();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The root visual is set only after the first navigation so the splash screen stays up
            // until a page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
