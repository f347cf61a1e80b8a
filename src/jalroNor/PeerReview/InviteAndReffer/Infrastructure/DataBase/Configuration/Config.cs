/*
 * Loads appsettings.json once into a shared static configuration that reloads when the file
 * changes, and exposes the database connection string and log file path from the ConnectionStrings
 * section.
 */
using Microsoft.Extensions.Configuration;

namespace jalroNor.PeerReview.InviteAndReffer.Infrastructure.Database.Configuration
{
    public class Config
    {
     public static IConfiguration config = new ConfigurationBuilder()
     .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
     .Build();
        public static string connection { get { return config["ConnectionStrings:DbConnection"]; } }
        public static string LogPath { get { return config["ConnectionStrings:LogPath"]; } }
    }
}
