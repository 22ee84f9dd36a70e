/*
 * LINQ to SQL context for the app database, exposing its artist, photo and album tables.
 */
using System.Data.Linq;

namespace BeautyAttention.Models
{
    public class AppDataContext : DataContext
    {
        public AppDataContext(string connectionString) :
            base(connectionString)
        { }
        
        public Table<Artist> Artists;
        
        public Table<Photo> Photos;

        public Table<Album> Albums;
    }
}
