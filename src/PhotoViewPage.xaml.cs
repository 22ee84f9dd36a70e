using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace BeautyAttention
{
    /// <summary>
    /// Shows one photo of App.PhotoViewModel's list at a time; next and previous wrap at both ends.
    /// </summary>
    public partial class PhotoViewPage : PhoneApplicationPage
    {
        public PhotoViewPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The caller sets the photo list before navigating and passes the index to open at.
            string selectedIndex;
            if (NavigationContext.QueryString.TryGetValue("selectedIndex", out selectedIndex))
            {
                App.PhotoViewModel.SelectedIndex = int.Parse(selectedIndex);
            }
            ShowCurrentPhoto();
        }

        // The view model notifies SelectedIndex but not CurrentPhoto, so the image is set again
        // after each move.
        private void ShowCurrentPhoto()
        {
            PhotoImage.Source = App.PhotoViewModel.CurrentPhoto;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            App.PhotoViewModel.GoNextPhoto();
            ShowCurrentPhoto();
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            App.PhotoViewModel.GoPreviousPhoto();
            ShowCurrentPhoto();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/PhotoViewHelpPage.xaml", UriKind.Relative));
        }
    }
}
