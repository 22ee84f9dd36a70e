/*
 * Serves photo images and URIs for the full-screen viewer from PhotoList and SelectedIndex, and
 * moves the index forward or back. The image properties are built from the URI properties, which
 * all index into PhotoList, so they need a non-empty list and an index in range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using BeautyAttention.Models;
using System.ComponentModel;

namespace BeautyAttention.ViewModels
{
    /// <summary>
    /// Holds the photo list and position for the full photo view. Next and previous wrap around at
    /// both ends.
    /// </summary>
    public class PhotoViewPageViewModel : INotifyPropertyChanged
    {
        private int _selectedIndex;
        ObservableCollection<Photo> _photoList = new ObservableCollection<Photo>();

        public ObservableCollection<Photo> PhotoList
        {
            get { return _photoList; }
            set
            {
                // Assigning the same instance raises nothing.
                if (_photoList != value)
                {
                    _photoList = value;
                    NotifyPropertyChanged("PhotoList");
                }
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    // Only SelectedIndex is announced; CurrentPhoto, NextPhoto and PreviousPhoto
                    // get no change notice from here.
                    NotifyPropertyChanged("SelectedIndex");
                }
            }
        }

        public BitmapImage CurrentPhoto
        {
            get
            {
                // A new BitmapImage is created on every read.
                return new BitmapImage(CurrentPhotoUri);
            }
        }

        public BitmapImage NextPhoto
        {
            get
            {
                return new BitmapImage(NextPhotoUri);
            }
        }

        public BitmapImage PreviousPhoto
        {
            get
            {
                return new BitmapImage(PreviousPhotoUri);
            }
        }        

        public Uri CurrentPhotoUri
        {
            get
            {
                // OriginalFilePath is accepted as a relative or an absolute path, as stored.
                return new Uri(PhotoList[SelectedIndex].OriginalFilePath, UriKind.RelativeOrAbsolute);
            }
        }

        public Uri NextPhotoUri
        {
            get
            {
                int photoIndex;
                // With five photos, index 4 gives 0 and index 2 gives 3.
                if (SelectedIndex == PhotoList.Count - 1)
                {
                    photoIndex = 0;
                }
                else
                {
                    photoIndex = SelectedIndex + 1;
                }
                return new Uri(PhotoList[photoIndex].OriginalFilePath, UriKind.RelativeOrAbsolute);
            }
        }

        public Uri PreviousPhotoUri
        {
            get
            {
                int photoIndex;
                // With five photos, index 0 gives 4 and index 3 gives 2.
                if (SelectedIndex == 0)
                {
                    photoIndex = PhotoList.Count - 1;
                }
                else
                {
                    photoIndex = SelectedIndex - 1;
                }
                return new Uri(PhotoList[photoIndex].OriginalFilePath, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Moves the index the same way NextPhotoUri picks its photo, so the setter raises
        /// SelectedIndex.
        /// </summary>
        public void GoNextPhoto()
        {
            if (SelectedIndex == PhotoList.Count - 1)
            {
                SelectedIndex = 0;
            }
            else
            {
                SelectedIndex = SelectedIndex + 1;
            }
        }

        public void GoPreviousPhoto()
        {
            if (SelectedIndex == 0)
            {
                SelectedIndex = PhotoList.Count - 1;
            }
            else
            {
                SelectedIndex = SelectedIndex - 1;
            }
        }

        #region CODE SNIPPET START : INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {

            // Skipped when nothing is subscribed.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
