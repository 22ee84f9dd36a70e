/*
 * Shows a help page whose content comes wholly from its XAML; the constructor only loads it.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace BeautyAttention
{
    public partial class PhotoViewHelpPage : PhoneApplicationPage
    {
        public PhotoViewHelpPage()
        {
            InitializeComponent();
        }
    }
}
