/*
 * Supplies sync and async SQLite connections for a database file name, plus the local storage path
 * and a test for whether a file exists.
 */
using SQLite;

namespace Cyrotor.Services
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection(string dbFilename);
        SQLiteAsyncConnection GetAsyncConnection(string dbFilename);
        string GetUserLocalStoragePath();
        bool TestFileExists(string filePath, string fileName);
    }
}
