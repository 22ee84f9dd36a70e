// Stands in for the app's photo feed web service: runs it on 127.0.0.1 with command-line settings.
using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace PhotoFeed
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Settings: --Port (default 5080), --DataFolder (default: the data folder beside the program).
            IConfiguration config = new ConfigurationBuilder().AddCommandLine(args).Build();
            string port = config["Port"] ?? "5080";
            string dataFolder = config["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "data");
            FeedServer.Create(dataFolder, "http://127.0.0.1:" + port).Run();
        }
    }
}
