/*
 * Gets SQLite connections to the single database file named by _dbFilename from the platform
 * ISQLite implementation, which is resolved through DependencyService. It also checks whether a
 * table named after a type exists by querying sqlite_master.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using SQLite;

namespace Cyrotor.Services {
    public static class DbService {
		public static string _dbFilename = "z.db3";


		public static async Task<bool> DoesTableExistsAsync<T>(SQLiteAsyncConnection dbAsync) {
			string name = typeof(T).Name;
			string cmd = "SELECT name FROM sqlite_master WHERE type='table' AND name = ?";
			// The query returns the matching name, or null when no row matches, so any non-null
			// value means the table exists.
			string tableName = await dbAsync.ExecuteScalarAsync<string>(cmd, name);
			bool itExists = (tableName != null);
			return itExists;
		}
		

		public static bool DoesTableExists<T>(SQLiteConnection db) {
			string name = typeof(T).Name;
			string cmd = "SELECT name FROM sqlite_master WHERE type='table' AND name=?";
			bool itExists = (db.CreateCommand(cmd, name).ExecuteScalar<string>() == name);
			return itExists;
		}

		public static SQLiteConnection GetDb() {
			return DependencyService.Get<ISQLite>().GetConnection(_dbFilename);
		}

		public static SQLiteAsyncConnection GetAsyncDb() {
			return DependencyService.Get<ISQLite>().GetAsyncConnection(_dbFilename);
		}
				
		/// <summary>
		/// A supplied connection is returned unchanged; otherwise one is opened, and if that throws
		/// or yields null, the error is logged and thrown again with the original message text.
		/// </summary>
		public static SQLiteAsyncConnection GetAsyncConnection(SQLiteAsyncConnection dbAsync = null) {
			if (dbAsync == null) {
				string failMsg = "";
				try {
					dbAsync = DependencyService.Get<ISQLite>().GetAsyncConnection(_dbFilename);
				}
				catch (Exception ex) { 
					failMsg = ex.Message;
				}

				if (dbAsync == null) {
					Exception xx = new Exception("SQLiteAsyncConnection GetAsyncDb() failed: " + failMsg);
					Cyrotor.Services.Logger.LogError(xx);
					throw xx;
				}
			}

			return dbAsync;
		}

		public static bool TestDbFileExists() {
			string dbFolder = "";
			return DependencyService.Get<ISQLite>().TestFileExists(dbFolder, _dbFilename);
		}
	}
}
