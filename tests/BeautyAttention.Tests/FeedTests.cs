/*
 * Drives the app through the Phone harness against the shared Feed, checking what the first start
 * downloads and stores, browsing the online album list, preview caching, photo paging and
 * restarting offline. Each test opens a Phone, which wipes isolated storage unless keepStorage is
 * set. Tests that check persistence therefore open a second Phone over what the first one left.
 * RowCounts reads the app's database directly to count albums, artists and photos.
 */
using System;
using System.ComponentModel;
using System.Linq;
using BeautyAttention.Models;
using Xunit;

namespace BeautyAttention.Tests
{
    [Collection("phone")]
    public class FeedTests
    {
        private readonly Feed _feed;

        /// <summary>
        /// xUnit passes in the one Feed shared by every test in the "phone" collection.
        /// </summary>
        public FeedTests(Feed feed)
        {
            _feed = feed;
        }

        [Fact]
        public void StartShowsAndStoresTheNewestAlbumOnce()
        {
            using (Phone phone = new Phone(_feed))
            {
                // On a fresh start the app fetches the catalog and selects the newest album, album
                // 3 (published 2012-03-05), whose artist is artist 1.
                string screen = phone.Screen;
                Assert.Contains("青山美嘉", screen);
                Assert.Contains("background: picture of", screen);
                Assert.Equal(3, phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.AlbumId));
                // The thumbnails and cover stored are those of album 3 and its artist.
                Assert.True(Phone.Storage.FileExists("Artists/1/artistThumb.jpg"));
                Assert.True(Phone.Storage.FileExists("Photos/3/albumThumb.jpg"));
                Assert.True(Phone.Storage.FileExists("Photos/3/cover.jpg"));
                // The feed lists photos in order 3, 1, 2, so this checks that the app sorts by
                // DisplayOrder. Photo ids are album id times ten plus order, giving 31 to 33.
                Assert.Equal(new[] { 1, 2, 3 }, phone.OnUI(() => App.ThumbViewModel.PhotoList.Select(p => p.DisplayOrder).ToArray()));
                Assert.Equal(new[] { 31, 32, 33 }, phone.OnUI(() => App.ThumbViewModel.PhotoList.Select(p => p.PhotoId).ToArray()));
                Assert.Equal("青山美嘉", phone.OnUI(() => App.ThumbViewModel.Title));
                // The pubDate 2012-03-05 is shown day first.
                Assert.Equal("05/03/2012", phone.OnUI(() => App.ThumbViewModel.Subtitle));
            }
            // A second start over the same storage must not add rows: one album, one artist and
            // three photos remain, as the first start left them.
            using (Phone phone = new Phone(_feed, keepStorage: true))
            {
                Assert.Equal(new[] { 1, 1, 3 }, phone.OnUI(() => RowCounts()));
            }
        }

        internal static int[] RowCounts()
        {
            // Opens the database file the app writes in isolated storage. Callers run this through
            // OnUI.
            using (AppDataContext db = new AppDataContext("Data Source=isostore:/appDB.sdf"))
            {
                return new[] { db.Albums.Count(), db.Artists.Count(), db.Photos.Count() };
            }
        }

        [Fact]
        public void BrowsePicksAnAlbumAndShowsItOnMainPage()
        {
            using (Phone phone = new Phone(_feed))
            {
                string screen = phone.Tap("browse");
                Assert.StartsWith("== AlbumListPage ==", screen);
                // Numbered lines other than app bar buttons are the list entries, one for each
                // album in the feed.
                Assert.Equal(3, screen.Split('\n').Count(line => line.StartsWith("[") && !line.Contains("app bar")));
                Assert.Equal(new[] { "Taipei", "Taipei", "Taipei" }, phone.OnUI(() =>
                    ((AlbumListPage)((App)App.Current).RootFrame.Content).ViewModel.OnlineAlbumList.Select(a => a.AlbumArtist.PlaceOfBirth).ToArray()));
                // Entry 3 turns out to be album 1, the oldest, and its date 2012-01-10 then shows
                // as 10/01.
                phone.Input("3");
                Assert.StartsWith("== MainPage ==", phone.Screen);
                Assert.Equal(1, phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.AlbumId));
                Assert.Contains("10/01", phone.Screen);
                // Album 1 joins album 3 in the database: two albums, and six photos. There is
                // still one artist, because both albums belong to artist 1.
                Assert.Equal(new[] { 2, 1, 6 }, phone.OnUI(() => RowCounts()));
            }
        }

        [Fact]
        public void PreviewIsDownloadedOnceAndShownInPhotoView()
        {
            using (Phone phone = new Phone(_feed))
            {
                Assert.Contains("image: Photos/3/preview.jpg", phone.Tap("preview"));
                Assert.True(Phone.Storage.FileExists("Photos/3/preview.jpg"));
                phone.Input("back");
                // With the feed unreachable, the second preview can only come from the file stored
                // on the first tap.
                Phone.GoOffline();
                Assert.Contains("image: Photos/3/preview.jpg", phone.Tap("preview"));
            }
        }

        [Fact]
        public void PhotoViewWrapsAtBothEndsAndOpensHelp()
        {
            using (Phone phone = new Phone(_feed))
            {
                phone.OnUI(() =>
                {
                    // The photo view reads its list from PhotoViewModel, so the thumb list is
                    // copied over before navigating to index 2, the last photo.
                    App.PhotoViewModel.PhotoList = App.ThumbViewModel.PhotoList;
                    return ((App)App.Current).RootFrame.Navigate(new Uri("/PhotoViewPage.xaml?selectedIndex=2", UriKind.Relative));
                });
                // An empty input shows the screen again after the navigation made on the UI
                // thread.
                phone.Input(string.Empty);
                Assert.Contains("image: photos/3/album/03.jpg", phone.Screen);
                string changed = null;
                // The handler keeps the last property name raised, so the test can confirm that
                // paging goes through SelectedIndex.
                phone.OnUI(() =>
                {
                    ((INotifyPropertyChanged)App.PhotoViewModel).PropertyChanged += (sender, e) => changed = e.PropertyName;
                    return true;
                });
                // Next from the last photo wraps to the first, and previous from the first wraps
                // back to the last.
                Assert.Contains("image: photos/3/album/01.jpg", phone.Tap("next"));
                Assert.Equal("SelectedIndex", changed);
                Assert.Contains("image: photos/3/album/03.jpg", phone.Tap("previous"));
                Assert.Contains("image: photos/3/album/02.jpg", phone.Tap("previous"));
                Assert.StartsWith("== PhotoViewHelpPage ==", phone.Tap("help"));
            }
        }

        [Fact]
        public void UnreachableFeedLeavesTheStoredAlbumAndNoBusyIndicator()
        {
            // A first online run fills storage, and disposing it quits the app.
            using (new Phone(_feed))
            {
            }
            // The restart keeps that storage but cannot reach the feed. The stored album must
            // still show, and the download busy text must be gone.
            using (Phone phone = new Phone(_feed, keepStorage: true, offline: true))
            {
                string screen = phone.Screen;
                Assert.Contains("青山美嘉", screen);
                Assert.Contains("background: picture of", screen);
                Assert.DoesNotContain("正在下載", screen);
            }
        }
    }
}
