using System;
using System.IO;
using ECommerce.Droid.Implementation;
using Renberen.Storage.Interfaces;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SQLite_Android))]
namespace ECommerce.Droid.Implementation
{
    /// <summary>
    /// The app's database: MyDocuments/Store.db, the same file GCMIntentService opens to read the user's
    /// notification settings.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Store.db"), true);
        }
    }
}
