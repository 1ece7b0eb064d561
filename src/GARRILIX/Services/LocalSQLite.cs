using System;
using System.IO;
using Cyrotor.Services;
using SQLite;

namespace GARRILIX.Services
{
    /// <summary>
    /// The device's SQLite files, kept in the app's local storage folder: the folder that the
    /// environment variable GARRILIX_STORAGE names, else GARRILIX under the user's local data.
    /// </summary>
    public class LocalSQLite : ISQLite
    {
        public const string StorageVariable = "GARRILIX_STORAGE";

        public SQLiteConnection GetConnection(string dbFilename)
        {
            return new SQLiteConnection(Path.Combine(GetUserLocalStoragePath(), dbFilename));
        }

        public SQLiteAsyncConnection GetAsyncConnection(string dbFilename)
        {
            return new SQLiteAsyncConnection(Path.Combine(GetUserLocalStoragePath(), dbFilename));
        }

        public string GetUserLocalStoragePath()
        {
            string folder = Environment.GetEnvironmentVariable(StorageVariable);
            if (String.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GARRILIX");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public bool TestFileExists(string filePath, string fileName)
        {
            return File.Exists(Path.Combine(String.IsNullOrEmpty(filePath) ? GetUserLocalStoragePath() : filePath, fileName));
        }
    }
}
