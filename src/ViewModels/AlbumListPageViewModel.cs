/*
 * Holds two album lists for binding: the online list, downloaded from a fixed feed and parsed from
 * XML, and the offline list, copied from App.MainPageViewModel.GetDownloadedAlbumList. Both
 * properties raise PropertyChanged when a different collection is assigned, and the load methods
 * assign a new collection instead of editing the existing one, so bound views refresh through the
 * setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using BeautyAttention.Models;
using Microsoft.Phone.Shell;

namespace BeautyAttention.ViewModels
{
    public class AlbumListPageViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<Album> _onlineAlbumList;
        public ObservableCollection<Album> OnlineAlbumList
        {
            get { return _onlineAlbumList; }
            set
            {
                // Only a different collection instance raises the event; assigning the same one
                // again does nothing.
                if (_onlineAlbumList != value)
                {
                    _onlineAlbumList = value;
                    NotifyPropertyChanged("OnlineAlbumList");
                }
            }
        }

        private ObservableCollection<Album> _offlineAlbumList;
        public ObservableCollection<Album> OfflineAlbumList
        {
            get { return _offlineAlbumList; }
            set
            {
                if (_offlineAlbumList != value)
                {
                    _offlineAlbumList = value;
                    NotifyPropertyChanged("OfflineAlbumList");
                }
            }
        }

        /// <summary>
        /// Returns at once; the online list is replaced only when the download completes without
        /// error or cancellation.
        /// </summary>
        public void GetOnlineAlbumList()
        {
            if (SystemTray.ProgressIndicator == null)
            {
                SystemTray.ProgressIndicator = new ProgressIndicator();
            }
            SystemTray.ProgressIndicator.IsVisible = true;
            SystemTray.ProgressIndicator.Text = "正在下載正妹目錄";
            SystemTray.ProgressIndicator.IsIndeterminate = true;

            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (sender, args) =>
            {
                // The indicator is hidden before the cancel and error checks, so it goes away on
                // every outcome.
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsIndeterminate = false;
                    SystemTray.ProgressIndicator.IsVisible = false;
                }

                // A cancelled or failed download returns early and keeps the previous list, which
                // stays null if none was ever loaded.
                if (args.Cancelled) return;

                if (args.Error != null) return;

                // If parsing throws, the assignment is not reached and the list stays as it was.
                this.OnlineAlbumList = new ObservableCollection<Album>(ParseAlbumSettingString(args.Result));
            };

            wc.DownloadStringAsync(new Uri("http://app.photofeed.example/beauty/album/all/"));
        }

        /// <summary>
        /// Wraps the stored albums in a new collection, so each call raises the OfflineAlbumList
        /// change.
        /// </summary>
        public void GetDownloadedAlbumList()
        {
            this.OfflineAlbumList = new ObservableCollection<Album>(App.MainPageViewModel.GetDownloadedAlbumList());
        }

        /// <summary>
        /// Each album element also carries the artist fields, so AlbumArtist is built from the same
        /// element and shares its artist_id; only these fields are filled and other Album members
        /// keep their defaults.
        /// </summary>
        private List<Album> ParseAlbumSettingString(string albumSettingString)
        {
            XDocument xdoc = XDocument.Parse(albumSettingString);
            var query = from xmlAlbumSetting in xdoc.Descendants("album")
                        select new Album()
                        {
                            AlbumId = Int32.Parse(xmlAlbumSetting.Element("id").Value),
                            ArtistId = Int32.Parse(xmlAlbumSetting.Element("artist_id").Value),
                            PreviewImgThumbLink = xmlAlbumSetting.Element("previewImgThumbLink").Value,
                            PubDate = DateTime.Parse(xmlAlbumSetting.Element("pubDate").Value),
                            AlbumArtist = new Artist()
                            {
                                ArtistId = Int32.Parse(xmlAlbumSetting.Element("artist_id").Value),
                                DateOfBirth = xmlAlbumSetting.Element("dateOfBirth").Value,
                                NameEN = xmlAlbumSetting.Element("nameEN").Value,
                                NameJP = xmlAlbumSetting.Element("nameJP").Value,
                                NameSC = xmlAlbumSetting.Element("nameSC").Value,
                                NameTC = xmlAlbumSetting.Element("nameTC").Value,
                                PlaceOfBirth = xmlAlbumSetting.Element("placeOfBirth").Value
                            }
                        };
            return query.ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // The null check covers the case where nothing has subscribed yet.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
