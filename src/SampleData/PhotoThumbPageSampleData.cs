/*
 * Builds a fixed list of photos for design-time or test binding without touching storage. Each
 * entry pairs an original image with a thumbnail of the same file name, and the thumbnails sit in
 * a thumb subfolder beside the originals.
 */
using BeautyAttention.Models;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO.IsolatedStorage;

namespace BeautyAttention.SampleData
{
    /// <summary>
    /// Sample page for the Photo Page.
    /// </summary>
    public class PhotoThumbPageSampleData
    {

        /// <summary>
        /// Get list for testing
        /// </summary>
        public static ObservableCollection<Photo> GetPhotoListSampleData()
        {
            // An ObservableCollection lets bound lists show items added or removed later without
            // being rebuilt.
            ObservableCollection<Photo> photoList = new ObservableCollection<Photo>();


            // Every entry follows one pattern: file name N.jpg, the original at
            // photos/31/album/N.jpg and the thumbnail at photos/31/album/thumb/N.jpg. The paths
            // use forward slashes, the separator FileUtils splits on when it creates folders.
            photoList.Add(new Photo { OriginalFileName = "23.jpg", OriginalFilePath = "photos/31/album/23.jpg", ThumbFileName = "23.jpg", ThumbFilePath = "photos/31/album/thumb/23.jpg" });
            photoList.Add(new Photo { OriginalFileName = "24.jpg", OriginalFilePath = "photos/31/album/24.jpg", ThumbFileName = "24.jpg", ThumbFilePath = "photos/31/album/thumb/24.jpg" });
            photoList.Add(new Photo { OriginalFileName = "25.jpg", OriginalFilePath = "photos/31/album/25.jpg", ThumbFileName = "25.jpg", ThumbFilePath = "photos/31/album/thumb/25.jpg" });
            photoList.Add(new Photo { OriginalFileName = "26.jpg", OriginalFilePath = "photos/31/album/26.jpg", ThumbFileName = "26.jpg", ThumbFilePath = "photos/31/album/thumb/26.jpg" });
            photoList.Add(new Photo { OriginalFileName = "27.jpg", OriginalFilePath = "photos/31/album/27.jpg", ThumbFileName = "27.jpg", ThumbFilePath = "photos/31/album/thumb/27.jpg" });
            photoList.Add(new Photo { OriginalFileName = "28.jpg", OriginalFilePath = "photos/31/album/28.jpg", ThumbFileName = "28.jpg", ThumbFilePath = "photos/31/album/thumb/28.jpg" });
            photoList.Add(new Photo { OriginalFileName = "29.jpg", OriginalFilePath = "photos/31/album/29.jpg", ThumbFileName = "29.jpg", ThumbFilePath = "photos/31/album/thumb/29.jpg" });
            photoList.Add(new Photo { OriginalFileName = "30.jpg", OriginalFilePath = "photos/31/album/30.jpg", ThumbFileName = "30.jpg", ThumbFilePath = "photos/31/album/thumb/30.jpg" });
            photoList.Add(new Photo { OriginalFileName = "31.jpg", OriginalFilePath = "photos/31/album/31.jpg", ThumbFileName = "31.jpg", ThumbFilePath = "photos/31/album/thumb/31.jpg" });
            photoList.Add(new Photo { OriginalFileName = "32.jpg", OriginalFilePath = "photos/31/album/32.jpg", ThumbFileName = "32.jpg", ThumbFilePath = "photos/31/album/thumb/32.jpg" });
            photoList.Add(new Photo { OriginalFileName = "33.jpg", OriginalFilePath = "photos/31/album/33.jpg", ThumbFileName = "33.jpg", ThumbFilePath = "photos/31/album/thumb/33.jpg" });
            photoList.Add(new Photo { OriginalFileName = "34.jpg", OriginalFilePath = "photos/31/album/34.jpg", ThumbFileName = "34.jpg", ThumbFilePath = "photos/31/album/thumb/34.jpg" });
            photoList.Add(new Photo { OriginalFileName = "35.jpg", OriginalFilePath = "photos/31/album/35.jpg", ThumbFileName = "35.jpg", ThumbFilePath = "photos/31/album/thumb/35.jpg" });
            // The numbers run from 23 to 36 without gaps, fourteen photos in all, added in
            // ascending order so the list shows them in that sequence.
            photoList.Add(new Photo { OriginalFileName = "36.jpg", OriginalFilePath = "photos/31/album/36.jpg", ThumbFileName = "36.jpg", ThumbFilePath = "photos/31/album/thumb/36.jpg" });

            // A new collection is built on every call, so changes made by one caller do not reach
            // lists returned to others.
            return photoList;
        }
    }
}
