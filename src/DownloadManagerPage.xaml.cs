using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.BackgroundTransfer;
using BeautyAttention.Utilities;
using BeautyAttention.Models;
using System.IO.IsolatedStorage;

namespace BeautyAttention
{
    public partial class DownloadManagerPage : PhoneApplicationPage
    {
        // The transfer requests: queued, active, and completed
        private IEnumerable<BackgroundTransferRequest> transferRequests;

        /// <summary>
        /// Rebuilt on each visit; holds only albums that matched a queued request.
        /// </summary>
        private List<Album> downloadingAlbums;

        // Waiting states of the transfers
        private bool WaitingForExternalPower;
        private bool WaitingForExternalPowerDueToBatterySaverMode;
        private bool WaitingForNonVoiceBlockingNetwork;
        private bool WaitingForWiFi;
        
        public DownloadManagerPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Reset, but they will be repopulated in InitialTransferStatusCheck()
            WaitingForExternalPower = false;
            WaitingForExternalPowerDueToBatterySaverMode = false;
            WaitingForNonVoiceBlockingNetwork = false;
            WaitingForWiFi = false;

            // Runs after the flags are reset, so the warnings reflect only the requests queued
            // now.
            InitialTransferStatusCheck();

            UpdateUI();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The watched requests are released with the page, so a page no longer shown handles no
            // more transfers; OnNavigatedTo watches them again.
            foreach (Album album in downloadingAlbums)
            {
                album.TransferRequest.Dispose();
            }
            base.OnNavigatedFrom(e);
        }

        private void InitialTransferStatusCheck()
        {
            UpdateRequestsList();
            
            Album tempAlbum=null;
            downloadingAlbums = new List<Album>();

            foreach (var transfer in transferRequests)
            {
                // Requests with no matching album still appear in the list, but they are not
                // watched or processed here.
                tempAlbum = App.MainPageViewModel.GetAlbumByRequestId(transfer.RequestId);

                if (tempAlbum != null)
                {
                    tempAlbum.TransferRequest = transfer;
                    downloadingAlbums.Add(tempAlbum);
                    transfer.TransferStatusChanged += new EventHandler<BackgroundTransferEventArgs>(transfer_TransferStatusChanged);
                    // Only requests tied to an album get these handlers. Progress of the others is
                    // shown only when the list refreshes.
                    transfer.TransferProgressChanged += new EventHandler<BackgroundTransferEventArgs>(transfer_TransferProgressChanged);

                    ProcessTransfer(transfer);
                }
            }

            // One message per kind of wait, so up to four dialogs can appear one after another.
            if (WaitingForExternalPower)
            {
                MessageBox.Show(
                    "You have one or more file transfers waiting for external power. " +
                    "Connect your device to external power to continue transferring.");
            }
            if (WaitingForExternalPowerDueToBatterySaverMode)
            {
                MessageBox.Show(
                    "You have one or more file transfers waiting for external power. " +
                    "Connect your device to external power or disable Battery Saver Mode to continue transferring.");
            }
            if (WaitingForNonVoiceBlockingNetwork)
            {
                MessageBox.Show(
                    "You have one or more file transfers waiting for a network that supports simultaneous voice and data.");   
            }
            if (WaitingForWiFi)
            {
                MessageBox.Show(
                    "You have one or more file transfers waiting for a WiFi connection. " +
                    "Connect your device to a WiFi network to continue transferring.");   
            }
        }

