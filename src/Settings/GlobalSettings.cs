namespace BeautyAttention.Settings
{
    /// <summary>
    /// Addresses of the photo feed web service.
    /// </summary>
    public static class GlobalSettings
    {
        public const string LATEST_ALBUM_URL = "http://app.photofeed.example/beauty/album/latest/";

        // {0} is the album id.
        public const string ALBUM_BY_ID_URL = "http://app.photofeed.example/beauty/album/{0}/";

        public const string TILE_IMAGE_URL = "http://app.photofeed.example/beauty/tile.jpg";

        public const string COMPANY_URL = "http://app.photofeed.example/";
    }
}
