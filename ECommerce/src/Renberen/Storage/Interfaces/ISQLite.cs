/*
 * Contract with one method, GetConnection, returning a SQLiteConnection.
 */
using SQLite;

namespace Renberen.Storage.Interfaces
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
