// Stands in for the app's photo feed web service: album XML, images and album zips from a data folder.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace PhotoFeed
{
    /// <summary>Builds the feed server; the catalog is read on every request.</summary>
    public static class FeedServer
    {
        private const string Host = "http://app.photofeed.example";

        public static WebApplication Create(string dataFolder, string url)
        {
            string root = Path.GetFullPath(dataFolder);
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = root });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();
            // Images are the data folder's files, e.g. /beauty/files/albums/1/cover.jpg.
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(root), RequestPath = "/beauty/files" });
            app.MapGet("/beauty/album/all/", () => Xml(new XElement("beauty", Albums(root).Select(ListItem))));
            app.MapGet("/beauty/album/latest/", () => Xml(AlbumDocument(root, Albums(root).First())));
            app.MapGet("/beauty/album/{id:int}/", (int id) =>
            {
                XElement album = Find(root, id);
                if (album == null)
                {
                    return Results.NotFound();
                }
                return Xml(AlbumDocument(root, album));
            });
            app.MapGet("/beauty/zip/{id:int}.zip", (int id) =>
            {
                XElement album = Find(root, id);
                if (album == null)
                {
                    return Results.NotFound();
                }
                return Results.File(Zip(root, album), "application/zip");
            });
            return app;
        }

        // Catalog albums, newest pubDate first.
        private static XElement[] Albums(string root)
        {
            XElement catalog = XElement.Load(Path.Combine(root, "catalog.xml"));
            return catalog.Elements("album").OrderByDescending(a => (DateTime)a.Attribute("pubDate")).ToArray();
        }

        private static XElement Find(string root, int id)
        {
            return Albums(root).FirstOrDefault(a => (int)a.Attribute("id") == id);
        }

        private static XElement ArtistOf(XElement album)
        {
            return album.Parent.Elements("artist").First(r => (string)r.Attribute("id") == (string)album.Attribute("artist"));
        }

        private static XElement[] Copy(XElement from, params string[] names)
        {
            return names.Select(n => new XElement(n, (string)from.Attribute(n))).ToArray();
        }

        private static string PubDate(XElement album)
        {
            return ((DateTime)album.Attribute("pubDate")).ToString("s", CultureInfo.InvariantCulture);
        }

        private static XElement ListItem(XElement album)
        {
            return new XElement("album", Copy(album, "id"), new XElement("artist_id", (string)album.Attribute("artist")),
                new XElement("previewImgThumbLink", Host + "/beauty/files/albums/" + (string)album.Attribute("id") + "/previewThumb.jpg"),
                new XElement("pubDate", PubDate(album)), Copy(ArtistOf(album), "dateOfBirth", "nameEN", "nameJP", "nameSC", "nameTC", "placeOfBirth"));
        }

        private static XElement AlbumDocument(string root, XElement album)
        {
            string id = (string)album.Attribute("id");
            string artistId = (string)album.Attribute("artist");
            string files = Host + "/beauty/files/albums/" + id + "/";
            string photos = "photos/" + id + "/album/";
            XElement artist = ArtistOf(album);
            return new XElement("beauty",
                new XElement("album", Copy(album, "id"), new XElement("artist_id", artistId),
                    new XElement("albumImgCount", album.Elements("photo").Count()),
                    new XElement("albumLink", Host + "/beauty/zip/" + id + ".zip"),
                    new XElement("backgroundImgLink", files + "cover.jpg"),
                    new XElement("previewImgLink", files + "preview.jpg"),
                    new XElement("previewImgThumbLink", files + "previewThumb.jpg"),
                    new XElement("pubDate", PubDate(album)),
                    new XElement("albumFileSize", Size(Zip(root, album).Length)), Copy(album, "isDarkTheme")),
                new XElement("artist", Copy(artist, "id", "dateOfBirth", "nameEN", "nameJP", "nameSC", "nameTC"),
                    new XElement("photoImgLink", Host + "/beauty/files/artists/" + artistId + ".jpg"), Copy(artist, "placeOfBirth")),
                album.Elements("photo").Select(p => new XElement("photo", Copy(p, "id"), new XElement("artist_id", artistId),
                    new XElement("album_id", id), new XElement("displayOrder", (string)p.Attribute("order")),
                    new XElement("originalFilePath", photos + (string)p.Attribute("file")),
                    new XElement("thumbFilePath", photos + "thumb/" + (string)p.Attribute("file")))));
        }

        // Zip of album/NN.jpg and album/thumb/NN.jpg, to be unpacked into photos/{albumId}/.
        private static byte[] Zip(string root, XElement album)
        {
            string dir = Path.Combine(root, "albums", (string)album.Attribute("id"), "album");
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string file in album.Elements("photo").Select(p => (string)p.Attribute("file")))
                    {
                        zip.CreateEntryFromFile(Path.Combine(dir, file), "album/" + file);
                        zip.CreateEntryFromFile(Path.Combine(dir, "thumb", file), "album/thumb/" + file);
                    }
                }
                return stream.ToArray();
            }
        }

        private static string Size(long bytes)
        {
            bool mb = bytes >= 1048576;
            return (bytes / (mb ? 1048576.0 : 1024.0)).ToString("0.0", CultureInfo.InvariantCulture) + (mb ? " MB" : " KB");
        }

        private static IResult Xml(XElement root)
        {
            return Results.Text(root.ToString(), "application/xml", Encoding.UTF8);
        }
    }
}
