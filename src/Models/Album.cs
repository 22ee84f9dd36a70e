/*
 * Holds one album both as a LINQ to SQL row, in a table indexed by PubDate newest first, and as a
 * bindable object for the UI. A stored property's setter does nothing when the value is unchanged.
 * Otherwise it raises PropertyChanging, stores the field, then raises PropertyChanged, so the data
 * context can track edits and bound views can refresh. Setters whose value feeds a computed
 * property also announce that property, so a change of date, thumbnail link or theme reaches
 * CoverTitle, PreviewImgThumbBitmap or DisplayTextColor. AlbumArtist and TransferRequest have no
 * Column attribute, so they live only in memory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.Linq.Mapping;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Data.Linq.Mapping;
using System.Security.Cryptography;

namespace BeautyAttention.Models
{
    //collection segment
    //a collection be like an album, which contains photos

    [Table]
    [Index(Columns="PubDate DESC")]
    public class Album : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// LINQ to SQL creates rows through this parameterless constructor and then fills in the
        /// properties.
        /// </summary>
        public Album() {}

        //internal field
        private int _id;
        private int _albumId;
        private DateTime _pubDate;
        private int _artistId;
        private string _previewImgThumbLink;
        private string _previewImgLink;
        private string _backgroundImgLink;
        private int _albumImgCount;
        private string _albumLink;
        private string _albumFileSize;
        /// <summary>
        /// Id of the background transfer downloading this album; the download page passes a
        /// request's id to GetAlbumByRequestId to find the album it belongs to.
        /// </summary>
        private string _requestId;
        private int _downloadPercent;
        private string _backgroundImgFilePath;
        private string _previewImgFilePath;
        private bool _isDarkTheme;
        /// <summary>
        /// The download page sets this once a finished transfer's file has been moved into place,
        /// and then saves it to the database.
        /// </summary>
        private bool _albumDownloaded;

        /// <summary>
        /// The database assigns this identity on insert, and AutoSync copies it back into the
        /// object after the insert; AlbumId is also marked as a key, so rows are keyed on both.
        /// </summary>
        [Column(IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
        public int Id 
        {
            get { return _id; }
            set 
            {
                if (_id != value)
                {
                    // Raised before the store so that the data context's change tracking can see
                    // the old value.
                    NotifyPropertyChanging("Id");
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        [Column(DbType = "INT NOT NULL", CanBeNull = false, IsPrimaryKey = true)]
        public int AlbumId
        {
            get { return _albumId; }
            set 
            {
                if (_albumId != value)
                {
                    NotifyPropertyChanging("AlbumId");
                    _albumId = value;
                    NotifyPropertyChanged("AlbumId");
                }
            }
        }

        [Column]
        public DateTime PubDate
        {
            get { return _pubDate; }
            set 
            {
                if (_pubDate != value)
                {
                    NotifyPropertyChanging("PubDate");
                    _pubDate = value;
                    NotifyPropertyChanged("PubDate");
                    // CoverTitle is computed from PubDate, so bound views are told it changed too;
                    // no PropertyChanging is raised for it because it is not stored.
                    NotifyPropertyChanged("CoverTitle");

                }
            }
        }

        [Column]
        public int ArtistId
        {
            get { return _artistId; }
            set 
            {
                if (_artistId != value)
                {
                    NotifyPropertyChanging("ArtistId");
                    _artistId = value;
                    NotifyPropertyChanged("ArtistId");
                }
            }
        }

        [Column]
        public string PreviewImgThumbLink
        {
            get { return _previewImgThumbLink; }
            set 
            {
                if (_previewImgThumbLink != value)
                {
                    NotifyPropertyChanging("PreviewImgThumbLink");
                    _previewImgThumbLink = value;
                    NotifyPropertyChanged("PreviewImgThumbLink");
                    // Refreshes the thumbnail binding, whose getter builds a new bitmap from this
                    // link.
                    NotifyPropertyChanged("PreviewImgThumbBitmap");
                }
            }
        }

        [Column]
        public string PreviewImgLink
        {
            get { return _previewImgLink; }
            set 
            {
                if (_previewImgLink != value)
                {
                    NotifyPropertyChanging("PreviewImgLink");
                    _previewImgLink = value;
                    NotifyPropertyChanged("PreviewImgLink");
                }
            }
        }

        [Column]
        public string BackgroundImgLink 
        {
            get { return _backgroundImgLink; }
            set 
            {
                if (_backgroundImgLink != value)
                {
                    NotifyPropertyChanging("BackgroundImgLink");
                    _backgroundImgLink = value;
                    NotifyPropertyChanged("BackgroundImgLink");
                }
            }
        }

        [Column]
        public int AlbumImgCount
        {
            get { return _albumImgCount; }
            set 
            {
                if (_albumImgCount != value)
                {
                    NotifyPropertyChanging("AlbumImgCount");
                    _albumImgCount = value;
                    NotifyPropertyChanged("AlbumImgCount");
                }
            }
        }

        [Column]
        public string AlbumLink
        {
            get { return _albumLink; }
            set 
            {
                if (_albumLink != value)
                {
                    NotifyPropertyChanging("AlbumLink");
                    _albumLink = value;
                    NotifyPropertyChanged("AlbumLink");
                }
            }
        }

        [Column]
        public string AlbumFileSize
        {
            get { return _albumFileSize; }
            set 
            {
                if (_albumFileSize != value)
                {
                    NotifyPropertyChanging("AlbumFileSize");
                    _albumFileSize = value;
                    NotifyPropertyChanged("AlbumFileSize");
                }
            }
        }

        [Column]
        public string RequestId
        {
            get { return _requestId; }
            set 
            {
                if (_requestId != value)
                {
                    NotifyPropertyChanging("RequestId");
                    _requestId = value;
                    NotifyPropertyChanged("RequestId");
                }
            }
        }

        [Column]
        public int DownloadPercent
        {
            get { return _downloadPercent; }
            set 
            {
                if (_downloadPercent != value)
                {
                    NotifyPropertyChanging("DownloadPercent");
                    _downloadPercent = value;
                    NotifyPropertyChanged("DownloadPercent");
                }
            }
        }

        [Column]
        public string BackgroundImgFilePath
        {
            get { return _backgroundImgFilePath; }
            set 
            {
                if (_backgroundImgFilePath != value)
                {
                    NotifyPropertyChanging("BackgroundImgFilePath");
                    _backgroundImgFilePath = value;
                    NotifyPropertyChanged("BackgroundImgFilePath");
                }
            }
        }

        [Column]
        public string PreviewImgFilePath 
        {
            get { return _previewImgFilePath; }
            set 
            {
                if (_previewImgFilePath != value)
                {
                    NotifyPropertyChanging("PreviewImgFilePath");
                    _previewImgFilePath = value;
                    NotifyPropertyChanged("PreviewImgFilePath");
                }
            }
        }

        [Column]
        public bool IsDarkTheme
        {
            get { return _isDarkTheme; }
            set 
            {
                if (_isDarkTheme != value)
                {
                    NotifyPropertyChanging("IsDarkTheme");
                    _isDarkTheme = value;
                    NotifyPropertyChanged("IsDarkTheme");
                    // The text brush depends on this flag, so it is announced again.
                    NotifyPropertyChanged("DisplayTextColor");

                }
            }
        }

        [Column]
        public bool AlbumDownloaded
        {
            get { return _albumDownloaded; }
            set 
            {
                if (_albumDownloaded != value)
                {
                    NotifyPropertyChanging("AlbumDownloaded");
                    _albumDownloaded = value;
                    NotifyPropertyChanged("AlbumDownloaded");
                }
            }
        }

        /// <summary>
        /// Not a column: it is set in memory, for example through SetAlbumArtist, and is not saved
        /// with the row.
        /// </summary>
        public Artist AlbumArtist { get; set; }

        public BitmapImage CoverImageBitmap
        {
            //load background Image from local storage(isolatedStorage)
            get
            {
                // A fresh bitmap is made on every read; if no file exists at
                // BackgroundImgFilePath, it is returned with no source, so the view shows nothing
                // instead of failing.
                BitmapImage bitmap = new BitmapImage();
                using (var file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(BackgroundImgFilePath))
                    {
                        // The stream is closed right after SetSource, and the storage handle after
                        // that, so no file stays open between reads.
                        using (var fileStream = file.OpenFile(BackgroundImgFilePath, FileMode.Open, FileAccess.Read))
                        {
                            bitmap.SetSource(fileStream);
                        }
                    }
                }
                return bitmap;
            }
        }

        public BitmapImage PreviewImgThumbBitmap
        {
            //load PreviewImgThumbImg from its link
            get
            {
                // The Uri(string) constructor needs an absolute address and throws on null, so a
                // missing or relative link fails here instead of giving an empty image.
                Uri imgUri = new Uri(PreviewImgThumbLink);
                return new BitmapImage(imgUri);
            }
        }

        public string CoverTitle
        {
            //determine the albumpreview view date state: Today or date
            get
            {
                // Both dates use the same format and are compared as text, which drops the time of
                // day, so any moment on the current day gives "today". Any other day gives a
                // two-digit day and month with the year dropped. The "/" in these formats is the
                // culture's date separator, but both strings use the same culture, so the
                // comparison still holds.
                string albumDate = string.Format("{0:dd/MM/yyyy}", PubDate);
                string thisDate = string.Format("{0:dd/MM/yyyy}", DateTime.Today);

                if (albumDate == thisDate)
                    return "today";
                else
                    return string.Format("{0:dd/MM}", PubDate);
            }
        }

        public SolidColorBrush DisplayTextColor
        {
            //determine the albumPreviewImage text color
            get
            {
                // Each read makes a new brush: opaque black when IsDarkTheme is true, and opaque
                // white otherwise.
                SolidColorBrush color = new SolidColorBrush();
                if (IsDarkTheme)
                    color.Color = Color.FromArgb(0xff, 0, 0, 0);
                else
                    color.Color = Color.FromArgb(0xff, 255, 255, 255);
                return color;
            }
        }

        /// <summary>
        /// Not stored: DownloadManagerPage attaches the live request whose id matches RequestId,
        /// hooks its status and progress events, and disposes it when the page is left.
        /// </summary>
        public BackgroundTransferRequest TransferRequest { get; set; }

        /// <summary>
        /// Returns the same album so that the call can sit inside an expression or a query
        /// projection.
        /// </summary>
        public Album SetAlbumArtist(Artist inputArtist)
        {
            this.AlbumArtist = inputArtist;
            return this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed, so a failing handler cannot abort a
        /// setter whose field has already changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Unlike NotifyPropertyChanged, this lets a subscriber's exception propagate; because it
        /// runs before the store, a throw leaves the field unchanged.
        /// </summary>
        private void NotifyPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
