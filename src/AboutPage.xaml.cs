/*
 * Code-behind for an about page whose only handler opens the company web address, taken from the
 * settings class, in the phone's web browser.
 */
using System.Windows;
using Microsoft.Phone.Controls;

using BeautyAttention.Settings;
using Microsoft.Phone.Tasks;

namespace BeautyAttention
{

    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        private void WebsiteLink_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new System.Uri(GlobalSettings.COMPANY_URL);
            task.Show();
        }

    }
}
