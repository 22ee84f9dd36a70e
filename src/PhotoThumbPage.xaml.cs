/*
 * Shows the thumbnails of the album held in the shared thumbnail view model and opens the photo
 * viewer at the one that was tapped.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BeautyAttention.Controllers;
using BeautyAttention.Models;
using BeautyAttention.Settings;
using BeautyAttention.ViewModels;

namespace BeautyAttention
{
    public partial class PhotoThumbPage : PhoneApplicationPage
    {
        private PhotoThumbPageViewModel ViewModel { get; set; }

        public PhotoThumbPage()
        {
            InitializeComponent();

            DataContext = App.ThumbViewModel;
            ViewModel = DataContext as PhotoThumbPageViewModel;            
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Clearing the selection on every arrival lets the same thumbnail be tapped again
            // after coming back; the resulting -1 change is ignored by the handler.
            ThumbListBox.SelectedIndex = -1;
            LoadPageData();
        }

        private void LoadPageData()
        {
            
        }
      
         private void ThumbListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ThumbListBox.SelectedIndex != -1)
            {
                // The viewer gets the same collection instance, and the tapped index is passed in
                // the query string.
                App.PhotoViewModel.PhotoList = App.ThumbViewModel.PhotoList;

                this.NavigationService.Navigate(new Uri(string.Format("/PhotoViewPage.xaml?selectedIndex={0}", ThumbListBox.SelectedIndex), UriKind.Relative));                
            }
        }      
    }
}
