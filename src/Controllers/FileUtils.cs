/*
 * Copies files into the application's isolated storage, either from a resource packaged with the
 * app or from a stream the caller supplies. Both public methods do nothing when the target path
 * already exists. Otherwise they read the whole source into a byte array and hand it to a private
 * writer. That writer creates any missing parent folders before it writes the file.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System;
using System.Windows.Resources;
using System.Windows;

namespace BeautyAttention.Controllers
{
    public class FileUtils
    {

        public void SaveFileToIsoStore(string fileName)
        {
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            // An existing file is kept as it is, so a changed resource is never copied over it
            // again.
            if (!iso.FileExists(fileName))
            {
                StreamResourceInfo streamResourceInfo = Application.GetResourceStream(
                    new Uri(fileName, UriKind.Relative)
                );
                using (BinaryReader br = new BinaryReader(streamResourceInfo.Stream))
                {
                    byte[] data = br.ReadBytes((int)streamResourceInfo.Stream.Length);
                    SaveToIsoStore(fileName, data);
                }
            }
        }

        public void SaveStreamToIsoStore(Stream inputStream, string fileName)
        {
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            if (!iso.FileExists(fileName))
            {
                // Disposing the reader also closes inputStream, so the caller cannot reuse that
                // stream after a copy.
                using (BinaryReader br = new BinaryReader(inputStream))
                {
                    byte[] data = br.ReadBytes((int)inputStream.Length);
                    SaveToIsoStore(fileName, data);
                }
            }
        }

        private void SaveToIsoStore(string fileName, byte[] data)
        {
            string dirName = string.Empty;
            char[] dirSeparator = "/".ToCharArray();
            string[] pathParts = fileName.Split(dirSeparator);


            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();

            // Every part but the last is a folder: for photos/31/album/23.jpg this creates the
            // nested folders photos, 31 and album in turn, leaving 23.jpg as the file name.
            for (int i = 0; i < pathParts.Length - 1; i++)
            {
                dirName = Path.Combine(dirName, pathParts[i]);
                iso.CreateDirectory(dirName);
            }

            // Deleting first means the newly created file starts empty rather than keeping older
            // bytes.
            if (iso.FileExists(fileName))
            {
                iso.DeleteFile(fileName);
            }

            IsolatedStorageFileStream stream = iso.CreateFile(fileName);
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                bw.Write(data);
                bw.Close();
            }

        }
    }

}