        /// <summary>
        /// Only ever sets the waiting flags to true; they are cleared only in OnNavigatedTo.
        /// </summary>
        void ProcessTransfer(BackgroundTransferRequest transfer)
        {
            // Page State: Waiting for External Power
            if (transfer.TransferStatus == TransferStatus.WaitingForExternalPower)
                WaitingForExternalPower = true;

            // Page State: Waiting for External Power Due To Battery Saver Mode
            if (transfer.TransferStatus == TransferStatus.WaitingForExternalPowerDueToBatterySaverMode)
                WaitingForExternalPowerDueToBatterySaverMode = true;

            // Page State: Waiting for Network
            if (transfer.TransferStatus == TransferStatus.WaitingForNonVoiceBlockingNetwork)
                WaitingForNonVoiceBlockingNetwork = true;

            // Page State: Waiting for WiFi
            if (transfer.TransferStatus == TransferStatus.WaitingForWiFi)
                WaitingForWiFi = true;

            // This is a completed transfer.
            if (transfer.TransferStatus == TransferStatus.Completed)
            {
                // If the status code of a completed transfer is 200 or 206, the
                // transfer was successful
                if (transfer.StatusCode == 200 || transfer.StatusCode == 206)
                {
                    // The downloaded file is moved to the path kept in the request's Tag
                    using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The request's Tag holds the final path. An existing file there is
                        // deleted first because MoveFile does not overwrite, but only while the
                        // download is there to replace it: the main page may have moved it already.
                        String filepath = transfer.Tag;
                        try
                        {
                            if (isolatedStorage.FileExists(filepath) && isolatedStorage.FileExists(transfer.DownloadLocation.OriginalString))
                            {
                                isolatedStorage.DeleteFile(filepath);
                            }
                            isolatedStorage.MoveFile(transfer.DownloadLocation.OriginalString, filepath);

                            //update download flag
                            Album downloadedAlbum = App.MainPageViewModel.GetAlbumByRequestId(transfer.RequestId);
                            downloadedAlbum.AlbumDownloaded = true;
                            App.MainPageViewModel.SaveChangesToDB();

                            // Remove the transfer request in order to make room in the 
                            // queue for more transfers. Transfers are not automatically
                            // removed by the system. It is removed only once the file is in
                            // place and the album flagged, so a failed move is tried again on
                            // the next visit.
                            RemoveTransferRequest(transfer.RequestId);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The transfer didn't complete successfully.
                else
                {
                    // Failed transfers are also removed, freeing their queue slot; the album's
                    // download flag is left unchanged.
                    RemoveTransferRequest(transfer.RequestId);
                }
            }
        }

        // Update the Requests collection
        private void UpdateRequestsList()
        {
            if (transferRequests != null)
            {
                // Dispose of the background transfer requests to free their resources. Those
                // watched for an album keep their handlers until the page is left.
                foreach (BackgroundTransferRequest transferRequest in transferRequests.Except(downloadingAlbums.Select(album => album.TransferRequest)))
                {
                    transferRequest.Dispose();
                }
            }
            // Get the new Requests collection (this creates new request objects)
            transferRequests = BackgroundTransferService.Requests;
        }

        // Remove a transfer request
        private void RemoveTransferRequest(string transferID)
        {
            // Find returns null for an unknown id. Any exception from Remove, including for a
            // request already gone, is ignored.
            BackgroundTransferRequest transferToRemove =
                BackgroundTransferService.Find(transferID);

            try
            {
                BackgroundTransferService.Remove(transferToRemove);
            }
            catch (System.Exception) // Unable to remove the request
            {
            }
        }

        // Update the UI
        private void UpdateUI()
        {
            // The requests are fetched again as new objects, so the list shows current status and
            // progress, while the watched ones stay. This runs on every progress event.
            UpdateRequestsList();
            
            // Update the main UI
            this.TransferListBox.ItemsSource = transferRequests;
            
            // If there are no transfer requests, show a help message
            if (TransferListBox.Items.Count > 0)
            {
                EmptyTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                EmptyTextBlock.Visibility = Visibility.Visible;
            }
        }

        private void transfer_TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            ProcessTransfer(e.Request);
            UpdateUI();
        }

        private void transfer_TransferProgressChanged(object sender, BackgroundTransferEventArgs e)
        {
            // Refresh the list to show the new progress
            UpdateUI();
        }

        // Event handler for the add transfer button
        private void AddBackgroundTransferButton_Click(object sender, EventArgs e)
        {
        }

        // Handle the Cancel All button
        private void CancelAllButton_Click(object sender, EventArgs e)
        {
            // remove all download
            foreach (var request in transferRequests)
            {
                // Loops over the list as it was last fetched; requests that were already removed
                // are skipped silently inside RemoveTransferRequest.
                RemoveTransferRequest(request.RequestId);
            }
            UpdateUI();
        }

        // Handle the Cancel button
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // get the transfer ID from the sender
            string transferID = (sender as Button).Tag as string;

            RemoveTransferRequest(transferID);
            UpdateUI();
        }
    }
}
