using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Phone;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Marketplace;
using PhotoFeed;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeautyAttention.Tests
{
    /// <summary>
    /// The feed stand-in, started once in-process on a free loopback port, with data the tests make: two artists,
    /// three albums of three photos each. Album 3 is the newest, album 1 the oldest.
    /// </summary>
    public sealed class Feed : IDisposable
    {
        private readonly WebApplication _server;

        public Feed()
        {
            string data = Path.Combine(Path.GetTempPath(), "feed-" + Guid.NewGuid().ToString("N"));
            XElement catalog = new XElement("catalog",
                Artist(1, "青山美嘉"), Artist(2, "林曉雨"),
                Album(data, 1, 1, "2012-01-10"), Album(data, 2, 2, "2012-02-14"), Album(data, 3, 1, "2012-03-05"));
            catalog.Save(Path.Combine(data, "catalog.xml"));
            Image(data, "artists/1.jpg");
            Image(data, "artists/2.jpg");
            _server = FeedServer.Create(data, "http://127.0.0.1:0");
            // A test closes the gate to hold album zips back while it looks at a download in progress.
            _server.Use(async (context, next) =>
            {
                if (context.Request.Path.Value.EndsWith(".zip"))
                {
                    ZipGate.Wait(TimeSpan.FromSeconds(30));
                }
                await next();
            });
            _server.StartAsync().Wait();
            Address = _server.Urls.First();
        }

        public string Address { get; private set; }

        public readonly ManualResetEventSlim ZipGate = new ManualResetEventSlim(true);

        private static XElement Artist(int id, string nameTC)
        {
            return new XElement("artist", new XAttribute("id", id), new XAttribute("nameEN", "Artist " + id), new XAttribute("nameJP", "jp" + id),
                new XAttribute("nameSC", "sc" + id), new XAttribute("nameTC", nameTC), new XAttribute("dateOfBirth", "1990-01-0" + id), new XAttribute("placeOfBirth", "Taipei"));
        }

        private static XElement Album(string data, int id, int artist, string pubDate)
        {
            foreach (string file in new[] { "cover.jpg", "preview.jpg", "previewThumb.jpg", "album/01.jpg", "album/02.jpg", "album/03.jpg", "album/thumb/01.jpg", "album/thumb/02.jpg", "album/thumb/03.jpg" })
            {
                Image(data, "albums/" + id + "/" + file);
            }
            // Listed out of display order, so the app must sort them.
            return new XElement("album", new XAttribute("id", id), new XAttribute("artist", artist), new XAttribute("pubDate", pubDate + "T08:00:00"), new XAttribute("isDarkTheme", "False"),
                new[] { 3, 1, 2 }.Select(n => new XElement("photo", new XAttribute("id", id * 10 + n), new XAttribute("order", n), new XAttribute("file", "0" + n + ".jpg"))));
        }

        private static void Image(string data, string path)
        {
            string file = Path.Combine(data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "picture " + path);
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Feed>
    {
    }

    /// <summary>
    /// The app started on the phone stand-in, its web traffic sent to the feed (or to a closed port when offline).
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public Phone(Feed feed, bool fullLicense = false, bool keepStorage = false, bool offline = false)
        {
            if (!keepStorage)
            {
                IsolatedStorageFile.GetUserStoreForApplication().Remove();
                foreach (BackgroundTransferRequest request in BackgroundTransferService.Requests)
                {
                    BackgroundTransferService.Remove(request);
                }
            }
            WebRequest.DefaultWebProxy = new WebProxy(feed.Address);
            if (offline)
            {
                GoOffline();
            }
            LicenseInformation.TestFullLicense = fullLicense;
            Device = PhoneDevice.Start(typeof(App).Assembly);
        }

        public PhoneDevice Device { get; private set; }

        /// <summary>
        /// Sends the app's traffic to a closed port, as when the feed can't be reached.
        /// </summary>
        public static void GoOffline()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        }

        public static IsolatedStorageFile Storage
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        public string Screen
        {
            get { return Device.Screen(); }
        }

        public T OnUI<T>(Func<T> function)
        {
            return Device.Invoke(function);
        }

        /// <summary>
        /// Taps the first numbered button or list item whose line holds the text, and returns the new screen.
        /// </summary>
        public string Tap(string text)
        {
            Match match = Regex.Match(Screen, @"\[(\d+)\][^\n]*" + Regex.Escape(text));
            Assert.True(match.Success, "nothing to tap for '" + text + "' on\n" + Screen);
            return Input(match.Groups[1].Value);
        }

        /// <summary>
        /// Shows the screen again until it holds the text, as a user waits for a background download.
        /// </summary>
        public string WaitFor(string text)
        {
            for (int i = 0; i < 100 && !Screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                Input(string.Empty);
            }
            Assert.Contains(text, Screen);
            return Screen;
        }

        public string Input(string line)
        {
            Device.Input(line);
            return Screen;
        }

        public void Dispose()
        {
            if (!Device.IsClosed)
            {
                Device.Input("quit");
            }
            LicenseInformation.TestFullLicense = false;
            Assert.Null(Device.Error);
        }
    }
}
