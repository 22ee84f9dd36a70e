/*
 * Lists online and downloaded albums and, once one is picked, returns to the previous page. Both
 * lists are filled when the page loads. Choosing a downloaded album sets it as the app-wide
 * selected album directly, while choosing an online one passes its id to a controller together
 * with the same go-back callback.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BeautyAttention.Controllers;
using BeautyAttention.ViewModels;
using BeautyAttention.Models;

namespace BeautyAttention
{
    public partial class AlbumListPage : PhoneApplicationPage
    {
        public AlbumListPageViewModel ViewModel { get; set; }

        public AlbumListPage()
        {
            InitializeComponent();

            DataContext = new AlbumListPageViewModel();
            ViewModel = DataContext as AlbumListPageViewModel;

            Loaded += new RoutedEventHandler(AlbumListPage_Loaded);
        }
       
        /// <summary>
        /// Runs on each Loaded event, so both lists are requested again every time the page is
        /// shown.
        /// </summary>
        void AlbumListPage_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.GetOnlineAlbumList();
            ViewModel.GetDownloadedAlbumList();            
        }

        private void OnlineAlbumListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {          
            // SelectedIndex is -1 when the selection is cleared; that change also raises this
            // event and is ignored here.
            if ((sender as ListBox).SelectedIndex != -1)
            {
                MainPageController c = new MainPageController();
                c.GetAlbumSetting(((sender as ListBox).SelectedItem as Album).AlbumId, GetAlbumSettingSuccessCallback);
            }
        }

        private void DownloadedAlbumListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedIndex != -1)
            {
                App.MainPageViewModel.SelectedAlbum = (sender as ListBox).SelectedItem as Album;
                GetAlbumSettingSuccessCallback();
            }
        }

        /// <summary>
        /// Returns true in every case; going back is skipped when there is no earlier page in the
        /// back stack.
        /// </summary>
        private bool GetAlbumSettingSuccessCallback()
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            return true;
        }
    }
}
