/*
 * Holds the photo list, title and subtitle that a thumbnail page binds to, and raises
 * PropertyChanged whenever one of them is replaced with a different value. The list starts as an
 * empty observable collection, so adding or removing photos is reported by the collection's own
 * events, while PropertyChanged fires only when the whole collection is swapped.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using BeautyAttention.Models;

namespace BeautyAttention.ViewModels
{
    public class PhotoThumbPageViewModel : INotifyPropertyChanged
    {
		private ObservableCollection<Photo> _photoList = new ObservableCollection<Photo>();

        public ObservableCollection<Photo> PhotoList
		{
			get { return _photoList; }
			set 
			{ 
                // Compared by reference: assigning the same collection raises nothing, even if its
                // contents have changed.
                if (_photoList != value)
				{			
					_photoList = value;
					NotifyPropertyChanged("PhotoList");
				}
			}
		}

        string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        string _subtitle;
        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                if (_subtitle == value)
                    return;
                _subtitle = value;
                NotifyPropertyChanged("Subtitle");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public PhotoThumbPageViewModel()
        {
            
        }

    }
}
