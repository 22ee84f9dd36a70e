/*
 * Drives the main panorama for the selected album: it shows the album's background, fills the
 * shared thumbnail view model, and starts previews and full-album downloads. The selected album
 * lives in App.MainPageViewModel and is shared with the other pages, so returning from the album
 * list reloads whatever was picked there. A full download runs as a background transfer whose
 * request id is stored on the album and saved. Status events then move the finished zip into
 * place, mark the album downloaded, remove the request and unzip the photos before opening the
 * thumbnail page. The live tile is scheduled to update hourly each time the page loads.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BeautyAttention.Controllers;
using Microsoft.Phone.Tasks;
using System.Collections.ObjectModel;
using BeautyAttention.Models;
using System.Windows.Media;
using BeautyAttention.Settings;
using System.Linq;
using System.Windows.Media.Imaging;
using BeautyAttention.Utilities;

namespace BeautyAttention
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// The background transfer started from this page for the selected album; progress
        /// percentages are read from it, and it is dropped when a different album becomes selected.
        /// </summary>
        private BackgroundTransferRequest transferRequest;                        
        private MainPageController Controller { get; set; }
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom; decides whether transfer events may
        /// touch this page's controls and navigate.
        /// </summary>
        private bool isFocusInThisPage = false;
        private bool TileScheduleRunning = false;
        private ShellTileSchedule DefaultTileSchedule = new ShellTileSchedule();
        private MarketplaceDetailTask _marketPlaceDetailTask = new MarketplaceDetailTask();
        
        public MainPage()
        {
            InitializeComponent();

            //Verify shared transfer folder in the download manager
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Background transfers download into shared/transfers in isolated storage, so the
                // folder has to exist before any request is queued.
                if (!iso.DirectoryExists("shared/transfers"))
                {
                    iso.CreateDirectory("shared/transfers");
                }
            }

            DataContext = App.MainPageViewModel;

            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A fresh controller is made on every load, before LoadAlbum, which uses it.
            Controller = new MainPageController();

            // An album that is already selected, for example one picked in the album list, is
            // shown by OnNavigatedTo instead.
            if (App.MainPageViewModel.SelectedAlbum == null)
            {
                LoadAlbum();
            }

            //Tile定時執行
            DefaultTileSchedule.Recurrence = UpdateRecurrence.Interval;
            // The tile image is fetched from the remote address once an hour.
            DefaultTileSchedule.Interval = UpdateInterval.EveryHour;
            DefaultTileSchedule.RemoteImageUri = new Uri(GlobalSettings.TILE_IMAGE_URL);//每次啟動重設url以更新tile
            DefaultTileSchedule.Start();
            TileScheduleRunning = true;            
        }

        private void LoadAlbum()
        {
            if (App.MainPageViewModel.SelectedAlbum == null)
            {
                // The newest album already in the local database, if any, is shown at once; the
                // controller is then asked for album settings with the same callback, so the page
                // can be refreshed twice.
                App.MainPageViewModel.SelectedAlbum = App.MainPageViewModel.GetLatestAlbum();//抓取資料庫中最新的Album
                if (App.MainPageViewModel.SelectedAlbum != null)
                {
                    DownloadAlbumSettingSuccessCallback();
                }
               
                // This request is made even when a local album was found.
                Controller.GetAlbumSetting(DownloadAlbumSettingSuccessCallback);
            }
            else
            {
                // An album is already selected, so the page is just refreshed from it.
                DownloadAlbumSettingSuccessCallback();
            }
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            isFocusInThisPage = true;
            if (App.MainPageViewModel.SelectedAlbum != null)
            {
                // A request kept for a different album is disposed and forgotten, so its events
                // stop updating this page while another album is shown.
                if (transferRequest != null)
                {
                    if (transferRequest.RequestId != App.MainPageViewModel.SelectedAlbum.RequestId)
                    {
                        transferRequest.Dispose();
                        transferRequest = null;
                    }
                }
                // Only reached with a selection in place, so LoadAlbum just refreshes the page
                // from it.
                LoadAlbum();
            }          
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            isFocusInThisPage = false;
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Refreshes the page and the thumbnail view model from SelectedAlbum and returns true;
        /// SelectedAlbum has to be set when it runs.
        /// </summary>
        private bool DownloadAlbumSettingSuccessCallback()
        {
            IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            //載入模糊背景圖
            if (isolatedStorage.FileExists(App.MainPageViewModel.SelectedAlbum.BackgroundImgFilePath))
            {
                // When the album's background image file is present, the album's CoverImageBitmap
                // is shown unscaled as the panorama background; otherwise the earlier background
                // stays.
                BitmapImage bitmapImage = App.MainPageViewModel.SelectedAlbum.CoverImageBitmap;
                ImageBrush imageBrush = new ImageBrush();
                imageBrush.ImageSource = bitmapImage;
                imageBrush.Stretch = Stretch.None;
                MainPanorama.Background = imageBrush;
            }
            
            // Replaces the thumbnail list with the album's photos from the database; the thumbnail
            // page and the zip extraction both read this list.
            App.ThumbViewModel.PhotoList = new ObservableCollection<Photo>(App.MainPageViewModel.GetPhotoListByAlbumId(App.MainPageViewModel.SelectedAlbum.AlbumId));
            App.ThumbViewModel.Title = App.MainPageViewModel.SelectedAlbum.AlbumArtist.NameTC;
            // The subtitle shows the publication date as day/month/year with a two-digit day and
            // month.
            App.ThumbViewModel.Subtitle = string.Format("{0:dd/MM/yyyy}", App.MainPageViewModel.SelectedAlbum.PubDate);                      
            
            // For an album not yet downloaded, the panel and button keep whatever state they
            // already had.
            if (App.MainPageViewModel.SelectedAlbum.AlbumDownloaded)
            {
                DownloadPanel.Visibility = Visibility.Collapsed;                                                                                           
                DownloadButton.IsEnabled = true;
            }                     

            return true;
        }

        private bool DownloadPreviewPhotoSuccessCallback()
        {                     
            // Shows the preview as a one-photo list in the photo viewer, opened at index 0.
            App.MainPageViewModel.SelectedAlbum.PreviewImgFilePath = string.Format("Photos/{0}/preview.jpg", App.MainPageViewModel.SelectedAlbum.AlbumId);
            App.PhotoViewModel.PhotoList = new ObservableCollection<Photo>();
            App.PhotoViewModel.PhotoList.Add(new Photo
            {
                OriginalFileName = "preview.jpg",
                OriginalFilePath = string.Format("Photos/{0}/preview.jpg", App.MainPageViewModel.SelectedAlbum.AlbumId)
            });

            this.NavigationService.Navigate(new Uri("/PhotoViewPage.xaml?selectedIndex=0", UriKind.Relative));
            return true;            
        }

        private bool DownloadAlbumZipSuccessCallback()
        {
            IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

            //驗證圖片
            if (isolatedStorage.FileExists(string.Format("Photos/{0}/album.zip", App.MainPageViewModel.SelectedAlbum.AlbumId))
                && !isolatedStorage.FileExists(App.ThumbViewModel.PhotoList[0].OriginalFilePath))
            {
                //解壓photo
                var fileUtils = new FileUtils();

                string fileName = string.Format("Photos/{0}/album.zip", App.MainPageViewModel.SelectedAlbum.AlbumId);
                IsolatedStorageFileStream zipStream = isolatedStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                UnZipper unzipper = new UnZipper(zipStream);

                string[] fileNamesInZip = unzipper.FileNamesInZip.ToArray();

                foreach (string fileNameInZip in fileNamesInZip)
                {
                    // Entries whose names could land outside the album folder are skipped.
                    if (!IsEntryInsideFolder(fileNameInZip))
                    {
                        continue;
                    }
                    // Files already on disk are kept, so a run after a partial extraction only
                    // writes the missing ones.
                    if (!isolatedStorage.FileExists(string.Format("photos/{0}/", App.MainPageViewModel.SelectedAlbum.AlbumId) + fileNameInZip))
                    {
                        fileUtils.SaveStreamToIsoStore(unzipper.GetFileStream(fileNameInZip), string.Format("photos/{0}/", App.MainPageViewModel.SelectedAlbum.AlbumId) + fileNameInZip);
                    }
                }
                zipStream.Dispose();
            }


            return true;
        }

        /// <summary>
        /// Accepts a zip entry name only if it is non-empty, not rooted, has no colon and has no
        /// '..' segment after splitting on both slash kinds. For example, img/01.jpg passes, while
        /// img/../../x.jpg and C:x.jpg fail; a segment of three dots is not '..' and passes.
        /// </summary>
        private static bool IsEntryInsideFolder(string entryName)
        {
            if (string.IsNullOrEmpty(entryName) || Path.IsPathRooted(entryName) || entryName.IndexOf(':') >= 0)
            {
                return false;
            }
            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part == "..")
                {
                    return false;
                }
            }
            return true;
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            string fileName = string.Format("Photos/{0}/preview.jpg", App.MainPageViewModel.SelectedAlbum.AlbumId);
            if (!isolatedStorage.FileExists(fileName))
            {
                // The preview is downloaded to its fixed path and shown from the callback; a
                // preview already on disk is shown at once.
                Controller.DownloadFileToIsoStorage(App.MainPageViewModel.SelectedAlbum.PreviewImgLink, fileName, DownloadPreviewPhotoSuccessCallback, null);                
            }
            else
            {
                DownloadPreviewPhotoSuccessCallback();
            }
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Trial users get a prompt instead of a download; OK opens the marketplace details
            // page, and either way nothing is downloaded.
            if ((Application.Current as App).IsTrial)
            {
                MessageBoxResult result = MessageBox.Show("要購買完整版的「正妹注意報」才能夠下載圖集啊！ \n要到產品專區看看嗎?",
                                                          "付費用戶專享",
                                                          MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    _marketPlaceDetailTask.Show();
                }
                return;
            }

            IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            string fileName = string.Format("Photos/{0}/album.zip", App.MainPageViewModel.SelectedAlbum.AlbumId);
            //下載側寫file
            if (!isolatedStorage.FileExists(fileName))
            {
                // Asks for confirmation, quoting the album's stated file size.
                var result = MessageBox.Show(string.Format("這個圖集的大小為{0}，要繼續下載嗎?",App.MainPageViewModel.SelectedAlbum.AlbumFileSize),
                                  "下載圖集", 
                                  MessageBoxButton.OKCancel);
     
                if (result == MessageBoxResult.OK)
                {                  
                    var requestTemp = Controller.BackgroundDownloadZipFileToIsoStorage(App.MainPageViewModel.SelectedAlbum.AlbumLink, fileName);
                    // A null result (queue full or refused) ties nothing to this album, so an earlier
                    // request kept for another album is left alone.
                    if (requestTemp != null)
                    {                        
                        transferRequest = requestTemp;
                        // The request id is stored on the album and saved, so the request can
                        // later be matched to its album, as OnNavigatedTo and the status handler
                        // do.
                        App.MainPageViewModel.SelectedAlbum.RequestId = transferRequest.RequestId;
                        App.MainPageViewModel.SaveChangesToDB();

                        // The progress panel is shown and the button disabled until the transfer
                        // completes.
                        DownloadPanel.Visibility = Visibility.Visible;
                        DownloadButton.IsEnabled = false;
                        
                        transferRequest.TransferStatusChanged += new EventHandler<BackgroundTransferEventArgs>(transfer_TransferStatusChanged);
                        transferRequest.TransferProgressChanged += new EventHandler<BackgroundTransferEventArgs>(transfer_TransferProgressChanged);                                                                                                                        
                    }

                }
            }
            else
            {
                //file已存在
                DownloadPanel.Visibility = Visibility.Collapsed;
                // With the zip already present, the photos are unpacked if needed and the
                // thumbnail page opens straight away.
                DownloadButton.IsEnabled = true;
                DownloadAlbumZipSuccessCallback();
                this.NavigationService.Navigate(new Uri("/PhotoThumbPage.xaml", UriKind.Relative));                
            }
        }

        private void DownloadManagerButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/DownloadManagerPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            //換圖集
            this.NavigationService.Navigate(new Uri("/AlbumListPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void transfer_TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            // While another page is shown, completion is still handled here as long as the request's
            // album is the selected one; otherwise the download manager finishes it.
            if (isFocusInThisPage || e.Request.RequestId == App.MainPageViewModel.SelectedAlbum.RequestId)
            {
                // ProcessTransfer runs before UpdateUI, which reads progress from this page's own
                // transferRequest rather than from e.Request.
                ProcessTransfer(e.Request);
                UpdateUI();
            }
        }

        void transfer_TransferProgressChanged(object sender, BackgroundTransferEventArgs e)
        {
            // Progress is shown only while this page is in front.
            if (isFocusInThisPage)
            {
                UpdateUI();
            }
        }       

        private void UpdateUI()
        {   
            //計算百分比            
            // The total is unknown (-1) or zero until the response says its length.
            if (transferRequest.TotalBytesToReceive > 0)
            {
                // Rounded percentage: 1,500,000 of 6,000,000 bytes gives 25.
                App.MainPageViewModel.SelectedAlbum.DownloadPercent = Convert.ToInt32((double)transferRequest.BytesReceived / transferRequest.TotalBytesToReceive * 100);
            }
        }

        /// <summary>
        /// Looks the request up by id and removes it from the service; any exception from Remove is
        /// swallowed, so a request that can't be removed stays in the queue.
        /// </summary>
        private void RemoveTransferRequest(string transferID)
        {
            // Use Find to retrieve the request from the service.
            BackgroundTransferRequest transferToRemove = BackgroundTransferService.Find(transferID);
            try
            {
                // Remove the transfer request in order to make room in the 
                // queue for more transfers. Transfers are not automatically
                // removed by the system.
                BackgroundTransferService.Remove(transferToRemove);
            }
            catch (Exception)
            {
            }       
        }

        /// <summary>
        /// Only the Completed status is acted on; other statuses, and completions with any other
        /// HTTP code, leave the request and files untouched.
        /// </summary>
        private void ProcessTransfer(BackgroundTransferRequest transfer)
        {
            switch (transfer.TransferStatus)
            {
                case TransferStatus.Completed:
                    // If the status code of a completed transfer is 200 or 206, the
                    // transfer was successful
                    if (transfer.StatusCode == 200 || transfer.StatusCode == 206)
                    {
                        var isoFile = IsolatedStorageFile.GetUserStoreForApplication(); // Get the reference to the isolated storage
                        try
                        {
                            // The request's Tag is used as the destination path in isolated
                            // storage, and the downloaded data is taken from DownloadLocation.
                            String fileName = transfer.Tag;
                            //移除舊檔案
                            if (isoFile.FileExists(fileName))
                            {
                                // MoveFile does not replace an existing file, so any earlier file
                                // at the target is deleted first.
                                isoFile.DeleteFile(fileName);
                            }
                            //迅雷剪下貼上                            
                            isoFile.MoveFile(transfer.DownloadLocation.OriginalString, fileName);                            

                            // The flag is set on whichever album is selected now, and then saved.
                            App.MainPageViewModel.SelectedAlbum.AlbumDownloaded = true;
                            App.MainPageViewModel.SaveChangesToDB();

                            //清除transferRequest
                            // Removed only once the zip is in place, so a failed move leaves the
                            // request for the download manager to finish.
                            RemoveTransferRequest(transfer.RequestId);
                                                       
                            //驗證圖片
                            DownloadAlbumZipSuccessCallback();
                            
                            // The panel, button and navigation are touched only while this page is
                            // in front; the extraction above runs regardless.
                            if (isFocusInThisPage)
                            {
                                DownloadPanel.Visibility = Visibility.Collapsed;
                                DownloadButton.IsEnabled = true;
                                this.NavigationService.Navigate(new Uri("/PhotoThumbPage.xaml", UriKind.Relative));
                            }
                        }
                        finally
                        {
                            if (isoFile != null)
                            {
                                // The store handle is disposed even when the move throws.
                                isoFile.Dispose();
                            }
                        }
                    }
                    break;
            }
        }

        private void AboutButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));   
        }
    }
}
