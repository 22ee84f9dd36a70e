/*
 * Wraps one data context opened from a connection string and exposes a bindable SelectedAlbum that
 * raises PropertyChanged when it changes. The query methods read albums, artists and photos, and
 * the album queries inner-join each album to its artist by ArtistId and pass each pair through
 * SetAlbumArtist. The Add methods insert a row and submit at once, while SaveChangesToDB and
 * SavesChangesToDB both submit whatever edits the context is tracking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BeautyAttention.Models;

namespace BeautyAttention.ViewModels
{
    public class MainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This one context serves every query and write, so edits to entities it returned are
        /// stored only when SubmitChanges runs on it.
        /// </summary>
        private AppDataContext appDB;

        public MainPageViewModel(string appDBConnectionString)
        {
            appDB = new AppDataContext(appDBConnectionString);
        }

        private BeautyAttention.Models.Album _selectedAlbum = null;
        public BeautyAttention.Models.Album SelectedAlbum
        {
            get { return _selectedAlbum; }
            set
            {
                // Assigning a value equal under != raises no notification.
                if (_selectedAlbum != value)
                {
                    _selectedAlbum = value;
                    NotifyPropertyChanged("SelectedAlbum");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, and this check keeps the call from
            // throwing in that case.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /*Methods*/
        public Album GetLatestAlbum()
        {
            Album album = null;

            // Because of the inner join, an album whose ArtistId matches no artist is never
            // returned, even if it is the newest.
            var q = from _album in appDB.Albums
                    join _artist in appDB.Artists on _album.ArtistId equals _artist.ArtistId
                    orderby _album.PubDate descending
                    select (_album.SetAlbumArtist(_artist));

            var q2 = q.Take(1);

            // The result is null when no joined album exists.
            if (q2.Count() > 0)
            {
                album = q2.First();
            }

            return album;
        }

        public List<Album> GetDownloadedAlbumList()
        {
            // Only albums flagged as downloaded are kept, newest PubDate first, and the list is
            // empty rather than null when none match.
            var q = from _album in appDB.Albums
                    join _artist in appDB.Artists on _album.ArtistId equals _artist.ArtistId
                    where _album.AlbumDownloaded == true
                    orderby _album.PubDate descending
                    select (_album.SetAlbumArtist(_artist));

            return q.ToList();
        }

        public Album GetAlbumByRequestId(string requestId)
        {
            Album album;

            var q = from _album in appDB.Albums
                    join _artist in appDB.Artists on _album.ArtistId equals _artist.ArtistId
                    where _album.RequestId == requestId
                    select (_album.SetAlbumArtist(_artist));

            // With no orderby, if several albums share a RequestId, which one comes first is not
            // fixed, and the result is null when none match.
            if (q.Count() > 0)
            {
                album = q.First();
            }
            else
            {
                album = null;
            }

            return album;
        }

        public Artist GetArtistByArtistId(int id)
        {
            Artist artist = null;

            var q = from _artist in appDB.Artists
                    where _artist.ArtistId == id
                    select _artist;

            // The result is null when no artist has this id.
            if (q.Count() > 0)
            {
                artist = q.First();
            }

            return artist;
        }

        public Album GetAlbumByAlbumId(int id)
        {
            Album album = null;

            var q = from _album in appDB.Albums
                    join _artist in appDB.Artists on _album.ArtistId equals _artist.ArtistId
                    where _album.AlbumId == id
                    select (_album.SetAlbumArtist(_artist));

            if (q.Count() > 0)
            {
                album = q.First();
            }

            return album;
        }

        public List<Photo> GetPhotoListByAlbumId(int id)
        {
            List<Photo> photoListResults = null;

            var q = from _photo in appDB.Photos
                    where _photo.AlbumId == id
                    orderby _photo.DisplayOrder
                    select _photo;

            // When the album has no photos the result is null, not an empty list, so callers must
            // check for null.
            if (q.Count() > 0)
            {
                photoListResults = q.ToList();
            }

            return photoListResults;
        }

        public void SavesChangesToDB()
        {
            appDB.SubmitChanges();
        }

        public void AddArtist(Artist newArtist)
        {
            // SubmitChanges also writes any other pending edits on the shared context, not just
            // this insert.
            appDB.Artists.InsertOnSubmit(newArtist);
            appDB.SubmitChanges();
        }

        public void AddAlbum(Album newAlbum)
        {
            appDB.Albums.InsertOnSubmit(newAlbum);
            appDB.SubmitChanges();
        }

        public void AddPhoto(Photo newPhoto)
        {
            appDB.Photos.InsertOnSubmit(newPhoto);
            appDB.SubmitChanges();
        }

        public void SaveChangesToDB()
        {
            appDB.SubmitChanges();
        }
    }
}
