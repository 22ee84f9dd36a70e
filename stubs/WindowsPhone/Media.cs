// Stand-in for the Windows Phone SDK: brushes and images of System.Windows.Media; nothing is drawn.
using System;
using System.IO;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }

        public Stretch Stretch { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        /// <summary>
        /// The bytes of the picture read by SetSource; -1 before any.
        /// </summary>
        internal long Length = -1;

        /// <summary>
        /// Only counts the stream's bytes into Length; the platform's BitmapSource decodes them
        /// into a picture, so here any bytes are accepted.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Length = copy.Length;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : (Length < 0 ? "(no picture)" : "picture of " + Length + " bytes");
        }
    }
}
