using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace BeautyAttention.Utilities
{
    /// <summary>
    /// Reads the files of a zip archive held in a stream.
    /// </summary>
    public class UnZipper
    {
        private ZipArchive _archive;

        public UnZipper(Stream zipStream)
        {
            _archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
        }

        /// <summary>
        /// The names of the files in the zip, folders left out, e.g. "album/thumb/01.jpg".
        /// </summary>
        public IEnumerable<string> FileNamesInZip
        {
            get { return _archive.Entries.Where(entry => entry.Name.Length > 0).Select(entry => entry.FullName); }
        }

        /// <summary>
        /// The file's content in a seekable stream, so that its Length is known.
        /// </summary>
        public Stream GetFileStream(string fileName)
        {
            MemoryStream fileStream = new MemoryStream();
            using (Stream entryStream = _archive.GetEntry(fileName).Open())
            {
                entryStream.CopyTo(fileStream);
            }
            fileStream.Position = 0;
            return fileStream;
        }
    }
}
