/*
 * Checks app launch without the feed: database creation, the live tile image, the trial licence
 * flag, the about page's website link, and the purchase prompt a trial user gets when trying to
 * download an album. Every test starts the Phone offline, so nothing here depends on the feed's
 * data.
 */
using BeautyAttention.Settings;
using Xunit;

namespace BeautyAttention.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        private readonly Feed _feed;

        public StartTests(Feed feed)
        {
            _feed = feed;
        }

        [Fact]
        public void StartOnEmptyStorageCreatesTheDatabaseAndShowsMainPage()
        {
            // Even offline, launch creates appDB.sdf in isolated storage and schedules the tile
            // image from GlobalSettings.
            using (Phone phone = new Phone(_feed, offline: true))
            {
                Assert.True(Phone.Storage.FileExists("appDB.sdf"));
                Assert.StartsWith("== MainPage ==", phone.Screen);
                Assert.Equal(GlobalSettings.TILE_IMAGE_URL, phone.Device.TileSchedule.RemoteImageUri.ToString());
                // Phone defaults fullLicense to false, so the app reports a trial.
                Assert.True(phone.OnUI(() => ((App)App.Current).IsTrial));
            }
        }

        [Fact]
        public void LicenceIsReadAtLaunch()
        {
            using (Phone phone = new Phone(_feed, fullLicense: true, offline: true))
            {
                // The app reads the licence flag that was set before the device started.
                Assert.False(phone.OnUI(() => ((App)App.Current).IsTrial));
            }
        }

        [Fact]
        public void AboutLinkOpensTheCompanySite()
        {
            using (Phone phone = new Phone(_feed, offline: true))
            {
                phone.Tap("about");
                Assert.StartsWith("== AboutPage ==", phone.Screen);
                phone.Tap("WebsiteLink");
                // LastTask records the task the app launched, here the browser opened on
                // COMPANY_URL.
                Assert.Equal("browser: " + GlobalSettings.COMPANY_URL, phone.Device.LastTask);
                Assert.StartsWith("== MainPage ==", phone.Input("back"));
            }
        }

        [Fact]
        public void DownloadOnTrialAsksToBuyAndOpensTheStore()
        {
            using (Phone phone = new Phone(_feed, offline: true))
            {
                string screen = phone.Tap("download album");
                // Instead of starting a download, a trial user gets the paid-only message with ok
                // and cancel.
                Assert.Contains("付費用戶專享", screen);
                Assert.Contains("[ok] [cancel]", screen);
                phone.Input("ok");
                Assert.Equal("store page of this app", phone.Device.LastTask);
                // Accepting opens the store, and no Photos folder appears, so nothing was
                // downloaded.
                Assert.False(Phone.Storage.DirectoryExists("Photos"));
            }
        }
    }
}
