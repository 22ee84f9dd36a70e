/*
 * Drives the album download flow through a Phone object that taps buttons, enters input and
 * returns the screen as text, then checks isolated storage, the app's database and
 * BackgroundTransferService.Requests. Each test builds its own Phone with a full licence around
 * the Feed injected into the class. To inspect a transfer while it is still running, a test resets
 * the feed's ZipGate first and sets it again in a finally block, so the gate reopens even when an
 * assertion fails. Album 3 is the one selected on the main page at start, and entry 3 of the
 * feed's list is album 1.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using BeautyAttention.Models;
using Microsoft.Phone.BackgroundTransfer;
using Xunit;

namespace BeautyAttention.Tests
{
    /// <summary>
    /// xUnit runs the tests of the "phone" collection one after another rather than in parallel,
    /// which matters because they share the static BackgroundTransferService queue and
    /// Phone.Storage.
    /// </summary>
    [Collection("phone")]
    public class DownloadTests
    {
        private readonly Feed _feed;

        /// <summary>
        /// xUnit only injects fixtures through a test class constructor, so this Feed, with its
        /// ZipGate, is one object shared by the tests rather than a fresh one per test.
        /// </summary>
        public DownloadTests(Feed feed)
        {
            _feed = feed;
        }

        /// <summary>
        /// Opens a new data context on the app's database for each call and reads one album's flag;
        /// Single throws when no album, or more than one, has that id.
        /// </summary>
        private static bool Downloaded(int albumId)
        {
            using (AppDataContext db = new AppDataContext("Data Source=isostore:/appDB.sdf"))
            {
                return db.Albums.Single(a => a.AlbumId == albumId).AlbumDownloaded;
            }
        }

        [Fact]
        public void DownloadAskedForTheSizeQueuesTheZipAndUnpacksItOnCompletion()
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                string size = phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.AlbumFileSize);
                Assert.EndsWith("KB", size);
                // The first tap only asks for confirmation, and the prompt includes the same size
                // text read from the view model above.
                Assert.Contains("這個圖集的大小為" + size, phone.Tap("download album"));
                phone.Input("cancel");
                // Cancelling the prompt must queue nothing.
                Assert.Empty(BackgroundTransferService.Requests);
                // With the gate reset, the zip is held back, so the screen can be read while the
                // transfer is still at its start.
                _feed.ZipGate.Reset();
                try
                {
                    phone.Tap("download album");
                    string screen = phone.Input("ok");
                    Assert.Contains("progress: 0 / 100", screen);
                    Assert.Contains("download album (disabled)", screen);
                    BackgroundTransferRequest request = BackgroundTransferService.Requests.Single();
                    // The album keeps the id of its queued request, which ties the transfer back
                    // to the album.
                    Assert.Equal(request.RequestId, phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.RequestId));
                }
                finally
                {
                    _feed.ZipGate.Set();
                }
                // Reaching the thumbnail page means the zip arrived and was unpacked.
                phone.WaitFor("== PhotoThumbPage ==");
                // The zip is kept after unpacking, and the finished request is gone from the
                // queue.
                Assert.True(Phone.Storage.FileExists("Photos/3/album.zip"));
                Assert.True(phone.OnUI(() => Downloaded(3)));
                Assert.True(Phone.Storage.FileExists("photos/3/album/02.jpg"));
                Assert.True(Phone.Storage.FileExists("photos/3/album/thumb/02.jpg"));
                Assert.Empty(BackgroundTransferService.Requests);
            }
        }

        [Fact]
        public void StoredZipIsUnpackedWithoutDownloadAndThumbnailsOpenTheWholeAlbum()
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                // Going offline first means the album can only be shown from the stored zip, not
                // from a fetch.
                Phone.GoOffline();
                using (Stream file = Phone.Storage.CreateFile("Photos/3/album.zip"))
                using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    foreach (string name in new[] { "album/01.jpg", "album/02.jpg", "album/03.jpg", "album/thumb/01.jpg", "album/thumb/02.jpg", "album/thumb/03.jpg", "../climb.jpg" })
                    {
                        using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        {
                            writer.Write("picture " + name);
                        }
                    }
                }
                string screen = phone.Tap("download album");
                Assert.StartsWith("== PhotoThumbPage ==", screen);
                Assert.False(Phone.Storage.FileExists("photos/climb.jpg"));
                Assert.Empty(BackgroundTransferService.Requests);
                Assert.Contains("青山美嘉", screen);
                Assert.Contains("05/03/2012", screen);
                // Each thumbnail entry holds "picture " (8 characters) plus a name such as
                // "album/thumb/01.jpg" (18), so 26 bytes; a full image such as "album/01.jpg"
                // would give 20, so exactly three 26-byte lines means the list shows the three
                // thumbnails.
                Assert.Equal(3, screen.Split('\n').Count(line => line.Contains("] image: picture of 26 bytes")));
                // Picking thumbnail 2 opens the full image, and "next" steps to 03 and then wraps
                // round to 01.
                Assert.Contains("image: photos/3/album/02.jpg", phone.Input("2"));
                Assert.Contains("image: photos/3/album/03.jpg", phone.Tap("next"));
                Assert.Contains("image: photos/3/album/01.jpg", phone.Tap("next"));
            }
        }

        [Fact]
        public void DownloadFinishedOnAnotherPageIsUnpackedForItsAlbum()
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                _feed.ZipGate.Reset();
                try
                {
                    phone.Tap("download album");
                    phone.Input("ok");
                    // Leaving for the about page before the gate opens makes the transfer finish
                    // while the main page is not shown.
                    phone.Tap("about");
                }
                finally
                {
                    _feed.ZipGate.Set();
                }
                // Waits up to ten seconds for the finished request to leave the queue.
                Assert.True(SpinWait.SpinUntil(() => !BackgroundTransferService.Requests.Any(), 10000));
                phone.Input(string.Empty);
                Assert.True(phone.OnUI(() => Downloaded(3)));
                Assert.True(Phone.Storage.FileExists("photos/3/album/02.jpg"));
                // The album is unpacked without moving the user off the about page, and going back
                // shows the download button enabled again.
                Assert.StartsWith("== AboutPage ==", phone.Screen);
                Assert.DoesNotContain("download album (disabled)", phone.Input("back"));
            }
        }

        /// <summary>
        /// The download manager finishes the newest album's transfer, opened after or before it completes. When the
        /// user has picked another album meanwhile, the main page has let the request go; else both pages see it.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(true, true)]
        [InlineData(false, true)]
        public void DownloadManagerFinishesATransfer(bool pickAnotherAlbum, bool openBeforeCompletion)
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                _feed.ZipGate.Reset();
                try
                {
                    phone.Tap("download album");
                    phone.Input("ok");
                    if (pickAnotherAlbum)
                    {
                        phone.Tap("browse");
                        phone.Input("3");
                    }
                    if (openBeforeCompletion)
                    {
                        // Opened while the transfer is held, the downloads page lists the request
                        // by its target path.
                        Assert.Contains("Photos/3/album.zip", phone.Tap("downloads"));
                    }
                }
                finally
                {
                    _feed.ZipGate.Set();
                }
                if (openBeforeCompletion)
                {
                    // The downloads page completes the transfer itself and then reports an empty
                    // list.
                    phone.WaitFor("There are no downloads.");
                }
                else
                {
                    // The request stays queued as Completed because no page has taken it up yet.
                    Assert.True(SpinWait.SpinUntil(() => BackgroundTransferService.Requests.Single().TransferStatus == TransferStatus.Completed, 10000));
                    phone.Input(string.Empty);
                    // Until the downloads page is opened, the completed transfer has not marked
                    // the album downloaded; opening it below does.
                    Assert.False(phone.OnUI(() => Downloaded(3)));
                    Assert.Contains("There are no downloads.", phone.Tap("downloads"));
                }
                Assert.True(Phone.Storage.FileExists("Photos/3/album.zip"));
                Assert.True(phone.OnUI(() => Downloaded(3)));
                Assert.Empty(BackgroundTransferService.Requests);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedDownloadLeavesTheAlbumNotDownloaded(bool zipMissing)
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                // Both cases end with a Completed request that must not mark the album downloaded
                // or leave a zip behind.
                if (zipMissing)
                {
                    // The feed answers 404 with an empty body, so the total size is zero.
                    phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.AlbumLink = "http://app.photofeed.example/beauty/zip/9.zip");
                }
                else
                {
                    // The transfer can't reach the feed and completes with status code 0.
                    Phone.GoOffline();
                }
                phone.Tap("download album");
                phone.Input("ok");
                // The request still finishes as Completed, so the failure is told apart by the
                // transfer's result, not its status.
                Assert.True(SpinWait.SpinUntil(() => BackgroundTransferService.Requests.Single().TransferStatus == TransferStatus.Completed, 10000));
                phone.Input(string.Empty);
                Assert.False(phone.OnUI(() => Downloaded(3)));
                Assert.False(Phone.Storage.FileExists("Photos/3/album.zip"));
            }
        }

        [Theory]
        [InlineData("cancel")]
        [InlineData("cancel all")]
        public void DownloadManagerCancelsTransfers(string button)
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                _feed.ZipGate.Reset();
                try
                {
                    phone.Tap("download album");
                    phone.Input("ok");
                    Assert.Contains("Photos/3/album.zip", phone.Tap("downloads"));
                    // Either button empties the downloads page and the shared queue while the zip
                    // is still held back.
                    Assert.Contains("There are no downloads.", phone.Tap(button));
                    Assert.Empty(BackgroundTransferService.Requests);
                }
                finally
                {
                    _feed.ZipGate.Set();
                }
            }
        }

        /// <summary>
        /// Downloads the newest album (3) to the end, then picks the oldest (1) from the feed's list.
        /// </summary>
        private static void DownloadNewestThenPickOldest(Phone phone)
        {
            phone.Tap("download album");
            phone.Input("ok");
            // Waiting for the thumbnail page ensures the download and unpacking are complete
            // before going back.
            phone.WaitFor("== PhotoThumbPage ==");
            phone.Input("back");
            phone.Tap("browse");
            // Entry 3 of the browse list is the oldest album, 1.
            phone.Input("3");
        }

        [Fact]
        public void DownloadedAlbumIsListedAndShownWithoutAFetch()
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                DownloadNewestThenPickOldest(phone);
                // Offline from here, so anything shown next comes from stored data.
                Phone.GoOffline();
                string screen = phone.Tap("browse");
                // The downloaded album is listed first, as entry [1], in a separate downloaded
                // section.
                Assert.Contains("downloaded\n[1] 青山美嘉\n    05/03", screen);
                Assert.Contains("05/03", phone.Input("1"));
                // Picking that entry selects album 3 again without the network.
                Assert.Equal(3, phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.AlbumId));
            }
        }

        [Fact]
        public void RefusedDownloadLeavesTheAlbumWithoutAnOlderRequest()
        {
            using (Phone phone = new Phone(_feed, fullLicense: true))
            {
                DownloadNewestThenPickOldest(phone);
                _feed.ZipGate.Reset();
                try
                {
                    // The queue is full, so the album's request is refused.
                    for (int i = 0; i < 5; i++)
                    {
                        // Each filler request gets its own file name under shared/transfers.
                        BackgroundTransferRequest queued = new BackgroundTransferRequest(new Uri("http://app.photofeed.example/beauty/zip/2.zip"));
                        queued.DownloadLocation = new Uri("shared/transfers/queued" + i + ".zip", UriKind.Relative);
                        BackgroundTransferService.Add(queued);
                    }
                    phone.Tap("download album");
                    // The first "ok" confirms the download and brings up the queue-limit message;
                    // the second dismisses it, and no download is shown as running.
                    Assert.Contains("The maximum number of background file transfer requests", phone.Input("ok"));
                    Assert.DoesNotContain("downloading", phone.Input("ok"));
                    // A refused request must leave no request id on the album.
                    Assert.Null(phone.OnUI(() => App.MainPageViewModel.SelectedAlbum.RequestId));
                }
                finally
                {
                    // Empties the shared queue, filler requests included, before the gate is
                    // opened again.
                    foreach (BackgroundTransferRequest request in BackgroundTransferService.Requests)
                    {
                        BackgroundTransferService.Remove(request);
                    }
                    _feed.ZipGate.Set();
                }
            }
        }
    }
}
