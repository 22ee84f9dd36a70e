/*
 * A LINQ to SQL table row for an artist, with one column per property. Every property setter
 * follows one pattern: when the new value differs from the stored one, it raises PropertyChanging,
 * stores the value, then raises PropertyChanged. Assigning an equal value raises nothing.
 * PropertyChanging lets a DataContext note that the entity is about to change, and PropertyChanged
 * lets bound UI or other listeners refresh. Id is filled by the database on insert, while the
 * remaining columns are plain values set by the code that builds the row.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;

namespace BeautyAttention.Models
{
    /// <summary>
    /// LINQ to SQL entity for an album's artist. ArtistId is the web service's id; Id is the database's own key.
    /// </summary>
    [Table]
    public class Artist : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private int _id;
        /// <summary>
        /// IsDbGenerated leaves the value to the identity column, and AutoSync.OnInsert makes LINQ
        /// to SQL write the new key back through this setter once SubmitChanges inserts the row. A
        /// new object therefore keeps Id 0 until then.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get { return _id; }
            set
            {
                // Equal values skip both events, so setting a value again does not mark the row as
                // changed.
                if (_id != value)
                {
                    // Raised before the field changes so that change tracking can keep the old
                    // value; the name passed must match the property exactly for listeners that
                    // look it up.
                    NotifyPropertyChanging("Id");
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        private int _artistId;
        /// <summary>
        /// A bare Column maps to a column named like the property; an int column is NOT NULL, while
        /// the string columns below accept null.
        /// </summary>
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

        private string _dateOfBirth;
        [Column]
        public string DateOfBirth
        {
            get { return _dateOfBirth; }
            set
            {
                // Strings compare by content here, so assigning an equal string held in another
                // instance raises no events.
                if (_dateOfBirth != value)
                {
                    NotifyPropertyChanging("DateOfBirth");
                    _dateOfBirth = value;
                    NotifyPropertyChanged("DateOfBirth");
                }
            }
        }

        private string _nameEN;
        [Column]
        public string NameEN
        {
            get { return _nameEN; }
            set
            {
                if (_nameEN != value)
                {
                    NotifyPropertyChanging("NameEN");
                    _nameEN = value;
                    NotifyPropertyChanged("NameEN");
                }
            }
        }

        private string _nameJP;
        [Column]
        public string NameJP
        {
            get { return _nameJP; }
            set
            {
                if (_nameJP != value)
                {
                    NotifyPropertyChanging("NameJP");
                    _nameJP = value;
                    NotifyPropertyChanged("NameJP");
                }
            }
        }

        private string _nameSC;
        [Column]
        public string NameSC
        {
            get { return _nameSC; }
            set
            {
                if (_nameSC != value)
                {
                    NotifyPropertyChanging("NameSC");
                    _nameSC = value;
                    NotifyPropertyChanged("NameSC");
                }
            }
        }

        private string _nameTC;
        [Column]
        public string NameTC
        {
            get { return _nameTC; }
            set
            {
                if (_nameTC != value)
                {
                    NotifyPropertyChanging("NameTC");
                    _nameTC = value;
                    NotifyPropertyChanged("NameTC");
                }
            }
        }

        private string _photoImgLink;
        [Column]
        public string PhotoImgLink
        {
            get { return _photoImgLink; }
            set
            {
                if (_photoImgLink != value)
                {
                    NotifyPropertyChanging("PhotoImgLink");
                    _photoImgLink = value;
                    NotifyPropertyChanged("PhotoImgLink");
                }
            }
        }

        private string _placeOfBirth;
        [Column]
        public string PlaceOfBirth
        {
            get { return _placeOfBirth; }
            set
            {
                if (_placeOfBirth != value)
                {
                    NotifyPropertyChanging("PlaceOfBirth");
                    _placeOfBirth = value;
                    NotifyPropertyChanged("PlaceOfBirth");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Both helpers raise only when someone has subscribed; with no listener, a setter just
            // stores the value.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        private void NotifyPropertyChanging(String propertyName)
        {
            if (null != PropertyChanging)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
