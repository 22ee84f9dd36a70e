// Stands in for the Windows Phone SDK's background transfer service: it really downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None, Transferring, Waiting, WaitingForWiFi, WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode, WaitingForNonVoiceBlockingNetwork,
        Paused, Completed, Unknown
    }

    public enum TransferPreferences
    {
        None, AllowCellular, AllowBattery, AllowCellularAndBattery
    }

    public class BackgroundTransferEventArgs : EventArgs
    {
        internal BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    // One transfer; every request object for it is a view on this.
    internal sealed class TransferEntry
    {
        public string Id = Guid.NewGuid().ToString(), Method = "GET", Tag;
        public Uri RequestUri, DownloadLocation;
        public IDictionary<string, string> Headers = new Dictionary<string, string>();
        public TransferPreferences Preferences;
        // Progress; word-sized reads need no lock.
        public TransferStatus Status;
        public long StatusCode, BytesReceived, TotalBytes = -1;
        public SynchronizationContext Context;
        public CancellationTokenSource Cancel;
        public BackgroundTransferRequest[] Views = new BackgroundTransferRequest[0];
    }

    public sealed class BackgroundTransferRequest : IDisposable
    {
        internal readonly TransferEntry Entry;
        private bool _disposed;

        public BackgroundTransferRequest(Uri requestUri) : this(new TransferEntry { RequestUri = requestUri })
        {
        }

        internal BackgroundTransferRequest(TransferEntry entry)
        {
            Entry = entry;
            lock (BackgroundTransferService.Sync)
            {
                entry.Views = entry.Views.Concat(new BackgroundTransferRequest[] { this }).ToArray();
            }
        }

        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;
        public event EventHandler<BackgroundTransferEventArgs> TransferProgressChanged;

        public Uri RequestUri
        {
            get { return Entry.RequestUri; }
        }

        public string RequestId
        {
            get { return Entry.Id; }
        }

        public IDictionary<string, string> Headers
        {
            get { return Entry.Headers; }
        }

        public string Method
        {
            get { return Entry.Method; }
            set { Entry.Method = value; }
        }

        public Uri DownloadLocation
        {
            get { return Entry.DownloadLocation; }
            set { Entry.DownloadLocation = value; }
        }

        public string Tag
        {
            get { return Entry.Tag; }
            set { Entry.Tag = value; }
        }

        public TransferPreferences TransferPreferences
        {
            get { return Entry.Preferences; }
            set { Entry.Preferences = value; }
        }

        public TransferStatus TransferStatus
        {
            get { return Entry.Status; }
        }

        public long StatusCode
        {
            get { return Entry.StatusCode; }
        }

        public long BytesReceived
        {
            get { return Entry.BytesReceived; }
        }

        public long TotalBytesToReceive
        {
            get { return Entry.TotalBytes; }
        }

        public void Dispose()
        {
            lock (BackgroundTransferService.Sync)
            {
                _disposed = true;
                Entry.Views = Entry.Views.Where(v => v != this).ToArray();
            }
        }

        internal void Raise(bool status)
        {
            EventHandler<BackgroundTransferEventArgs> handler = status ? TransferStatusChanged : TransferProgressChanged;
            if (!_disposed && handler != null)
            {
                handler(this, new BackgroundTransferEventArgs(this));
            }
        }
    }

    public static class BackgroundTransferService
    {
        internal static readonly object Sync = new object();
        private static readonly List<TransferEntry> _queue = new List<TransferEntry>();

        // New request objects at each call, as on the phone.
        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            get
            {
                lock (Sync)
                {
                    return _queue.Select(e => new BackgroundTransferRequest(e)).ToList();
                }
            }
        }

        public static BackgroundTransferRequest Find(string requestId)
        {
            lock (Sync)
            {
                return _queue.Where(e => e.Id == requestId).Select(e => new BackgroundTransferRequest(e)).FirstOrDefault();
            }
        }

        public static void Add(BackgroundTransferRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            TransferEntry entry = request.Entry;
            // As on the phone, downloads land only under shared/transfers.
            string path = entry.DownloadLocation == null ? null : entry.DownloadLocation.OriginalString.TrimStart('/');
            if (path == null || !path.StartsWith("shared/transfers/", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("DownloadLocation must be under shared/transfers/.");
            }
            lock (Sync)
            {
                if (entry.Cancel != null)
                {
                    throw new InvalidOperationException("The request has already been added.");
                }
                _queue.Add(entry);
                // The status goes straight to Transferring and the download starts at once, with
                // TransferPreferences ignored. On the phone, a request with preferences None waits
                // for Wi-Fi and external power, and an app may queue at most 25 requests, a limit
                // this stub never enforces.
                entry.Status = TransferStatus.Transferring;
                entry.Context = SynchronizationContext.Current;
                entry.Cancel = new CancellationTokenSource();
            }
            // Downloads run only while this process lives, unlike the phone, where transfers go on
            // after the app closes.
            Task.Run(delegate { return DownloadAsync(entry, path, entry.Cancel.Token); });
        }

        public static void Remove(BackgroundTransferRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            lock (Sync)
            {
                if (!_queue.Remove(request.Entry))
                {
                    throw new InvalidOperationException("The request is not in the queue.");
                }
                request.Entry.Cancel.Cancel();
            }
        }

        // Downloads into isolated storage, reporting progress per chunk.
        private static async Task DownloadAsync(TransferEntry entry, string path, CancellationToken token)
        {
            long statusCode = 0;
            try
            {
                // Same network as the app: the default web proxy.
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                using (HttpClient client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null }))
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(entry.Method), entry.RequestUri))
                {
                    foreach (KeyValuePair<string, string> header in entry.Headers)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        entry.TotalBytes = response.Content.Headers.ContentLength ?? -1;
                        if (response.IsSuccessStatusCode)
                        {
                            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                store.CreateDirectory(Path.GetDirectoryName(path));
                                using (Stream body = await response.Content.ReadAsStreamAsync(token))
                                using (IsolatedStorageFileStream file = store.OpenFile(path, FileMode.Create))
                                {
                                    byte[] buffer = new byte[16384];
                                    int read;
                                    while ((read = await body.ReadAsync(buffer, token)) > 0)
                                    {
                                        await file.WriteAsync(buffer.AsMemory(0, read), token);
                                        Interlocked.Add(ref entry.BytesReceived, read);
                                        Raise(entry, false);
                                    }
                                }
                            }
                        }
                        statusCode = (int)response.StatusCode;
                    }
                }
            }
            catch
            {
                // A network failure completes with status code 0.
            }
            // A failed transfer shows only status code 0; unlike the phone, there is no
            // TransferError to say why.
            lock (Sync)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                entry.StatusCode = statusCode;
                entry.Status = TransferStatus.Completed;
            }
            // TransferStatusChanged fires only here, once, at completion; the phone also raises it
            // each time a transfer moves between waiting and transferring states.
            Raise(entry, true);
        }

        // Raises the event on every live view, posted to the UI context captured in Add.
        private static void Raise(TransferEntry entry, bool status)
        {
            SendOrPostCallback callback = delegate
            {
                foreach (BackgroundTransferRequest view in entry.Views)
                {
                    view.Raise(status);
                }
            };
            if (entry.Context == null)
            {
                callback(null);
            }
            else
            {
                entry.Context.Post(callback, null);
            }
        }
    }
}
