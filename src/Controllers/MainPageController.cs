/*
 * Downloads album descriptions as XML and stores any new album, artist and photos through
 * App.MainPageViewModel. It then fetches the artist thumbnail, album thumbnail and cover image
 * into isolated storage. GetAlbumSetting drives this flow: its completion handler parses the same
 * response string with the three Parse methods, then calls DownloadFileToIsoStorage for each image
 * not yet saved. The caller's success callback is tied to the cover image, so it runs once the
 * cover is on disk, either at once or when its download ends. The system tray progress indicator
 * is shared by these calls and hidden when a download finishes, while
 * BackgroundDownloadZipFileToIsoStorage separately queues a file with the background transfer
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using BeautyAttention.Models;
using BeautyAttention.Settings;
using Microsoft.Phone.Shell;
using Microsoft.Phone.BackgroundTransfer;
using System.Windows;

namespace BeautyAttention.Controllers
{
    public class MainPageController
    {
        /// <summary>
        /// Album from the most recent completed GetAlbumSetting response; it is replaced by the
        /// stored copy when that album id is already in the database.
        /// </summary>
        private Album downloadAlbum;

        /// <summary>
        /// Passing null as the id makes the other overload fetch the latest album instead of a
        /// given one.
        /// </summary>
        public void GetAlbumSetting(Func<bool> downloadSuccessCallback)
        {
            GetAlbumSetting(null, downloadSuccessCallback);
        }

        /// <summary>
        /// Shows the progress indicator, starts the XML download and returns at once; all further
        /// work runs in the completion handler, and downloadSuccessCallback may be null.
        /// </summary>
        public void GetAlbumSetting(int? albumId, Func<bool> downloadSuccessCallback)
        {
            // The indicator is created on first use so the property sets below never run against
            // null.
            if (SystemTray.ProgressIndicator == null)
            {
                SystemTray.ProgressIndicator = new ProgressIndicator();
            }
            SystemTray.ProgressIndicator.IsVisible = true;
            SystemTray.ProgressIndicator.Text = "正在下載正妹圖集資料";
            SystemTray.ProgressIndicator.IsIndeterminate = true;

            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (sender, args) =>
            {
                // On cancel or error the progress indicator is hidden before returning, so it does not
                // stay visible.
                if (args.Cancelled || args.Error != null)
                {
                    SystemTray.ProgressIndicator.IsIndeterminate = false;
                    SystemTray.ProgressIndicator.IsVisible = false;
                    return;
                }

                // Parsing throws if the response has no album element or a non-numeric id, and
                // that exception is not caught inside this handler.
                this.downloadAlbum = ParseAlbumSettingString(args.Result);
                Album dbAlbum = App.MainPageViewModel.GetAlbumByAlbumId(downloadAlbum.AlbumId);
                // Only a new album is written: the parsed album, its artist when no artist with
                // that id exists yet, and every photo in the response; an album already stored is
                // reused as is and its photos are not added again.
                if (dbAlbum == null)
                {
                    App.MainPageViewModel.AddAlbum(downloadAlbum);

                    Artist artist = ParseArtistSettingString(args.Result);
                    // An existing artist wins over the parsed one, so the stored record is linked
                    // instead of a second artist with the same id being added.
                    downloadAlbum.AlbumArtist = App.MainPageViewModel.GetArtistByArtistId(artist.ArtistId);
                    if (downloadAlbum.AlbumArtist == null)
                    {
                        App.MainPageViewModel.AddArtist(artist);
                        downloadAlbum.AlbumArtist = artist;
                    }
                    
                    List<Photo> photoList = ParsePhotoSettingString(args.Result);
                    foreach (Photo photo in photoList)
                    {
                        App.MainPageViewModel.AddPhoto(photo);
                    }
                }
                else
                {
                    downloadAlbum = dbAlbum;
                }

                IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication();

                // Each image path is keyed by id and checked first so saved files are not fetched
                // again, e.g. artist 7 gives Artists/7/artistThumb.jpg and album 12 gives
                // Photos/12/albumThumb.jpg and Photos/12/cover.jpg.
                string artistThumbPath = string.Format("Artists/{0}/artistThumb.jpg", downloadAlbum.ArtistId);
                if (!storageFile.FileExists(artistThumbPath))
                {
                    // The thumbnail downloads pass no callbacks, so nothing waits for them and
                    // their outcome is not reported back.
                    DownloadFileToIsoStorage(downloadAlbum.AlbumArtist.PhotoImgLink, artistThumbPath, null, null);
                }

                string albumThumbPath = string.Format("Photos/{0}/albumThumb.jpg", downloadAlbum.AlbumId);
                if (!storageFile.FileExists(albumThumbPath))
                {
                    DownloadFileToIsoStorage(downloadAlbum.PreviewImgThumbLink, albumThumbPath, null, null);
                }

                string albumCoverPath = string.Format("Photos/{0}/cover.jpg", downloadAlbum.AlbumId);
                if (!storageFile.FileExists(albumCoverPath))
                {
                    // Only the cover download carries the success callback, so the caller is
                    // notified after the cover file is saved, while SelectedAlbum is set right
                    // away, before that download completes.
                    DownloadFileToIsoStorage(downloadAlbum.BackgroundImgLink, albumCoverPath, downloadSuccessCallback, null);
                    App.MainPageViewModel.SelectedAlbum = downloadAlbum;
                }
                else
                {
                    // With the cover already stored no download will hide the indicator, so it is
                    // hidden here and the callback runs immediately.
                    if (SystemTray.ProgressIndicator != null)
                    {
                        SystemTray.ProgressIndicator.IsIndeterminate = false;
                        SystemTray.ProgressIndicator.IsVisible = false;
                    }
                    App.MainPageViewModel.SelectedAlbum = downloadAlbum;
                    if (downloadSuccessCallback != null)
                    {
                        downloadSuccessCallback();
                    }
                }
                // Released after the last FileExists check above.
                storageFile.Dispose();
            };

            // A null id selects the latest-album address; otherwise the id is formatted into
            // ALBUM_BY_ID_URL.
            if (albumId == null)
            {
                wc.DownloadStringAsync(new Uri(GlobalSettings.LATEST_ALBUM_URL));
            }
            else
            {
                wc.DownloadStringAsync(new Uri(string.Format(GlobalSettings.ALBUM_BY_ID_URL, albumId)));
            }

        }


        /// <summary>
        /// Maps the first artist element in the response to an Artist; a missing child element
        /// throws on .Value, a non-numeric id throws in Int32.Parse, and no artist element at all
        /// makes index 0 throw.
        /// </summary>
        private Artist ParseArtistSettingString(string albumSettingString)
        {
            XDocument xdoc = XDocument.Parse(albumSettingString);
            var query = from xmlArtistSetting in xdoc.Descendants("artist")
                        select new Artist()
                        {
                            ArtistId = Int32.Parse(xmlArtistSetting.Element("id").Value),
                            DateOfBirth = xmlArtistSetting.Element("dateOfBirth").Value,
                            NameEN = xmlArtistSetting.Element("nameEN").Value,
                            NameJP = xmlArtistSetting.Element("nameJP").Value,
                            NameSC = xmlArtistSetting.Element("nameSC").Value,
                            NameTC = xmlArtistSetting.Element("nameTC").Value,
                            PhotoImgLink = xmlArtistSetting.Element("photoImgLink").Value,
                            PlaceOfBirth = xmlArtistSetting.Element("placeOfBirth").Value,
                        };
            return query.ToArray()[0];
        }

        /// <summary>
        /// Maps the first album element to an Album, throwing in the same ways as
        /// ParseArtistSettingString on missing or malformed values.
        /// </summary>
        private Album ParseAlbumSettingString(string albumSettingString)
        {
            XDocument xdoc = XDocument.Parse(albumSettingString);
            var query = from xmlAlbumSetting in xdoc.Descendants("album")
                        select new Album()
                        {
                            // BackgroundImgFilePath is built to match the cover path used in
                            // GetAlbumSetting, e.g. id 12 gives Photos/12/cover.jpg; IsDarkTheme
                            // is true only for the exact text True, so true or TRUE give false.
                            AlbumId = Int32.Parse(xmlAlbumSetting.Element("id").Value),
                            ArtistId = Int32.Parse(xmlAlbumSetting.Element("artist_id").Value),
                            AlbumImgCount = Int32.Parse(xmlAlbumSetting.Element("albumImgCount").Value),
                            AlbumLink = xmlAlbumSetting.Element("albumLink").Value,
                            BackgroundImgLink = xmlAlbumSetting.Element("backgroundImgLink").Value,
                            PreviewImgLink = xmlAlbumSetting.Element("previewImgLink").Value,
                            PreviewImgThumbLink = xmlAlbumSetting.Element("previewImgThumbLink").Value,
                            PubDate = DateTime.Parse(xmlAlbumSetting.Element("pubDate").Value),
                            BackgroundImgFilePath = "Photos/" + xmlAlbumSetting.Element("id").Value + "/cover.jpg",
                            AlbumFileSize = xmlAlbumSetting.Element("albumFileSize").Value,
                            IsDarkTheme = xmlAlbumSetting.Element("isDarkTheme").Value == "True"
                        };
            return query.ToArray()[0];
        }

        /// <summary>
        /// Returns one Photo per photo element anywhere in the response, or an empty list when
        /// there are none.
        /// </summary>
        private List<Photo> ParsePhotoSettingString(string albumSettingString)
        {
            XDocument xdoc = XDocument.Parse(albumSettingString);
            var query = from xmlPhotoSetting in xdoc.Descendants("photo")
                        select new Photo()
                        {
                            // Id and PhotoId are both taken from the same id element.
                            Id = Int32.Parse(xmlPhotoSetting.Element("id").Value),
                            PhotoId = Int32.Parse(xmlPhotoSetting.Element("id").Value),
                            AlbumId = Int32.Parse(xmlPhotoSetting.Element("album_id").Value),
                            DisplayOrder = Int32.Parse(xmlPhotoSetting.Element("displayOrder").Value),
                            OriginalFilePath = xmlPhotoSetting.Element("originalFilePath").Value,
                            ThumbFilePath = xmlPhotoSetting.Element("thumbFilePath").Value
                        };
            return query.ToList();
        }

        /// <summary>
        /// Starts an asynchronous read of weblink and returns at once; on success the stream is
        /// saved at filenameWithPath through FileUtils and then downloadSuccessCallback runs.
        /// Either callback may be null, and their bool results are ignored.
        /// </summary>
        public void DownloadFileToIsoStorage(string weblink, string filenameWithPath, Func<bool> downloadSuccessCallback, Func<bool> downloadFailCallback)
        {
            FileUtils fu = new FileUtils();
            WebClient wc = new WebClient();

            wc.DownloadProgressChanged += (sender, args) =>
            {
            };

            wc.OpenReadCompleted += (sender, args) =>
            {
                // The shared tray indicator is hidden on every completion, success or failure,
                // whichever call showed it.
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsIndeterminate = false;
                    SystemTray.ProgressIndicator.IsVisible = false;
                }

                // On cancel or error nothing is saved and only the fail callback runs.
                if (args.Cancelled || args.Error != null)
                {
                    if (downloadFailCallback != null)
                    {
                        downloadFailCallback();
                    }
                    return;
                }

                // Reached only when the read succeeded; args.Result is the response stream being
                // written to isolated storage.
                fu.SaveStreamToIsoStore(args.Result, filenameWithPath);

                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsIndeterminate = false;
                    SystemTray.ProgressIndicator.IsVisible = false;
                }
                if (downloadSuccessCallback != null)
                {
                    downloadSuccessCallback();
                }
            };

            wc.OpenReadAsync(new Uri(weblink));
        }

        /// <summary>
        /// Queues weblink with the background transfer service and returns the request, or returns
        /// null after showing a message when the limit check, the add or the status check fails.
        /// filenameWithPath is not the download location; it travels with the request as its Tag.
        /// </summary>
        public BackgroundTransferRequest BackgroundDownloadZipFileToIsoStorage(string weblink, string filenameWithPath)
        {
            // Five or more requests already queued for the app stops the call before any request
            // is built.
            if (BackgroundTransferService.Requests.Count() >= 5)
            {
                MessageBox.Show("The maximum number of background file transfer requests for this application has been exceeded. ");
                return null;
            }

            // The link is escaped before parsing, so characters such as spaces become
            // percent-encoded.
            Uri transferUri = new Uri(Uri.EscapeUriString(weblink), UriKind.RelativeOrAbsolute);
            BackgroundTransferRequest newTransferRequest = new BackgroundTransferRequest(transferUri);

            newTransferRequest.Method = "GET";

            newTransferRequest.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Win64; x64; Trident/5.0)");
            newTransferRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
            newTransferRequest.Headers.Add("Cookie", "sessionid=YOUR_SESSION_ID");

            // The local file name is the text after the last slash, e.g. a link ending in
            // /files/a12.zip gives a12.zip; with no slash LastIndexOf returns -1 and the whole
            // link is used.
            string downloadPath = weblink.Substring(weblink.LastIndexOf("/") + 1);

            // The download is placed under shared/transfers, the folder background transfers write
            // to, so that example lands at shared/transfers/a12.zip.
            Uri downloadFileUri = new Uri("shared/transfers/" + downloadPath, UriKind.RelativeOrAbsolute);
            newTransferRequest.DownloadLocation = downloadFileUri;
            newTransferRequest.Tag = filenameWithPath;
            newTransferRequest.TransferPreferences = TransferPreferences.AllowCellularAndBattery;

            try
            {
                BackgroundTransferService.Add(newTransferRequest);

                // A status above 400 right after adding removes the request again, ignoring any
                // error from that removal, and throws so the catch below shows the message.
                if (newTransferRequest.StatusCode > 400)
                {
                    BackgroundTransferRequest failedRequest = BackgroundTransferService.Find(newTransferRequest.RequestId);
                    try
                    {
                        BackgroundTransferService.Remove(failedRequest);
                    }
                    catch (Exception) { }

                    throw new InvalidOperationException("Server side error, please try again later.");
                }

                return newTransferRequest;
            }
            catch (InvalidOperationException ex)
            {
                // Also catches InvalidOperationException thrown by Add itself and shows its
                // message before returning null.
                MessageBox.Show("Unable to add background transfer request. " + ex.Message);
            }
            catch (Exception)
            {
                // Any other exception gets a generic message and falls through to return null.
                MessageBox.Show("Unable to add background transfer request.");
            }

            return null;
        }

    }
}
